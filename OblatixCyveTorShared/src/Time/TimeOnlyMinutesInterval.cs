namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>
    /// From a time of day to a later one; either end may be unknown.
    /// </summary>
    public record TimeOnlyMinutesInterval(TimeOnlyMinutes? Start, TimeOnlyMinutes? End);
}
