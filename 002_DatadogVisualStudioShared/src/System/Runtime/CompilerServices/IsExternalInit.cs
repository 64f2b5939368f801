/*
 * Declares the marker type the C# compiler needs to emit init-only setters and records.
 */
namespace System.Runtime.CompilerServices;

public class IsExternalInit
{
}
