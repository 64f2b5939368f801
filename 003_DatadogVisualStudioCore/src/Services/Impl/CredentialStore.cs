using System;
using System.Runtime.InteropServices;
using System.Text;

using Datadog.VisualStudio.Core.Credentials;
using Datadog.VisualStudio.Core.Models;

using Microsoft.Extensions.Logging;

#pragma warning disable SA1300 // Element Names must begin with upper case

namespace Datadog.VisualStudio.Core.Services.Impl
{
    using ILogger = Microsoft.Extensions.Logging.ILogger;

    /// <summary>
    /// Represents a credential store.
    /// </summary>
    public class CredentialStore : ICredentialStore
    {
        /// <summary>
        /// Represents the access token credential key.
        /// </summary>
        private const string AccessTokenCredentialKey = "datadog-visual-studio-access-token-";

        /// <summary>
        /// Represents the refresh token credential key.
        /// </summary>
        private const string RefreshTokenCredentialKey = "datadog-visual-studio-refresh-token-";

        /// <summary>
        /// Represents the maximum password length in bytes.
        /// </summary>
        private const int maxPasswordLengthInBytes = 512;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialStore"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public CredentialStore(ILogger logger)
        {
            // The logger must not be null, because every failed read uses it.
            this.logger = logger;
        }

        /// <summary>
        /// Saves the access token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="accessToken">The access token.</param>
        /// <returns><c>true</c> if the access token was successfully saved, <c>false</c> otherwise.</returns>
        public bool SaveAccessToken(string key, string accessToken)
        {
            // The prefix keeps the access and refresh tokens for the same key in separate entries.
            // The user name is stored empty.
            return this.Save(AccessTokenCredentialKey + key, string.Empty, accessToken);
        }

        /// <summary>
        /// Saves the refresh token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="refreshToken">The refresh token.</param>
        /// <returns><c>true</c> if the refresh token was successfully saved, <c>false</c> otherwise.</returns>
        public bool SaveRefreshToken(string key, string refreshToken)
        {
            return this.Save(RefreshTokenCredentialKey + key, string.Empty, refreshToken);
        }

        /// <summary>
        /// Deletes the access token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the access token was successfully deleted, <c>false</c> otherwise.</returns>
        public bool DeleteAccessToken(string key)
        {
            return this.Delete(AccessTokenCredentialKey + key);
        }

        /// <summary>
        /// Deletes the refresh token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the refresh token was successfully deleted, <c>false</c> otherwise.</returns>
        public bool DeleteRefreshToken(string key)
        {
            return this.Delete(RefreshTokenCredentialKey + key);
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="credential">The credential.</param>
        /// <returns><c>true</c> if the access token was successfully retrieved, <c>false</c> otherwise.</returns>
        public bool GetAccessToken(string key, out ICredential credential)
        {
            return this.TryGet(AccessTokenCredentialKey + key, out credential);
        }

        /// <summary>
        /// Gets the refresh token.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="credential">The credential.</param>
        /// <returns><c>true</c> if the refresh token was successfully retrieved, <c>false</c> otherwise.</returns>
        public bool GetRefreshToken(string key, out ICredential credential)
        {
            return this.TryGet(RefreshTokenCredentialKey + key, out credential);
        }

        /// <summary>
        /// Deletes the credential.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the credential was successfully deleted, <c>false</c> otherwise.</returns>
        private bool Delete(string key)
        {
            // The native result is returned unchanged. Nothing is caught or logged here, unlike
            // reads.
            return NativeMethods.CredDelete(new StringBuilder(key), CredentialType.Generic, 0);
        }

        /// <summary>
        /// Attempts to get the specified credential, logging any errors encountered.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="result">The credential.</param>
        /// <returns><c>true</c> if the credential was successfully retrieved, <c>false</c> otherwise.</returns>
        private bool TryGet(string key, out ICredential result)
        {
            // Any exception is turned into false with a null credential, so callers of
            // GetAccessToken and GetRefreshToken never see it. The log shows the entry name, not
            // the token.
            try
            {
                return this.Get(key, out result);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to get credential '{name}'.", key);

                result = null;
                return false;
            }
        }

        /// <summary>
        /// Gets the specified credential.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="result">The credential.</param>
        /// <returns><c>true</c> if the credential was successfully retrieved, <c>false</c> otherwise.</returns>
        private bool Get(string key, out ICredential result)
        {
            // A missing entry is logged as an error and reported as false.
            if (!NativeMethods.CredRead(key, CredentialType.Generic, 0, out var credPointer))
            {
                this.logger.LogError("Credential '{name}' not found.", key);

                result = null;
                return false;
            }

            // The handle releases the native buffer when it is disposed, so the password must be
            // copied out inside this block.
            using (var safePointer = new NativeMethods.CriticalCredentialHandle(credPointer))
            {
                var credential = safePointer.GetCredential();
                var password = string.Empty;

                // An entry with an empty blob still counts as found and yields an empty password.
                if (credential.CredentialBlobSize > 0)
                {
                    // CredentialBlobSize counts bytes and UTF-16 uses two per character, so a
                    // 20-byte blob gives 10 characters. An odd size drops the last byte.
                    password = Marshal.PtrToStringUni(credential.CredentialBlob, credential.CredentialBlobSize / 2);
                }

                // Only Password is filled in. The stored user name is not read back.
                result = new Credential
                {
                    Password = password,
                };

                return true;
            }
        }

        /// <summary>
        /// Saves the credential.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns><c>true</c> if the credential was successfully saved, <c>false</c> otherwise.</returns>
        private bool Save(string key, string username, string password)
        {
            // UTF-16 here matches StringToCoTaskMemUni below, so the byte count equals the blob
            // size. The terminator that call writes is not counted.
            var passwordBytes = Encoding.Unicode.GetBytes(password);
            // The length check runs before unmanaged memory is allocated, so an oversized token
            // throws without leaving a buffer behind. 512 bytes is 256 UTF-16 characters.
            ValidatePasswordLength(passwordBytes);

            // The Generic type must match the type used by Get and Delete, or an entry would be
            // written but never found.
            var credential = new NativeMethods.CREDENTIAL
            {
                TargetName = key,
                UserName = username,
                CredentialBlob = Marshal.StringToCoTaskMemUni(password),
                CredentialBlobSize = passwordBytes.Length,
                Type = (int)CredentialType.Generic,
                Persist = (int)PersistenceType.LocalComputer,
            };

            try
            {
                return NativeMethods.CredWrite(ref credential, 0);
            }
            finally
            {
                // The copy is wiped before it is freed, even when CredWrite throws.
                Marshal.ZeroFreeCoTaskMemUnicode(credential.CredentialBlob);
            }
        }

        /// <summary>
        /// Validates the length of the password.
        /// </summary>
        /// <param name="passwordBytes">The password bytes.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="passwordBytes"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="passwordBytes"/> exceeds the maximum password length.</exception>
        private static void ValidatePasswordLength(byte[] passwordBytes)
        {
            if (passwordBytes == null)
            {
                throw new ArgumentNullException(nameof(passwordBytes));
            }

            // A password of exactly 512 bytes is accepted.
            if (passwordBytes.Length > maxPasswordLengthInBytes)
            {
                throw new ArgumentOutOfRangeException(
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "The password length ({0} bytes) exceeds the maximum password length ({1} bytes).",
                        passwordBytes.Length,
                        maxPasswordLengthInBytes));
            }
        }
    }
}
