// Replacement for the maker's IKsPayBasic library: only the JSON helpers that the back end calls.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IKsPayBasic
{
    /// <summary>
    /// JSON helpers
    /// </summary>
    public static class CommonHandler
    {
        /// <summary>
        /// The value of key as a string; null where the token or the key is missing.
        /// </summary>
        public static string JsonString(JToken token, string key)
        {
            return token?[key]?.ToString();
        }
        /// <summary>
        /// The compact JSON text of the object.
        /// </summary>
        public static string GetString(JObject jo)
        {
            return jo.ToString(Formatting.None);
        }
    }
}
