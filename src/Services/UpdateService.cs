using O365SyncService;

namespace O365Service.Services
{
    public static class UpdateService
    {
        /// <summary>
        /// Asks the update server named in config.json for the latest version; success when it is newer than
        /// this one. An unreachable server gives no success, with the reason as message.
        /// </summary>
        public static async Task<(bool success, string message)> UpdateCheck()
        {
            try
            {
                using var httpClient = new HttpClient();
                var latest = Version.Parse(await httpClient.GetStringAsync(Program.config["UpdateServerUrl"]));
                var current = Version.Parse(LicenseService.GetFileVersion());
                return latest > current ? (true, $"Version {latest} is available") : (false, $"Version {current} is the latest");
            }
            catch (Exception ex)
            {
                return (false, $"Update check failed: {ex.Message}");
            }
        }
    }
}
