namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete;

using DeploymentFile;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Oblatix.CyveTor.Shared.Xml;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;

[Route("ui-api/setup-obsolete")]
public class SetupObsoleteController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;

    public SetupObsoleteController(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        GlobalAppSettings globalAppSettings)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
    }

    [Authorize]
    [HttpGet, Route("")]
    public object Get(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
        
        var jsonDeploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentFile();
        // No deployment file has been saved yet, so there is nothing to load.
        if (jsonDeploymentFile == null)
        {
            return null;
        }

        // Passwords are reset before the settings go back to the browser.
        jsonDeploymentFile.ResetPassword(true);

        var setup = JsonDeploymentFile.CreateCyveTorSettingsFromJson(jsonDeploymentFile);
        return setup;
    }

    [Authorize]
    [HttpPost, Route("checkUser")]
    public bool CheckUser(string clientUsername, string clientPassword, bool updateClientPassword)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

        try
        {
            if (string.IsNullOrEmpty(clientUsername))
                return false;

            var parts = clientUsername.Split('\\');
            if (parts.Length != 2)
                return false;

            // When no new password is given, validate against the password stored in the current
            // deployment file. With no file, or no server section, the password is null.
            if (!updateClientPassword)
            {
                var configuration = _globalAppSettings.GetSnapshot();
                var existingDeploymentFile = configuration.GetDeploymentFile();
                existingDeploymentFile?.ResetPassword(false);
                clientPassword = existingDeploymentFile?.Server?.Password;
            }

            using (var context = new PrincipalContext(ContextType.Domain, parts[0]))
                return context.ValidateCredentials(parts[1], clientPassword);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
            return false;
        }
    }

    [Authorize]
    [HttpPost, Route("")]
    public async Task<object> Post(
        string licenseType,
        string licenseName,
        string licenseKey,
        string serverUrl,
        bool publishTagTimeline,
        bool publishTagTimelineLegacy,
        bool publishComputerUsageTimeline,
        bool publishApplicationsTimeline,
        bool publishDocumentsTimeline,
        bool publishScreenshots,
        string loadTagsFromServerOption,
        string publishInterval,
        bool hideIcon,
        string password,
        bool allowUserSettingsEdit,
        bool allowUserOffTheRecord,
        string dataFolderOption,
        string dataFolder,
        bool checkForNewVersion,
        int awayWhenInactiveFor,
        bool showAwayView,
        bool enableScreenshots,
        bool trackPrivateBrowsing,
        bool trackingScheduleEnabled,
        string[] trackingScheduleWeekdays,
        string trackingScheduleFrom,
        string trackingScheduleTo,
        string applicationTracking,
        string applicationsList,
        string webSiteTracking,
        string webSitesList,
        string logOnAs,
        string clientUsername,
        string clientPassword,
        bool updateClientPassword,
        bool updatePassword)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
        
        var cyveTorSettings = new CyveTorSettings();
        var newDeploymentFile = new JsonDeploymentFile();

        // A custom folder is used only when one is actually typed in. Otherwise Paths stays unset
        // and the client uses its default.
        if (dataFolderOption == "custom" && !string.IsNullOrEmpty(dataFolder))
        {
            newDeploymentFile.Paths = new PathsSettings { DataDir = dataFolder };
        }

        if (hideIcon)
        {
            newDeploymentFile.PrivacyAndNotifications.ShowTrayIcon = false;
        }

        // A password made only of whitespace counts as no password.
        if (!string.IsNullOrEmpty(password?.Trim()))
        {
            newDeploymentFile.Database = new DatabaseSettings
            {
                Password = password.Trim()
            };
        }

        newDeploymentFile.General.AllowEdit = allowUserSettingsEdit;

        if (licenseType == "license")
        {
            // Both the name and the key must be present. They are stored as "name\nkey", for
            // example "Acme\nABC-123". If either is missing, License is left unset.
            if (!string.IsNullOrEmpty(licenseKey?.Trim()) && !string.IsNullOrEmpty(licenseName?.Trim()))
            {
                newDeploymentFile.Licensing.License = licenseName.Trim() + "\n" + licenseKey.Trim();
            }
        }
        else if (licenseType == "trial")
        {
            newDeploymentFile.Licensing.License = "trial";
        }

        // The version check is written to both models. Only the deployment file is saved, and the
        // XML output is rebuilt from it.
        cyveTorSettings.Upgrade = new CyveTorSettingsUpgrade
        {
            Check = checkForNewVersion
        };
        newDeploymentFile.AutomaticVersionCheck.Enabled = checkForNewVersion;

        // Without a server URL, every sync, timeline, interval and log-on option below is dropped.
        if (!string.IsNullOrEmpty(serverUrl?.Trim()))
        {
            var server = new SettingsServer
            {
                Url = serverUrl.Trim()
            };

            var timelines = new List<SettingsServerTimelineDto>();
            if (publishTagTimeline)
                timelines.Add(new SettingsServerTimelineDto { Home = publishTagTimelineLegacy ? null : "server", SchemaName = "CyveTor/Tags" });
            if (publishComputerUsageTimeline)
                timelines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/ComputerUsage" });
            if (publishApplicationsTimeline)
                timelines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Applications" });
            if (publishDocumentsTimeline)
                timelines.Add(new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Documents" });

            server.Timelines = timelines.ToArray();

            server.PublishScreenshots = publishScreenshots;

            // An interval that is not a number leaves SyncInterval at its default instead of
            // failing.
            if (int.TryParse(publishInterval, out var publishIntervalValue))
            {
                server.SyncInterval = publishIntervalValue;
            }

            if (loadTagsFromServerOption != "skip")
            {
                server.ApproveTagsType = SettingsServer.ApprovedTagTypeMapper(loadTagsFromServerOption);
            }

            // With any option other than "custom", no username is written.
            // SaveSetupSettingsJsonAsync then sees an empty username and clears the password.
            if (logOnAs == "custom")
            {
                if (!string.IsNullOrEmpty(clientUsername?.Trim()))
                {
                    server.Username = clientUsername.Trim();
                    server.Password = clientPassword;
                }
            }

            newDeploymentFile.Server = server;
        }

        ParseJsonTackingSchedule(newDeploymentFile, trackingScheduleEnabled, trackingScheduleWeekdays, trackingScheduleFrom, trackingScheduleTo);

        newDeploymentFile.Tracking.TrackPrivateBrowsing = trackPrivateBrowsing;
        newDeploymentFile.Tracking.AwayWhenInactiveFor = awayWhenInactiveFor;
        newDeploymentFile.Screenshots.EnableScreenshots = enableScreenshots;
        // When the tray icon is hidden, the coming-from-away notification is forced off, whatever
        // showAwayView says.
        newDeploymentFile.PrivacyAndNotifications.ComingFromAwayNotification = !hideIcon && showAwayView;
        newDeploymentFile.Tracking.AllowOffTheRecord = allowUserOffTheRecord;
        ParseJsonTrackingLists(newDeploymentFile, applicationTracking, applicationsList, webSiteTracking, webSitesList);

        // CancellationToken.None is passed on purpose, so the request token never stops the save.
        // The XML returned below is built from the file as it was saved, with passwords already
        // protected.
        var deploymentFile = await SaveSetupSettingsJsonAsync(newDeploymentFile, updatePassword, updateClientPassword, CancellationToken.None);
        var text = new MemoryXmlSerializer<CyveTorSettings>().Serialize(JsonDeploymentFile.CreateCyveTorSettingsFromJson(deploymentFile), false, true, true);
        
        Response.ContentType = MediaTypes.ApplicationXml;
        Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorSettings.xml");
        // The UTF-8 encoding's byte order mark goes at the start of the downloaded XML file;
        // GetBytes alone does not write it.
        var encoding = new UTF8Encoding(true);
        var memoryStream = new MemoryStream(encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray());
        return memoryStream;
    }

    /// <summary>
    /// Uloží nastavení z DeploymentFile do globálního nastavení.
    /// </summary>
    /// <param name="newDeploymentFile">Deserializovaná reprezentace nastavení nasazení.</param>
    /// <param name="updatePassword">Určuje, zda má být nově předané heslo k databázi zapsáno.</param>
    /// <param name="cancellationToken">CancellationToken.</param>
    private async Task<JsonDeploymentFile> SaveSetupSettingsJsonAsync(JsonDeploymentFile newDeploymentFile, bool updatePassword, bool updateClientPassword, CancellationToken cancellationToken)
    {
        var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
        var oldDeploymentFile = globalAppSettingsSnapshot.GetDeploymentFile();

        if (oldDeploymentFile != null)
        {
            // ResetPassword(false) runs before the old passwords are copied across, so they are
            // read in the form the code below expects. Get calls ResetPassword(true) instead,
            // before the settings go back to the browser.
            oldDeploymentFile.ResetPassword(false);
        }

        // Without a fresh client password, keep the stored one only when a username is set. An
        // empty username means the client logs on as the current user, so the password is cleared.
        // A reload never sends the stored password back, so copying it here keeps it from being
        // wiped.
        if (!updateClientPassword)
        {
            if (newDeploymentFile.Server != null)
            {
                // Klient pro své připojení používá buď zadané přihlašovací údaje nebo používá aktuálně přihlášeného uživatele
                newDeploymentFile.Server.Password =
                    string.IsNullOrEmpty(newDeploymentFile.Server.Username) ? // chceme používat aktuálně přihlášeného uživatele?
                        null :
                        oldDeploymentFile?.Server?.Password; // použijeme předešlé heslo, protože při reloadu se heslo nevytáhne zpět a bylo by vymazáno
            }
        }

        // Without a fresh database password, the stored one is kept, whether the field came back
        // blank (Get never sends it) or not.
        if (!updatePassword)
        {
            if (newDeploymentFile.Database != null || oldDeploymentFile?.Database != null)
            {
                (newDeploymentFile.Database ??= new DatabaseSettings()).Password = oldDeploymentFile?.Database?.Password;
            }
        }

        // Protect passwords only after the old values have been merged in, so that every password
        // in the saved file goes through ProtectPasswords.
        newDeploymentFile.ProtectPasswords();

        using var globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);

        globalAppSettingsUpdater.SetDeploymentFile(newDeploymentFile);

        await globalAppSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);

        return newDeploymentFile;
    }

    private string[] SplitTrackingList(string text)
    {
        // Blank lines are dropped and each entry is trimmed. A null text gives a null list.
        return text?.SplitIntoLines(StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
    }

    private void ParseJsonTackingSchedule(JsonDeploymentFile setup, bool trackingScheduleEnabled, string[] trackingScheduleWeekdays, string trackingScheduleFrom, string trackingScheduleTo)
    {
        // If no weekdays are sent, no schedule is written, even when the schedule is enabled.
        if (!trackingScheduleEnabled || trackingScheduleWeekdays == null)
            return;

        // Invalid times, or non-numeric weekdays below, throw here, and the whole Post fails.
        // Every selected day gets the same window, formatted as "hh:mm". For example, 8:00 becomes
        // "08:00".
        var trackFrom = TimeSpan.Parse(trackingScheduleFrom);
        var trackTo = TimeSpan.Parse(trackingScheduleTo);

        setup.Tracking.Schedule = new TrackingScheduleDto
        {
            Days = trackingScheduleWeekdays.Select(d => new Day(
                int.Parse(d),
                new[]
                {
                    new TrackingEnabledDto($"{trackFrom:hh\\:mm}", $"{trackTo:hh\\:mm}")
                })).ToArray()
        };
    }

    private void ParseJsonTrackingLists(JsonDeploymentFile setup, string applicationTracking, string applicationsList, string webSiteTracking, string webSitesList)
    {
        // Pokud nejsou vyplněny hodnoty seznamů
        if (applicationTracking == "all" && webSiteTracking == "all")
            return;

        setup.Tracking.TrackingLists = new TrackingListsDto
        {
            IncludeChildProcesses = false
        };


        if (applicationTracking == "only")
        {
            setup.Tracking.TrackingLists.ProcessWhitelist = SplitTrackingList(applicationsList);
        }
        else if (applicationTracking == "except")
        {
            setup.Tracking.TrackingLists.ProcessBlacklist = SplitTrackingList(applicationsList);
        }

        if (webSiteTracking == "only")
        {
            setup.Tracking.TrackingLists.WebsiteWhitelist = SplitTrackingList(webSitesList);
        }
        else if (webSiteTracking == "except")
        {
            setup.Tracking.TrackingLists.WebsiteBlacklist = SplitTrackingList(webSitesList);
        }
    }
}
