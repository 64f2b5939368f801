/*
 * Sub-edition codes; each nonzero value is a distinct single bit.
 */
namespace Datadog.VisualStudio.Shared.Utils;

internal enum VSASubSKUEdition
{
    None = 0x0000,
    VC = 0x0001,
    VB = 0x0002,
    CSharp = 0x0004,
    Architect = 0x0008,
    IDE = 0x0010,
    Web = 0x0040,
}
