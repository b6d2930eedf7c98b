/*
 * Client settings section that holds the data directory path.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsPathsDto
    {
        public string DataDir { get; set; }
    }
}
