/*
 * Shapes for deserializing host groups with System.Text.Json. HostsGroups wraps attributes whose
 * host_groups list holds groups, and each group lists its hosts under the JSON key values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    public class HostGroup
    {
        public string Name { get; set; }

        public string Slug { get; set; }

        public string Default { get; set; }

        /// <summary>
        /// Mapped from the JSON key values, not hosts.
        /// </summary>
        [JsonPropertyName("values")]
        public IReadOnlyCollection<Host> Hosts { get; set; }
    }

    public class Host
    {
        public string Name { get; set; }

        public string Slug { get; set; }
    }

    public class HostsGroups
    {
        public HostsGroupsAttributes Attributes { get; set; }
    }

    public class HostsGroupsAttributes
    {
        [JsonPropertyName("host_groups")]
        public IReadOnlyCollection<HostGroup> HostGroups { get; set; }
    }
}
