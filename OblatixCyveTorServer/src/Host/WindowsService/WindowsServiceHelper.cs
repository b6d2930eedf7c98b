/*
 * Install and Uninstall go through sc.exe and report its output and exit code. Start and Stop talk
 * to the service control manager directly and block until the target state is reached or 30
 * seconds pass. Run blocks for the service's lifetime and hands the given WebHostController to
 * ServerWindowsService.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using System.ServiceProcess;
using Oblatix.CyveTor.Shared.Serviceability;

namespace Oblatix.CyveTor.Server.Host.WindowsService
{
    /// <summary>
    /// Runs the server as a Windows service and installs, removes, starts and stops that service
    /// through the service control manager. Windows only.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class WindowsServiceHelper
    {
        public const string ServiceName = "CyveTorServer";
        /// <summary>
        /// If the state is not reached in time, WaitForStatus throws
        /// System.ServiceProcess.TimeoutException.
        /// </summary>
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        public static void Run(WebHostController hostController)
        {
            ServiceBase.Run(new ServerWindowsService(hostController));
        }

        public static bool Install()
        {
            // sc.exe expects a space after each "name=". The process path is wrapped in escaped
            // quotes so that a path with spaces stays one value, and start= auto makes the service
            // start at boot.
            return RunServiceControl($"create {ServiceName} binPath= \"\\\"{Environment.ProcessPath}\\\"\" start= auto DisplayName= \"CyveTor Server\"");
        }

        public static bool Uninstall()
        {
            return RunServiceControl($"delete {ServiceName}");
        }

        public static bool Start()
        {
            using var controller = new ServiceController(ServiceName);
            // Nothing is sent to a service that already runs, and that case still counts as
            // success.
            if (controller.Status != ServiceControllerStatus.Running)
            {
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            }

            ConsoleHelper.OutputLine($"Service {ServiceName} is running.");
            return true;
        }

        public static bool Stop()
        {
            using var controller = new ServiceController(ServiceName);
            if (controller.Status != ServiceControllerStatus.Stopped)
            {
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            }

            ConsoleHelper.OutputLine($"Service {ServiceName} is stopped.");
            return true;
        }

        private static bool RunServiceControl(string arguments)
        {
            var startInfo = new ProcessStartInfo("sc.exe", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            // Output is read to the end before WaitForExit. Waiting first could block if sc.exe
            // filled the redirected output pipe.
            using var process = Process.Start(startInfo)!;
            ConsoleHelper.OutputLine(process.StandardOutput.ReadToEnd().Trim());
            process.WaitForExit();

            // A non-zero exit code is reported with the full command, and the caller gets false.
            if (process.ExitCode != 0)
            {
                ConsoleHelper.WriteError($"sc.exe {arguments} failed with exit code {process.ExitCode}.");
                return false;
            }

            return true;
        }
    }
}
