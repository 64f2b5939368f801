using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.Profiles
{
    /// <summary>
    /// Node profile frames have a schema and follow certain conventions 
    /// for minimizing serialization size. The format is as follows: 
    /// 
    /// schema = [ 'line', 'file', 'function', 'path', 'id', 'package', 'is3rd', 'host', 'isFixture', 'isJest', 'is3rdInternal', 'dirName', '_flip', 'name' ]
    /// </summary>
    class NodeProfile : Profile
    {
        /// <inheritdoc />
        public override string Family => "node";

        /// <inheritdoc />
        protected override void MapSchema()
        {
            // Only line, file, package and function get indexes, and the other schema columns are
            // never looked up here. A missing column maps to -1, and the "color" alias below
            // shares the package index.
            map = new Dictionary<string, int>()
            {
                { "line", System.Array.FindIndex(schema , v => v == "line") },
                { "file", System.Array.FindIndex(schema , v => v == "file") },
                { "package", System.Array.FindIndex(schema , v => v == "package") },
                { "function", System.Array.FindIndex(schema , v => v == "function") }
            };

            //Alias column for table coloring
            map.Add("color", map["package"]);
        }

        /// <inheritdoc />
        public override string GetFrameDescription(Frame frame) => GetString(frame, "file");
    }
}
