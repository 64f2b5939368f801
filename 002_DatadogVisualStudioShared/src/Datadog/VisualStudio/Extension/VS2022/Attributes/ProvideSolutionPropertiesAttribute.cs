using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Extension.VS2022.Attributes;

/// <summary>
/// This attribute helps the IDE discover extended solution properties that the package supports.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
internal sealed class ProvideSolutionPropertiesAttribute : RegistrationAttribute
{
    /// <summary>
    /// The key is formatted with the property name. For example, "Foo" gives
    /// SolutionPersistence\Foo.
    /// </summary>
    private const string RegistryKeyFormat =
#pragma warning disable SA1113
        "SolutionPersistence\\{0}"
#pragma warning restore SA1113
        ;

    /// <summary>
    /// Specifies that the package supports a custom extended solution property.
    /// </summary>
    /// <param name="propName">Name of the property as defined in the Project element of the project/solution file</param>
    public ProvideSolutionPropertiesAttribute(string propName)
        : base()
    {
        this.PropName = propName;
    }

    /// <summary>
    /// The name of the property as defined in the Project element of the project/solution file
    /// </summary>
    public string PropName { get; }

    /// <summary>
    /// This removes the same key that Register creates, so both must format the name the same way.
    /// </summary>
    public override void Unregister(RegistrationAttribute.RegistrationContext context)
    {
        context.RemoveKey(string.Format(CultureInfo.InvariantCulture, RegistryKeyFormat, this.PropName));
    }

    /// <summary>
    /// Called to register this attribute with the given context. The context
    /// contains the location where the registration information should be placed.
    /// </summary>
    /// <param name="context">Object which encapsulates the interaction with the system registry.</param>
    public override void Register(RegistrationAttribute.RegistrationContext context)
    {
        // The log shows the GUID in B format with braces, but not upper-cased like the stored
        // value.
        context.Log.WriteLine(string.Format(
            CultureInfo.InvariantCulture,
            "ProvideSolutionProps: ({0} = {1})",
            context.ComponentType.GUID.ToString("B"), this.PropName));

        // The key is declared outside the try so finally can close it. It stays null if CreateKey
        // throws, which is why the null check is needed.
        Key pkgKey = null;

        try
        {
            // Create our subkey
            pkgKey = context.CreateKey(string.Format(CultureInfo.InvariantCulture, RegistryKeyFormat, this.PropName));

            // The default value holds the component GUID in braces and in upper case, e.g.
            // {0A1B2C3D-...}.
            pkgKey.SetValue(string.Empty, context.ComponentType.GUID.ToString("B").ToUpperInvariant());
        }
        finally
        {
            // Close the key
            pkgKey?.Close();
        }
    }
}
