/*
 * User record for telemetry payloads. UserId serializes as id, and AdditionalProperties, which
 * starts empty, is written out as sibling top-level JSON fields through JsonExtensionData.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Telemetry
{
    public class UserContext 
    {
        public UserContext(string userId)
        {
            UserId = userId;
            AdditionalProperties = new Dictionary<string, object>();
        }

        [JsonPropertyName("id")]
        public string UserId { get; set; }

        [JsonExtensionData]
        public Dictionary<string, object> AdditionalProperties { get; }
    }
} 
