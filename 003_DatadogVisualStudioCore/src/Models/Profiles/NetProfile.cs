using System;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.Profiles
{
    /// <summary>
    /// .Net profile frames have a schema and follow certain conventions 
    /// for minimizing serialization size. The format is as follows: 
    /// 
    /// schema = [ 'line', 'file', 'namespace', 'class', 'classGenerics', 'method', 'methodGenerics', 'methodSignature' ]
    /// 
    /// Example frames: 
    /// [2595, 1]
    /// [2595, 3, ["System.Threading", "Timer", null, "TimerCallback_Completed", null, null]] 
    /// </summary>
    public class NetProfile : Profile
    {
        public override string Family => "dotnet";

        /// <summary>
        /// Replaces map with indexes looked up by name in schema, so frames are read by column name
        /// whatever the column order.
        /// </summary>
        protected override void MapSchema()
        {
            // A column the schema lacks gets -1. "color" is added afterwards as a copy of the
            // "assembly" index, so that entry must exist first.
            map = new Dictionary<string, int>()
            {
                { "class", Array.FindIndex(schema, v => v == "class") },
                { "classGenerics", Array.FindIndex(schema, v => v == "classGenerics") },
                { "assembly", Array.FindIndex(schema, v => v == "assembly") },
                { "namespace", Array.FindIndex(schema, v => v == "namespace") },
                { "method", Array.FindIndex(schema, v => v == "method") },
                { "methodGenerics", Array.FindIndex(schema, v => v == "methodGenerics") },
                { "methodSignature", Array.FindIndex(schema, v => v == "methodSignature") },
                { "line", Array.FindIndex(schema, v => v == "line") }
            };

            //Alias column for table coloring
            map.Add("color", map["assembly"]);
        }

        /// <inheritdoc />
        public override string GetFrameName(Frame frame)
        {
            if (frame is null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            // With class "Timer" and method "TimerCallback_Completed" and the other parts empty,
            // this gives "Timer.TimerCallback_Completed".
            var frameName = GetString(frame, "class") + GetString(frame, "classGenerics")
                + "." + GetString(frame, "method") + GetString(frame, "methodGenerics") +
                GetString(frame, "methodSignature");

            // Removes the joining dot when class or method is empty, so ".Run" becomes "Run".
            return frameName.Trim('.');
        }

        /// <inheritdoc />
        public override string GetFrameDescription(Frame frame)
        {
            if (frame is null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            // The description is the namespace alone, not the file.
            return GetString(frame, "namespace");
        }
    }
}
