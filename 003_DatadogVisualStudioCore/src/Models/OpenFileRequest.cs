/*
 * Parses an absolute URL's query string into a file, line, commit and origin that say which source
 * location to open.
 */
using System;
using System.Web;
using Datadog.VisualStudio.Core.Extensions;

namespace Datadog.VisualStudio.Core.Models
{
    public class OpenFileRequest
    {
        public int Line { get; set; }
        public string? File { get; set; }
        public string? Commit { get; set; }
        public string? Origin { get; set; }

        public static OpenFileRequest Create(string? url)
        {
            // A null or empty url raises ArgumentNullException, while a string that is not an
            // absolute URI raises InvalidOperationException instead.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                throw new InvalidOperationException("Invalid open file request.");
            }

            // ParseQueryString decodes percent-escapes, and Get returns null for an absent key, so
            // File, Origin and Commit may each be null.
            System.Collections.Specialized.NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);

            var result = new OpenFileRequest
            {
                File = queryParams.Get("file"),
                Origin = queryParams.Get("origin"),
                Commit = queryParams.Get("commit")
            };

            // A missing or non-numeric line leaves Line at 0; for "?file=a.cs&line=12", File is
            // "a.cs" and Line is 12.
            if (int.TryParse(queryParams.Get("line"), out int line))
            {
                result.Line = line;
            }

            return result;
        }
    }
}
