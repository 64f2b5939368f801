/*
 * Represents a rolling UTC time window named by a token, whose length in minutes comes from
 * Consts.Timeframes. Parse throws on an unknown token, while TryParse hands back the shared Empty
 * instance. Update slides the window to end now, changing and returning the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Datadog.VisualStudio.Core.Util;

namespace Datadog.VisualStudio.Core.Models;

public record Timeframe
{
    public static readonly Timeframe Empty = new();

    private Timeframe()
    {
    }

    public Timeframe(string token, int minutes)
    {
        Ensure.NotEmpty(token, ".ctor");
        Ensure.Positive(minutes, ".ctor");

        Token = token;
        // End is read once and Start is derived from it, so the window is exactly the given
        // length; for example, 60 minutes taken at 12:00 gives 11:00 to 12:00.
        this.End   = DateTime.UtcNow;
        this.Start = this.End.AddMinutes(-minutes);
    }

    public static IReadOnlyCollection<string> SupportedTimeframes => Consts.Timeframes.Keys.ToList();

    public DateTime Start { get; private set; }

    public DateTime End { get; private set; }

    public string Token { get; private set; }

    /// <summary>
    /// Both bounds are inclusive.
    /// </summary>
    public bool Contains(DateTime timestamp) => timestamp >= this.Start && timestamp <= this.End;

    public static Timeframe Parse(string token)
    {
        Ensure.NotEmpty(token, nameof(Parse));

        if (Consts.Timeframes.TryGetValue(token, out var duration))
        {
            return new Timeframe(token, duration);
        }

        throw new InvalidOperationException($"Invalid time frame token '{token}'.");
    }

    public static bool TryParse(string token, out Timeframe timeframe)
    {
        if (string.IsNullOrEmpty(token) || !Consts.Timeframes.TryGetValue(token, out var duration))
        {
            // Every failure returns the same shared Empty object rather than a new one.
            timeframe = Empty;
            return false;
        }

        timeframe = new Timeframe(token, duration);
        return true;
    }

    public static Timeframe Default() => new(Consts.DefaultTimeframe, Consts.Timeframes[Consts.DefaultTimeframe]);

    public override string ToString() => $"{this.Token} ({this.Start} - {this.End})";

    public Timeframe Update()
    {
        this.End   = DateTime.UtcNow;
        // The lookup needs Token to be a key of Consts.Timeframes, which holds for instances built
        // by Parse, TryParse or Default; for example, a 15-minute token updated at 09:30 becomes
        // 09:15 to 09:30.
        this.Start = this.End.AddMinutes(-Consts.Timeframes[this.Token]);

        return this;
    }
}
