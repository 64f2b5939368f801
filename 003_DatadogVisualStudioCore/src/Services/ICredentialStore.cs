/*
 * Saves, deletes and reads access and refresh tokens by key; each call returns a bool, and reads
 * hand back an out credential.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

public interface ICredentialStore
{
    bool SaveAccessToken(string key, string accessToken);

    bool SaveRefreshToken(string key, string refreshToken);

    bool DeleteAccessToken(string key);

    bool DeleteRefreshToken(string key);

    bool GetAccessToken(string key, out ICredential credential);

    bool GetRefreshToken(string key, out ICredential credential);
}
