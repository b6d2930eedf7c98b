/*
 * Holds an optional required-presence window as time-of-day bounds and exposes each bound in
 * seconds, null when that bound is unset.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public record RequiredPresence(TimeOnlySeconds? From, TimeOnlySeconds? To)
{
    public int? FromTotalSeconds => (int?)From?.ToTimeSpanSeconds();
    public int? ToTotalSeconds => (int?)To?.ToTimeSpanSeconds();
}
