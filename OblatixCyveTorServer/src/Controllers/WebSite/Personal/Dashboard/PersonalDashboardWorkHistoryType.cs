namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard
{
    /// <summary>
    /// How a day of the work history went; Vaccation is a work day without work time.
    /// </summary>
    public enum PersonalDashboardWorkHistoryType
    {
        Ok,
        Overtime,
        Vaccation
    }
}
