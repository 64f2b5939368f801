/*
 * Maps the go frame schema's column names to their positions so frames can be read by field, and
 * uses the package column to pick a frame's color.
 */
using System;
using System.Collections.Generic;

/// Profile for the go language.
namespace Datadog.VisualStudio.Core.Models
{
    public class GoProfile : Profile
    {
        public override string Family { get; } = "go";

        protected override void MapSchema()
        {
            if (schema == null)
            {
                throw new InvalidOperationException("Scheme is required.");
            }

            // A name absent from schema maps to -1, since Array.FindIndex reports no match that
            // way.
            map = new Dictionary<string, int>
            {
                { "line", Array.FindIndex(schema, v => v == "line") },
                { "file", Array.FindIndex(schema, v => v == "file") },
                { "package", Array.FindIndex(schema, v => v == "package") },
                { "function", Array.FindIndex(schema, v => v == "function") }
            };

            map.Add("color", map["package"]);
        }
    }
}
