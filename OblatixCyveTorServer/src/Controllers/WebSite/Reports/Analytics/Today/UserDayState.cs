/*
 * Four states a user's day can take: active, away, leave or absent.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Today;

public enum UserDayState
{
    Active,
    Away,
    Leave,
    Absent
}
