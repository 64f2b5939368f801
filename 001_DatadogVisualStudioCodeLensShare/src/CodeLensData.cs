/*
 * Empty class: it declares no members, so its instances carry no data.
 */
namespace Datadog.VisualStudio.CodeLens.Shared
{
    public class CodeLensData
    {
    }
}
