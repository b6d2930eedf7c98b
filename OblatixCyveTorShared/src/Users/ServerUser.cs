namespace Oblatix.CyveTor.Shared.Users
{
    /// <summary>
    /// A user as the server stores it in users.json. A user of the server's own sign-in has
    /// UserType "CyveTor" and the lower-case username as UserKey.
    /// </summary>
    public class ServerUser
    {
        public int UserId { get; set; }
        public string UserType { get; set; }
        public string UserKey { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// Set while the user is locked; a locked user cannot sign in.
        /// </summary>
        public string? LockSecret { get; set; }
        /// <summary>
        /// The access token that a tracker set up for this user uses.
        /// </summary>
        public string? Token { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// An ASP.NET Core Identity password hash.
        /// </summary>
        public string? PasswordHash { get; set; }
        public bool IsAdministrator { get; set; }
    }
}
