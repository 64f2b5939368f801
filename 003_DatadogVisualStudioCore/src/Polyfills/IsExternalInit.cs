#if NETFRAMEWORK
namespace System.Runtime.CompilerServices;

/// <summary>
/// Lets .NET Framework builds compile init-only setters and records.
/// </summary>
internal static class IsExternalInit
{
}
#endif
