namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Changes a copy of the settings; CommitAsync rewrites settings.json with it and tells the
    /// subscribers. Only one updater is open at a time; disposing it lets the next one open.
    /// </summary>
    public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
    {
        void Update(string key, object? value, UpdateOptions options);
        Task CommitAsync(CancellationToken cancellationToken = default);
    }
}
