namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>
    /// The application's log, written through a <see cref="FileLoggerWriter"/>.
    /// </summary>
    public static class ApplicationLog
    {
        private static readonly FileLoggerWriter Writer = new FileLoggerWriter();

        public static void WriteInfo(string message)
        {
            Writer.Write("INFO", message);
        }

        public static void WriteError(Exception exception)
        {
            Writer.Write("ERROR", exception.ToString());
        }
    }
}
