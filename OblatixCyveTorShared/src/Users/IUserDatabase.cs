namespace Oblatix.CyveTor.Shared.Users
{
    public interface IUserDatabase
    {
        /// <summary>
        /// The users that match the query, by user id.
        /// </summary>
        Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);
    }
}
