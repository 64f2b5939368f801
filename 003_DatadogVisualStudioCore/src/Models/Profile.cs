/*
 * Holds a flame-graph profile in compact tables: each Frames row is an array of indices into
 * Strings, and the frame schema names which column holds which field. Setting Schema calls the
 * subclass's MapSchema. GetString and UniqueFrameKey resolve a frame's fields through map, Frames
 * and Strings, so the schema must be set before they are used. GetTopFunctions flattens the
 * FlameGraph tree and merges frames whose field strings match apart from the line. It sums their
 * self values and ranks the groups, with percentages relative to the top entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using System;

using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.Models.Converters;

namespace Datadog.VisualStudio.Core.Models
{
    [JsonConverter(typeof(ProfileConverter))]
    public abstract class Profile
    {
        /// <summary>
        /// Joins a frame's field strings in UniqueFrameKey, so strings "A" and "B" give "A_B".
        /// </summary>
        private const string FrameKeySeparator = "_";

        public abstract string Family { get; }

        /// <summary>
        /// Backing field for Schema; it stays null until a schema is assigned.
        /// </summary>
        protected string[] schema;
        
        public DateTime To { get; set; }

        public DateTime From { get; set; }

        public int[][] Frames { get; set; }

        public string[] Strings { get; set; }
        
        public string Service { get; set; }

        public string Environment { get; set; }

        public int ColorSchemaIndex { get; protected set; }

        /// <summary>
        /// Maps a schema column name to its index within a Frames row. UniqueFrameKey indexes it
        /// with "line" directly, so that entry must be present.
        /// </summary>
        protected Dictionary<string, int> map;

        protected abstract void MapSchema();

        [JsonIgnore]
        public string ProfileTypeId { get; set; }

        [JsonConverter(typeof(FlameGraphJsonConverter))]
        public Frame FlameGraph { get; set; }

        [JsonPropertyName("frameSchema")]
        public string[] Schema
        {
            get => schema;
            // Assigning null stores null but skips MapSchema, so map keeps whatever it held
            // before.
            set 
            {
                schema = value;
                if (schema is object)
                {
                    MapSchema();
                }
            }
        }

        /// <summary>
        /// Groups frames by UniqueFrameKey, so frames from different call paths in the same
        /// function add up. Zero self values are dropped, and at most count entries are returned.
        /// </summary>
        public IReadOnlyCollection<TopFunction> GetTopFunctions(int count)
        {
            var functions = FlameGraph.Flatten()
                .Skip(1) // Root frame is skipped, as it has no metrics
                .GroupBy(UniqueFrameKey)
                .Select(group =>
                {
                    var key = group.Key;
                    var selfValue = group.Sum(frame => frame.SelfValue);
                    var frames = new List<Frame>();
                    frames.AddRange(group);

                    return new TopFunction(key, selfValue, new ReadOnlyCollection<Frame>(frames));
                })
                .Where(func => func.SelfValue > 0) // Skip 'noise'
                .OrderByDescending(func => func.SelfValue)
                .Take(count)
                .ToList();

            // The largest entry is first after sorting, so it always gets 100; self values 200 and
            // 50 give 100 and 25.
            if (functions.Count > 0 && functions[0].SelfValue > 0)
            {
                foreach (var function in functions)
                {
                    function.Percentage = (1.0 * function.SelfValue / functions[0].SelfValue) * 100;
                }
            }

            return functions;
        }

        /// <summary>
        /// Unlike the other overload, when onlyMyCode is true only the method-name filter applies,
        /// so entries with a zero self value can remain.
        /// </summary>
        public IReadOnlyCollection<TopFunction> GetTopFunctions(int count, ISet<string> methodNames, bool onlyMyCode)
        {
            IEnumerable<TopFunction> topFunctions = FlameGraph.Flatten()
                .Skip(1) // Root frame is skipped, as it has no metrics
                .GroupBy(UniqueFrameKey)
                .Select(group =>
                {
                    var key = group.Key;
                    var selfValue = group.Sum(frame => frame.SelfValue);
                    var frames = new List<Frame>();
                    frames.AddRange(group);

                    return new TopFunction(key, selfValue, new ReadOnlyCollection<Frame>(frames));
                });
            
            if (onlyMyCode)
            {
                topFunctions = topFunctions.Where(func => JustMyCode(func, methodNames));
            }
            else
            {
                topFunctions = topFunctions.Where(func => func.SelfValue > 0); // Skip 'noise'
            }
            
            List<TopFunction> topFunctionsList = topFunctions
                                               .OrderByDescending(func => func.SelfValue)
                                               .Take(count)
                                               .ToList();

            // If the top self value is zero, percentages are left unset, which also avoids
            // dividing by zero.
            if (topFunctionsList.Count > 0 && topFunctionsList[0].SelfValue > 0)
            {
                foreach (var function in topFunctionsList)
                {
                    function.Percentage = (1.0 * function.SelfValue / topFunctionsList[0].SelfValue) * 100;
                }
            }

            return topFunctionsList;
        }

        /// <summary>
        /// Only the group's first frame is checked, since all frames in a group share the same key
        /// strings.
        /// </summary>
        private bool JustMyCode(TopFunction topFunction, ISet<string> methodNames)
        {
            var firstFrame = topFunction.Frames.FirstOrDefault();

            if (firstFrame == null)
            {
                return false;
            }

            // A missing field interpolates as an empty string, so a frame with only a method "Run"
            // yields "..Run".
            var method = $"{GetString(firstFrame,"namespace")}.{GetString(firstFrame,"class")}.{GetString(firstFrame,"method")}";
            return methodNames.Contains(method);
        }

        public virtual string GetFrameName(Frame frame) => GetString(frame, "function");

        public virtual string GetFrameDescription(Frame frame) => GetString(frame, "package");

        /// <summary>
        /// Returns null when the frame is out of range, the name is not in the schema or the frame's
        /// row, or the index is past the end of Strings.
        /// </summary>
        public string GetString(Frame frame, string stringKey)
        {
            if (!StringExists(frame, stringKey))
            {
                return null;
            }

            // Two-level lookup: the frame's row in Frames, the column chosen by map, then that
            // index into Strings.
            return Strings[Frames[frame.Key][map[stringKey]]];
        }

        internal virtual string UniqueFrameKey(Frame frame)
        {
            if (!FrameExists(frame))
            {
                return null;
            }

            // Dropping the line column merges frames that differ only by line. For example, row
            // [3,7,9] with line at column 2 gives Strings[3] and Strings[7] joined by the
            // separator. Frames outside the table all share the null key.
            var key = Frames[frame.Key]
                .Where((_, i) => i != map["line"]) // The line should not participate in the key
                .Select(x => Strings[x]);

            return string.Join(FrameKeySeparator, key);
        }

        private bool StringExists(Frame frame, string stringKey)
        {
            // Checks each index in the order they are dereferenced in GetString, so no lookup
            // there can go out of range.
            return FrameExists(frame)
                && !string.IsNullOrEmpty(stringKey)
                && map.ContainsKey(stringKey)
                && map[stringKey] >= 0
                && map[stringKey] < Frames[frame.Key].Length
                && Frames[frame.Key][map[stringKey]] < Strings.Length;
        }

        /// <summary>
        /// For a null frame, frame?.Key is null and the lifted comparison is false.
        /// </summary>
        private bool FrameExists(Frame frame) => frame?.Key >= 0 && frame.Key < Frames.Length;

        /// <summary>
        /// Calls to this method are compiled only into builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void DumpSchema()
        {
            var builder = new StringBuilder();
            builder.AppendLine($"[Profile]");
            builder.AppendLine("-------------------------------------");
            builder.Append($"Family: ");
            builder.AppendLine(Family);
            builder.AppendLine($"Schema:");
            foreach (var key in schema)
            {
                builder.Append($"    ").AppendLine(key);
            }
            builder.AppendLine("-------------------------------------");
        }
    }
}
