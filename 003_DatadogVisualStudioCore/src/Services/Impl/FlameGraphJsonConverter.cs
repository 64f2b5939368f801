/*
 * Builds a tree of Frame objects from nested JSON arrays, where each array becomes a frame, its
 * first two numbers become Key and TotalValue, and nested arrays become child frames; writing is
 * not supported. A stack holds the chain of open frames.
 */
using Datadog.VisualStudio.Core.Models;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Services.Impl
{
    public class FlameGraphJsonConverter : JsonConverter<Frame>
    {
        public override Frame Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var stack = new Stack<Frame>();
            // The reader's depth at the outer array is remembered so the matching EndArray, at the
            // same depth, marks the root.
            int startDepth = reader.CurrentDepth;

            do
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.StartArray:
                    {
                        var frame = new Frame();
                        if (stack.Count > 0)
                        {
                            stack.Peek().Frames.Add(frame);
                        }

                        stack.Push(frame);
                        break;
                    }

                    case JsonTokenType.EndArray:
                    {
                        var frame = stack.Pop();
                        if (reader.CurrentDepth == startDepth)
                        {
                            return frame;
                        }

                        // A frame with zero Key and TotalValue is treated as a bare wrapper: e.g.
                        // in [5,9,[[2,4],[3,5]]] the wrapper's frames [2,4] and [3,5] replace
                        // frame 5's child list and get it as Parent. An empty wrapper is simply
                        // removed.
                        if (frame.Key == 0 && frame.TotalValue == 0L)
                        {
                            if (frame.Frames.Count > 0)
                            {
                                var parent = stack.Peek();
                                parent.Frames = frame.Frames;
                                foreach (var child in parent.Frames)
                                {
                                    child.Parent = parent;
                                }
                            }
                            else
                            {
                                stack.Peek().Frames.Remove(frame);
                            }
                        }

                        break;
                    }

                    // A number is read as Key, then the reader advances once so the next token is
                    // read as TotalValue, e.g. [2,4] gives Key 2 and TotalValue 4.
                    case JsonTokenType.Number:
                    {
                        var frame = stack.Peek();
                        frame.Key = reader.GetInt32();
                        reader.Read();
                        frame.TotalValue = reader.GetInt64();
                        break;
                    }
                }
            }
            while (reader.Read());

            // Reached only when input ends before the outer array closes.
            throw new SerializationException();
        }

        public override void Write(Utf8JsonWriter writer, Frame value, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
