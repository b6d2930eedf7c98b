/*
 * Resets a user's password after checking a reset secret, and renames Windows users whose
 * usernames collide ignoring case so that one of them keeps the name. The reset path loads one
 * user by type and key, compares the hashed stored reset secret with the supplied one, then hashes
 * the new password, token and cookie and saves the user. The rename path groups users by name,
 * picks one to stay active, and saves suffixed names for the others.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
  public partial class UserService : IUserService
  {
    public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
    {
      using var profilerScope = Profiler.Task();

      // All four values must be non-empty, or an ArgumentException is thrown instead of returning
      // null.
      if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) ||
          string.IsNullOrEmpty(cyveTorUser.Password) ||
          string.IsNullOrEmpty(cyveTorUser.Token) ||
          string.IsNullOrEmpty(cyveTorUser.CookieSecret))
      {
        throw new ArgumentException("ResetPassword arguments are missing.");
      }

      // SingleOrDefault throws if more than one user matches the type and key.
      var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false))
        .SingleOrDefault();

      // Returns null if no user matches, the stored reset secret is null, or its hash differs from
      // the supplied value.
      if (user?.PasswordResetSecret == null || UserSecrets.HashResetSecret(user.PasswordResetSecret) != cyveTorUser.PasswordResetSecret)
      {
        return null;
      }

      var hashedPassword = _passwordHasher.HashPassword(cyveTorUser.Password!);
      var token = UserSecrets.Hash(cyveTorUser.Token);
      var cookie = UserSecrets.Hash(cyveTorUser.CookieSecret);
      var userToSave = user.ResetPassword(hashedPassword, token, cookie);

      return await _userDatabase.SaveAsync(userToSave, cancellationToken).ConfigureAwait(false);
    }

    public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
    {
      using var profilerScope = Profiler.Task();

      var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
      // Only users of type "Windows" are grouped, and groups with a single member are dropped.
      var duplicatesWithDifferentUserTypes = allUsers
        .Where(a => a.UserType == "Windows")
        .GroupBy(a => a.Username, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(a => a.Key, a => a.ToArray())
        .Where(a => a.Value.Length > 1);

      foreach (var (sharedUsername, users) in duplicatesWithDifferentUserTypes)
      {
        var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
          ? _windowsUserFinder.Find(sharedUsername)
          : null;

        // The user whose key equals the found Windows account's Sid keeps the name; otherwise the
        // first user in the group keeps it.
        var activeUser = windowsUser == null ? users[0] : users.SingleOrDefault(a => a.UserKey == windowsUser.Sid) ?? users[0];

        var foundDuplicates = 0;
        foreach (var userToRename in users.Where(a => a != activeUser))
        {
          // Example: three users named "bob" leave one as "bob" and rename the others to "bob_old"
          // and "bob_old1".
          var newUsername = $"{userToRename.Username}_old{(foundDuplicates == 0 ? "" : foundDuplicates.ToString())}";

          await _userDatabase.SaveAsync(userToRename.Update(newUsername, userToRename.DisplayName, userToRename.UserKey, null), cancellationToken).ConfigureAwait(false);

          ApplicationLog.WriteInfo($"User with id {userToRename.UserId} renamed from {userToRename.Username} to {newUsername}.");
          foundDuplicates++;
        }
      }
    }
  }
}
