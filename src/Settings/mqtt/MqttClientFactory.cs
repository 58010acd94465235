/*
 * Wraps one shared MQTT client for the process, records connect and disconnect times in
 * Configure._LoginTime, and re-raises both as events. PublicMessage implements request and reply:
 * it sends a fresh message id as the content type and keeps a MessagePacket under that id in
 * MessagePool. An incoming message whose content type matches a pooled id completes that packet,
 * and every other message goes to OnProcessMessage. A timer removes expired packets from the pool
 * every 30 seconds.
 */
using RENVILIN.Net.Mqtt;
using RENVILIN.eProgram.mqtt;
using IKsPayBasic;
using KsSecurity;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RENVILIN.eProgram.Settings.mqtt
{
    public static class MqttClientFactory
    {
        static LogHelper log;
        private static MqttClient client;
        private static readonly Timer timer;
        private static ConcurrentDictionary<string, MessagePacket> MessagePool;

        static MqttClientFactory()
        {
            log = new LogHelper("mqttLog.txt");
            client = new MqttClient();
            timer = new Timer((state) =>
            {
                // Null entries are placeholders from PublicMessage that have not yet been replaced
                // by a packet, so they are never removed here.
                foreach (var packet in MessagePool.Values.Where(x =>
                {
                    if (x != null)
                    {
                        return x?.ExpireTime < DateTime.Now;
                    }

                    return false;
                }))
                {
                    MessagePool.TryRemove(packet.MessageId, out _);
                }
            }, null, 30000, 30000);
            MessagePool = new ConcurrentDictionary<string, RENVILIN.eProgram.mqtt.MessagePacket>();
            client.OnConnected += Client_OnConnected;
            client.OnDisconnected += Client_OnDisconnected;
            client.OnMessageRecvice += Client_OnMessageRecvice;
        }

        public static event Action OnConnect;
        public static event Action OnDisconnect;

        private static void Client_OnDisconnected()
        {
            Configure._LoginTime = DateTime.MinValue;
            OnDisconnect?.Invoke();
        }

        private static void Client_OnConnected()
        {
            Configure._LoginTime = DateTime.Now;
            OnConnect?.Invoke();
        }
        public static bool IsConnected => client.IsConnected;

        public static string ClientId => client.ClientId;

        public static async Task<bool> ConnectAsync(string UserName, string Password, string machine_no)
        {
            if (client.IsConnected)
                return client.IsConnected;

            // The password is sent as the upper-cased result of MD5Security.GenerateMD5.
            Password = MD5Security.GenerateMD5(Password).ToUpper();
            // The client id is the merchant number and the machine number joined by a colon. It is
            // also the subscribed topic, so replies addressed to this machine arrive here.
            var clientId = Configure.mch_no + ":" + machine_no;
            var server = Configure.GetSettings("mqtt_server");
            // Falls back to a fixed host when the mqtt_server setting is empty, and the port is
            // always 1883.
            bool ok = await client.ConnectAsync(string.IsNullOrEmpty(server) ? "api.payservice.example" : server, 1883, UserName, Password, clientId);
            if (client.IsConnected)
            {
                await client.SubscribeAsync(clientId);
            }
            return ok;
        }

        public static async Task DisconnectAsync()
        {
            await client?.DisconnectAsync();
        }

        public static event Action<MqttMessage> OnProcessMessage;

        private static void Client_OnMessageRecvice(MqttMessage obj)
        {
            //当前消息还在消息池中的,说明调用方法还在等待中。不需要通过事件通知中心，直接消费掉
            if (MessagePool.TryGetValue(obj.contentType, out MessagePacket packet))
            {
                packet.Set(obj.content);
                return;
            }

            OnProcessMessage?.Invoke(obj);
        }
        /// <summary>
        /// 如果断开连接、发布失败,会抛出异常
        /// </summary>
        public static async Task PublicApplicationMessage(string Topic, string ContentType, string Content)
        {
            await client.PublicMessage(Topic, ContentType, Content);
        }

        public static async Task<string> PublicMessage(string Topic, string Content)
        {
            string result = string.Empty;
            try
            {
                string messageId = Guid.NewGuid().ToString("N");
                // TryAdd with null reserves the id atomically, and a collision draws a new id.
                while (!MessagePool.TryAdd(messageId, null))
                    messageId = Guid.NewGuid().ToString("N");

                MessagePool[messageId] = new eProgram.mqtt.MessagePacket(messageId);
                await PublicApplicationMessage(Topic, messageId, Content);

                // Waits on the packet that Client_OnMessageRecvice fills. Any exception in this
                // block is logged and an empty string is returned.
                result = MessagePool[messageId].Get(10);
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
            }
            return result;
        }
    }
}
