/*
 * Draws a bordered callout shape behind an adornment: a rectangle with a small pointer notch near
 * one corner, filled with a brush and outlined in the theme's help-search border color. The
 * control copies its own rendered size into the width and height properties. Any change to size or
 * brush then rebuilds the path geometry, but only after IsBelowTarget has been called once.
 * IsBelowTarget chooses whether the shape is drawn as built or mirrored vertically, so the notch
 * points down or up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.VisualStudio.PlatformUI;

namespace Datadog.VisualStudio.Shared.Views;

public class AdornmentBackgroundView : UserControl
{
    public static readonly DependencyProperty ControlWidthProperty =
        DependencyProperty.Register(nameof(ControlWidth), typeof(double), typeof(AdornmentBackgroundView), new PropertyMetadata(480.0, OnDimensionsChanged));

    public static readonly DependencyProperty ControlHeightProperty =
        DependencyProperty.Register(nameof(ControlHeight), typeof(double), typeof(AdornmentBackgroundView), new PropertyMetadata(80.0, OnDimensionsChanged));

    public static readonly DependencyProperty ControlBackgroundProperty =
        DependencyProperty.Register(nameof(ControlBackground), typeof(Brush), typeof(AdornmentBackgroundView), new PropertyMetadata(Brushes.Black, OnDimensionsChanged));

    /// <summary>
    /// How far above the geometry's bottom the rectangle's lower edge sits; the notch tip reaches 8
    /// units below that edge.
    /// </summary>
    private const int TriangleSize = 18;
    /// <summary>
    /// Stays false until IsBelowTarget runs, so property changes before then redraw nothing.
    /// </summary>
    private bool initialized;
    private bool isBelowTarget;
    private readonly Path _path;

    public double ControlWidth
    {
        get { return (double)GetValue(ControlWidthProperty); }
        set { SetValue(ControlWidthProperty, value); }
    }

    public double ControlHeight
    {
        get { return (double)GetValue(ControlHeightProperty); }
        set { SetValue(ControlHeightProperty, value); }
    }

    public Brush ControlBackground
    {
        get { return (Brush)GetValue(ControlBackgroundProperty); }
        set { SetValue(ControlBackgroundProperty, value); }
    }

    public AdornmentBackgroundView()
    {
        // Stretch.Fill rescales the geometry's bounds to the control, so the coordinates set
        // proportions rather than exact pixels; for example, at the default 480 by 80, the notch
        // tip at y 70 becomes the bottom edge.
        _path = new Path
        {
            StrokeThickness = 1,
            Stretch = Stretch.Fill,
            Fill = ControlBackground
        };

        // A resource reference rather than a fixed brush, so the outline follows theme changes.
        _path.SetResourceReference(Shape.StrokeProperty, EnvironmentColors.HelpSearchBorderBrushKey);

        var grid = new Grid();
        grid.Children.Add(_path);

        Content = grid;

        // Writing the new size into the properties fires OnDimensionsChanged, which redraws the
        // shape at that size.
        SizeChanged += (s, e) =>
        {
            ControlWidth = e.NewSize.Width;
            ControlHeight = e.NewSize.Height;
        };
    }

    private static void OnDimensionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var view = (AdornmentBackgroundView)d;
        if (view.initialized)
        {
            view._path.Fill = view.ControlBackground;
            view._path.Data = view.CreateGeometry(view.ControlWidth, view.ControlHeight);
        }
    }

    private Geometry CreateGeometry(double width, double height)
    {
        try
        {
            var figures = new PathFigureCollection {
                new PathFigure
                {
                    StartPoint = new Point(0, 0),
                    IsClosed = true,

                    Segments = new PathSegmentCollection
                    {
                        new LineSegment(new Point(width, 0), true),
                        new LineSegment(new Point(width, height - TriangleSize - 2), true),
                        new LineSegment(new Point(30, height - TriangleSize), true),
                        new LineSegment(new Point(24, height - TriangleSize + 8), true),
                        new LineSegment(new Point(18, height - TriangleSize), true),
                        new LineSegment(new Point(0, height - TriangleSize), true),
                    }
                }
            };

            // When mirrored with a scale of -1 on Y, the notch ends up along the top edge;
            // Stretch.Fill then moves the negative coordinates back into the control.
            return !isBelowTarget ? new PathGeometry() { Figures = figures } : new PathGeometry(figures, FillRule.EvenOdd, new ScaleTransform(scaleX: 1, scaleY: -1));
        }
        catch
        {
            // Any failure while building yields an empty geometry, so nothing is drawn and no
            // exception escapes.
            return Geometry.Empty;
        }
    }

    /// <summary>
    /// Sets the orientation, draws at once with the current size, and from then on lets size and
    /// brush changes redraw.
    /// </summary>
    public void IsBelowTarget(bool isBelowTarget)
    {
        this.isBelowTarget = isBelowTarget;
        _path.Data = CreateGeometry(ControlWidth, ControlHeight);
        initialized = true;
    }
}
