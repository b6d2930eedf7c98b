namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// A user's attendance on a day; sent as its number.
/// </summary>
public enum AttendanceStatus
{
    Active,
    Absent,
    Unknown
}
