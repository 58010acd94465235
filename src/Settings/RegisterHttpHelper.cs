/*
 * Sends JSON POSTs and plain GETs to the register server, at the address held in the
 * RegisterServerIp and RegisterServerPort settings.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 注册服务器请求
    /// </summary>
    static class RegisterHttpHelper
    {
        static HttpClient client;
        static RegisterHttpHelper()
        {
            // Built once on first use, so both settings must be set by then, and later changes to
            // them do not reach this client.
            client = new HttpClient()
            {
                BaseAddress = new Uri($"http://{Configure.RegisterServerIp}:{Configure.RegisterServerPort}")
            };
        }
        public static async Task<HttpResponseMessage> Post(string path, string content)
        {
            var stringContent = new StringContent(content, System.Text.Encoding.UTF8, "application/json");

            return await client.PostAsync(path, stringContent);
        }
        public static async Task<HttpResponseMessage> Get(string path)
        {
            return await client.GetAsync(path);
        }
    }
}
