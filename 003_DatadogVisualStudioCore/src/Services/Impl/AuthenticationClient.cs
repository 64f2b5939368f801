using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using Datadog.VisualStudio.Core.Models;

using RestSharp;
using RestSharp.Authenticators;

#pragma warning disable SA1300 // Element Name should begin with upper case

namespace Datadog.VisualStudio.Core.Services.Impl
{
    /// <summary>
    /// Represents an authentication client.
    /// </summary>
    public class AuthenticationClient : IAuthenticationClient, IDisposable
    {
        /// <summary>
        /// The content type used for token requests.
        /// </summary>
        private const string ContentType = "application/x-www-form-urlencoded";

        /// <summary>
        /// The code verifier used for the code challenge.
        /// </summary>
        private static readonly string codeVerifier = Guid.NewGuid().ToString();

        /// <summary>
        /// The scopes.
        /// </summary>
        private readonly string scope;

        /// <summary>
        /// The client identifier.
        /// </summary>
        private readonly string clientId;

        /// <summary>
        /// The callback.
        /// </summary>
        private readonly string callback;

        /// <summary>
        /// The REST client.
        /// </summary>
        private readonly RestClient client;

        /// <summary>
        /// The REST client options.
        /// </summary>
        private readonly RestClientOptions options;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationClient"/> class.
        /// </summary>
        /// <param name="address">The authentication address.</param>
        /// <param name="clientId">The authentication client.</param>
        /// <param name="callback">The authentication callback.</param>
        /// <param name="scope">The scopes.</param>
        /// <param name="userAgent">The user agent.</param>
        public AuthenticationClient(string address, string clientId, string callback, string scope, string userAgent)
        {
            this.scope = scope;
            this.clientId = clientId;
            this.callback = callback;
            // With ThrowOnAnyError set, failed requests throw instead of returning an error
            // response. MaxTimeout is in milliseconds, so 30000 is 30 seconds.
            this.options = new RestClientOptions(address)
            {
                MaxTimeout = 30000,
                UserAgent = userAgent,
                ThrowOnAnyError = true,
            };

            this.client = new RestClient(this.options);
        }

        /// <inheritdoc/>
        public async Task<User> GetUserAsync(string token)
        {
            // A separate client carries the bearer token, so the shared client used for token
            // requests never sends it. It is disposed when this method returns.
            using var apiClient = new RestClient(this.options)
            {
                Authenticator = new JwtAuthenticator(token),
            };

            var response = await apiClient
                                .ExecuteAsync<Response<User>>(new RestRequest("/api/v2/current_user"))
                                .ConfigureAwait(false);

            // This returns null when the body or its data envelope is missing.
            return response?.Data?.Data;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.client?.Dispose();
        }

        /// <inheritdoc/>
        public string GetSamlAuthorizationAddress(string address, string samlOrganizationId)
        {
            // The path starts without a host because the login page follows it as a relative next
            // address on the same site.
            var sb = new StringBuilder();
            sb.Append("/oauth2/v1/authorize");
            sb.Append("?client_id=");
            sb.Append(this.clientId);
            sb.Append("&code_challenge_method=S256");
            sb.Append("&code_challenge=");
            sb.Append(GenerateCodeVerifierChallenge());
            sb.Append("&scope=");
            // The scope list is space-separated and appended raw, so spaces must be escaped here.
            // Client id, callback and organisation id are appended as given and must already be
            // valid in a query string.
            sb.Append(this.scope.Replace(" ", "%20"));
            sb.Append("&response_type=code");
            sb.Append("&dd_oid=");
            sb.Append(samlOrganizationId);
            sb.Append("&redirect_uri=");
            sb.Append(this.callback);

            // The inner authorize path is encoded as a whole so that its own '&' separators stay
            // inside the next parameter and do not split the outer query.
            var samlOrganizationUrl = HttpUtility.UrlEncode(sb.ToString());
            return $"{address}/account/login/id/{samlOrganizationId}?next={samlOrganizationUrl}&dd_oid={samlOrganizationId}";
        }

        /// <inheritdoc/>
        public string GetAuthorizationAddress(string address, string organizationId)
        {
            var sb = new StringBuilder();
            sb.Append(address);
            sb.Append("/oauth2/v1/authorize");
            sb.Append("?client_id=");
            sb.Append(this.clientId);
            sb.Append("&code_challenge_method=S256");
            sb.Append("&code_challenge=");
            sb.Append(GenerateCodeVerifierChallenge());
            sb.Append("&scope=");
            sb.Append(this.scope.Replace(" ", "%20"));
            sb.Append("&response_type=code");
            // The organisation id is optional and is left out entirely when it is null or empty.
            if (!string.IsNullOrEmpty(organizationId))
            {
                sb.Append("&dd_oid=");
                sb.Append(organizationId);
            }

            sb.Append("&redirect_uri=");
            sb.Append(this.callback);
            return sb.ToString();
        }

