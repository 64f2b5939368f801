/*
 * Wraps a service name as an observable property that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Datadog.VisualStudio.Core.ViewModels;

public partial class ServiceDefinitionViewModel : ObservableObject
{
    [ObservableProperty]
    private string name;

    public ServiceDefinitionViewModel(string name)
    {
        // Sets the source-generated Name property, which backs onto the private name field.
        Name = name;
    }
}
