/*
 * Locks one user by storing a value derived from its lock secret, and runs two cleanup passes over
 * the user database. One pass removes references for users marked deleted. The other clears
 * password-reset data that is more than a day old or has no date. Each method opens a profiler
 * timing scope and disposes it in finally, so timing ends even when a call throws or is cancelled.
 */
using System.Security.Claims;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ErrorHandling;
using Oblatix.CyveTor.Shared.Exceptions;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Templates;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.TimeTracker.Users;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Groups;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Returns null when no stored user matches the caller's type and key; otherwise returns
        /// whatever SaveAsync gives back for the locked user.
        /// </summary>
        public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            IDisposable timing = Profiler.Task("UserService.LockUserAsync", null);

            try
            {

                // The cast throws InvalidCastException for any IUserSource that is not a
                // CyveTorUser, before the argument check runs.
                CyveTorUser mtu = (CyveTorUser)user;

                // A null or empty lock secret is rejected before any database access.
                if (string.IsNullOrEmpty(mtu.LockSecret))
                {
                    throw new ArgumentException("LockUser arguments are missing.");
                }

                ServerUser[] dbUsers = await _userDatabase.GetAsync(
                        UserDatabaseQuery.All.WithUserTypeAndKey(mtu.UserType, mtu.UserKey), 
                        cancellationToken)
                    .ConfigureAwait(false);

                // SingleOrDefault throws InvalidOperationException if more than one record
                // matches, so type and key must identify at most one user.
                ServerUser? dbUser = dbUsers.SingleOrDefault();

                if (dbUser == null)
                {
                    return null;
                }

                // Lock receives the output of SHA256.EncryptString applied to the secret, not the
                // raw secret.
                ServerUser lockedUser = dbUser.Lock(SHA256.EncryptString(mtu.LockSecret));

                return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                timing?.Dispose();
            }
        }

        public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            IDisposable timing = Profiler.Task("UserService.RemoveAllDeletedUserReferences", null);

            try
            {
                // The query is widened with IncludeMarkedAsDeleted so marked users are fetched;
                // the Where below keeps only those with Deleted set.
                ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false);

                foreach (ServerUser deletedUser in users.Where(a => a.Deleted))
                {
                    // Users are processed one after another; an exception stops the loop and
                    // leaves later users untouched.
                    await RemoveAllUserReferencesAsync(deletedUser, cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                timing?.Dispose();
            }
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            IDisposable timing = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync", null);

            try
            {
                ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);

                // The current time is read again for each user. A reset made 30 hours ago gives
                // 1.25 days and is cleared, while exactly 24 hours gives 1.0 and is kept. A secret
                // with no date is always cleared.
                foreach (ServerUser user in users.Where(a => a.PasswordResetSecret != null && (a.PasswordResetDate == null ||
                    _timeProvider.GetUtcDateTimeNow().Subtract(a.PasswordResetDate.Value).TotalDays > 1)))
                {
                    // Each qualifying user is saved separately, so a failure partway through keeps
                    // earlier saves.
                    await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                timing?.Dispose();
            }
        }
    }
}