        /// <inheritdoc/>
        public async Task<AccessToken> GetAccessTokenAsync(string site, string code)
        {
            // code exchane must be performed to valid request i.e POST with x-form-www etc.
            // but the client is tied to a specific site and we don't know from the outsie what it is
            // i.e. in the AuthenticationManager the site to authenticate with is passed in the Authentication method
            // so we just hack it up with setting the base url here
            this.client.Options.BaseUrl = new Uri(site);

            // The redirect_uri must match the one placed in the authorize address, and
            // code_verifier must be the value whose hash was sent as the challenge.
            var request = new RestRequest("/oauth2/v1/token", Method.Post)
                          .AddHeader("Content-Type", ContentType)
                          .AddParameter("code", code, ParameterType.GetOrPost)
                          .AddParameter("client_id", this.clientId, ParameterType.GetOrPost)
                          .AddParameter("code_verifier", codeVerifier, ParameterType.GetOrPost)
                          .AddParameter("redirect_uri", this.callback, ParameterType.GetOrPost)
                          .AddParameter("grant_type", "authorization_code", ParameterType.GetOrPost);

            var response = await this.client
                                      .ExecuteAsync<AccessToken>(request)
                                      .ConfigureAwait(false);

            // Data is null when the body cannot be read as an AccessToken.
            return response.Data;
        }

        /// <inheritdoc/>
        public async Task<AccessToken> RefreshAccessTokenAsync(string refreshToken)
        {
            // code exchane must be performed to valid request i.e POST with x-form-www etc.
            var request = new RestRequest("/oauth2/v1/token", Method.Post)
                          .AddHeader("Content-Type", ContentType)
                          .AddParameter("client_id", this.clientId, ParameterType.GetOrPost)
                          .AddParameter("grant_type", "refresh_token", ParameterType.GetOrPost)
                          .AddParameter("refresh_token", refreshToken, ParameterType.GetOrPost);

            // The refresh goes to whatever base address the client holds: the constructor address,
            // or the site last set by GetAccessTokenAsync.
            var response = await this.client
                                      .ExecuteAsync<AccessToken>(request)
                                      .ConfigureAwait(false);

            return response.Data;
        }

        /// <inheritdoc/>
        public Task RevokeAccessTokenAsync(string token)
        {
            return this.RevokeTokenAsync(token, "access_token");
        }

        /// <inheritdoc/>
        public Task RevokeRefreshTokenAsync(string token)
        {
            return this.RevokeTokenAsync(token, "refresh_token");
        }

        /// <summary>
        /// Revokes the specified token.
        /// </summary>
        /// <param name="token">The token to revoke.</param>
        /// <param name="type">The type of the token.</param>
        private async Task RevokeTokenAsync(string token, string type)
        {
            // An empty token is rejected the same way as null.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException(nameof(type));
            }

            var request = new RestRequest("/oauth2/v1/revoke", Method.Post)
                          .AddHeader("Content-Type", ContentType)
                          .AddParameter("client_id", this.clientId, ParameterType.GetOrPost)
                          .AddParameter("token", token, ParameterType.GetOrPost)
                          .AddParameter("token_type_hint", type, ParameterType.GetOrPost);

            // The response is discarded. A failure surfaces only as an exception thrown under
            // ThrowOnAnyError.
            await this.client.ExecuteAsync(request).ConfigureAwait(false);
        }

        private static string GenerateCodeVerifierChallenge()
        {
#pragma warning disable SCS0006 // Weak hashing function.
            using var sha256Hash = SHA256.Create();

            // The verifier is static, so every challenge this process builds hashes the same
            // value, and the token exchange sends that same verifier back. A code obtained with a
            // challenge from one process can only be exchanged by that same process.
            var data = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier));
            // A SHA-256 digest is 32 bytes, so Base64 gives 44 characters ending in one '='.
            // Swapping '+' and '/' for '-' and '_' and dropping the padding leaves the
            // 43-character URL-safe form the S256 method expects.
            return Convert.ToBase64String(data)
                       .Replace('+', '-')
                       .Replace('/', '_')
                       .Replace("=", string.Empty);
#pragma warning restore SCS0006 // Weak hashing function.
        }
    }
}
