namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// The attendanceFilter of the attendance report.
/// </summary>
public enum UserAttendanceFilterMode
{
    All = 0,
    OnlyWithAbsence = 1
}
