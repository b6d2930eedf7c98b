namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>
    /// A duration in whole minutes.
    /// </summary>
    public readonly record struct TimeSpanMinutes(long Minutes);
}
