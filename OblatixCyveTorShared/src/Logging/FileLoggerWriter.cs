namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// Appends log lines to the log file in the data directory. Every instance writes to the same
    /// file under one lock; nothing is written until the start has set <see cref="FilePath"/>.
    /// </summary>
    public class FileLoggerWriter
    {
        private static readonly object Sync = new object();

        public static string? FilePath { get; set; }

        public void Write(string level, string message)
        {
            var path = FilePath;
            if (path == null)
                return;

            lock (Sync)
            {
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
