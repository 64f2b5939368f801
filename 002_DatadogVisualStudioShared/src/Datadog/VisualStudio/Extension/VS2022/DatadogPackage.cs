using System.Runtime.InteropServices;
using Community.VisualStudio.Toolkit.DependencyInjection;

namespace Datadog.VisualStudio.Extension.VS2022;

/// <summary>
/// The package Visual Studio loads. Its registrations, tool windows and start-up commands are
/// added with the command table (issue 11); until then it only gives the extension its package
/// type and GUID.
/// </summary>
[Guid(PackageGuids.DatadogPackageString)]
public sealed class DatadogPackage : DIToolkitPackage<DatadogPackage>
{
}
