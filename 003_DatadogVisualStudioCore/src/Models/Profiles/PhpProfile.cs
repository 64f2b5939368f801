using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.Profiles
{
    /// <summary>
    /// PHP profile frames have a schema and follow certain conventions 
    /// for minimizing serialization size. The format is as follows: 
    /// 
    /// schema = [ 'line', 'file', 'class', 'function', 'namespace' ]
    /// </summary>
    public class PhpProfile : Profile
    {
        /// <inheritdoc />
        public override string Family => "php";

        /// <inheritdoc />
        protected override void MapSchema()
        {
            // Indexes are found by name, so columns may arrive in any order, and a missing one
            // maps to -1. "color" shares the file index, the same column used as the frame
            // description.
            map = new Dictionary<string, int>()
            {
                { "line", System.Array.FindIndex(schema, v => v == "line") },
                { "file", System.Array.FindIndex(schema, v => v == "file") },
                { "class", System.Array.FindIndex(schema, v => v == "class") },
                { "module", System.Array.FindIndex(schema, v => v == "module") },
                { "function", System.Array.FindIndex(schema, v => v == "function") },
                { "namespace", System.Array.FindIndex(schema, v => v == "namespace") }
            };

            //Alias column for table coloring
            map.Add("color", map["file"]);
        }

        /// <inheritdoc />
        public override string GetFrameDescription(Frame frame) => GetString(frame, "file");
    }
}
