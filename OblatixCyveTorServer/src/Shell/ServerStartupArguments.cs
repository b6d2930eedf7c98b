namespace Oblatix.CyveTor.Server.Shell
{
    /// <summary>
    /// The switches of the command line, in any letter case and with an optional leading '-' or
    /// '/': console, install, uninstall, start, stop and wait.
    /// </summary>
    public class ServerStartupArguments
    {
        public ServerStartupArguments(string[] args)
        {
            Arguments = string.Join(" ", args);

            var switches = args.Select(a => a.TrimStart('-', '/').ToLowerInvariant()).ToHashSet();
            ConsoleHost = switches.Contains("console");
            Install = switches.Contains("install");
            Uninstall = switches.Contains("uninstall");
            Start = switches.Contains("start");
            Stop = switches.Contains("stop");
            Wait = switches.Contains("wait");
        }

        /// <summary>
        /// The arguments as given, joined by spaces.
        /// </summary>
        public string Arguments { get; }
        public bool ConsoleHost { get; }
        public bool Install { get; }
        public bool Uninstall { get; }
        public bool Start { get; }
        public bool Stop { get; }
        public bool Wait { get; }
    }
}
