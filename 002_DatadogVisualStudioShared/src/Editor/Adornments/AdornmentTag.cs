/*
 * Empty tag type that adornment tags for the editor derive from.
 */
using Datadog.VisualStudio.Core.Models;
using Microsoft.VisualStudio.Text.Tagging;

namespace Datadog.VisualStudio.Shared.Editor.Adornments
{
    internal class AdornmentTag : IAdornmentTag, ITag
    {
    }
}
