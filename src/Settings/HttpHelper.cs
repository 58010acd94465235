/*
 * Holds one shared HttpClient for the payment back end and offers blocking and asynchronous GET
 * and POST helpers. Some of them add a Token credential, built by encrypting an access token with
 * Global.KsEncrypt. The client's base address comes from Configure.Url when the class is first
 * used, so the paths passed in are relative.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// http请求
    /// </summary>
    public static class HttpHelper
    {
        static readonly HttpClient Client;
        static HttpHelper()
        {
            var clientHandler = new HttpClientHandler();
            clientHandler.MaxConnectionsPerServer = 200;
            clientHandler.UseProxy = false;
            Client = new HttpClient(clientHandler);
            // Fixed at first use, so later changes to api_url or Debug.txt do not move this
            // client; any request that takes longer than ten seconds is cancelled.
            Client.BaseAddress = new System.Uri(Configure.Url);
            Client.Timeout = TimeSpan.FromSeconds(10);
        }
      
        /// <summary>
        /// 头部认证字段
        /// </summary>
        /// <param name="access_token">明文</param>
        /// <param name="token_type">令牌类型（merchant/company）</param>
        /// <returns></returns>
        static string AuthorizationHearder(string access_token, string token_type = "merchant")
        {
            // Because KsEncrypt adds a time stamp, the value is rebuilt for each request, in the
            // form access_token=<ciphertext>&token_type=merchant.
            var content = $"access_token={Global.KsEncrypt(access_token)}&token_type={token_type}";

            return content;
        }
        /// <summary>
        /// post请求（用商户的Token）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static HttpResponseMessage PostV2WithMerchantAccessToken(string path, string content)
        {
            return PostV2Request(path, content, Configure.mch_access_token, "merchant");
        }
        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        /// <param name="access_token"></param>
        /// <param name="token_type">令牌类型（merchant/company）</param>
        /// <returns></returns>
        public static HttpResponseMessage PostV2Request(string path, string content, string access_token, string token_type = "merchant")
        {
            var auth = AuthorizationHearder(access_token, token_type);

            var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };

            // POST carries the credential in the standard Authorization header with the scheme
            // Token, while GetV2Request sends a separate header literally named Token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Token", auth);

            // Blocks on Result, so network errors and the ten-second timeout surface wrapped in
            // AggregateException rather than as the inner exception.
            return Client.SendAsync(request).Result;
        }
        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="path"></param>
        /// <param name="access_token"></param>
        /// <param name="token_type">令牌类型（merchant/company）</param>
        /// <returns></returns>
        public static HttpResponseMessage GetV2Request(string path, string access_token, string token_type = "merchant")
        {
            var auth = AuthorizationHearder(access_token, token_type);

            var request = new HttpRequestMessage(HttpMethod.Get, path);

            request.Headers.Add("Token", auth);

            return Client.SendAsync(request).Result;
        }
        /// <summary>
        /// Post请求（异步）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static Task<HttpResponseMessage> PostRequestAsync(string path, string content)
        {
            // Sends no credential header; Configure.Login uses it before any token exists.
            return Client.PostAsync(path, new StringContent(content, Encoding.UTF8, "application/json"));
        }
        /// <summary>
        /// get请求
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static HttpResponseMessage GetRequest(string path)
        {
            return Client.GetAsync(path).Result;
        }

     
    }
}
