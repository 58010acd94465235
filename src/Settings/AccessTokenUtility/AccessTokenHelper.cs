/*
 * Caches a merchant access token and its expiry time in static fields, and persists both to
 * Configure.access_token as the token, an ampersand and the expiry. The static constructor
 * restores both values from that setting. GetAccessToken returns the cached token and refreshes it
 * through a merchant login, either synchronously or in the background, depending on how close the
 * expiry is. GenerateAccessToken runs each refresh under a write lock, and SetAccessToken lets a
 * caller install a token obtained elsewhere.
 */
using IKsPayBasic;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENVILIN.eProgram.Settings.AccessTokenUtility
{
    public static class AccessTokenHelper
    {
        static ReaderWriterLockSlim AccessTokenLock = new ReaderWriterLockSlim();
        static string Token = string.Empty;
        /// <summary>
        /// Placeholder expiry far in the past, so a cache that was never loaded counts as expired.
        /// </summary>
        static DateTime ExpireIn = DateTime.Parse("1900-01-01");
        static AccessTokenHelper()
        {
            if (!string.IsNullOrEmpty(Configure.access_token))
            {
                try
                {
                    // A stored value without an ampersand leaves both defaults in place, and so
                    // does a date that fails to parse, because the exception is swallowed before
                    // Token is assigned.
                    string[] arr = Configure.access_token.Split('&');
                    if (arr.Length > 1)
                    {
                        ExpireIn = DateTime.Parse(arr[1]);
                        Token = arr[0];
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// 设置商户token
        /// </summary>
        /// <param name="accessToken">令牌信息</param>
        /// <param name="expire_in">过期时间</param>
        public static void SetAccessToken(string accessToken, DateTime expire_in)
        {
            Token = accessToken;
            ExpireIn = expire_in;
            Configure.access_token = string.Format("{0}&{1}", Token, ExpireIn);
        }


        /// <summary>
        /// 获取合法的商户token；
        /// 当没有登录的时候，默认通过商户号，商户密码，获取token；
        /// 有登录时需调用SetAccessToken 设置登录的access_token。
        /// </summary>
        public static string GetAccessToken()
        {
            // If expiry is 120 seconds away, the synchronous branch is skipped, a background
            // refresh starts and the current token is returned. If expiry is 10 seconds away, or
            // the token is empty, the token is refreshed before returning.
            var time = ExpireIn - DateTime.Now;
            if (string.IsNullOrEmpty(Token) || time.TotalSeconds < 30)
            {
                GenerateAccessToken();
            }
            else if (time.TotalSeconds < 300 && !AccessTokenLock.IsWriteLockHeld)
            {
                Task.Run(() => GenerateAccessToken());
            }

            return Token;
        }

        private static void GenerateAccessToken()
        {
            // This detects only a write lock held by this same thread. A caller on another thread
            // blocks in EnterWriteLock until the running refresh finishes, and then logs in again
            // itself.
            if (AccessTokenLock.IsWriteLockHeld)
                return;
            AccessTokenLock.EnterWriteLock();
            try
            {
                // Login failures surface as exceptions, which reach synchronous callers of
                // GetAccessToken. The lock is still released in finally.
                JObject backdata = JObject.Parse(Configure.Login(Configure.mch_no, Configure.mch_pass_word).GetAwaiter().GetResult());
                if (CommonHandler.JsonString(backdata, "return_code") == "SUCCESS")
                {
                    if (CommonHandler.JsonString(backdata, "result_code") == "SUCCESS")
                    {
                        if (string.IsNullOrEmpty(CommonHandler.JsonString(backdata["resp_data"], "access_token")))
                            throw new Exception("令牌为空");
                        Token = CommonHandler.JsonString(backdata["resp_data"], "access_token");
                        ExpireIn = DateTime.Parse(CommonHandler.JsonString(backdata["resp_data"], "expire_time"));
                        Configure.access_token = string.Format("{0}&{1}", Token, ExpireIn);
                    }
                    else
                    {
                        throw new Exception(CommonHandler.JsonString(backdata, "result_msg"));
                    }
                }
                else
                {
                    throw new Exception(CommonHandler.JsonString(backdata, "return_msg"));
                }
            }
            finally
            {
                AccessTokenLock.ExitWriteLock();
            }
        }
    }
}
