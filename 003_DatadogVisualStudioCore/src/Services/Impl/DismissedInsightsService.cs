/*
 * Stores each dismissal as one tab-separated line holding the insight id and a UTC round-trip
 * timestamp, in a file under the open solution's user directory. Every change goes through
 * UpdateAsync, which reads the whole file, passes the entries through a transform and rewrites the
 * file. Reads and rewrites in one instance take the same semaphore, so they don't interleave. The
 * path is resolved again on each call, so after a solution switch the calls use that solution's
 * file.
 */
using System.Globalization;
using Datadog.VisualStudio.Core.Models;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Services.Impl;

using ILogger = Microsoft.Extensions.Logging.ILogger;

/// <summary>
/// Keeps the dismissed insights of the open solution in its user directory, one line each: the
/// insight's id and when it was dismissed. Without an open solution nothing is kept.
/// </summary>
public class DismissedInsightsService(ILogger logger, IFileSystem fileSystem, IVisualStudioService visualStudio) : IDismissedInsightsService
{
    private const string FileName = "dismissed-insights.txt";
    /// <summary>
    /// Count of one: it makes the read-modify-write in UpdateAsync atomic within this instance, so
    /// two dismissals at once can't both read the old file and drop each other's line.
    /// </summary>
    private readonly SemaphoreSlim fileLock = new(1, 1);

    /// <summary>
    /// A set, so repeated lines for one id collapse; it is empty when no solution is open or the
    /// file doesn't exist yet.
    /// </summary>
    public async Task<HashSet<string>> GetDismissedCodeInsightsAsync() =>
        new((await ReadAsync()).Select(entry => entry.Id));

    public async Task DismissAsync(CodeInsight insight)
    {
        // Dropping any earlier entry for the id before appending keeps one line per insight and
        // refreshes its time, so a second dismissal restarts its expiry in CleanupAsync.
        await UpdateAsync(entries => entries.Where(entry => entry.Id != insight.Id).Append((insight.Id, DateTime.UtcNow)));
        insight.IsDismissed = true;
    }

    public async Task RestoreAsync(CodeInsight insight)
    {
        await UpdateAsync(entries => entries.Where(entry => entry.Id != insight.Id));
        insight.IsDismissed = false;
    }

    /// <summary>
    /// Drops the dismissals older than the longest timeframe, whose insights no search can bring
    /// back.
    /// </summary>
    public Task CleanupAsync()
    {
        // Timeframe values are taken as minutes: if the largest were 43200, a dismissal stamped 31
        // days ago falls before the cutoff and is dropped.
        var oldest = DateTime.UtcNow.AddMinutes(-Consts.Timeframes.Values.Max());
        return UpdateAsync(entries => entries.Where(entry => entry.DismissedAt >= oldest));
    }

    private async Task<List<(string Id, DateTime DismissedAt)>> ReadAsync()
    {
        var file = await GetFileAsync();
        // The path is resolved before waiting, so the call to Visual Studio happens outside the
        // locked section.
        await fileLock.WaitAsync();
        try
        {
            return Read(file);
        }
        finally
        {
            fileLock.Release();
        }
    }

    private async Task UpdateAsync(Func<IEnumerable<(string Id, DateTime DismissedAt)>, IEnumerable<(string Id, DateTime DismissedAt)>> update)
    {
        var file = await GetFileAsync();
        if (file == null)
        {
            logger.LogWarning("No solution is open: dismissed insights are not kept.");
            return;
        }

        await fileLock.WaitAsync();
        try
        {
            // The solution's user directory may not exist yet when the first insight is dismissed.
            fileSystem.CreateDirectory(fileSystem.GetDirectoryName(file));
            // The "o" format writes UTC values with a trailing Z, which Read parses back as UTC
            // with RoundtripKind, so the cutoff in CleanupAsync compares UTC with UTC.
            fileSystem.WriteAllLines(file, update(Read(file)).Select(entry => $"{entry.Id}\t{entry.DismissedAt.ToString("o", CultureInfo.InvariantCulture)}").ToList());
        }
        finally
        {
            fileLock.Release();
        }
    }

    private List<(string Id, DateTime DismissedAt)> Read(string file)
    {
        // A null path (no solution) and a missing file both read as no dismissals.
        if (file == null || !fileSystem.FileExists(file))
        {
            return [];
        }

        // Lines without exactly one tab, or with an empty id, are skipped. A bad timestamp on an
        // otherwise well-formed line makes DateTime.Parse throw, which fails the whole read.
        return fileSystem.ReadAllLines(file)
                         .Select(line => line.Split('\t'))
                         .Where(parts => parts.Length == 2 && !string.IsNullOrEmpty(parts[0]))
                         .Select(parts => (parts[0], DateTime.Parse(parts[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)))
                         .ToList();
    }

    private async Task<string> GetFileAsync()
    {
        var directory = await visualStudio.GetSolutionUserDirectoryAsync();
        return string.IsNullOrEmpty(directory) ? null : Path.Combine(directory, FileName);
    }
}
