/*
 * Holds a single database password string, null until assigned.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete
{
    public class DatabaseSettings
    {
        public string Password { get; set; }
    }
}
