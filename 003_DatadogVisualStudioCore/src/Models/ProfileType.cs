/*
 * Describes a profile type by id and attributes: its label, the families it applies to or is the
 * default for, its lifetime and snapshot flags, and the unit its values are measured in.
 */
namespace Datadog.VisualStudio.Core.Models
{
    public class ProfileType
    {
        public string? Id { get; set; }
        public ProfileTypeAttributes? Attributes { get; set; }
    }

    public class ProfileTypeAttributes
    {
        public string? Label { get; set; }
        public bool IsLifetime { get; set; }
        public bool IsSnapshot { get; set; }
        public string[]? Families { get; set; }
        public string? Description { get; set; }
        public ProfileTypeUnit? Unit { get; set; }
        public string[]? DefaultForFamilies { get; set; }
    }
}
