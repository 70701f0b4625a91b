/*
 * Loads the server's PKCS#12 certificate using the path and password from Program.config; a wrong
 * password or missing file makes the loader throw.
 */
using System.Security.Cryptography.X509Certificates;
using O365SyncService;

namespace O365Service.Helpers
{
    public static class CertHelper
    {
        /// <summary>Loads the server certificate named in config.json.</summary>
        public static X509Certificate2 GetCertificate() =>
            X509CertificateLoader.LoadPkcs12FromFile(Program.config["CertificatePath"], Program.config["CertificatePassword"]);
    }
}
