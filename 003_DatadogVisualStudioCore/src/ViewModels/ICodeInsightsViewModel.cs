/*
 * Exposes bindable code insights with change notification, a busy flag, a selected item, a
 * per-item filter test and an initializer.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.ViewModels
{
	public interface ICodeInsightsViewModel : INotifyPropertyChanged
	{
		CodeInsight SelectedCodeInsight { get; }

		ObservableCollection<CodeInsight> CodeInsights { get; set; }

		bool IsBusy { get; set; }

		bool Filter(CodeInsight codeInsight);

		void InitializeCodeInsights();
	}
}
