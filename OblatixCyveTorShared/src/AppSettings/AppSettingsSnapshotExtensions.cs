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
        /// The setting workTime.expectedWorkHours ({"enabled": ..., "hours": ...}); unset, disabled
        /// with 8 hours.
        /// </summary>
        public static WorkTimeExpectedWorkHours GetWorkTimeExpectedWorkHours(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<WorkTimeExpectedWorkHours>("workTime.expectedWorkHours") ?? WorkTimeExpectedWorkHours.Default;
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
