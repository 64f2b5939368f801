using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Converter the user attributes.
    /// <see cref="User"/>.
    /// </summary>
    public class UserAttributes
    {
        /// <summary>
        /// Gets or sets the email address
        /// associated with the user.
        /// </summary>
        public string Email { get; set; }
    }
}
