/*
 * Maps the jvm frame schema's column names to their positions, colors frames by package, and names
 * each frame by joining its class and method.
 */
using System;
using System.Collections.Generic;

/// Profile for the jvm languages.
namespace Datadog.VisualStudio.Core.Models
{
    public class JvmProfile : Profile
    {
        public override string Family { get; } = "jvm";

        protected override void MapSchema()
        {
            map = new Dictionary<string, int>
            {
                { "file", Array.FindIndex(schema, v => v == "file") },
                { "line", Array.FindIndex(schema, v => v == "line") },
                { "method", Array.FindIndex(schema, v => v == "method") },
                { "class", Array.FindIndex(schema, v => v == "class") },
                { "package", Array.FindIndex(schema, v => v == "package") }
            };

            // "color" is an alias for the package column, so frames from one package share a
            // color; Add cannot hit a duplicate because the initializer holds no "color" key.
            map.Add("color", map["package"]);
        }

        public override string GetFrameName(Frame frame)
        {
            // For class "Foo" and method "bar" the name is "Foo.bar".
            return GetString(frame, "class") + "." + GetString(frame, "method");
        }
    }
}
