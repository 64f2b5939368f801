/*
 * Builds the query for code insights across a set of repositories over one time window. The
 * constructor copies the window bounds and repositories, stamps a fresh identifier, and turns each
 * named service into an environment-scoped service filter with every version selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Datadog.VisualStudio.Core.Models
{
    public class GetCodeInsightsRequest
    {
        /// <summary>
        /// Version wildcard given to every service filter, so insights from all versions match.
        /// </summary>
        private const string All = "*";

        public GetCodeInsightsRequest(
            Timeframe timeframe,
            HostEnvironment environment,
            IReadOnlyCollection<string> services,
            IReadOnlyCollection<RepositoryMetadata> repositories)
        {
            // A new GUID on each construction, so two requests never share an Id.
            Id = $"vs-{Guid.NewGuid()}";
            To = timeframe.End;
            From = timeframe.Start;
            Repositories = repositories;
            // When services is null or empty, one filter with an empty service name is used.
            // Otherwise null or empty names are dropped, so a list of only blanks yields no
            // filters at all. The Where/Select chain is deferred, so new filter objects are made
            // on each enumeration.
            Services = (services != null && services.Count > 0) ?
                services
                    .Where(service => !string.IsNullOrEmpty(service))
                    .Select(service => new GetCodeInsightsRequestService(environment.Slug, All, service)) :
                new[]
                    {
                        new GetCodeInsightsRequestService(environment.Slug, All, string.Empty),
                    };
        }

        public string Id { get; }

        public DateTime To { get; }

        public DateTime From { get; }

        public IEnumerable<string> Kinds { get; }

        public IEnumerable<string> Priorities { get; }

        public IEnumerable<string> Categories { get; }

        public IEnumerable<RepositoryMetadata> Repositories { get; }

        public IEnumerable<GetCodeInsightsRequestService> Services { get; }
    }
}
