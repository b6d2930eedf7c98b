namespace Oblatix.CyveTor.Shared.DataExport
{
    /// <summary>
    /// How exported files write dates and times; the settings carry the device's own number.
    /// </summary>
    public enum ExportDateTimeFormat
    {
    }
}
