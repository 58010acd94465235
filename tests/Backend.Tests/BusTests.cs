using Newtonsoft.Json.Linq;
using RENVILIN.Net.Mqtt;
using RENVILIN.eProgram.Settings;
using RENVILIN.eProgram.Settings.mqtt;
using System;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests
{
    [Collection("Library")]
    public class BusTests
    {
        /// <summary>
        /// Machine 09 gives the client id 100001:09.
        /// </summary>
        static Task<bool> Connect()
        {
            return MqttClientFactory.ConnectAsync(LibraryFixture.MerchantId, LibraryFixture.Password, "09");
        }

        [Fact]
        public async Task ClientConnectsAsMerchantAndMachineAndHearsOtherMessages()
        {
            // A test before this one may have left the shared client connected, so this one starts
            // from a clean disconnect.
            await MqttClientFactory.DisconnectAsync();
            // The broker refuses the wrong password, and ConnectAsync reports that as false rather
            // than throwing.
            Assert.False(await MqttClientFactory.ConnectAsync(LibraryFixture.MerchantId, "654321", "09"));
            var connected = new TaskCompletionSource();
            var disconnected = new TaskCompletionSource();
            var heard = new TaskCompletionSource<MqttMessage>();
            // TrySetResult ignores later events, because these static handlers stay subscribed
            // after the test ends.
            MqttClientFactory.OnConnect += () => connected.TrySetResult();
            MqttClientFactory.OnDisconnect += () => disconnected.TrySetResult();
            MqttClientFactory.OnProcessMessage += message => heard.TrySetResult(message);

            Assert.True(await Connect());
            // Each wait is bounded to 5 seconds, so a missing event fails the test instead of
            // hanging it.
            await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(LibraryFixture.MerchantId + ":09", MqttClientFactory.ClientId);
            Assert.NotEqual(DateTime.MinValue, Configure.LoginTime);

            // Service center replies are also published on the client's own id. A message sent
            // there must come back through OnProcessMessage with its content type and text
            // unchanged.
            await MqttClientFactory.PublicApplicationMessage(MqttClientFactory.ClientId, "notice", "till opened");
            var message = await heard.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("notice", message.contentType);
            Assert.Equal("till opened", message.content);

            await MqttClientFactory.DisconnectAsync();
            await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(MqttClientFactory.IsConnected);
            // Disconnecting resets LoginTime to MinValue, which connecting had set.
            Assert.Equal(DateTime.MinValue, Configure.LoginTime);
            // Even with the bus down, the batch result has one key per asked permission, in the
            // asked order.
            Assert.Equal(new[] { "sale", "void" }, (await Permission.BatchVerifyUserPermission(Configure.mch_access_token, new[] { "sale", "void" })).Keys);
        }

        [Fact]
        public async Task RequestGetsTheReplyToItsMessageIdOrNothing()
        {
            Assert.True(await Connect());
            var reply = await MqttClientFactory.PublicMessage("RENVILIN-NETSERVICECENTER/GETACCOUNTID", new JObject { { "access_token", Configure.mch_access_token } }.ToString());
            Assert.Equal("cashier01", (string)JObject.Parse(reply)["accountId"]);

            Assert.True(string.IsNullOrEmpty(await MqttClientFactory.PublicMessage("RENVILIN-NETSERVICECENTER/NOSUCHREQUEST", "{}")));
        }

        [Fact]
        public async Task CashierPermissionsAreCheckedForTheAccessToken()
        {
            Assert.True(await Connect());
            var token = Configure.mch_access_token;

            // The list keeps the merchant's stored order. Void is absent from it, which is why
            // that check is false.
            Assert.Equal(new[] { "sale", "refund", "report" }, await Permission.GetAccountPermissionAsync(token));
            Assert.True(await Permission.VerifyPermissionAsync(token, "refund"));
            Assert.False(await Permission.VerifyPermissionAsync(token, "void"));
            var batch = await Permission.BatchVerifyUserPermission(token, new[] { "sale", "void" });
            Assert.True(batch["sale"]);
            Assert.False(batch["void"]);
            Assert.Equal("cashier01", await Permission.GetAccountIdAsync(token));
            // GetMerchantIdAsync returns the whole reply object, not only the id.
            Assert.Equal(LibraryFixture.MerchantId, (string)(await Permission.GetMerchantIdAsync(token))["merchant_id"]);
        }

        [Fact]
        public async Task UnknownTokenIsGrantedNothing()
        {
            Assert.True(await Connect());

            Assert.Empty(await Permission.GetAccountPermissionAsync("unknown"));
            Assert.False(await Permission.VerifyPermissionAsync("unknown", "sale"));
            Assert.Empty(await Permission.BatchVerifyUserPermission("unknown", new[] { "sale" }));
            Assert.Equal(string.Empty, await Permission.GetAccountIdAsync("unknown"));
            Assert.Equal("false", (string)(await Permission.GetMerchantIdAsync("unknown"))["state"]);
        }
    }
}
