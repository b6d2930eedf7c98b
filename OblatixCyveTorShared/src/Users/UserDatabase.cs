/*
 * Serves user records from a JSON file that is read on the first query, where a null read counts
 * as no users, and then cached sorted by user id; later edits to the file are not seen, and every
 * query filters the cache through its Matches.
 */
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// The users kept in users.json, read on first use.
    /// </summary>
    public class UserDatabase : IUserDatabase
    {
        private readonly Lazy<ServerUser[]> _users;

        public UserDatabase(string filePath)
        {
            _users = new Lazy<ServerUser[]>(() => (JsonFile.Read<ServerUser[]>(filePath) ?? []).OrderBy(a => a.UserId).ToArray());
        }

        public Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
        {
            return Task.FromResult(_users.Value.Where(query.Matches).ToArray());
        }
    }
}
