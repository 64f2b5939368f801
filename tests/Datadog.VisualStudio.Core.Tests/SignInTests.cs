/*
 * Tests the authentication client's token flow against the API server fixture: exchanging an
 * authorization code for bearer and refresh tokens, refreshing the access token, and revoking
 * both. Each test gets its client from a factory with its own empty in-memory credential store.
 */
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(ApiServerCollection.Name)]
public class SignInTests(ApiServerFixture server)
{
    private IAuthenticationClient CreateClient() => server.CreateFactory(new MemoryCredentialStore()).CreateAuthenticationClient(server.Address);

    [Fact]
    public async Task ExchangesTheSignInCodeForTokensThatReadTheCurrentUser()
    {
        using var client = CreateClient();
        // AuthorizeAsync completes authorization at the address the client builds for org-1 and
        // returns the code.
        var code = await server.AuthorizeAsync(client.GetAuthorizationAddress(server.Address, "org-1"));

        var token = await client.GetAccessTokenAsync(server.Address, code);
        var user = await client.GetUserAsync(token.Token);

        Assert.Equal("Bearer", token.TokenType);
        Assert.False(string.IsNullOrEmpty(token.RefreshToken));
        Assert.Equal("dev@example.com", user.Attributes.Email);
    }

    [Fact]
    public async Task RefreshGivesANewAccessToken()
    {
        using var client = CreateClient();
        var token = await server.SignInAsync(client, samlOrganizationId: "org-1");

        var refreshed = await client.RefreshAccessTokenAsync(token.RefreshToken);

        // The refreshed token must differ from the first one and must still read the same user.
        Assert.NotEqual(token.Token, refreshed.Token);
        Assert.Equal("user-1", (await client.GetUserAsync(refreshed.Token)).Id);
    }

    [Fact]
    public async Task RevokedTokensNoLongerWork()
    {
        using var client = CreateClient();
        var token = await server.SignInAsync(client);

        await client.RevokeAccessTokenAsync(token.Token);
        await client.RevokeRefreshTokenAsync(token.RefreshToken);

        // ThrowsAnyAsync accepts HttpRequestException or any subclass, because after revocation
        // both the access token and the refresh token are refused.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.GetUserAsync(token.Token));
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => client.RefreshAccessTokenAsync(token.RefreshToken));
    }
}
