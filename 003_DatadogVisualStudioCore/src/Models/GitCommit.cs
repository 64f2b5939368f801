/*
 * Holds a commit's Sha and an optional timestamp, which may be null.
 */
using System;

namespace Datadog.VisualStudio.Core.Models
{
    public class GitCommit
    {
        public string Sha { get; set; }

        public DateTimeOffset? When { get; set; }
    }
}
