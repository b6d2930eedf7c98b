using System.Runtime.Versioning;
using System.ServiceProcess;
using Oblatix.CyveTor.Server.Shell;

namespace Oblatix.CyveTor.Server.Host.WindowsService
{
    /// <summary>
    /// The Windows service: it starts the web host when the service starts and stops it when the
    /// service stops.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ServerWindowsService : ServiceBase
    {
        private readonly WebHostController _hostController;

        public ServerWindowsService(WebHostController hostController)
        {
            _hostController = hostController;
            ServiceName = WindowsServiceHelper.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            if (_hostController.Start(false, new ServerStartupArguments(args)) == null)
                throw new InvalidOperationException("The web host did not start; see the log.");
        }

        protected override void OnStop()
        {
            _hostController.Stop();
        }
    }
}
