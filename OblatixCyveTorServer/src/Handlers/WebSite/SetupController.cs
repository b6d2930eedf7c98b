/*
 * Serves the setup endpoints, which read, check and write the deployment content kept in the
 * global app settings. Get returns the stored content after ResetPassword(true). CheckUser tests
 * client credentials: against the user database when the authentication type is "CyveTor", and
 * against a Windows domain otherwise. Post builds a new DeploymentFileDto from the form, commits
 * it to the global settings, and returns the same object as a JSON download. Every action runs the
 * CreateSetup check, except that CheckUser first lets ModifyNotAllowed callers through.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace Oblatix.CyveTor.Server.Handlers.WebSite
{
    [Route("ui-api/setup")]
    public class SetupController : Controller
    {
        private readonly IAuthorizer _authorizer;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IUserDatabase _userDatabase;

        public SetupController(
            IAuthorizer authorizer,
            GlobalAppSettings globalAppSettings,
            IUserDatabase userDatabase
        )
        {
            _authorizer = authorizer;
            _globalAppSettings = globalAppSettings;
            _userDatabase = userDatabase;
        }

        [HttpGet("")]
        [Authorize]
        public async Task<object> Get(CancellationToken cancellationToken)
        {
            await _authorizer.AssertAuthorizationAsync(Operation.CreateSetup, cancellationToken);

            // The ?. below shows the snapshot may hold no deployment content, and that null is
            // returned as it is.
            var data = _globalAppSettings.GetSnapshot().GetDeploymentContent();

            data?.ResetPassword(true);

            return data;
        }

        [HttpPost("checkUser")]
        [Authorize]
        public async Task<object> CheckUser(
            string clientUsername,
            string clientPassword,
            bool updateClientPassword,
            CancellationToken cancellationToken
        )
        {
            // Callers authorized for ModifyNotAllowed get Success at once, with no CreateSetup
            // check and no lookup.
            if (await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, cancellationToken))
            {
                return ClientValidStatus.Success;
            }

            await _authorizer.AssertAuthorizationAsync(Operation.CreateSetup, cancellationToken);

            try
            {
                // A null or empty name is Invalid before any settings, database or domain access.
                if (string.IsNullOrEmpty(clientUsername))
                {
                    return ClientValidStatus.Invalid;
                }

                var globalAppSettings = _globalAppSettings.GetSnapshot();

                // Here the name alone decides the result. It is lowercased and matched among users
                // not marked as deleted, and the password arguments are not used.
                if (globalAppSettings.AuthenticationType() == "CyveTor")
                {
                    var serverUsers = await _userDatabase.GetAsync(
                        UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(
                            "CyveTor",
                            clientUsername.ToLower()
                        ),
                        cancellationToken
                    );

                    if (serverUsers.Length == 0)
                    {
                        return ClientValidStatus.Invalid;
                    }

                    // One match with a null LockSecret gives Success. If every match has a
                    // LockSecret, the result is Locked. Two matches with a null LockSecret make
                    // SingleOrDefault throw, and the catch turns that into Invalid.
                    var serverUser = serverUsers.SingleOrDefault(a => a.LockSecret == null);

                    return serverUser != null ? ClientValidStatus.Success : ClientValidStatus.Locked;
                }

                var parts = clientUsername.Split('\\');

                if (parts.Length != 2)
                {
                    return ClientValidStatus.Invalid;
                }

                // Without a new password, the stored one is checked instead, after
                // ResetPassword(false) has run on that copy. With no stored content or no server
                // section, the password is null.
                if (updateClientPassword == false)
                {
                    var deploymentFile = globalAppSettings.GetDeploymentContent();
                    deploymentFile?.ResetPassword(false);
                    clientPassword = deploymentFile?.Server?.Password;
                }

                using (var pc = new PrincipalContext(ContextType.Domain, parts[0]))
                {
                    return pc.ValidateCredentials(parts[1], clientPassword) == false
                        ? ClientValidStatus.Invalid
                        : ClientValidStatus.Success;
                }
            }
            catch (Exception e)
            {
                // Every failure, including an unreachable domain and the duplicate case above, is
                // logged and answered as Invalid, not as an error.
                ApplicationLog.WriteError(e);
                return ClientValidStatus.Invalid;
            }
        }

        [HttpPost("")]
        [Authorize]
        public async Task<object> Post([FromForm] SetupPostViewModel model)
        {
            // Every call here uses CancellationToken.None, so a dropped connection does not stop
            // the commit halfway.
            await _authorizer.AssertAuthorizationAsync(Operation.CreateSetup, CancellationToken.None);

            // Sections that the form leaves unfilled stay null, and NullValueHandling.Ignore drops
            // them from the JSON.
            var result = new DeploymentFileDto();

            // Paths is set only for the "custom" option with a non-empty folder.
            if (model.DataFolderOption == "custom")
            {
                if (string.IsNullOrEmpty(model.DataFolder) == false)
                {
                    result.Paths = new ClientSettingsPathsDto { DataDir = model.DataFolder };
                }
            }

            // A blank URL leaves Server null, so no username, password or token is written. The
            // URL is stored trimmed.
            if (string.IsNullOrEmpty(model.ServerUrl?.Trim()) == false)
            {
                var server = new ClientSettingsServerDto { Url = model.ServerUrl.Trim() };

                // Here the matching unlocked user's Token is stored instead of a password. No
                // match gives a null token. Two unlocked matches make SingleOrDefault throw out of
                // Post, since this method has no catch.
                if (this._globalAppSettings.GetSnapshot().AuthenticationType() == "CyveTor")
                {
                    if (string.IsNullOrEmpty(model.ClientUsername?.Trim()) == false)
                    {
                        server.Username = model.ClientUsername.Trim();

                        var serverUsers = await _userDatabase.GetAsync(
                            UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey(
                                "CyveTor",
                                model.ClientUsername.Trim().ToLower()
                            ),
                            CancellationToken.None
                        );

                        var serverUser = serverUsers.SingleOrDefault(a => a.LockSecret == null);

                        server.AccessToken = serverUser != null ? serverUser.Token : null;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(model.ClientUsername?.Trim()) == false)
                    {
                        server.Username = model.ClientUsername.Trim();

                        if (string.IsNullOrEmpty(server.Username) == false)
                        {
                            // A new password is taken as submitted. Otherwise the stored one is
                            // carried over after ResetPassword(false), as in CheckUser.
                            if (model.UpdateClientPassword)
                            {
                                server.Password = model.ClientPassword;
                            }
                            else
                            {
                                var deploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                                deploymentFile?.ResetPassword(false);
                                server.Password = deploymentFile?.Server?.Password;
                            }
                        }
                        else
                        {
                            server.Password = null;
                        }
                    }
                }

                result.Server = server;
            }

            // Runs once, before the object is both committed and serialized, so the stored and
            // downloaded copies match.
            result.ProtectPasswords();

            var globalAppSettingsUpdater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

            using (globalAppSettingsUpdater)
            {
                globalAppSettingsUpdater.SetDeploymentContent(result);

                await globalAppSettingsUpdater.CommitAsync(CancellationToken.None);
            }

            Response.ContentType = MediaTypes.ApplicationJson;

            Response.Headers.Add("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");

            // These Newtonsoft settings apply to this response only: indented, camelCase names,
            // and nulls omitted.
            return Json(
                result,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                }
            );
        }
    }
}
