/*
 * Deletes users along with what refers to them, and creates or refreshes stored users from
 * incoming authenticated user data. DeleteAsync saves the user's deleted form, then
 * RemoveAllUserReferencesAsync cleans up groups, group assignments, timelines and custom work-time
 * settings in that order. Each cleanup step loads every record of its kind and acts only on
 * entries tied to the user id. CreateOrUpdateUserAsync finds the stored user by active id, owner
 * id or source username, or builds a new record with a fresh id. It then syncs groups when the
 * list changed, copies source fields, saves, and for OpenIdConnect users also synchronizes group
 * assignments.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Autofac.Factories;
using Oblatix.CyveTor.Server.Autofac.Singletons;
using Oblatix.CyveTor.Server.Authorization;
using Oblatix.CyveTor.Server.Helpers;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Licensing;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Workgroups;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService(
    ILicenseReader licenseReader,
    IUserDatabase userDatabase,
    IGroupDatabase groupDatabase,
    ITimelineService timelineService,
    ICyveTorGroupSynchronizer cyveTorGroupSynchronizer,
    IGroupAssignmentService groupAssignmentService,
    IGlobalAppSettings globalAppSettings)
    : IUserService
{
    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        // The profiler scope lasts until the method returns, so its timing includes the reference
        // cleanup.
        using var _ = Profiler.Task("UserService.Delete");

        var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
        // SingleOrDefault throws if the id query returns more than one user, and yields null when
        // it returns none.
        var user = users.SingleOrDefault();
        // A missing user or one already marked deleted returns without changes, so repeating a
        // delete does not run the cleanup again.
        if (user is not { Deleted: false })
            return;

        // The record returned by SaveAsync replaces the local one, so the cleanup works with the
        // stored deleted user.
        user = await userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);

        // The user is saved as deleted before any references are removed; if a cleanup step
        // throws, the user stays deleted and some references remain.
        await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.RemoveAllUserReferences");

        // The steps run one after another, and an exception in one skips all the steps after it.
        await RemoveUserFromGroupsAsync(user, cancellationToken).ConfigureAwait(false);
        await RemoveGroupAssignmentForUserAsync(user, cancellationToken).ConfigureAwait(false);
        await RemoveUserFromTimelinesAsync(user.Id, cancellationToken).ConfigureAwait(false);
        await RemoveUserFromSettingsAsync(user.Id, cancellationToken).ConfigureAwait(false);
    }

    private async Task RemoveUserFromSettingsAsync(int userId, CancellationToken cancellationToken)
    {
        var settingsSnapshot = globalAppSettings.GetSnapshot();
        // The general updater is used only when the authentication type is exactly "OpenIdConnect"
        // and multitenancy is enabled; otherwise the global-scope updater is used. Both are
        // acquired with CancellationToken.None, so cancellation is ignored while acquiring, and
        // the updater is disposed when the method ends.
        using var globalAppSettingsUpdater = settingsSnapshot.AuthenticationType() == "OpenIdConnect" && settingsSnapshot.MultitenancyEnabled()
            ? await globalAppSettings.GetUpdaterAsync(CancellationToken.None)
            : await globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

        var customWorkTimes = globalAppSettingsUpdater.GetWorkTimeCustomWorkTime();

        // ToArray collects the matching entries before RemoveRange changes the list, so the list
        // is not changed while a query over it is still being enumerated.
        var usedCustomWorkTimes = customWorkTimes.Where(x => x.UserId == userId).ToArray();
        // A commit happens only when at least one entry was removed; otherwise the updater is
        // disposed without writing.
        if (usedCustomWorkTimes.Any())
        {
            customWorkTimes.RemoveRange(usedCustomWorkTimes);
            globalAppSettingsUpdater.SetWorkTimeCustomWorkTime(customWorkTimes);

            await globalAppSettingsUpdater.CommitAsync(cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private async Task RemoveUserFromTimelinesAsync(int userId, CancellationToken cancellationToken)
    {
        var timelines = await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        var timelinesWithUser = timelines.Where(x => x.UserId == userId);
        foreach (var timeline in timelinesWithUser)
        {
            // Each timeline owned by the user is deleted one at a time, with the reason
            // "DeleteUser" and no environment.
            await timelineService.DeleteTimelineAsync(
                    timelineKey: timeline.TimelineKey,
                    disabledReason: "DeleteUser",
                    environment: null,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private async Task RemoveUserFromGroupsAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var groups = await groupDatabase.GetAsync(cancellationToken).ConfigureAwait(false);
        // Select is lazy, so RemoveUserFromGroup runs for each group only when the loop reaches
        // it, and every changed group is saved separately.
        var changedGroups = groups.Where(g => g.Membership.Contains(user.Id)).Select(g => g.RemoveUserFromGroup(user));

        foreach (var group in changedGroups)
            await groupDatabase.SaveAsync(group, cancellationToken).ConfigureAwait(false);
    }

    private async Task RemoveGroupAssignmentForUserAsync(ServerUser user, CancellationToken cancellationToken)
    {
        var groupAssignments = await groupAssignmentService.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // DataValue holds the user id as text. It is compared case-insensitively to the decimal
        // form of the id, so user 42 matches "42".
        var groupAssignmentsForUser = groupAssignments
            .Where(x => x.DataType == WorkgroupAssignmentDataType.User
                        && x.DataValue.Equals(
                            user.Id.ToString(),
                            StringComparison.OrdinalIgnoreCase));

        foreach (var groupAssignment in groupAssignmentsForUser)
        {
            // The delete is keyed by group id, type and value rather than by the assignment
            // object.
            await groupAssignmentService.DeleteAsync(
                    groupId: groupAssignment.CyveTorGroupId,
                    type: WorkgroupAssignmentDataType.User,
                    value: user.Id.ToString(),
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);
        }
    }

    public async Task<ServerUser> CreateOrUpdateUserAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
    {
        var existingUser = await GetUserAsync(cyveTorUser, cancellationToken).ConfigureAwait(false);
        if (existingUser == null)
        {
            // HasImports is set only when a user is created, from whether imported files exist for
            // that username and organization.
            var hasImports = await timelineService.HasImportedFilesAsync(
                dataSource: null,
                fileExtension: null,
                fileUsageType: null,
                organization: cyveTorUser.Organization,
                user: cyveTorUser.Username,
                workGroup: null,
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            existingUser = new ServerUser
            {
                Id = await userDatabase.FindAvailableIdAsync(cancellationToken).ConfigureAwait(false),
                FirstSeen = DateTime.UtcNow,
                SourceUsername = cyveTorUser.Username,
                UserSource = cyveTorUser.AuthenticationType,
                SourceEmail = cyveTorUser.Email,
                SourceFirstName = cyveTorUser.UserFirstName,
                SourceLastName = cyveTorUser.UserLastName,
                SourceGroups = [],
                SourceFullName = cyveTorUser.UserFullName,
                SourceOrganization = cyveTorUser.Organization,
                HasImports = hasImports,
            };
        }

        // Group sync runs only when the incoming group list differs in content or order from the
        // stored one; a new user starts with none, so its groups are synchronized.
        if (!existingUser.SourceGroups.SequenceEqual(cyveTorUser.Groups))
        {
            await cyveTorGroupSynchronizer.SyncAsync(existingUser.Id, cyveTorUser.Groups, cancellationToken).ConfigureAwait(false);
            existingUser.SourceGroups = cyveTorUser.Groups;
        }

        if (cyveTorUser.HasSourceData)
        {
            // Update the UserSource only if the source data is set. This can happen if the server restarts and the
            // user was not reauthenticated, we don't want to overwrite the user with empty data in such case.
            existingUser.UserSource = cyveTorUser.AuthenticationType;
            existingUser.SourceEmail = cyveTorUser.Email;
            existingUser.SourceFirstName = cyveTorUser.UserFirstName;
            existingUser.SourceLastName = cyveTorUser.UserLastName;
            // When NullIfEmpty() returns null, the full name and organization become null, while
            // the groups keep their stored value.
            existingUser.SourceFullName = cyveTorUser.NullIfEmpty()?.UserFullName;
            existingUser.SourceGroups = cyveTorUser.NullIfEmpty()?.Groups ?? existingUser.SourceGroups;
            existingUser.SourceOrganization = cyveTorUser.NullIfEmpty()?.Organization;
        }

        // The saved record returned here is the one used for the assignment sync and returned to
        // the caller.
        var changedUser = await userDatabase.SaveAsync(existingUser, cancellationToken).ConfigureAwait(false);

        // This check ignores case, unlike the exact string checks elsewhere in this class.
        // Assignments are synchronized only when source data is present.
        if (string.Equals(cyveTorUser.AuthenticationType, "OpenIdConnect", StringComparison.OrdinalIgnoreCase)
            && cyveTorUser.HasSourceData)
        {
            await groupAssignmentService.SynchronizeGroupAssignmentsAsync(changedUser.Id, cyveTorUser.Groups, cancellationToken).ConfigureAwait(false);
        }

        return changedUser;
    }

    private async Task<ServerUser?> GetUserAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
    {
        var query = UserDatabaseQuery.All.Existing();

        if (cyveTorUser.ActiveUserId != null)
        {
            // The query excludes deleted users. int.Parse throws if ActiveUserId is not numeric.
            // When no user matches, the lookup falls through to the checks below.
            var user = await userDatabase.GetAsync(query.WithUserIds(int.Parse(cyveTorUser.ActiveUserId)), cancellationToken).ConfigureAwait(false);
            if (user.FirstOrDefault() != null)
                return user.FirstOrDefault();
        }

        // OpenIdConnect and Azure AD users are matched only by owner id, with no fallback to the
        // username.
        if (cyveTorUser.AuthenticationType is AuthenticationTypes.OpenIdConnectAuthType or AuthenticationTypes.AzureAdAuthType)
        {
            var dataReader = await userDatabase.GetAsync(query.WithOwnerIds(cyveTorUser.OwnerId), cancellationToken).ConfigureAwait(false);
            return dataReader.FirstOrDefault();
        }

        // Other authentication types match by source username, and the first match is taken if
        // several users share it.
        var userReader = await userDatabase.GetAsync(query.WithSourceUsernames(cyveTorUser.Username), cancellationToken).ConfigureAwait(false);
        return userReader.FirstOrDefault();
    }
}
