/*
 * Serves a password grant and a bearer scheme from one handler. HandleRequestAsync runs for every
 * request. On the token path it checks the form and credentials through FindUserAsync and writes a
 * token that is the user id, protected with a lifetime. On other paths it calls AuthenticateAsync,
 * which reaches HandleAuthenticateAsync; that method unprotects the token, reloads the user and
 * fills the RequestStore. Both paths accept only users that are not deleted and have no
 * LockSecret, and WriteErrorAsync answers token-path errors.
 */
using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace Oblatix.CyveTor.Server.Authentication.OAuth
{
    /// <summary>
    /// POST to the token path with grant_type=password, username and password checks the password
    /// of the CyveTor user and answers an access token; "Authorization: Bearer" with that token
    /// signs in a later request and gives it its user.
    /// </summary>
    public class RopcgAuthenticationHandler : AuthenticationHandler<RopcgAuthenticationOptions>, IAuthenticationRequestHandler
    {
        /// <summary>
        /// The prefix is matched ignoring case, and its length is cut from the header to leave the
        /// token.
        /// </summary>
        private const string BearerPrefix = "Bearer ";

        private readonly ITimeLimitedDataProtector _protector;
        private readonly IUserDatabase _userDatabase;
        private readonly RequestStore _requestStore;

        public RopcgAuthenticationHandler(
            IOptionsMonitor<RopcgAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            IDataProtectionProvider dataProtectionProvider,
            IUserDatabase userDatabase,
            RequestStore requestStore)
            : base(options, logger, encoder)
        {
            // The purpose string is the handler's full type name, so only a protector with that
            // purpose reads these tokens, and the time limit makes Unprotect fail once the
            // lifetime passes.
            _protector = dataProtectionProvider.CreateProtector(typeof(RopcgAuthenticationHandler).FullName!).ToTimeLimitedDataProtector();
            _userDatabase = userDatabase;
            _requestStore = requestStore;
        }

        /// <summary>
        /// Answers the token path; on any other path it signs the request in when it carries a
        /// bearer token, so the request store has the user before the rest of the pipeline runs.
        /// </summary>
        public async Task<bool> HandleRequestAsync()
        {
            if (Request.Path != Options.TokenPath)
            {
                // Returning false lets the rest of the pipeline handle the request.
                await AuthenticateAsync();
                return false;
            }

            // A GET, or a POST without a form body, is answered 400 invalid_request.
            if (!HttpMethods.IsPost(Request.Method) || !Request.HasFormContentType)
                return await WriteErrorAsync("invalid_request");

            var form = await Request.ReadFormAsync(Context.RequestAborted);
            // A missing grant_type also compares unequal, giving unsupported_grant_type.
            if (form["grant_type"] != "password")
                return await WriteErrorAsync("unsupported_grant_type");

            var user = await FindUserAsync(form["username"].ToString(), form["password"].ToString());
            // An unknown user, a locked user, a missing hash and a wrong password all give the
            // same invalid_grant.
            if (user == null)
                return await WriteErrorAsync("invalid_grant");

            // The token holds only the user id in invariant digits, so 42 becomes "42"; expires_in
            // is whole seconds, 3600 for the default hour.
            await Response.WriteAsJsonAsync(new
            {
                access_token = _protector.Protect(user.UserId.ToString(CultureInfo.InvariantCulture), Options.TokenLifetime),
                token_type = "Bearer",
                expires_in = (int)Options.TokenLifetime.TotalSeconds
            });
            // True ends the request here, since the response is complete.
            return true;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string? authorization = Request.Headers.Authorization;
            // Without a bearer header the scheme gives no result, which leaves other schemes free
            // to sign the request in.
            if (authorization == null || !authorization.StartsWith(BearerPrefix, StringComparison.OrdinalIgnoreCase))
                return AuthenticateResult.NoResult();

            string userId;
            try
            {
                // Unprotect throws CryptographicException for a token that was altered, made by
                // another protector, or is past its lifetime.
                userId = _protector.Unprotect(authorization[BearerPrefix.Length..].Trim());
            }
            catch (CryptographicException)
            {
                return AuthenticateResult.Fail("The access token is invalid or expired.");
            }

            // The payload parses back with the invariant culture it was written with. The user is
            // reloaded, so a user deleted or locked after the token was issued is refused.
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserIds(int.Parse(userId, CultureInfo.InvariantCulture)), Context.RequestAborted);
            var user = users.SingleOrDefault(a => a.LockSecret == null);
            if (user == null)
                return AuthenticateResult.Fail("The user of the access token cannot sign in.");

            _requestStore.User = user;

            // The claims carry the id and username, so code reading User sees the same
            // NameIdentifier claim as after a cookie sign-in.
            var identity = new ClaimsIdentity(
                [new Claim(ClaimTypes.NameIdentifier, userId), new Claim(ClaimTypes.Name, user.Username)],
                Scheme.Name);
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name));
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Tells a client answered 401 that a bearer token is expected.
            Response.Headers.WWWAuthenticate = "Bearer";
            return base.HandleChallengeAsync(properties);
        }

        /// <summary>
        /// The not deleted, unlocked CyveTor user whose key is the lower-case username, when the
        /// password matches its hash.
        /// </summary>
        private async Task<ServerUser?> FindUserAsync(string username, string password)
        {
            // An empty username is refused before any database query.
            if (string.IsNullOrEmpty(username))
                return null;

            // The key is the lower-cased username, so sign-in ignores case: "Admin" and "admin"
            // find the same user.
            var users = await _userDatabase.GetAsync(
                UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserTypeAndKey("CyveTor", username.ToLower()),
                Context.RequestAborted);
            var user = users.SingleOrDefault(a => a.LockSecret == null);

            // Any result but Failed, including SuccessRehashNeeded, counts as a match; the stored
            // hash is not updated here.
            return user?.PasswordHash != null
                   && new PasswordHasher<ServerUser>().VerifyHashedPassword(user, user.PasswordHash, password) != PasswordVerificationResult.Failed
                ? user
                : null;
        }

        private async Task<bool> WriteErrorAsync(string error)
        {
            // Every error uses 400 with a body such as {"error":"invalid_grant"}, and returning
            // true ends the request.
            Response.StatusCode = StatusCodes.Status400BadRequest;
            await Response.WriteAsJsonAsync(new { error });
            return true;
        }
    }
}
