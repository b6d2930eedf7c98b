/*
 * Groups a server and a paths client-settings object with an _override string, each null until
 * set.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup
{
    public class DeploymentFileDto
    {
        public string _override { get; set; }
        public ClientSettingsServerDto Server { get; set; }
        public ClientSettingsPathsDto Paths { get; set; }
    }
}
