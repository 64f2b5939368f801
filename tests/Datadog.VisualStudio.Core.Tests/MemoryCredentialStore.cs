/*
 * Holds tokens in a dictionary for the life of the instance, keeping access and refresh tokens for
 * the same key apart by an access- or refresh- prefix.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>In place of the Windows credential store.</summary>
public class MemoryCredentialStore : ICredentialStore
{
    private readonly Dictionary<string, string> entries = [];

    public bool SaveAccessToken(string key, string accessToken) => Save("access-" + key, accessToken);

    public bool SaveRefreshToken(string key, string refreshToken) => Save("refresh-" + key, refreshToken);

    public bool DeleteAccessToken(string key) => entries.Remove("access-" + key);

    public bool DeleteRefreshToken(string key) => entries.Remove("refresh-" + key);

    public bool GetAccessToken(string key, out ICredential credential) => TryGet("access-" + key, out credential);

    public bool GetRefreshToken(string key, out ICredential credential) => TryGet("refresh-" + key, out credential);

    private bool Save(string key, string value)
    {
        // Overwrites any token saved under the key and so reports success every time.
        entries[key] = value;
        return true;
    }

    private bool TryGet(string key, out ICredential credential)
    {
        // A hit is wrapped in a new Credential with the token as Password; a miss gives null and
        // false.
        credential = entries.TryGetValue(key, out var value) ? new Credential { Password = value } : null;
        return credential != null;
    }
}
