/*
 * Builds image monikers that pair the shared asset GUID with an ID from ImageIds, making a new
 * moniker on each read.
 */
using Microsoft.VisualStudio.Imaging.Interop;

namespace Datadog.VisualStudio.Extension.VS2022;

public static class Monikers
{
    public static ImageMoniker Logo => new ImageMoniker { Guid = ImageIds.AssetsGuid, Id = ImageIds.Logo };

    public static ImageMoniker Bits => new ImageMoniker { Guid = ImageIds.AssetsGuid, Id = ImageIds.Bits };
}
