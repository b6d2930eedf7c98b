using System.Globalization;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The round-trip ISO 8601 form, e.g. 2026-12-15T08:30:00.0000000Z.
        /// </summary>
        public static string FormatIso8601(this DateTime dateTime)
        {
            return dateTime.ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
