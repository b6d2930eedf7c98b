namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// A fixed view of the settings. A dotted key addresses nested JSON: "a.b" reads
    /// {"a":{"b":...}}. A missing key gives the type's default; every read is a fresh copy.
    /// </summary>
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }
}
