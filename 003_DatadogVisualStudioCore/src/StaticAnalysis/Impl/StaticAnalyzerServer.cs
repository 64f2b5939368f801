/*
 * Runs the analyzer executable at Path as a child process with no window. Start checks that the
 * binary exists, launches it on Port, or on the default port when Port is null, and keeps the
 * Process. Stop kills the process only while it is still running, waits a bounded time, and then
 * drops the handle. GetVersion runs a separate short-lived process and reads its standard output.
 */
using System;
using System.Diagnostics;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Services;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.StaticAnalysis.Impl;

/// <summary>
/// The static analyzer process: started as `Path --port Port`; `Path --version` prints its version.
/// Only a process started here is owned, and only an owned process is stopped.
/// </summary>
public class StaticAnalyzerServer : IStaticAnalyzerServer
{
    public const string ExecutableName = "static-analyzer-server.exe";

    private readonly ILogger logger;
    private readonly IFileSystem fileSystem;
    private Process process;

    public StaticAnalyzerServer(ILogger logger, IFileSystem fileSystem)
    {
        this.logger = logger;
        this.fileSystem = fileSystem;
    }

    public string Path { get; set; }

    public int? Port { get; set; }

    /// <summary>
    /// False when nothing was started here or the started process has exited.
    /// </summary>
    public bool IsOwned => process is { HasExited: false };

    public Version GetVersion()
    {
        using var versionProcess = Process.Start(CreateStartInfo("--version", redirectOutput: true));
        // Output is read to the end before waiting, so a full output pipe cannot block the child.
        // Trimming removes the trailing newline that would break parsing.
        var output = versionProcess.StandardOutput.ReadToEnd().Trim();
        versionProcess.WaitForExit();
        // Output such as "1.2.3" parses; anything else gives null.
        return Version.TryParse(output, out var parsed) ? parsed : null;
    }

    /// <summary>
    /// A null or empty Path counts as missing without touching the file system.
    /// </summary>
    public bool BinaryExists() => !string.IsNullOrEmpty(Path) && fileSystem.FileExists(Path);

    public void EnsureBinaryExists()
    {
        if (!BinaryExists())
        {
            throw new StaticAnalyzerException($"The static analyzer was not found at '{Path}'.");
        }
    }

    public void Start()
    {
        EnsureBinaryExists();
        process = Process.Start(CreateStartInfo($"--port {Port ?? Consts.StaticAnalyzerDefaultPort}", redirectOutput: false));
        logger.LogInformation("Started the static analyzer '{Path}' on port {Port}.", Path, Port);
    }

    public void Stop()
    {
        if (IsOwned)
        {
            process.Kill();
            process.WaitForExit(Consts.StaticAnalyzerShutdownTimeoutMs);
        }

        // Runs even when the process had already exited, so the handle is always released.
        process?.Dispose();
        process = null;
    }

    private ProcessStartInfo CreateStartInfo(string arguments, bool redirectOutput) => new(Path, arguments)
    {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = redirectOutput,
    };
}
