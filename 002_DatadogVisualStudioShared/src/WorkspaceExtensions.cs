/*
 * Finds the project in the workspace's current solution whose assembly name exactly equals the
 * given name, taking the first match. A null or empty name throws ArgumentNullException. No match,
 * or no current solution, throws ProjectNotFoundException.
 */
using System;
using System.Linq;
using Datadog.VisualStudio.Core.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;

namespace Datadog.VisualStudio.Shared;

internal static class WorkspaceExtensions
{
    public static Project GetProject(this VisualStudioWorkspace workspace, string assemblyName)
    {
        if (string.IsNullOrEmpty(assemblyName))
        {
            throw new ArgumentNullException(nameof(assemblyName));
        }

        var project = workspace.CurrentSolution?.Projects?.FirstOrDefault(p => p.AssemblyName == assemblyName);

        return project ?? throw new ProjectNotFoundException($"Project not found for assembly '{assemblyName}'.");
    }
}
