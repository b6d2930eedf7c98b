namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// The server a tracker publishes to, as its JSON settings file names it.
    /// </summary>
    public class ClientSettingsServerDto
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
    }
}
