/*
 * Draws a profile's call tree as a flame graph on a canvas, with one colored rectangle per frame
 * and one row per call depth. Children sit left to right under their parent, each sized in
 * proportion to its total value. Changing Profile or ProfileType redraws immediately, while size
 * changes are delayed by a 100 ms timer and cause a single redraw. Render gathers every rectangle
 * through the recursive ComputeRectangles before swapping them onto the canvas. Each rectangle
 * gets its tooltip from GetDescription and its brush from GetBrush.
 */
#nullable enable

using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Util;
using Datadog.VisualStudio.Shared.Views.Converters;
using Humanizer;
using Frame = Datadog.VisualStudio.Core.Models.Frame;

namespace Datadog.VisualStudio.Shared.Views
{
    internal class FlameGraph : UserControl
    {
        private const int Spacing = 1;

        private readonly bool invert;
        private readonly int rowHeight = 22;
        private readonly double threshold = 0.5;
        private readonly Random rnd = new();

        private static readonly BrushConverter BrushConverter = new();
        private static readonly Brush[] SafeBrushes = new[]
        {
            "#345c34",
            "#342444",
            "#183038",
            "#5c5695",
            "#FF4D6082",
            "#FF442359",
            "#FF1B293E",
        }.Select(v => (SolidColorBrush)BrushConverter.ConvertFrom(v)).ToArray<Brush>();

        public static readonly DependencyProperty ProfileProperty = DependencyProperty.Register(
            nameof(Profile),
            typeof(Profile),
            typeof(FlameGraph),
            new FrameworkPropertyMetadata(null, OnProfileChanged));

        public static readonly DependencyProperty ProfileTypeProperty = DependencyProperty.Register(
            nameof(ProfileType),
            typeof(ProfileType),
            typeof(FlameGraph),
            new FrameworkPropertyMetadata(null, OnProfileTypeChanged));

        private readonly Canvas canvas = new();
        private readonly ValueConverter valueConverter = new();
        /// <summary>
        /// Maps a frame's value in the color column to a brush, so frames with the same value keep
        /// the same randomly chosen color for the life of the control.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, System.Windows.Media.Brush> brushes = new();
        private readonly DispatcherTimer resizeTimer = new() { Interval = TimeSpan.FromMilliseconds(100), IsEnabled = false };

        public FlameGraph()
        {
            Content = canvas;

            SizeChanged += OnSizeChanged;
            resizeTimer.Tick += OnResizeTimerTick;
        }

        public Profile? Profile
        {
            get => (Profile?)GetValue(ProfileProperty);
            set => SetValue(ProfileProperty, value);
        }

        public ProfileType? ProfileType
        {
            get => (ProfileType?)GetValue(ProfileTypeProperty);
            set => SetValue(ProfileTypeProperty, value);
        }

