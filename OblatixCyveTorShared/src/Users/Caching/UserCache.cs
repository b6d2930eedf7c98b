namespace Oblatix.CyveTor.Shared.Users.Caching
{
    public class UserCache
    {
        private readonly Lazy<ServerUser[]> _users;

        public UserCache(IUserDatabase userDatabase)
        {
            _users = new Lazy<ServerUser[]>(() => userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted, CancellationToken.None).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The users not marked as deleted, by user id.
        /// </summary>
        public ServerUser[] Users => _users.Value;
    }
}
