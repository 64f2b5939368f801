/*
 * Finds the static analysis configuration for the Git working directories that are active. Both
 * path methods fetch those directories and throw RepositoryNotFoundException when the list is null
 * or empty. Creation targets the first directory, while lookup searches all of them. The display
 * method reads the looked-up file and pairs it with the first remote's fetch URL.
 */
using System;
using System.IO;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Core.StaticAnalysis.Impl;

public class StaticAnalysisConfigProvider : IStaticAnalysisConfigProvider
{
    private const string DefaultFileName = "static-analysis.datadog.yml";
    /// <summary>
    /// Comma-separated, so one search covers both the .yml and .yaml spellings.
    /// </summary>
    private const string SearchPattern = "static-analysis.datadog.yml,static-analysis.datadog.yaml";

    private readonly IGitService git;
    private readonly IFileSystem fileSystem;

    public StaticAnalysisConfigProvider(IGitService git, IFileSystem fileSystem)
    {
        this.git = git;
        this.fileSystem = fileSystem;
    }

    public async Task<string> CreateConfigurationFileNameAsync()
    {
        var repositories = await git.GetActiveWorkingDirectoriesAsync();
        if (repositories == null || repositories.Count == 0)
        {
            throw new RepositoryNotFoundException();
        }

        // Directories ["C:\a", "C:\b"] give "C:\a\static-analysis.datadog.yml"; later directories
        // are ignored.
        return Path.Combine(repositories[0], DefaultFileName);
    }

    public async Task<string> GetConfigurationFileNameAsync()
    {
        var repositories = await git.GetActiveWorkingDirectoriesAsync();
        if (repositories == null || repositories.Count == 0)
        {
            throw new RepositoryNotFoundException();
        }

        return fileSystem.FindFile(repositories, SearchPattern, topDirectory: false);
    }

    /// <summary>
    /// The local configuration file of the active repositories. The code reads no configuration
    /// from the server, so the effective configuration is the local one.
    /// </summary>
    public async Task<StaticAnalysisConfigDisplayContent> GetConfigDisplayContentAsync()
    {
        var filePath = await GetConfigurationFileNameAsync();
        // A null or empty path is not read, so LocalYaml stays null.
        var localYaml = string.IsNullOrEmpty(filePath) ? null : fileSystem.ReadAllText(filePath);

        // RepositoryUrl is null when metadata, a repository or a remote is missing.
        return new StaticAnalysisConfigDisplayContent
        {
            LocalConfigFilePath = filePath,
            LocalYaml = localYaml,
            EffectiveYaml = localYaml,
            RepositoryUrl = git.GetActiveRepositoriesMetadata()?.FirstOrDefault()?.Remotes?.FirstOrDefault()?.FetchURL,
        };
    }
}
