/*
 * Runs the server as a Windows service when the session is non-interactive. Otherwise it performs
 * the requested service actions in a fixed order (stop, uninstall, install, start) and can then
 * host the server in the console until Esc is pressed. Before each service action it checks for
 * administrator rights. Without them it relaunches itself elevated and returns, so the elevated
 * copy performs the requested actions.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Host.WindowsService;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Logging.Profiling;
using Oblatix.CyveTor.Shared.Serviceability;

namespace Oblatix.CyveTor.Server.Shell
{
	public class Program
	{
		private const Int32 Win32ErrorCanceledByUser = 1223;

		private static Int32 Main(String[] args)
		{
			// The profiler writer is stopped in the finally below, so it covers argument parsing,
			// startup and any wait for a key.
			ProfilerFactory.Initialize(Stopwatch.StartNew());

			ProfilerFactory.ProfilerWriter.Start();

			try
			{
				ServerStartupArguments startupArguments = new ServerStartupArguments(args);

				Int32 result = Start(startupArguments);

				// The elevated relaunch adds "wait" to its arguments, which lets its separate
				// console window pause before closing.
				if (startupArguments.Wait)
				{
					Console.WriteLine();
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey(true);
				}

				return result;
			}
			finally
			{
				ProfilerFactory.ProfilerWriter.Stop();
			}
		}

		private static Int32 Start(ServerStartupArguments startupArguments)
		{
			WebHostController hostController = new WebHostController();

			if (Environment.UserInteractive == false)
			{
				WebHostController.ResetWorkingDirectory();
				WebHostController.InitializeDirectoriesAndLogs();
				WindowsServiceHelper.Run(hostController);
				return 0;
			}

			try
			{
				WebHostController.InitializeDirectoriesAndLogs();

				// Stop comes before uninstall and install before start, so combined flags such as
				// a reinstall work in one run. Any failed action returns -1 and skips the rest.
				if (startupArguments.Stop)
				{
					// Returns 0 when the elevated copy ran or the user cancelled the prompt. If
					// the relaunch fails for another reason, the action is attempted without
					// elevation.
					if (RunningAsAdmin() == false && RunAsAdmin(startupArguments))
						return 0;

					if (WindowsServiceHelper.Stop() == false)
						return -1;
				}

				if (startupArguments.Uninstall)
				{
					if (RunningAsAdmin() == false && RunAsAdmin(startupArguments))
						return 0;

					if (WindowsServiceHelper.Uninstall() == false)
						return -1;
				}

				if (startupArguments.Install)
				{
					if (RunningAsAdmin() == false && RunAsAdmin(startupArguments))
						return 0;

					if (WindowsServiceHelper.Install() == false)
						return -1;
				}

				if (startupArguments.Start)
				{
					if (RunningAsAdmin() == false && RunAsAdmin(startupArguments))
						return 0;

					if (WindowsServiceHelper.Start() == false)
						return -1;
				}

				if (startupArguments.ConsoleHost)
				{
					ConsoleHelper.OutputLine("Starting console host...");
					String url = hostController.Start(true, startupArguments);

					// A null or empty URL skips the key loop, but Stop still runs.
					if (String.IsNullOrEmpty(url) == false)
					{
						Console.WriteLine("Press Esc to stop.");

						ConsoleKeyInfo key;
						do
							key = Console.ReadKey(true);
						while (key.Key != ConsoleKey.Escape);
					}

					ConsoleHelper.OutputLine("Stopping...");
					hostController.Stop();
					ConsoleHelper.OutputLine("Stopped.");
				}

				return 0;
			}
			catch (Exception exception)
			{
				ApplicationLog.WriteError(exception);
				Console.WriteLine(exception);
				return -1;
			}
		}

		private static Boolean RunningAsAdmin()
		{
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			WindowsPrincipal principal = new WindowsPrincipal(identity);
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}

		private static Boolean RunAsAdmin(ServerStartupArguments startupArguments)
		{
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo();
				// The "runas" verb asks for elevation. The child's exit code is not checked, so
				// success here only means it ran and exited.
				startInfo.Arguments = startupArguments.Arguments + " wait";
				startInfo.FileName = Assembly.GetExecutingAssembly().Location;
				startInfo.Verb = @"runas";
				Process process = Process.Start(startInfo);
				process.WaitForExit();
				return true;
			}
			catch(Win32Exception exception)
			{
				ApplicationLog.WriteError(exception);

				// NativeErrorCode is the Win32 error: 1223 (ERROR_CANCELLED) when the user declines
				// the prompt. ErrorCode is the same generic HRESULT for every failure.
				if (exception.NativeErrorCode == Win32ErrorCanceledByUser)
				{
					ConsoleHelper.WriteError("Canceled by user.");
					// Cancelling returns true so the caller exits with 0 instead of trying the
					// action without rights.
					return true;
				}

				return false;
			}
		}
	}
}
