/*
 * Builds user filters by copying a record with one more criterion set, and tests each user against
 * every criterion that is set, all of which must hold.
 */
namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// An immutable filter over the users; each With call narrows a copy.
    /// </summary>
    public record UserDatabaseQuery
    {
        public static readonly UserDatabaseQuery All = new UserDatabaseQuery();
        public static readonly UserDatabaseQuery AllNotMarkedAsDeleted = new UserDatabaseQuery { NotDeleted = true };

        private bool NotDeleted { get; init; }
        private (string UserType, string UserKey)? UserTypeAndKey { get; init; }
        private int[]? UserIds { get; init; }

        public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey)
        {
            return this with { UserTypeAndKey = (userType, userKey) };
        }

        public UserDatabaseQuery WithUserIds(params int[] userIds)
        {
            // An empty id list matches no user, unlike the default null, which matches all; a
            // second call replaces the ids instead of narrowing them.
            return this with { UserIds = userIds };
        }

        public bool Matches(ServerUser user)
        {
            // Type and key compare case-sensitively, so both must match exactly.
            return !(NotDeleted && user.Deleted)
                   && (UserTypeAndKey == null || (user.UserType == UserTypeAndKey.Value.UserType && user.UserKey == UserTypeAndKey.Value.UserKey))
                   && (UserIds == null || UserIds.Contains(user.UserId));
        }
    }
}
