/*
 * Writes a license into the global-scope client settings. An Update request first has its frontend
 * settings converted through the license lookup, and the method fails if that conversion yields
 * null. The license is then wrapped in a licensing DTO, set under the Licensing key of the current
 * global settings, and committed through a scoped updater.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.FrontendSettings.Dto;
using Oblatix.CyveTor.Server.FrontendSettings.Responses;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

class LicenseSettingsHandler
{
    readonly GlobalAppSettings globalAppSettings;
    readonly LicenseLookup licenseLookup;

    public LicenseSettingsHandler(GlobalAppSettings globalAppSettings, LicenseLookup licenseLookup)
    {
        this.globalAppSettings = globalAppSettings;
        this.licenseLookup = licenseLookup;
    }

    public async Task UpdateLicenseAsync(LicenseRequest request, CancellationToken cancellationToken = default)
    {
        if (request.Type == ClientSettingsOperationType.Update)
        {
            // Only Update requests run this check; other operation types go straight to the write.
            var filterOptions = licenseLookup.ToSettings(request.FrontendSettings);

            if (filterOptions == null)
            {
                throw new InvalidOperationException("FrontendSettings field in ClientSettingsUpdateLicenseRequest should not be null for Update and Validate operation type");
            }
        }

        var licensing = new ClientSettingsLicensingDto
        {
            License = request.License,
        };

        // The updater is disposed when the method ends, after the commit, so the read, the set and
        // the commit all go through one instance.
        using var updater = await globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);

        var clientSettings = updater.GetClientSettings();
        // The with expression copies the settings record and replaces only Global, rebuilt from
        // its current value with Licensing set to the new DTO.
        updater.SetClientSettings(clientSettings with
        {
            Global = new DynamicSettings(clientSettings.Global)
                .Update(nameof(Oblatix.CyveTor.Server.ClientSettings.ClientSettings.Licensing), licensing)
                .Serialize()
        });

        // Committing is the last step, so an exception or cancellation before it means this call
        // is never reached.
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
