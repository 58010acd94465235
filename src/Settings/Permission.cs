/*
 * Asks a service center over MQTT about an access token: its permission list, single or batch
 * permission checks, its merchant and its operator account. Each public method builds a small JSON
 * object and sends it through RequestPermission. An empty or missing reply becomes a default that
 * depends on the method: null, false, an empty string or all-false entries.
 */
using RENVILIN.eProgram.mqtt;
using IKsPayBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RENVILIN.eProgram.Settings
{
    /// <summary>
    /// 权限验证
    /// </summary>
    public static class Permission
    {
        /// <summary>
        /// Publishes on the topic "RENVILIN-NETSERVICECENTER/" plus the type, and leaves null fields
        /// out of the JSON.
        /// </summary>
        static async Task<string> RequestPermission(string type, JObject content)
        {
            return await mqtt.MqttClientFactory.PublicMessage($"RENVILIN-NETSERVICECENTER/{ type}", JsonConvert.SerializeObject(content, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            }));
        }

        /// <summary>
        /// 获取账户权限列表
        /// </summary>
        /// <returns></returns>
       public static async Task<List<string>> GetAccountPermissionAsync( string access_token)
        {  
            var dict = new JObject()
            {
                {"access_token" , access_token }
            };

            var result = await RequestPermission(TopicMessageType.GETACCOUNTPERMISSION, dict);  

            // Only null is checked here; any non-null reply is handed straight to Json.NET, which
            // reads it as a JSON array of strings.
            if (result == null) return null;

            return JsonConvert.DeserializeObject<List<string>>(result);

        }
        /// <summary>
        /// 批量验证权限
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        public static async Task<Dictionary<string, bool>> BatchVerifyUserPermission(string access_token, string[] permission)
        {
            var dict = new JObject()
            {{"access_token" , access_token },{ "permission", JArray.FromObject(permission)}};

            var result = await RequestPermission(TopicMessageType.BATCHVERIFYACCOUNT, dict);
            var permissionState = new Dictionary<string, bool>();

            // With no reply, each requested permission is marked false, so ["a","b"] gives a=false
            // and b=false; a name repeated in the request makes Add throw.
            if (string.IsNullOrEmpty(result))
            {
                foreach (var item in permission)
                {
                    permissionState.Add(item, false);
                }
            }
            else
            {
                var json = JObject.Parse(result);

                // The state is compared case-insensitively here; any other state leaves the
                // dictionary empty rather than filled with false values.
                if (CommonHandler.JsonString(json, "state")?.ToLower() == "true")
                {
                    foreach (var item in json["permission"] as JArray)
                    {
                        // Each array element is an object whose first property holds a name and a
                        // flag, so {"state":"true","permission":[{"p1":true},{"p2":false}]} yields
                        // p1=true and p2=false.
                        var p = ((JObject)item).Properties().First();
                        var key = p.Name;
                        var value = Convert.ToBoolean(p.Value);

                        permissionState.Add(key, value);
                    }
                }
            }

            return permissionState;
        }
        /// <summary>
        /// 获取商户id
        /// </summary>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public static async Task<Newtonsoft.Json.Linq.JObject> GetMerchantIdAsync(string access_token)
        {
            var dict = new JObject()
            {
                {"access_token" , access_token }
            };
            var result = await RequestPermission( TopicMessageType.GETMERCHANTIDFROMACCESSTOKEN, dict);

            // The reply is returned as parsed JSON without checking its state field, so callers
            // inspect the state themselves.
            if (string.IsNullOrEmpty(result)) return null;

            return JObject.Parse(result);
        }
        /// <summary>
        /// 获取异常消息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        static string GetException(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            // Messages along the exception chain are joined outermost first with no separator, so
            // an outer message A with an inner message B gives AB.
            sb.Append(ex?.Message);

            if (ex.InnerException != null)
            {
                sb.Append(GetException(ex.InnerException));
            }

            return sb.ToString();
        }
        /// <summary>
        /// 验证权限
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="permission_no"></param>
        /// <returns></returns>
        public static async Task<bool> VerifyPermissionAsync(string access_token, string permission_no)
        {
            var dict = new JObject()
            {
                {"access_token" , access_token },
                {"permission_no", permission_no }
            };

            var result = await RequestPermission( TopicMessageType.VERIFYACCOUNTPERMISSION, dict);

            if (string.IsNullOrEmpty(result)) return false;

            var json = JObject.Parse(result);

            json.TryGetValue("state", out JToken token);
            var state = token != null ? Convert.ToBoolean(token) : false;

            // Both the state flag and the permission_no flag must be true, and a missing field
            // counts as false, so {"state":true} on its own returns false.
            if (!state) return false;

            json.TryGetValue("permission_no", out token);
            var permissionState = token != null ? Convert.ToBoolean(token) : false;

            return state && permissionState;
        }
        /// <summary>
        /// 获取操作员
        /// </summary>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public static async Task<string> GetAccountIdAsync(string access_token)
        {
            var dict = new JObject()
            {
                {"access_token" , access_token }
            };

            var result = await RequestPermission( TopicMessageType.GETACCOUNTID, dict);

            if (string.IsNullOrEmpty(result)) return null;

            var json = JObject.Parse(result);
            string account = string.Empty;

            // Unlike BatchVerifyUserPermission, this comparison is case-sensitive; a state other
            // than exactly true gives an empty string rather than null.
            if (CommonHandler.JsonString(json, "state") == "true")
            {
                account = CommonHandler.JsonString(json, "accountId");
            }

            return account;
        }
    }
}
