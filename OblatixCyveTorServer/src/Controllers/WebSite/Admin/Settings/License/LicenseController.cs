/*
 * Admin HTTP endpoints under ui-api/license that show the stored license, check a candidate name
 * and key, and switch between trial and full license. Get and Check only read: Get goes through
 * the license reader, and Check validates input through the data provider without saving it. Post
 * is the only writer, turning the posted type into a modification result for the license writer.
 * Every action needs an authenticated user and then also the Administer operation on the request's
 * token.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License
{
    [Route("ui-api/license")]
    public class LicenseController : Controller
    {
        private readonly LicenseDataProvider _licenseDataProvider;
        private readonly ILicenseReader _licenseReader;
        private readonly ILicenseWriter _licenseWriter;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        /// <summary>
        /// Resolves the license services from the container at construction, so a missing
        /// registration fails when the controller is created rather than inside an action.
        /// </summary>
        public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
        {
            _licenseDataProvider = serviceProvider.GetRequiredService<LicenseDataProvider>();
            _licenseReader = serviceProvider.GetRequiredService<ILicenseReader>();
            _licenseWriter = serviceProvider.GetRequiredService<ILicenseWriter>();
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        [Authorize]
        [HttpGet]
        public LicenseViewModel? Get()
        {
            // Unlike Post, a caller lacking Administer is not rejected here; it gets an empty
            // (null) body.
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.Administer))
            {
                return null;
            }

            var license = _licenseReader.Read();
            if (license is null)
            {
                return null;
            }

            // With an active license the full key details are returned; otherwise the view falls
            // through to the trial shape.
            if (license.ActiveLicense.HasLicense)
            {
                return new LicenseViewModel
                {
                    LicenseType = "license",
                    LicenseName = license.ActiveLicense.LicensedTo,
                    LicenseKey = license.ActiveLicense.LicenseKey,
                    FreeUpgradeExpirationDate = license.TrialLicense.FreeUpgradeExpirationDate?.ToDateTime(TimeOnly.MinValue),
                    Quantity = license.TrialLicense.Quantity,
                    LicenseKeyHash = license.TrialLicense.LicenseKeyHash
                };
            }

            // Trial view sets only the type and quantity, leaving name, key, date and hash null.
            return new LicenseViewModel
            {
                LicenseType = "trial",
                Quantity = license.TrialLicense.Quantity
            };
        }

        [Authorize]
        [HttpGet]
        [Route("check")]
        public LicenseCheckResult Check(string licenseName, string licenseKey)
        {
            // Without Administer the caller gets the all-null result instead of an exception.
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.Administer))
            {
                return LicenseCheckResult.Null;
            }

            try
            {
                // Surrounding whitespace is trimmed before validation; a null name or key is
                // passed on as null rather than failing here.
                var license = _licenseDataProvider.ReadLicense(licenseName?.Trim(), licenseKey?.Trim());

                if (license is null)
                {
                    return LicenseCheckResult.InvalidLicenseKey;
                }
                if (license.IsExpired)
                {
                    return LicenseCheckResult.Expired;
                }

                // A valid, unexpired license yields a null error message; for example an expiry
                // date of 2030-05-01 comes back as 2030-05-01T00:00.
                return new LicenseCheckResult(null, license.Expires?.ToDateTime(TimeOnly.MinValue), license.Quantity);
            }
            catch (SHA1EncryptionNotSupportedException)
            {
                // This one exception type is mapped to its own error code; any other exception
                // thrown by the read leaves the action unhandled.
                return LicenseCheckResult.SHA1NotSupported;
            }
        }

        [Authorize]
        [HttpPost]
        public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
        {
            // Throws for callers without Administer, so nothing below runs for them.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.Administer);

            // Only the exact strings "trial" and "license" are recognised; matching is
            // case-sensitive and the name and key are not checked for null before use.
            var modificationResult = viewModel.LicenseType switch
            {
                "trial" => LicenseModificationResult.DowngradeToTrialLicense,
                "license" => LicenseModificationResult.UpgradeToActiveLicense(viewModel.LicenseName!, viewModel.LicenseKey!),
                _ => null
            };

            // Any other or missing type ends the request without writing anything.
            if (modificationResult is null)
            {
                return;
            }

            await _licenseWriter.ModifyLicenseAsync(modificationResult, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
