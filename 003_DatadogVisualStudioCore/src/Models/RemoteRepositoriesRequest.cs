/*
 * Builds the JSON body that sends a list of remote repository URLs, wrapping them as data of type
 * "repo_ids_search" with a fresh id.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Sends a list of remote repositories to the API.
    /// </summary>
    public class RemoteRepositoriesRequest
    {

        /// <summary>
        /// Places the given remotes under Data.Attributes, so the serialized body nests them inside
        /// "data" and then "attributes".
        /// </summary>
        public RemoteRepositoriesRequest(IList<string> remotes)
        {
            Data = new RemoteRepositoriesRequestData
            {
                Attributes = new RemoteRepositoriesRequestAttributes
                {
                    URLs = remotes
                }
            };
        }

        [JsonPropertyName("data")]
        public RemoteRepositoriesRequestData? Data { get; set; }
    }

    public class RemoteRepositoriesRequestData
    {
        /// <summary>
        /// Each new data object draws its own Guid, so two requests built from the same list still
        /// carry different ids.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; } = Guid.NewGuid().ToString();

        [JsonPropertyName("type")]
        public string Type { get; } = "repo_ids_search";

        [JsonPropertyName("attributes")]
        public RemoteRepositoriesRequestAttributes? Attributes { get; set; }
    }
}
