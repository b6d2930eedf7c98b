using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete
{
    /// <summary>
    /// These settings should be immutable. According to new architecture,
    /// settings should not be able to be changed from WebSite.
    /// </summary>
    public class AutomaticVersionCheckSettings
    {
        
        /// <summary>
        /// Nullable so an unset value stays distinct from an explicit false.
        /// </summary>
        public bool? Enabled { get; set; }
    }
}
