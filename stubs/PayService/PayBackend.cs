// Stand-in for the payment back end and its service center, not a rebuild of them: the sign-in over HTTP
// (RSA key, login, authorised requests) and the permission requests over MQTT, answered from merchants.json.
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PayService
{
    /// <summary>
    /// 商户
    /// </summary>
    public class Merchant
    {
        public string merchant_id;
        public string pass_word;
        public string account_id;
        public string[] permissions;
    }
    /// <summary>
    /// 后台替身：HTTP on the given prefix, MQTT on 127.0.0.1:1883
    /// </summary>
    public class PayBackend : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:5080/";
        const string ServiceCenter = "RENVILIN-NETSERVICECENTER/";
        readonly RSA rsa = RSA.Create(2048);
        readonly List<Merchant> merchants = JsonConvert.DeserializeObject<List<Merchant>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "merchants.json")));
        /// <summary>
        /// Access tokens issued by login
        /// </summary>
        readonly ConcurrentDictionary<string, Merchant> tokens = new ConcurrentDictionary<string, Merchant>();
        readonly HttpListener listener = new HttpListener();
        MqttServer broker;

        static async Task Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            using (await StartAsync(prefix))
            {
                Console.WriteLine($"PayService: HTTP on {prefix}, MQTT on 127.0.0.1:1883");
                await Task.Delay(Timeout.Infinite);
            }
        }

        public static async Task<PayBackend> StartAsync(string prefix)
        {
            var backend = new PayBackend();
            backend.listener.Prefixes.Add(prefix);
            backend.listener.Start();
            _ = backend.ServeHttp();
            backend.broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(1883)
                .Build());
            backend.broker.ValidatingConnectionAsync += backend.Validate;
            backend.broker.InterceptingPublishAsync += backend.Intercept;
            await backend.broker.StartAsync();
            return backend;
        }

        async Task ServeHttp()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var status = 200;
            JObject reply;
            try
            {
                var body = new StreamReader(request.InputStream).ReadToEnd();
                if (path == "common/v2/getsyskey")
                {
                    reply = new JObject { { "state", "OK" }, { "public_key", Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()) } };
                }
                else if (path == "Merchant/v2/common/login")
                {
                    reply = Login(JObject.Parse(body));
                }
                else
                {
                    var merchant = FromHeader(request.Headers["Authorization"] ?? request.Headers["Token"]);
                    if (merchant == null)
                    {
                        status = 401;
                        reply = new JObject { { "error", "missing or unknown access token" } };
                    }
                    else
                    {
                        reply = new JObject { { "merchant_id", merchant.merchant_id }, { "path", path }, { "body", body } };
                    }
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = new JObject { { "error", ex.Message } };
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        /// <summary>
        /// The plaintext that the client encrypted with the public key, with its time stamp.
        /// </summary>
        string Decrypt(string cipher)
        {
            var json = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipher), RSAEncryptionPadding.Pkcs1));
            return (string)JObject.Parse(json)["plaintext"];
        }

        JObject Login(JObject request)
        {
            var merchant = merchants.Find(m => m.merchant_id == (string)request["merchant_id"]);
            var reply = new JObject { { "return_code", "SUCCESS" } };
            if (merchant == null || Decrypt((string)request["pass_word"]) != merchant.pass_word)
            {
                reply.Add("result_code", "FAIL");
                reply.Add("result_msg", merchant == null ? "unknown merchant" : "wrong password");
                return reply;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = merchant;
            Console.WriteLine($"PayService: login {merchant.merchant_id}, token {token}");
            reply.Add("result_code", "SUCCESS");
            reply.Add("resp_data", new JObject { { "access_token", token }, { "expire_time", DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss") } });
            return reply;
        }
        /// <summary>
        /// The merchant of "access_token=(encrypted token)&amp;token_type=..." in a request header.
        /// </summary>
        Merchant FromHeader(string header)
        {
            var start = header?.IndexOf("access_token=") ?? -1;
            if (start < 0) return null;
            try
            {
                return tokens.GetValueOrDefault(Decrypt(header.Substring(start + "access_token=".Length).Split('&')[0]));
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
        /// <summary>
        /// A merchant id as user name, the upper-case MD5 of its password as password.
        /// </summary>
        Task Validate(ValidatingConnectionEventArgs e)
        {
            var merchant = merchants.Find(m => m.merchant_id == e.UserName);
            if (merchant == null || e.Password != Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(merchant.pass_word))))
                e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            return Task.CompletedTask;
        }
        /// <summary>
        /// Answers a request to the service center on the sender's client id, with the request's content type.
        /// </summary>
        Task Intercept(InterceptingPublishEventArgs e)
        {
            var topic = e.ApplicationMessage.Topic;
            if (!topic.StartsWith(ServiceCenter)) return Task.CompletedTask;
            var request = JObject.Parse(e.ApplicationMessage.ConvertPayloadToString());
            var merchant = tokens.GetValueOrDefault((string)request["access_token"] ?? "");
            JToken reply;
            switch (topic.Substring(ServiceCenter.Length))
            {
                case "GETACCOUNTPERMISSION":
                    reply = new JArray(merchant?.permissions ?? new string[0]);
                    break;
                case "VERIFYACCOUNTPERMISSION":
                    reply = new JObject { { "state", merchant != null }, { "permission_no", merchant?.permissions.Contains((string)request["permission_no"]) == true } };
                    break;
                case "BATCHVERIFYACCOUNT":
                    reply = merchant == null ? new JObject { { "state", "false" } } : new JObject
                    {
                        { "state", "true" },
                        { "permission", new JArray(request["permission"].Select(p => new JObject { { (string)p, merchant.permissions.Contains((string)p) } })) }
                    };
                    break;
                case "GETACCOUNTID":
                    reply = merchant == null ? new JObject { { "state", "false" } } : new JObject { { "state", "true" }, { "accountId", merchant.account_id } };
                    break;
                case "GETMERCHANTIDFROMACCESSTOKEN":
                    reply = merchant == null ? new JObject { { "state", "false" } } : new JObject { { "state", "true" }, { "merchant_id", merchant.merchant_id } };
                    break;
                default:
                    return Task.CompletedTask;
            }
            var message = new MqttApplicationMessageBuilder().WithTopic(e.ClientId).WithContentType(e.ApplicationMessage.ContentType).WithPayload(reply.ToString(Formatting.None)).Build();
            return broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "RENVILIN-NETSERVICECENTER" });
        }

        public void Dispose()
        {
            listener.Close();
            broker.StopAsync().GetAwaiter().GetResult();
            broker.Dispose();
            rsa.Dispose();
        }
    }
}
