using Newtonsoft.Json.Linq;
using RENVILIN.eProgram.Settings;
using RENVILIN.eProgram.Settings.AccessTokenUtility;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Being in the Library collection makes these tests run one at a time against the fixture's
    /// back end and settings, never alongside the bus or host tests.
    /// </summary>
    [Collection("Library")]
    public class BackendTests
    {
        [Fact]
        public async Task LoginEncryptsThePasswordWithTheBackEndKey()
        {
            var ok = JObject.Parse(await Configure.Login(LibraryFixture.MerchantId, LibraryFixture.Password));
            Assert.Equal("SUCCESS", (string)ok["result_code"]);
            Assert.NotEmpty((string)ok["resp_data"]["access_token"]);

            // A refused password comes back as result_code FAIL in an ordinary reply, not as an
            // exception.
            var wrong = JObject.Parse(await Configure.Login(LibraryFixture.MerchantId, "654321"));
            Assert.Equal("FAIL", (string)wrong["result_code"]);

            // A stored key is used instead of the back end's: the back end can't read what it encrypts.
            using (var other = RSA.Create(2048))
            {
                // The key is stored in the same base64 SubjectPublicKeyInfo form that getsyskey
                // serves.
                Configure.SaveSettings("KsPublicKey", Convert.ToBase64String(other.ExportSubjectPublicKeyInfo()));
            }
            try
            {
                // The back end's RSA decrypt fails inside Login, its handler answers 500, and the
                // library raises that as HttpRequestException.
                await Assert.ThrowsAsync<HttpRequestException>(() => Configure.Login(LibraryFixture.MerchantId, LibraryFixture.Password));
            }
            finally
            {
                // Clearing in finally keeps the foreign key from reaching later tests even when
                // the assertion fails.
                Configure.SaveSettings("KsPublicKey", null);
            }
        }

        [Fact]
        public void AccessTokenIsLoggedInForStoredAndTakenBackAfterARestart()
        {
            // An empty token with a MinValue expiry forces a fresh login. With the wrong password,
            // that login throws a plain Exception, which is the exact type Assert.Throws requires.
            Configure.mch_pass_word = "654321";
            AccessTokenHelper.SetAccessToken(string.Empty, DateTime.MinValue);
            Assert.Throws<Exception>(() => AccessTokenHelper.GetAccessToken());
            Configure.mch_pass_word = LibraryFixture.Password;

            var token = AccessTokenHelper.GetAccessToken();
            Assert.NotEmpty(token);
            Assert.Equal(token, Configure.mch_access_token);

            // A second load of the assembly starts with empty static state. It still returns the
            // same token, so the token came back from jsdyh.db rather than from memory.
            var restarted = LibraryFixture.Restarted(typeof(AccessTokenHelper));
            Assert.Equal(token, restarted.GetMethod("GetAccessToken").Invoke(null, null));

            // An expiry only 20 seconds away already counts as due: GetAccessToken logs in again
            // and gives a different token.
            AccessTokenHelper.SetAccessToken(token, DateTime.Now.AddSeconds(20));
            var renewed = AccessTokenHelper.GetAccessToken();
            Assert.NotEmpty(renewed);
            Assert.NotEqual(token, renewed);
        }

        [Fact]
        public async Task RequestsCarryTheMerchantToken()
        {
            var post = HttpHelper.PostV2WithMerchantAccessToken("Merchant/v2/order", "{\"amount\":12}");
            Assert.Equal(HttpStatusCode.OK, post.StatusCode);
            var echo = JObject.Parse(await post.Content.ReadAsStringAsync());
            Assert.Equal(LibraryFixture.MerchantId, (string)echo["merchant_id"]);
            Assert.Equal("Merchant/v2/order", (string)echo["path"]);
            Assert.Equal("{\"amount\":12}", (string)echo["body"]);

            Assert.Equal(HttpStatusCode.OK, HttpHelper.GetV2Request("Merchant/v2/order", Configure.mch_access_token).StatusCode);
            // A token the back end never issued is answered 401, both for GET and for POST.
            Assert.Equal(HttpStatusCode.Unauthorized, HttpHelper.GetV2Request("Merchant/v2/order", "unknown").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, HttpHelper.PostV2Request("Merchant/v2/order", "{}", "unknown").StatusCode);
        }

        [Fact]
        public async Task RegisterServerIsAskedAtItsAddress()
        {
            var uri = new Uri(PayService.PayBackend.DefaultPrefix);
            Configure.RegisterServerIp = uri.Host;
            // The port is stored as text, here "5080".
            Configure.RegisterServerPort = uri.Port.ToString();

            Assert.Equal(HttpStatusCode.OK, (await RegisterHttpHelper.Get("common/v2/getsyskey")).StatusCode);
            // Login checks the merchant before decrypting, so a body with no password still gets
            // "unknown merchant".
            var login = await RegisterHttpHelper.Post("Merchant/v2/common/login", "{\"merchant_id\":\"nobody\"}");
            Assert.Equal("unknown merchant", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["result_msg"]);
        }
    }
}
