/*
 * Declares no members, so any class satisfies it by naming it.
 */
namespace Datadog.VisualStudio.Core.ViewModels;

public interface IAddCodeInsightViewModel
{
}
