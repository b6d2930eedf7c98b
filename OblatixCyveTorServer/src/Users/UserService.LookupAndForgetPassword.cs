/*
 * Finds server users by type and key, records forgotten-password requests and works out which
 * operations each user may perform. Both lookups filter the user database by type and key, and
 * LINQ's SingleOrDefault throws if more than one row matches. The allowed-operations method builds
 * one builder from the license state, the authentication type and the current user id, then
 * applies it to every user.
 */
using Autofac.Features.Indexed;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Desktop.Data.Grpc.Nhibernate.Data.Users;
using Oblatix.CyveTor.Shared.Licensing;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        private async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsForUsersAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken)
        {
            // The license check runs once, so all users are judged against the same count.
            bool isUserCountBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
            var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
            var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isUserCountBelowLicenseLimit));
            // Keyed by UserId, so ToDictionary throws if two users share an id.
            return users.ToDictionary(a => a.UserId, usersOperationBuilder.Get);
        }

        public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.GetAsync");
            var query = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
            ServerUser[]? users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
            return users.SingleOrDefault();
        }

        public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.ForgetPasswordAsync");
            // Both the reset secret and its date are needed before anything is read or saved.
            if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) || !cyveTorUser.PasswordResetDate.HasValue)
            {
                throw new ArgumentException("ForgetPassword arguments are missing.");
            }
            var query = UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey);
            ServerUser[] users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
            ServerUser? user = users.SingleOrDefault();
            // Returns null, not an exception, when no user matches or the stored user already has
            // a lock secret.
            if (user == null || !string.IsNullOrEmpty(user.LockSecret))
            {
                return null;
            }
            // Only a hash of the reset secret is passed on, and the user returned by
            // ForgetPassword is the one saved.
            var userWithNewSecretRequest = user.ForgetPassword(cyveTorUser.PasswordResetSecret.HashAsUserSecretFormat(), cyveTorUser.PasswordResetDate.Value);
            return await _userDatabase.SaveAsync(userWithNewSecretRequest, cancellationToken).ConfigureAwait(false);
        }
    }
}
