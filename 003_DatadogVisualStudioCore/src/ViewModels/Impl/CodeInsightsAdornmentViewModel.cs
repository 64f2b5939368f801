/*
 * Backs an editor adornment that shows code insights. Update copies the insights from a matching
 * tag, and the Popup command opens a popup for a chosen group. Selecting an insight closes the
 * popup and broadcasts the choice as a message through the default weak-reference messenger
 * instead of handling it here. Opening an insight hands its URL to the navigator. Each command
 * records a click telemetry action first, then logs any exception instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl
{
    public partial class CodeInsightsAdornmentViewModel : ObservableObject, IAdornmentViewModel
    {
        private readonly ILogger logger;
        private readonly INavigator navigator;
        private readonly ITelemetryClient telemetry;

        /// <summary>
        /// The toolkit generates an IsPopupVisible property with change notification from this
        /// field, and the other two fields work the same way.
        /// </summary>
        [ObservableProperty]
        private bool isPopupVisible;

        [ObservableProperty]
        private IReadOnlyList<object>? selectedCodeInsights;

        [ObservableProperty]
        private IReadOnlyCollection<CodeInsight>? codeInsights;

        public CodeInsightsAdornmentViewModel(
            ILogger logger,
            INavigator navigator,
            ITelemetryClient telemetry)
        {
            this.logger = logger;
            this.navigator = navigator;
            this.telemetry = telemetry;
        }

        public bool Update(IAdornmentTag tag)
        {
            // A tag of any other kind returns false and leaves the current insights untouched.
            if (tag is not ICodeInsightsAdornmentTag codeInsightsAdornmentTag)
            {
                return false;
            }

            // Assigns only when the collection reference differs, so reapplying the same tag
            // raises no change.
            if (CodeInsights != codeInsightsAdornmentTag.CodeInsights)
            {
                CodeInsights = codeInsightsAdornmentTag.CodeInsights;
            }

            return true;
        }

        /// <summary>
        /// Generates PopupCommand. A null or empty group still records telemetry but leaves the
        /// popup closed.
        /// </summary>
        [RelayCommand]
        private void Popup(IReadOnlyList<object>? groupItems)
        {
            try
            {
                telemetry.AddAction(
                    "ViewCodeInsights",
                    "Editor",
                    TelemetryActionType.Click,
                    null);

                if (groupItems is not null && groupItems.Count > 0)
                {
                    SelectedCodeInsights = groupItems;
                    IsPopupVisible = true;
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Failed to show code insights.");
            }
        }

        [RelayCommand]
        public void SelectCodeInsight(CodeInsight? codeInsight)
        {
            try
            {
                telemetry.AddAction(
                    "SelectCodeInsight",
                    "Editor",
                    TelemetryActionType.Click,
                    null);

                // The popup closes and the selection clears even when no insight is passed.
                IsPopupVisible = false;
                SelectedCodeInsights = null;

                if (codeInsight is not null)
                {
                    WeakReferenceMessenger.Default.Send(new SelectCodeInsightMessage(codeInsight));
                }
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Failed to select code insight.");
            }
        }

        [RelayCommand]
        public void Navigate(string? url)
        {
            try
            {
                telemetry.AddAction(
                    "OpenCodeInsight",
                    "Editor",
                    TelemetryActionType.Click,
                    null);

                // The url is passed on as given, including null.
                navigator.TryNavigateToDatadog(url);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Failed to open code insight.");
            }
        }
    }
}
