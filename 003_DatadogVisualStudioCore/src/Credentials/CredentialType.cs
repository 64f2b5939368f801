namespace Datadog.VisualStudio.Core.Credentials;

/// <summary>
/// Backed by uint; None is 0 and each later member counts up by one.
/// </summary>
internal enum CredentialType : uint
{
    /// <summary>
    /// No credential type.
    /// </summary>
    None,

    /// <summary>
    /// Generic credentials.
    /// </summary>
    Generic,

    /// <summary>
    /// Domain network password.
    /// </summary>
    DomainPassword,

    /// <summary>
    /// Domain network certificate.
    /// </summary>
    DomainCertificate,

    /// <summary>
    /// Domain network password that is not encrypted.
    /// </summary>
    DomainVisiblePassword,
}
