/*
 * Code-behind for the CodeLens list of code insights, where double-clicking an item moves the
 * editor to that insight's source location. Navigation runs in the background, and failures in the
 * handler or during navigation are logged instead of thrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Community.VisualStudio.Toolkit;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Views
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public sealed partial class CodeLensView : UserControl
    {
        public CodeLensView() => InitializeComponent();

        public CodeLensView(CodeLensViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (sender is ListView listView)
                {
                    if (listView.SelectedValue is CodeInsight selected)
                    {
                        GoToAsync(selected).FireAndForget();
                        // The event is marked handled only when the selection is a code insight,
                        // so other double-clicks keep their normal routing.
                        args.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Log();
            }
        }

        private static async Task GoToAsync(CodeInsight codeInsight)
        {
            try
            {
                // Only the first target's location is used, and any null along this chain makes
                // the method return without navigating.
                var sourceLocation = codeInsight?.Attributes?.Targets?.FirstOrDefault()?.Location;

                if (sourceLocation == null || sourceLocation.Line == null || string.IsNullOrEmpty(sourceLocation.FilePath))
                {
                    return;
                }

                await VS.Documents.OpenAsync(sourceLocation.FilePath);
                await VS.Commands.ExecuteAsync("Edit.GoTo", (sourceLocation.Line + 1).ToString());
            }
            catch (Exception ex)
            {
                await ex.LogAsync();
            }
        }
    }
}
