namespace Oblatix.CyveTor.Shared.AppSettings
{
    public static class AppSettingsSnapshotExtensions
    {
        /// <summary>
        /// The setting authentication.type: CyveTor (the default), Windows, OpenIdConnect or
        /// AzureAd.
        /// </summary>
        public static string AuthenticationType(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<string>("authentication.type") ?? "CyveTor";
        }

        /// <summary>
        /// The setting display.language, "en" when unset.
        /// </summary>
        public static string GetDisplayLanguage(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<string>("display.language") ?? "en";
        }
    }
}
