/*
 * Gathers log entries from every logger this provider creates into one shared queue and writes
 * them out in batches. Each logger formats an entry with the local time, level and category, then
 * enqueues it. The timer, started in the constructor, drains the whole queue on each tick and
 * sends it as one block of text. Dispose stops the timer before a last drain, so entries queued
 * before it still reach the output.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Datadog.VisualStudio.Shared.Logger;

/// <summary>
/// The loggers of the extension: each entry is queued with its time, level and category, and the
/// queue goes to the output (the Datadog output pane) in one write each time the timer fires.
/// </summary>
internal sealed class OutputWindowLoggerProvider : ILoggerProvider
{
    private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(1);
    private readonly ConcurrentQueue<string> entries = new();
    private readonly ILoggerOutput output;
    private readonly ILoggerTimer timer;

    public OutputWindowLoggerProvider(ILoggerOutput output, ILoggerTimer timer)
    {
        this.output = output;
        this.timer = timer;
        output.InitializeAsync().Forget();
        timer.Initialize(FlushInterval, (_, _) => Flush());
        timer.IsEnabled = true;
    }

    public ILogger CreateLogger(string categoryName) => new OutputWindowLogger(categoryName, entries);

    public void Dispose()
    {
        timer.IsEnabled = false;
        Flush();
    }

    private void Flush()
    {
        var text = new StringBuilder();
        // The loop runs until TryDequeue fails, so it also takes entries that other threads add
        // while it runs; an empty queue writes nothing.
        while (entries.TryDequeue(out var entry))
        {
            text.AppendLine(entry);
        }

        if (text.Length > 0)
        {
            output.WriteAsync(text.ToString().TrimEnd()).Forget();
        }
    }

    private sealed class OutputWindowLogger(string category, ConcurrentQueue<string> entries) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var entry = $"{DateTime.Now:HH:mm:ss.fff} [{logLevel}] {category}: {formatter(state, exception)}";
            // The exception text goes on the lines after the message, inside the same entry, so a
            // flush never separates the two.
            entries.Enqueue(exception is null ? entry : entry + Environment.NewLine + exception);
        }
    }
}
