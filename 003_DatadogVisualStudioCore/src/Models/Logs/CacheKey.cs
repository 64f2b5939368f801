/*
 * Identifies one log query by file, account, environment, timeframe, log lines and services, so
 * that equal queries compare and hash alike. The constructor copies both collections, so later
 * changes to the caller's set or list leave this key's equality and hash unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Datadog.VisualStudio.Core.Models.Logs {
  [Obsolete]
  public class CacheKey {
    public CacheKey(string filePath, string environment, Timeframe timeframe, Account account,
      ISet<LogLineInfo> logLines, IReadOnlyCollection<string> services) {
      Account = account;
      FilePath = filePath;
      Timeframe = timeframe;
      Environment = environment;
      // Services keep their order, and Equals compares them in order, so the same services listed
      // differently give a different key.
      Services = new List<string>(services);
      LogLines = new HashSet<LogLineInfo>(logLines);
    }

    public string FilePath { get; }
    public Account Account { get; }
    public string Environment { get; }
    public Timeframe Timeframe { get; }
    public ISet<LogLineInfo> LogLines { get; }
    public IReadOnlyCollection<string> Services { get; }

    public override bool Equals(object obj) {
      var cacheKey = obj as CacheKey;
      if (cacheKey == null)
        return false;
      // Each field compared here must also feed GetHashCode, or equal keys could hash apart.
      return FilePath == cacheKey.FilePath &&
             Account == cacheKey.Account &&
             Environment == cacheKey.Environment &&
             Timeframe == cacheKey.Timeframe &&
             LogLines.SetEquals(cacheKey.LogLines) &&
             Services.SequenceEqual(cacheKey.Services);
    }

    public override int GetHashCode() {
      var hash = new HashCode();
      hash.Add(FilePath);
      hash.Add(Account);
      hash.Add(Environment);
      hash.Add(Timeframe);
      // Combined without regard to order, as Equals compares the log lines as a set.
      hash.Add(LogLines.Aggregate(0, (combined, logLine) => combined ^ (logLine?.GetHashCode() ?? 0)));
      // Added in sequence to match the ordered SequenceEqual in Equals.
      foreach (var service in Services)
        hash.Add(service);
      return hash.ToHashCode();
    }
  }
}
