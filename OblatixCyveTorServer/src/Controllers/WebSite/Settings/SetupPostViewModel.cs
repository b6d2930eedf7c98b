using Oblatix.CyveTor.Server.ClientSettings.Dto;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// This class should be used for fetching settings from the settings webpage.
    /// Note that all string properties should be treated as potentially non-initialized (== null) by
    /// the consumer of the class instance (because the consumer cannot be sure that the sender has set the values).
    /// </summary>
    public class SetupPostViewModel
    {
        public string ServerUrl { get; set; }
        /// <summary>
        /// Existing note says "Default" or "Custom", but any string or null can arrive from the
        /// post.
        /// </summary>
        public string DataFolderOption { get; set; } // Either "Default" or "Custom"
        /// <summary>
        /// Only meaningful when DataFolderOption selects a custom folder.
        /// </summary>
        public string DataFolder { get; set; }

        public string LogOnAs { get; set; }
        public string ClientUsername { get; set; }

        /// <summary>
        /// It is posibble to pass just useraccount name instead of domain user,
        /// instead of using ClientUsername property.
        /// </summary>
        public string ClientUsernameMtAuth { get; set; }
        /// <summary>
        /// Selects the ClientUsernameMtAuth account over ClientUsername when set.
        /// </summary>
        public bool LogOnAsFollowingMtAuth { get; set; }
        public string ClientPassword { get; set; }

        /// <summary>
        /// False leaves the stored client password as it is, even if ClientPassword holds a value.
        /// </summary>
        public bool UpdateClientPassword { get; set; }

        /// <summary>
        ///  Used to define whether password passed in this model (if any)
        ///  should be updated to database as the preferred password to be used in different operations
        ///  with Mta. If true then password is updated.
        /// </summary>
        public bool UpdatePassword { get; set; } 
    }
}
