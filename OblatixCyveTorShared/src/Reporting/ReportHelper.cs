namespace Oblatix.CyveTor.Shared.Reporting
{
    public static class ReportHelper
    {
        /// <summary>
        /// The hash that stands for a group key, e.g. in server folder assignments.
        /// </summary>
        public static string CreateKeyHash(string key)
        {
            return HashHelper.GetHashAsBase64String(key);
        }
    }
}
