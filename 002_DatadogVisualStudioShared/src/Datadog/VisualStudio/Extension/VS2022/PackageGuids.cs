using System;

namespace Datadog.VisualStudio.Extension.VS2022;

internal sealed class PackageGuids
{
    public const string DatadogPackageString = "8f4c6af3-30eb-426f-b790-3fb1b73d667f";
    /// <summary>
    /// A string copy is kept because attribute arguments must be constants, and a Guid cannot be
    /// const.
    /// </summary>
    public static Guid DatadogPackage = new(DatadogPackageString);

    /// <summary>
    /// The command table puts every command, menu and toolbar under the package GUID, so each
    /// command set below names that one GUID.
    /// </summary>
    public const string CommandListStyle = DatadogPackageString;
    public const string CommandGetList = DatadogPackageString;
    public const string CommandOpenFile = DatadogPackageString;
    public const string CommandSetScope = DatadogPackageString;
}
