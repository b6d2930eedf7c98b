using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared
{
    public static class HashHelper
    {
        /// <summary>
        /// The SHA-256 hash of the UTF-8 text, in Base64.
        /// </summary>
        public static string GetHashAsBase64String(string value)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}
