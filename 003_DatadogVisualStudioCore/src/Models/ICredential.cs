/*
 * Exposes a credential's secret only through a read-only Password property.
 */
namespace Datadog.VisualStudio.Core.Models;

public interface ICredential
{
    string Password { get; }
}
