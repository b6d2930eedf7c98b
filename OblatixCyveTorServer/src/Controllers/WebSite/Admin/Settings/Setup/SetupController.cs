/*
 * Serves the setup page's ui-api/setup endpoints, all of which require sign-in and the
 * SecurityAdministration operation. Get returns the stored deployment content. CheckUser tests a
 * client account against CyveTor users or Windows credentials, depending on the configured
 * authentication type. Post downloads the deployment content as an indented JSON file with the
 * server URL filled in. CheckWindowsUser is the Windows branch of CheckUser and logs and swallows
 * its own failures.
 */
using System.DirectoryServices.AccountManagement;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using Autofac;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    GlobalAppSettings globalAppSettings,
    IUserDatabase userDatabase,
    ILogger<SetupController> logger)
    : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings = globalAppSettings;
    private readonly IUserDatabase _userDatabase = userDatabase;
    private readonly ILogger<SetupController> _logger = logger;

    [HttpGet]
    [Route("")]
    [Authorize]
    public DeploymentFileDto? Get()
    {
        // [Authorize] only requires a signed-in user; each action makes the operation check in its
        // body.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.SecurityAdministration);
        return _globalAppSettings.GetSnapshot().GetDeploymentContent();
    }

    /// <summary>
    /// Answers Ok, Invalid or Locked; every failure, thrown or not, ends as Invalid rather than as
    /// an error status.
    /// </summary>
    [HttpPost]
    [Route("checkUser")]
    [Authorize]
    public async Task<object> CheckUser(string clientUsername, string? clientPassword, bool updateClientPassword,
        CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.SecurityAdministration);
        try
        {
            if (string.IsNullOrEmpty(clientUsername)) return ClientValidStatus.Invalid;
            var globalSettings = _globalAppSettings.GetSnapshot();
            // With CyveTor authentication only the lower-cased username is looked up; the password
            // is not checked.
            if (globalSettings.AuthenticationType() == "CyveTor")
            {
                var serverUser = await _userDatabase.GetAsync(
                    UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", clientUsername.ToLower()),
                    cancellationToken);
                // No user with that key is Invalid; users that exist but all have a LockSecret are
                // Locked.
                if (serverUser.Length == 0) return ClientValidStatus.Invalid;
                // More than one unlocked match makes SingleOrDefault throw, and the catch below
                // returns Invalid.
                var user = serverUser.SingleOrDefault(a => a.LockSecret == null);
                return user == null ? ClientValidStatus.Locked : ClientValidStatus.Ok;
            }

            var clientUserSplit = clientUsername.Split('\\');
            if (clientUserSplit.Length != 2) return ClientValidStatus.Invalid;
            // Without updateClientPassword the password sent is ignored, and the server password
            // saved in the deployment content is checked instead, which may be null.
            if (!updateClientPassword)
            {
                var deploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                var server = deploymentFile?.Server;
                clientPassword = server?.Password;
            }

            return CheckWindowsUser(clientUserSplit[0], clientUserSplit[1], clientPassword) ? ClientValidStatus.Ok : ClientValidStatus.Invalid;
        }
        catch (Exception e)
        {
            // Only the username is logged, never the password.
            _logger.LogError(e, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }

    [HttpPost]
    [Route("")]
    [Authorize]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.SecurityAdministration);
        Response.ContentType = MediaTypes.ApplicationJson;
        // The JSON content type and the attachment header make the browser save the response as
        // CyveTorTrackerSettings.json.
        Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");
        // With no stored content a new empty file is used, and a missing Server section is created
        // so the URL can be set.
        var deploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
        var server = deploymentFile.Server ?? (deploymentFile.Server = new ClientSettingsServerDto());
        if (server.Url == null)
        {
            server.Url = $"{Request.Scheme}://{Request.Host}";
        }

        // _override is set to "forbid" on every download, whatever was stored.
        deploymentFile._override = "forbid";
        // The Newtonsoft settings give camel-case names, omit null values and indent the output.
        return Json(deploymentFile, new Newtonsoft.Json.JsonSerializerSettings
        {
            Formatting = Newtonsoft.Json.Formatting.Indented,
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        });
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string? domainName, string username, string? password)
    {
        // A domain part equal to this machine's name, in any letter case, checks local accounts;
        // any other name is treated as a domain.
        var contextType = domainName.EqualsIgnoringCase(Environment.MachineName)
            ? ContextType.Machine
            : ContextType.Domain;
        try
        {
            // Creating the context or validating can throw, for example when the domain cannot be
            // reached; that is logged and counts as bad credentials.
            using var context = new PrincipalContext(contextType, domainName);
            var validCredentials = context.ValidateCredentials(username, password);
            return validCredentials;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error checking Windows user {user}", username);
            return false;
        }
    }
}

public class SetupPostViewModel
{
    public string? ServerUrl { get; set; }
    public string DataFolderOption { get; set; }
    public string? DataFolder { get; set; }
    public string? LogOnAs { get; set; }
    public string? ClientUsername { get; set; }
    public string? ClientPassword { get; set; }
    public bool UpdateClientPassword { get; set; }
    public bool UpdatePassword { get; set; }
    public bool LogOnAsFollowingMtAuth { get; set; }
    public string? ClientUsernameMtAuth { get; set; }
    public bool SendAsFollowingUser { get; set; }
}