        private void Render()
        {
            if (Profile?.FlameGraph == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            try
            {
                var rectangles = new System.Collections.Generic.List<UIElement>();
                // The root starts at depth 1 and spans the full current width; the returned value
                // is the deepest level reached.
                var depth = ComputeRectangles(Profile.FlameGraph, 0, ActualWidth, 0, rectangles);

                // For example, depth 3 with 22 px rows makes the control 88 px tall.
                Height = (depth + 1) * rowHeight;

                // The old children are cleared and the new ones added inside a DisableProcessing
                // block, so the dispatcher does no work between the two steps.
                using (Dispatcher.DisableProcessing())
                {
                    canvas.Children.Clear();

                    foreach (var rectangle in rectangles)
                    {
                        canvas.Children.Add(rectangle);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private int ComputeRectangles(
            Frame frame,
            int parentDepth,
            double width,
            double left,
            System.Collections.Generic.List<UIElement> rectangles)
        {
            var depth = parentDepth + 1;
            double children = frame.Frames.Sum(item => item.TotalValue);
            var percentage = children / frame.TotalValue;
            // With total 100, width 200 and children of 30 and 20, children is 50, percentage 0.5
            // and factor 100. The child widths become 60 and 40, and the remaining 100 px shows
            // this frame's own value.
            var factor = width * percentage;
            var offset = left;

            // Frames narrower than 1.5 px are neither drawn nor descended into, but the returned
            // depth still counts their level.
            if (width - 1 < threshold)
            {
                // Stop recursion.
                return depth;
            }

            // Mouse-over switches to a white background with black text; otherwise the frame's
            // palette brush and white text are used.
            var focusedTrigger = new Trigger { Property = IsMouseOverProperty, Value = true };

            focusedTrigger.Setters.Add(new Setter { Property = BackgroundProperty, Value = Brushes.White });
            focusedTrigger.Setters.Add(new Setter { Property = ForegroundProperty, Value = Brushes.Black });

            var style = new Style();

            style.Setters.Add(new Setter { Property = BackgroundProperty, Value = GetBrush(frame) });
            style.Setters.Add(new Setter { Property = ForegroundProperty, Value = Brushes.White });
            style.Triggers.Add(focusedTrigger);

            // One pixel is trimmed from the width and the height so that neighboring rectangles
            // show a gap.
            var border = new Border
            {
                Width = width - 1,
                Height = rowHeight - 1,
                ToolTip = GetDescription(frame),
                Style = style,
            };

            // Only rectangles wider than 25 px get a label, and the label is cut with an ellipsis
            // when it does not fit.
            if (width > 25)
            {
                var text = new TextBlock
                {
                    Margin = new Thickness(1),
                    Text = Profile!.GetFrameName(frame),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                };

                border.Child = text;
            }

            Canvas.SetLeft(border, left);
            // Rows stack down from the top, with the root at 0 and each level one rowHeight lower;
            // with invert set, positions are measured from ActualHeight instead.
            Canvas.SetTop(
                border,
                invert ? ActualHeight - (depth - 1) * rowHeight : (depth - 1) * rowHeight);

            rectangles.Add(border);

            foreach (var child in frame.Frames)
            {
                var childWidth = child.TotalValue / children * factor;

                // Each child gets parentDepth + 1 rather than depth, because depth may already
                // hold a deeper sibling's result.
                depth = Math.Max(depth, ComputeRectangles(child, parentDepth + 1, childWidth, offset, rectangles));

                offset += childWidth;
            }

            return depth;
        }

        private string GetDescription(Frame node)
        {
            var builder = StringBuilderCache.Acquire(360);

            // Each schema column with a nonzero value for this frame adds a line. The line column
            // prints the number itself, and every other column looks the value up in the profile's
            // string table.
            for (var i = 0; i < Profile!.Schema.Length; i++)
            {
                if (Profile.Frames[node.Key][i] != 0)
                {
                    builder.Append(Profile.Schema[i].Titleize()).Append(": ");

                    if (Profile.Schema[i] == "line")
                    {
                        builder.AppendLine($"{Profile.Frames[node.Key][i]}");
                    }
                    else
                    {
                        builder.AppendLine(Profile.Strings[Profile.Frames[node.Key][i]]);
                    }
                }
            }

            builder.Append("Self ").Append(ProfileType!.Attributes.Label).Append(": ");
            builder.AppendLine(valueConverter.Convert(new object[] { node.SelfValue, ProfileType.Attributes.Unit }, null, null, System.Globalization.CultureInfo.CurrentCulture).ToString());

            builder.Append("Total ").Append(ProfileType.Attributes.Label).Append(": ");
            builder.AppendLine(valueConverter.Convert(new object[] { node.TotalValue, ProfileType.Attributes.Unit }, null, null, System.Globalization.CultureInfo.CurrentCulture).ToString());

            return StringBuilderCache.GetStringAndRelease(builder);
        }

        private System.Windows.Media.Brush GetBrush(Frame node)
        {
            if (brushes.TryGetValue(Profile!.Frames[node.Key][Profile.ColorSchemaIndex], out var brush))
            {
                return brush;
            }

            brush = SafeBrushes[rnd.Next(SafeBrushes.Length)];
            brushes.Add(Profile.Frames[node.Key][Profile.ColorSchemaIndex], brush);

            return brush;
        }

        private static void OnProfileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((FlameGraph)d).Render();

        private static void OnProfileTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((FlameGraph)d).Render();

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Enabling, stopping and restarting the timer resets its 100 ms countdown, so a burst
            // of size changes produces a single redraw after the last change.
            resizeTimer.IsEnabled = true;
            resizeTimer.Stop();
            resizeTimer.Start();
        }

        private void OnResizeTimerTick(object sender, EventArgs e)
        {
            resizeTimer.IsEnabled = false;
            Render();
        }
    }
}
