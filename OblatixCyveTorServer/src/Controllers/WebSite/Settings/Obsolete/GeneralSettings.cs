/*
 * Holds two nullable flags for edit and exit, where null leaves a flag unset.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete
{
    public class GeneralSettings
    {
        public bool? AllowEdit { get; set; }
        public bool? AllowExit { get; set; }
    }
}
