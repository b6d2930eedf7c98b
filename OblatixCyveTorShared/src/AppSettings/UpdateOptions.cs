namespace Oblatix.CyveTor.Shared.AppSettings
{
    public enum UpdateOptions
    {
        /// <summary>
        /// The value is written to settings.json when the updater commits.
        /// </summary>
        Persist
    }
}
