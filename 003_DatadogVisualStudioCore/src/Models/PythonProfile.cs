/*
 * Maps the python frame schema's file, line and function columns to positions, colors frames by
 * file, and describes a frame by its file alone.
 */
using System;
using System.Collections.Generic;

/// Profile for the python language.
namespace Datadog.VisualStudio.Core.Models
{
    public class PythonProfile : Profile
    {
        public override string Family { get; } = "python";

        protected override void MapSchema()
        {
            map = new Dictionary<string, int>
            {
                { "file", Array.FindIndex(schema, v => v == "file") },
                { "line", Array.FindIndex(schema, v => v == "line") },
                { "function", Array.FindIndex(schema, v => v == "function") }
            };

            // This mapping has no package column, so the file column serves as the color key.
            map.Add("color", map["file"]);
        }

        public override string GetFrameDescription(Frame frame)
        {
            return GetString(frame, "file");
        }
    }
}
