/*
 * Draws the rubber-band rectangle of a mouse selection on an adorner over an element. Brush and
 * Pen style the rectangle, StartPosition and EndPosition are its opposite corners, and IsSelecting
 * both shows or collapses the adorner and gates the drawing. Every property re-renders on change,
 * and the two positions are coerced so they stay inside the adorner's current size.
 */
namespace LogGrok.Infrastructure.Behaviors.ListMouseMultiSelectionBehaviorBackend
{
  using System;
  using System.Windows;
  using System.Windows.Documents;
  using System.Windows.Media;

  public class SelectionAdorner : Adorner
  {
    public static readonly DependencyProperty BrushProperty =
      DependencyProperty.Register("Brush", typeof(Brush), typeof(SelectionAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty PenProperty =
      DependencyProperty.Register("Pen", typeof(Pen), typeof(SelectionAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty IsSelectingProperty =
      DependencyProperty.Register("IsSelecting", typeof(bool), typeof(SelectionAdorner), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnIsSelectingChanged));

    /// <summary>
    /// The coerce callback CorrectPosition clamps each corner into the adorner's bounds whenever a
    /// value is set.
    /// </summary>
    public static readonly DependencyProperty StartPositionProperty =
      DependencyProperty.Register("StartPosition", typeof(Point), typeof(SelectionAdorner), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender, null, CorrectPosition));

    public static readonly DependencyProperty EndPositionProperty =
      DependencyProperty.Register("EndPosition", typeof(Point), typeof(SelectionAdorner), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsRender, null, CorrectPosition));

    public SelectionAdorner(UIElement adornedElement)
      : base(adornedElement)
    {
      if (adornedElement == null)
      {
        throw new ArgumentNullException("adornedElement");
      }

      // Half opacity lets the rows under the rectangle show through.
      this.Opacity = 0.5;
    }

    public Brush Brush
    {
      get
      {
        return (Brush)GetValue(BrushProperty);
      }

      set
      {
        SetValue(BrushProperty, value);
      }
    }

    public Pen Pen
    {
      get
      {
        return (Pen)GetValue(PenProperty);
      }

      set
      {
        SetValue(PenProperty, value);
      }
    }

    public bool IsSelecting
    {
      get
      {
        return (bool)GetValue(IsSelectingProperty);
      }

      set
      {
        SetValue(IsSelectingProperty, value);
      }
    }

    public Point StartPosition
    {
      get
      {
        return (Point)GetValue(StartPositionProperty);
      }

      set
      {
        SetValue(StartPositionProperty, value);
      }
    }

    public Point EndPosition
    {
      get
      {
        return (Point)GetValue(EndPositionProperty);
      }

      set
      {
        SetValue(EndPositionProperty, value);
      }
    }

    /// <summary>
    /// Collapsing the adorner when selection ends hides it entirely, not just its rectangle.
    /// </summary>
    static void OnIsSelectingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((SelectionAdorner)sender).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      if (IsSelecting)
      {
        // The corners may be given in any order; Rect built from two points spans from the smaller
        // to the larger coordinates, so dragging up or left still draws correctly.
        drawingContext.DrawRectangle(Brush, Pen, new Rect(StartPosition, EndPosition));
      }

      base.OnRender(drawingContext);
    }

    /// <summary>
    /// Clamps X to 0..ActualWidth and Y to 0..ActualHeight of the adorner; e.g. with width 200, X =
    /// -5 becomes 0 and X = 250 becomes 200.
    /// </summary>
    static object CorrectPosition(DependencyObject sender, object value)
    {
      var point = (Point)value;

      var adorner = (SelectionAdorner)sender;

      point.X = Math.Max(point.X, 0);
      point.X = Math.Min(point.X, adorner.ActualWidth);

      point.Y = Math.Max(point.Y, 0);
      point.Y = Math.Min(point.Y, adorner.ActualHeight);

      return point;
    }
  }
}
