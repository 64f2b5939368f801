/*
 * Runs a Visual Studio command chosen by a link passed on the Visual Studio command line. The link
 * is the value of the Datadog switch. It must parse as an absolute URI, and its host selects the
 * command from a fixed table. The full link text is passed to that command. A missing switch or an
 * empty value ends the method quietly, while a bad link or an unknown host is logged as an error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageIds.CommandLineOptionsCommand)]
internal class CommandLineOptionsCommand : BaseDICommand
{
    /// <summary>
    /// Name of the command-line switch whose value holds the link.
    /// </summary>
    internal const string CommandLineOptionName = "Datadog";

    /// <summary>
    /// Maps a URI host to a command name using the default case-sensitive string comparer; for
    /// example, a link whose host is "open" runs Datadog.OpenFile.
    /// </summary>
    private static readonly Dictionary<string, string> SupportedCommands = new()
    {
        { "open", "Datadog.OpenFile" },
        { "annotation", "Datadog.OpenCodeInsight" },
    };

    private readonly ILogger logger;

    public CommandLineOptionsCommand(DIToolkitPackage package, ILogger logger)
        : base(package)
    {
        this.logger = logger;
    }

    protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        try
        {
            var commandLine = await VS.Services.GetAppCommandLineAsync();
            if (commandLine == null)
            {
                return;
            }

            // isPresent is 1 only when the switch was given, and uriText receives its value.
            commandLine.GetOption(CommandLineOptionName, out var isPresent, out var uriText);

            if (isPresent != 1 || string.IsNullOrEmpty(uriText))
            {
                return;
            }

            if (Uri.TryCreate(uriText, UriKind.Absolute, out var uri))
            {
                if (SupportedCommands.TryGetValue(uri.Host, out var commandName))
                {
                    // The whole link text, not just its path, is the argument given to the target
                    // command.
                    await VS.Commands.ExecuteAsync(commandName, uriText);
                }
                else
                {
                    // Thrown into the catch below, so an unknown host is logged.
                    throw new CommandLineException($"Command name '{uri.Host}' not found.");
                }
            }
            else
            {
                // Thrown into the catch below, so a link that is not a valid absolute URI is
                // logged.
                throw new CommandLineException($"Invalid command uri '{uriText}'.");
            }
        }
        catch (Exception ex)
        {
            // All failures end here, including the two CommandLineException cases, and they are
            // logged rather than rethrown.
            logger.LogError(ex, "Failed to handle command line options.");
        }
    }
}
