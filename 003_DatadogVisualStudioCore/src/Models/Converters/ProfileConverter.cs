/*
 * Converts Profile JSON in both directions. Reading buffers the whole object, finds the concrete
 * profile type from its "family" string, and then deserializes that same buffered object as the
 * chosen type. Writing serializes by the value's runtime type, so properties declared only on a
 * subclass are kept.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Datadog.VisualStudio.Core.Models.Profiles;

namespace Datadog.VisualStudio.Core.Models.Converters;

/// <summary>
/// Reads a profile as the subclass named by its "family" property.
/// </summary>
public class ProfileConverter : JsonConverter<Profile>
{
    public override Profile Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var document = JsonDocument.ParseValue(ref reader);
        var family = document.RootElement.EnumerateObject()
                             .FirstOrDefault(property => property.NameEquals("family"))
                             .Value;
        var familyName = family.ValueKind == JsonValueKind.String ? family.GetString() : null;

        // A missing or non-string family yields null and, like any unlisted name, a JsonException.
        // "jvm" and "java" map to two different types.
        Type type = familyName switch
        {
            "dotnet" => typeof(NetProfile),
            "go" => typeof(GoProfile),
            "jvm" => typeof(JvmProfile),
            "java" => typeof(JavaProfile),
            "python" => typeof(PythonProfile),
            "node" => typeof(NodeProfile),
            "php" => typeof(PhpProfile),
            _ => throw new JsonException($"Unknown profile family '{familyName}'."),
        };

        return (Profile)document.RootElement.Deserialize(type, options);
    }

    public override void Write(Utf8JsonWriter writer, Profile value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
