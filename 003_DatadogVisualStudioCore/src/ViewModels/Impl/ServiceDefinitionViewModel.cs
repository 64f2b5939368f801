/*
 * Holds a service name as an observable property, so bound views update when it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class ServiceDefinitionViewModel : ObservableObject
{
    [ObservableProperty]
    private string name;

    public ServiceDefinitionViewModel(string name)
    {
        Name = name;
    }
}
