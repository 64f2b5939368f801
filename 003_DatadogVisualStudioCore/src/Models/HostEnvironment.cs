/*
 * Describes a host environment by display name and slug, plus a default flag that only this
 * assembly can change.
 */
namespace Datadog.VisualStudio.Core.Models
{
    public class HostEnvironment
    {
        public HostEnvironment()
        {
        }

        public HostEnvironment(string name, string slug, bool isDefault)
        {
            Name = name;
            Slug = slug;
            IsDefault = isDefault;
        }

        public bool IsDefault { get; internal set; }

        public string Name { get; set; }

        public string Slug { get; set; }

        /// <summary>
        /// True only when Slug is neither null nor empty.
        /// </summary>
        public bool HasSlug => !string.IsNullOrEmpty(Slug);
    }
}
