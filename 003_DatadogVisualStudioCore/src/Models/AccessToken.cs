/*
 * Deserialized with System.Text.Json. Each JsonPropertyName maps a snake_case field of the token
 * response onto a property.
 */
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// The body of the OAuth token endpoint's answer.
/// </summary>
public class AccessToken
{
    [JsonPropertyName("access_token")]
    public string Token { get; set; }

    [JsonPropertyName("refresh_token")]
    public string RefreshToken { get; set; }

    [JsonPropertyName("token_type")]
    public string TokenType { get; set; }

    /// <summary>
    /// The OAuth 2.0 token response gives the lifetime as a number of seconds.
    /// </summary>
    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonPropertyName("scope")]
    public string Scope { get; set; }
}
