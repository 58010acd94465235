// The library's example: signs the merchant in to the back end and asks the service center for the cashier's permissions.
using RENVILIN.eProgram.Settings;
using RENVILIN.eProgram.Settings.mqtt;
using System;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// The arguments are read by position, so their order matters: back end address first, then
    /// merchant id, then password.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Arguments: the back end's address, the merchant id and the merchant's password.
        /// </summary>
        static async Task Main(string[] args)
        {
            // With fewer than three arguments, the sample prints its usage and ends before any
            // setting is written.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example <back end address> <merchant id> <password>");
                return;
            }
            Configure.SaveSettings("api_url", args[0]);
            Configure.SaveSettings("mqtt_server", new Uri(args[0]).Host);
            Configure.mch_no = args[1];
            Configure.mch_pass_word = args[2];
            // The machine number is fixed, so merchant 100001 joins the bus as client 100001:01.
            Configure.machine_no = "01";
            Configure.Save();

            string token;
            // Reading the token can throw when sign-in fails, so the sample reports the message
            // and stops before sending any request.
            try
            {
                token = Configure.mch_access_token;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"login failed: {ex.Message}");
                return;
            }
            Console.WriteLine($"access token: {token}");
            var response = HttpHelper.PostV2WithMerchantAccessToken("Merchant/v2/example", "{\"hello\":\"world\"}");
            // The status is printed as a number, such as 200, or 401 for a refused token. .Result
            // waits for the body synchronously.
            Console.WriteLine($"request: {(int)response.StatusCode} {response.Content.ReadAsStringAsync().Result}");

            var connected = await MqttClientFactory.ConnectAsync(Configure.mch_no, Configure.mch_pass_word, Configure.machine_no);
            Console.WriteLine($"bus connected: {connected} as {MqttClientFactory.ClientId}");
            // The permission queries below go over this connection, so they are skipped when it
            // fails.
            if (!connected) return;
            Console.WriteLine($"permissions: {string.Join(", ", await Permission.GetAccountPermissionAsync(token))}");
            Console.WriteLine($"may refund: {await Permission.VerifyPermissionAsync(token, "refund")}");
            foreach (var item in await Permission.BatchVerifyUserPermission(token, new[] { "sale", "void" }))
            {
                Console.WriteLine($"may {item.Key}: {item.Value}");
            }
            Console.WriteLine($"account id: {await Permission.GetAccountIdAsync(token)}");
            Console.WriteLine($"merchant: {await Permission.GetMerchantIdAsync(token)}");
            await MqttClientFactory.DisconnectAsync();
        }
    }
}
