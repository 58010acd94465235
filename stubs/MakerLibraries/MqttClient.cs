// Replacement for the maker's RENVILIN.Net.Mqtt library: an MQTT 5 client over MQTTnet.
using MQTTnet;
using MQTTnet.Formatter;
using System;
using System.Threading.Tasks;

namespace RENVILIN.Net.Mqtt
{
    /// <summary>
    /// 消息
    /// </summary>
    public class MqttMessage
    {
        /// <summary>
        /// MQTT 5 content type of the message
        /// </summary>
        public string contentType;
        public string content;
    }
    /// <summary>
    /// MQTT客户端
    /// </summary>
    public class MqttClient
    {
        readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();

        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<MqttMessage> OnMessageRecvice;

        public MqttClient()
        {
            client.ConnectedAsync += e =>
            {
                OnConnected?.Invoke();
                return Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected) OnDisconnected?.Invoke();
                return Task.CompletedTask;
            };
            client.ApplicationMessageReceivedAsync += e =>
            {
                OnMessageRecvice?.Invoke(new MqttMessage { contentType = e.ApplicationMessage.ContentType, content = e.ApplicationMessage.ConvertPayloadToString() });
                return Task.CompletedTask;
            };
        }

        public bool IsConnected => client.IsConnected;

        public string ClientId => client.Options?.ClientId;
        /// <summary>
        /// True when connected; false where the broker refuses or can't be reached.
        /// </summary>
        public async Task<bool> ConnectAsync(string host, int port, string user, string password, string clientId)
        {
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(host, port)
                .WithCredentials(user, password)
                .WithClientId(clientId)
                .WithProtocolVersion(MqttProtocolVersion.V500)
                .Build();
            try
            {
                return (await client.ConnectAsync(options)).ResultCode == MqttClientConnectResultCode.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task SubscribeAsync(string topic)
        {
            await client.SubscribeAsync(topic);
        }

        public async Task DisconnectAsync()
        {
            await client.DisconnectAsync();
        }
        /// <summary>
        /// Throws where the client is not connected or the publish fails.
        /// </summary>
        public async Task PublicMessage(string topic, string contentType, string content)
        {
            await client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithContentType(contentType).WithPayload(content).Build());
        }
    }
}
