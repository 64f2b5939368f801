/*
 * Holds the code insight id and its organization, and initializes asynchronously.
 */
namespace Datadog.VisualStudio.Core.ViewModels;

public interface IOpenCodeInsightViewModel
{
    string CodeInsightId { get; set; }

    string OrganizationId { get; set; }

    string OrganizationName { get; set; }

    Task InitializeAsync();
}
