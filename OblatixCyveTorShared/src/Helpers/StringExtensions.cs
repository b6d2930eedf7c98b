using System.Globalization;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoringCase(this string? value, string? other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses a day written yyyy-MM-dd; any other text throws FormatException.
        /// </summary>
        public static Date ToDate(this string text)
        {
            return new Date(DateOnly.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Splits at "\r\n", "\n" and "\r".
        /// </summary>
        public static string[] SplitIntoLines(this string text, StringSplitOptions options)
        {
            return text.Split(["\r\n", "\n", "\r"], options);
        }
    }
}
