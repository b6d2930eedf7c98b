using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// A timeline as timelines/*.json holds it: one user's activities of one schema on one
    /// computer.
    /// </summary>
    public class Timeline
    {
        public string TimelineKey { get; set; }
        public string PublishKey { get; set; }
        public int OwnerId { get; set; }
        public string EnvironmentId { get; set; }
        public TimelineSchema Schema { get; set; }
        public bool Private { get; set; }
        public ActivityReportActivity[] Activities { get; set; } = [];

        public bool IsTimelinePrivate() => Private;
    }

    public record TimelineSchema(TimelineSchemaType Type);

    /// <summary>
    /// The schema's name, such as CyveTor/ComputerUsage, CyveTor/Applications, CyveTor/Documents,
    /// CyveTor/Tags or CyveTor/Locations.
    /// </summary>
    public record TimelineSchemaType(string Name);
}
