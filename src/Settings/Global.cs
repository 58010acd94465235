/*
 * Supplies the time stamp and public key that KsEncrypt uses to RSA-encrypt a value, which it
 * first wraps in JSON with the current local time; the key is fetched from the back end when no
 * KsPublicKey setting is cached.
 */
using Newtonsoft.Json.Linq;
using System.Net;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 默认配置
    /// </summary>
    static class Global
    {
      
        /// <summary>
        /// 时间戳
        /// </summary>
        public static string time_stamp
        {
            get
            {
                return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        /// <summary>
        /// 官方公钥
        /// </summary>
        public static string KsPublicKey
        {
            get
            {
                var publicKey = Configure.GetSettings("KsPublicKey");

                // A fetched key is not written back into the settings, so while the setting is
                // empty every call repeats the blocking request; on a non-OK status, or a state
                // other than OK, the result stays null or empty.
                if (string.IsNullOrEmpty(publicKey))
                {
                    //请求后台
                    var response = HttpHelper.GetRequest("common/v2/getsyskey");

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var json = Newtonsoft.Json.Linq.JObject.Parse(response.Content.ReadAsStringAsync().Result);

                        if (IKsPayBasic.CommonHandler.JsonString(json, "state") == "OK")
                        {
                            publicKey = IKsPayBasic.CommonHandler.JsonString(json, "public_key");
                        }
                    }
                }

                return publicKey;
            }
        }
        /// <summary>
        /// 官方公钥加密
        /// </summary>
        /// <param name="plaintext">明文</param>
        /// <returns></returns>
        public static string KsEncrypt(string plaintext)
        {
            var jo = new JObject();
            jo.Add("plaintext", plaintext);
            // The value is wrapped together with the current time stamp, so the bare plaintext is
            // never encrypted alone, and the same input yields different content from one second
            // to the next.
            jo.Add("time_stamp", time_stamp);

            return KsSecurity.RSAFromPkcs8.Encrypt(IKsPayBasic.CommonHandler.GetString(jo), KsPublicKey);
        }
    }
}
