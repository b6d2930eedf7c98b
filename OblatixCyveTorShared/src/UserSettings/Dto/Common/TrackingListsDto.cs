namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// Which processes and web sites are tracked; a null list is not pushed.
    /// </summary>
    public class TrackingListsDto
    {
        public bool? IncludeChildProcesses { get; set; }
        public string[] ProcessWhitelist { get; set; }
        public string[] ProcessBlacklist { get; set; }
        public string[] WebsiteWhitelist { get; set; }
        public string[] WebsiteBlacklist { get; set; }
    }
}
