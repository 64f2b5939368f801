/*
 * Builds the code insights query for a single file in one repository. It follows the same pattern
 * as the multi-repository request: it copies the time window, stamps a new identifier and maps
 * services into environment-scoped filters that match all versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Datadog.VisualStudio.Core.Models
{
    public class GetFileCodeInsightsRequest
    {
        private const string All = "*";

        public GetFileCodeInsightsRequest(
            string fileName,
            Timeframe timeframe,
            HostEnvironment environment,
            IReadOnlyCollection<string> services,
            RepositoryMetadata repository)
        {
            // Prefixed GUID, unique for each request instance.
            Id = $"vs-{Guid.NewGuid()}";
            FileName = fileName;
            To = timeframe.End;
            From = timeframe.Start;
            Repository = repository;
            // A null or empty list gives one filter with an empty service name. Blank names are
            // filtered out lazily, and the filters are rebuilt each time Services is enumerated.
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

        public string FileName { get; }

        public DateTime To { get; }

        public DateTime From { get; }

        public RepositoryMetadata Repository { get; }

        public IEnumerable<GetCodeInsightsRequestService> Services { get; }
    }
}
