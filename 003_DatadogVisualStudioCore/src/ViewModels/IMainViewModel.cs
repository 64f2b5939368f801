/*
 * Holds the main view state: busy and signed-in flags, plus the service definitions and the
 * selected one.
 */
using System.Collections.ObjectModel;
using Datadog.VisualStudio.Core.ViewModels.Impl;

namespace Datadog.VisualStudio.Core.ViewModels
{
	public interface IMainViewModel
	{
		bool IsBusy { get; set; }

		bool IsSignedIn { get; set; }

		Impl.ServiceDefinitionViewModel SelectedServiceDefinition { get; set; }

		/// <summary>
		/// No setter, so callers change the collection's contents rather than replace it.
		/// </summary>
		ObservableCollection<Impl.ServiceDefinitionViewModel> ServiceDefinitions { get; }
	}
}
