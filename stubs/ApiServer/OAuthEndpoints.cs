// Part of the web API stand-in (see Program.cs): the OAuth 2 authorization-code sign-in with PKCE (S256).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace ApiServer;

/// <summary>The codes and tokens this server has issued and not yet revoked.</summary>
public sealed class TokenStore
{
    public static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);

    public ConcurrentDictionary<string, (string Challenge, string ClientId, string RedirectUri, string Scope)> Codes { get; } = new();

    public ConcurrentDictionary<string, DateTime> AccessTokens { get; } = new();

    public ConcurrentDictionary<string, string> RefreshTokens { get; } = new();

    public bool IsValidAccessToken(string token) =>
        token != null && AccessTokens.TryGetValue(token, out var expiry) && expiry > DateTime.UtcNow;

    public static string NewSecret() => Base64Url(RandomNumberGenerator.GetBytes(32));

    public static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
}

public static class OAuthEndpoints
{
    public static void Map(WebApplication app, TokenStore tokens, ApiData data)
    {
        // The sign-in page: there is no one to ask here, so it grants at once and sends the browser back to the
        // redirect address with a code bound to the challenge and the data file's organization (dd_oid, dd_org_name).
        app.MapGet("/oauth2/v1/authorize", (HttpRequest request) =>
        {
            var query = request.Query;
            string redirectUri = query["redirect_uri"], challenge = query["code_challenge"];
            if (query["response_type"] != "code" || query["code_challenge_method"] != "S256" ||
                string.IsNullOrEmpty(challenge) || string.IsNullOrEmpty(query["client_id"]) || !Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
            {
                return Results.BadRequest(new { error = "invalid_request" });
            }

            var code = TokenStore.NewSecret();
            tokens.Codes[code] = (challenge, query["client_id"], redirectUri, query["scope"]);
            var separator = redirectUri.Contains('?') ? "&" : "?";
            var org = ApiData.Text(data["org"]?["id"]) ?? string.Empty;
            var orgName = ApiData.Text(data["org"]?["name"]) ?? string.Empty;
            return Results.Redirect($"{redirectUri}{separator}code={Uri.EscapeDataString(code)}&dd_oid={Uri.EscapeDataString(org)}&dd_org_name={Uri.EscapeDataString(orgName)}");
        });

        // SAML sign-in for an organisation: the identity provider is not rebuilt, so it goes on to the authorize
        // address given as "next", on this site.
        app.MapGet("/account/login/id/{org}", (string org, string next) =>
            next?.StartsWith("/oauth2/v1/authorize") == true ? Results.Redirect(next) : Results.BadRequest(new { error = "invalid_request" }));

        app.MapPost("/oauth2/v1/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string scope;
            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    if (!tokens.Codes.TryRemove(form["code"].ToString(), out var grant) || grant.ClientId != form["client_id"] ||
                        grant.RedirectUri != form["redirect_uri"] || grant.Challenge != Challenge(form["code_verifier"]))
                    {
                        return Results.BadRequest(new { error = "invalid_grant" });
                    }

                    scope = grant.Scope;
                    break;
                case "refresh_token":
                    if (!tokens.RefreshTokens.TryRemove(form["refresh_token"].ToString(), out scope))
                    {
                        return Results.BadRequest(new { error = "invalid_grant" });
                    }

                    break;
                default:
                    return Results.BadRequest(new { error = "unsupported_grant_type" });
            }

            var accessToken = TokenStore.NewSecret();
            var refreshToken = TokenStore.NewSecret();
            tokens.AccessTokens[accessToken] = DateTime.UtcNow + TokenStore.AccessTokenLifetime;
            tokens.RefreshTokens[refreshToken] = scope;
            return Results.Json(new
            {
                access_token = accessToken,
                refresh_token = refreshToken,
                token_type = "Bearer",
                expires_in = (int)TokenStore.AccessTokenLifetime.TotalSeconds,
                scope,
            });
        });

        // As in RFC 7009, an unknown token is no error.
        app.MapPost("/oauth2/v1/revoke", async (HttpRequest request) =>
        {
            var token = (await request.ReadFormAsync())["token"].ToString();
            tokens.AccessTokens.TryRemove(token, out _);
            tokens.RefreshTokens.TryRemove(token, out _);
            return Results.Ok();
        });
    }

    private static string Challenge(string verifier) =>
        string.IsNullOrEmpty(verifier) ? null : TokenStore.Base64Url(SHA256.HashData(Encoding.UTF8.GetBytes(verifier)));
}
