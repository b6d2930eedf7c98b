/*
 * Writes plain lines to standard output and error lines, in red, to standard error.
 */
namespace Oblatix.CyveTor.Shared.Serviceability
{
    public static class ConsoleHelper
    {
        public static void OutputLine(string text)
        {
            Console.WriteLine(text);
        }

        public static void WriteError(string text)
        {
            // The previous color is saved so that later output is not left red.
            var color = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.Error.WriteLine(text);
            Console.ForegroundColor = color;
        }
    }
}
