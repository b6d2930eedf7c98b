namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    /// <summary>
    /// A licence key signed with SHA-1, which is no longer accepted.
    /// </summary>
    public class SHA1EncryptionNotSupportedException : Exception
    {
        public SHA1EncryptionNotSupportedException(string message) : base(message)
        {
        }
    }
}
