/*
 * Reuses the jvm column mapping and frame naming unchanged, reporting "java" as the family.
 */
namespace Datadog.VisualStudio.Core.Models
{
    public class JavaProfile : JvmProfile
    {
        public override string Family { get; } = "java";
    }
}
