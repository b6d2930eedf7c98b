namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoringCase(this string? value, string? other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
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
