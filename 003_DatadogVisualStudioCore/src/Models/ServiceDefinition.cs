/*
 * Models a service definition whose attributes hold a named schema with links and a suggested
 * flag. It decides whether any "repo" link points at one of the caller's remote URLs. The
 * parameterless constructor leaves Attributes null, and the matching check tolerates that.
 */
using System.Collections.Generic;
using System.Linq;

namespace Datadog.VisualStudio.Core.Models
{
    public class ServiceDefinition
    {
        public ServiceDefinition()
        {
        }

        /// <summary>
        /// Chaining to the name constructor creates Attributes before IsSuggested is assigned.
        /// </summary>
        public ServiceDefinition(string name, bool isSuggested) : this(name)
        {
            this.Attributes.IsSuggested = isSuggested;
        }

        public ServiceDefinition(string name)
        {
            this.Attributes = new ServiceDefinitionAttributes()
                              {
                                  Schema = new ServiceDefinitionSchema() { Name = name },
                              };
        }

        public ServiceDefinitionAttributes Attributes { get; set; }

        public bool HasMatchingRemoteRepository(IList<string> remotes)
        {
            if (remotes == null || remotes.Count == 0)
            {
                return false;
            }

            var repos = this.Attributes?.Schema?.Links?.Where(link => link.Type == "repo")?.ToList();
            if (repos == null || repos.Count == 0)
            {
                return false;
            }

            // A match needs exact string equality between a link Url and a remote, so URLs that
            // differ only in letter case do not match.
            return repos.Any(repo => remotes.Contains(repo.Url));
        }
    }
}
