namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents the user interacting with Datadog Visual Studio Extension.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets the unqiue identifier
        /// for the given user.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the attributes associated with the user.
        /// </summary>
        public UserAttributes Attributes { get; set; }

        /// <summary>
        /// Identifies whether this user is a datadog user or not.
        /// </summary>
        /// <returns>When user's email address contains datadoghq.com, it returns true. otherwise false.</returns>
        public bool IsInternal()
        {
            // A null Attributes or Email yields null here, which makes the method return false.
            // ToLower uses current-culture rules.
            var email = this.Attributes?.Email?.ToLower();
            return !string.IsNullOrEmpty(email) && email.EndsWith("datadoghq.com");
        }
    }
}
