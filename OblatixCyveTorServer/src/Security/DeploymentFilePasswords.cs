using System.Security.Cryptography;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete.DeploymentFile;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup;
using Microsoft.AspNetCore.DataProtection;

namespace Oblatix.CyveTor.Server.Security
{
    /// <summary>
    /// Stored deployment files keep their passwords protected with ASP.NET Core Data Protection
    /// (keys in the data directory). ResetPassword(true) clears them before settings go to the
    /// browser; ResetPassword(false) unprotects them for use, and a password that no key reads
    /// becomes null.
    /// </summary>
    public static class DeploymentFilePasswords
    {
        private static IDataProtector? _protector;

        /// <summary>
        /// Called by the start with the host's data protection.
        /// </summary>
        public static void Initialize(IDataProtectionProvider dataProtectionProvider)
        {
            _protector = dataProtectionProvider.CreateProtector(typeof(DeploymentFilePasswords).FullName!);
        }

        public static void ResetPassword(this DeploymentFileDto file, bool clear)
        {
            if (file.Server != null)
                file.Server.Password = Reset(file.Server.Password, clear);
        }

        public static void ProtectPasswords(this DeploymentFileDto file)
        {
            if (file.Server != null)
                file.Server.Password = Protect(file.Server.Password);
        }

        public static void ResetPassword(this JsonDeploymentFile file, bool clear)
        {
            if (file.Server != null)
                file.Server.Password = Reset(file.Server.Password, clear);
            if (file.Database != null)
                file.Database.Password = Reset(file.Database.Password, clear);
        }

        public static void ProtectPasswords(this JsonDeploymentFile file)
        {
            if (file.Server != null)
                file.Server.Password = Protect(file.Server.Password);
            if (file.Database != null)
                file.Database.Password = Protect(file.Database.Password);
        }

        private static string? Protect(string? password)
        {
            return string.IsNullOrEmpty(password) ? password : _protector!.Protect(password);
        }

        private static string? Reset(string? password, bool clear)
        {
            if (clear)
                return null;
            if (string.IsNullOrEmpty(password))
                return password;

            try
            {
                return _protector!.Unprotect(password);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
