namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// A scope that settings can belong to, such as the global scope or one user's scope.
    /// </summary>
    public record SettingsScope(string Type, string Key)
    {
        public static readonly SettingsScope Global = new SettingsScope("Global", "");
    }
}
