/*
 * Request body for the suggested-services search. The constructor nests the repository ids and
 * time window inside Data and then Attributes, so the serialized shape is data, then attributes,
 * then the fields.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    public class GetSuggestedServicesRequest
    {
        public GetSuggestedServicesRequest(
            DateTime from,
            DateTime to,
            IList<string> repositoryIds)
        {
            // The caller's repositoryIds list is stored as given, not copied.
            Data = new GetSuggestedServicesRequestData
                       {
                           Attributes = new GetSuggestedServicesRequestAttributes
                                            {
                                                RepositoryIds = repositoryIds,
                                                From = from,
                                                To = to,
                                            },
                       };
        }

        public GetSuggestedServicesRequestData Data { get; set; }
    }

    public class GetSuggestedServicesRequestData
    {
        /// <summary>
        /// Initialized when each Data object is created, so every request carries a distinct GUID
        /// string.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Fixed type tag; the property is get-only, so it can't be changed after construction.
        /// </summary>
        public string Type { get; } = "services_search";

        public GetSuggestedServicesRequestAttributes Attributes { get; set; }
    }

    public class GetSuggestedServicesRequestAttributes
    {
        /// <summary>
        /// Serialized under the snake_case name repository_ids rather than the property name.
        /// </summary>
        [JsonPropertyName("repository_ids")]
        public IList<string> RepositoryIds { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }
    }
}
