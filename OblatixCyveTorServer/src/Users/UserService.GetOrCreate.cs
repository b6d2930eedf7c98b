/*
 * Looks up the stored user record for a source's user type and key, creating it when missing and
 * syncing its username when present. Calls for the same type and key wait on a keyed lock, so the
 * read-then-save sequence never overlaps for one user. A new user is saved archived once the count
 * of non-archived users has reached the license limit. The batch method processes sources one at a
 * time and returns records in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Licensing;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    private readonly ILicenseReader _licenseReader = licenseReader;
    private readonly IUserDatabase _userDatabase = userDatabase;
    /// <summary>
    /// Keyed by the formatted type-and-key string, so different users do not block each other.
    /// </summary>
    private readonly ObjectLock<string> _getOrCreateUserLock = new();

    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUserAsync");

        using (await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false))
        {
            var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);
            // Throws if more than one record matches the type and key.
            var serverUser = serverUsers.SingleOrDefault();
            if (serverUser is null)
            {
                // A CyveTorUser source is never created here; its record must already exist.
                if (userSource.GetType() == typeof(CyveTorUser))
                    throw new UserNotFoundException();

                using var _2 = Profiler.Task("CreateUser");
                // Details may be null; the name then becomes empty and the email null.
                var userDetails = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
                serverUser = ServerUser.CreateNew(
                    userSource.UserType,
                    userSource.UserKey,
                    userSource.Username ?? "",
                    userDetails?.Name ?? "",
                    userDetails?.Email);

                // With a limit of 5 and 5 non-archived users, 5 < 5 is false, so the new user is
                // archived.
                var shouldArchive = !await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
                if (shouldArchive)
                    serverUser = serverUser.Archive();
                serverUser = await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
                // False marks a newly created record.
                return new(serverUser, false);
            }
            else
            {
                // A null source username is compared and stored as an empty string.
                if (serverUser.Username != (userSource.Username ?? ""))
                    serverUser = await _userDatabase.SaveAsync(serverUser.Update(username: userSource.Username ?? "", name: serverUser.Name, serverUser.UserKey, null), cancellationToken).ConfigureAwait(false);
                // True marks an existing record.
                return new(serverUser, true);
            }
        }
    }

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetOrCreateUsersAsync");

        List<ServerUser> serverUsers = [];
        foreach (var userSource in userSources)
        {
            // Awaited in sequence, so each source takes and releases its own lock before the next.
            var result = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
            serverUsers.Add(result.ServerUser);
        }
        return [.. serverUsers];
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
    {
        var license = _licenseReader.Read();
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
        var userCount = users.Length;

        // Without a license the limit is 1: the first user stays active, and later ones are
        // archived.
        var userCountLimit = license?.Limits.UserCountLimit ?? 1;
        var isUserCountBelowLicenseLimit = userCount < userCountLimit;
        return isUserCountBelowLicenseLimit;
    }
}
