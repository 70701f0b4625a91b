using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using Newtonsoft.Json.Linq;
using O365SyncService;

namespace O365Service.Services
{
    public static class LicenseService
    {
        public static string GetFileVersion() =>
            FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// Asks the licence server named in config.json whether this installation is licensed. An unreachable
        /// server or an answer that can't be read is a refusal, with the reason as message.
        /// </summary>
        public static async Task<(bool result, string message)> LicenseCheck()
        {
            try
            {
                using var httpClient = new HttpClient();
                var response = await httpClient.PostAsJsonAsync(Program.config["LicenseServerUrl"],
                    new { version = GetFileVersion(), pbxFqdn = Program.PBXFQDN, externalIpAddress = Program.externalIpAddress });
                var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
                return ((bool)answer["result"], (string)answer["message"]);
            }
            catch (Exception ex)
            {
                return (false, $"Licence check failed: {ex.Message}");
            }
        }
    }
}
