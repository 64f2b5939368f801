namespace Datadog.VisualStudio.Core.Credentials;

/// <summary>
/// Starts at 1, so a default value of 0 matches no member.
/// </summary>
internal enum PersistenceType : uint
{
    /// <summary>
    /// Credentials persist for the current logon session.
    /// </summary>
    Session = 1,

    /// <summary>
    /// Credentials persist for all subsequent logon sessions
    /// on this (and only this) computer.
    /// </summary>
    LocalComputer = 2,

    /// <summary>
    /// Credentials persist for all subsequent logon sessions
    /// on any computer in this (and trusted) domain(s).
    /// </summary>
    Enterprise = 3,
}
