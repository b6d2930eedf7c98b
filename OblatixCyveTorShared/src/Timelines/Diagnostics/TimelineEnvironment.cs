namespace Oblatix.CyveTor.Shared.Timelines.Diagnostics
{
    /// <summary>
    /// The computer a timeline was recorded on; nothing reads its members yet.
    /// </summary>
    public class TimelineEnvironment
    {
    }
}
