/*
 * Image IDs and the asset GUID that together identify the extension's images.
 */
using System;

namespace Datadog.VisualStudio.Extension.VS2022;

public static class ImageIds
{
    public const int Logo = 1;

    public const int Bits = 2;
    public static readonly Guid AssetsGuid = new("{cad41730-df45-40d3-9aaa-02b1ee6fea33}");
}
