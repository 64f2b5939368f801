/*
 * Backs a status-bar popup. Opening it copies the session's timeframe, environment and
 * organization into bindable properties and marks it opened, and running a named Visual Studio
 * command closes it on success. Both actions are generated relay commands that log failures rather
 * than throw.
 */
using System;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Datadog.VisualStudio.Core.Services;

using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class StatusBarViewModel : ObservableRecipient, IStatusBarViewModel
{
    private readonly ILogger logger;
    private readonly ISessionContext session;
    private readonly IVisualStudioService visualStudio;

    [ObservableProperty]
    private bool isOpened;

    [ObservableProperty]
    private string? timeframe;

    [ObservableProperty]
    private string? environment;

    [ObservableProperty]
    private string? organization;

    public StatusBarViewModel(ILogger logger, ISessionContext session, IVisualStudioService visualStudio)
    {
        this.logger = logger;
        this.session = session;
        this.visualStudio = visualStudio;
    }

    [RelayCommand]
    private void OpenPopup()
    {
        try
        {
            // Each value becomes null when the session lacks it. IsOpened is set last, so an
            // exception here leaves the popup closed.
            Timeframe = session.Timeframe?.Token;
            Environment = session.Environment?.Name;
            Organization = session.Account?.OrganizationName;
            IsOpened = true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to open popup.");
        }
    }

    [RelayCommand]
    private async Task ExecuteAsync(string? commandName)
    {
        try
        {
            // The popup stays open if the call returns false or throws, so the user can retry.
            if (await visualStudio.ExecuteCommandAsync(commandName, null, 5))
            {
                IsOpened = false;
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to execute command '{command}'.", commandName);
        }
    }
}
