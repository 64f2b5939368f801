/*
 * Each check throws the standard argument exception carrying the given name. NotNull rejects null,
 * NotEmpty rejects a null or empty string, and Positive rejects zero or a negative number and also
 * records the rejected value.
 */
namespace Datadog.VisualStudio.Core.Util;

/// <summary>
/// Argument checks; the name given is the calling method's.
/// </summary>
public static class Ensure
{
    public static void NotNull(object value, string name)
    {
        if (value is null)
        {
            throw new ArgumentNullException(name);
        }
    }

    public static void NotEmpty(string value, string name)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException("Value cannot be null or empty.", name);
        }
    }

    public static void Positive(int value, string name)
    {
        if (value <= 0)
        {
            throw new ArgumentOutOfRangeException(name, value, "Value must be positive.");
        }
    }
}
