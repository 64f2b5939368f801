using System.Security;

using Datadog.VisualStudio.Core.Credentials;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Holds the password only as a SecureString; the plain-text Password property converts it in
    /// each direction on every access.
    /// </summary>
    public class Credential : ICredential
    {
        private SecureString _password;

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get => SecureStringHelper.CreateString(SecurePassword);
            set => SecurePassword = SecureStringHelper.CreateSecureString(value);
        }

        /// <summary>
        /// Gets a copy of the secure password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public SecureString SecurePassword
        {
            // Returns a copy, so callers can dispose what they get without touching the stored
            // value. With nothing set, this is a new empty SecureString.
            get => _password?.Copy() ?? new SecureString();
            private set
            {
                // Clears and disposes the old secret before replacing it, so the previous password
                // does not linger in memory.
                if (_password != null)
                {
                    _password.Clear();
                    _password.Dispose();
                }

                _password = value;
            }
        }
    }
}
