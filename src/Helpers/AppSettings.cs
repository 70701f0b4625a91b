namespace O365Service.Helpers
{
    public class AppSettings
    {
        /// <summary>The signing key of the service's tokens.</summary>
        public string Secret { get; set; }
    }
}
