/*
 * Lets a Grid show or hide one of its rows through three attached properties: Row is the
 * RowDefinition to manage, Index is where it sits when shown, and IsVisible says whether it is in
 * the grid. A change to any of them runs one shared callback that re-reads all three, so they can
 * be set in any order. Nothing happens until Row is non-null and Index is non-negative.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LogGrok.Search.Behaviors
{
  /// <summary>
  /// Enables manipulation with Grid's RowDefinitions.
  /// </summary>
  public static class HideableRowBehavior
  {
    static HideableRowBehavior()
    {
      RowProperty = DependencyProperty.RegisterAttached(
        "Row",
        typeof(RowDefinition), 
        typeof(HideableRowBehavior ),
        new PropertyMetadata(null, OnHideableRowChanged));

      IsVisibleProperty = DependencyProperty.RegisterAttached(
        "IsVisible",
        typeof(bool),
        typeof(HideableRowBehavior),
        new PropertyMetadata(false, OnHideableRowChanged));

      // The default of -1 keeps the row untouched until an index is set.
      IndexProperty = DependencyProperty.RegisterAttached(
        "Index",
        typeof(int),
        typeof(HideableRowBehavior),
        new PropertyMetadata(-1, OnHideableRowChanged));

    }
    public static readonly DependencyProperty RowProperty;
    public static readonly DependencyProperty IsVisibleProperty;
    public static readonly DependencyProperty IndexProperty;

    public static RowDefinition GetRow(Grid grid)
    {
      if (object.ReferenceEquals(grid, null))
        throw new ArgumentNullException("grid");

      return (RowDefinition)grid.GetValue(RowProperty);
    }

    public static bool GetIsVisible(Grid grid)
    {
      if (object.ReferenceEquals(grid, null))
        throw new ArgumentNullException("grid");

      return (bool)grid.GetValue(IsVisibleProperty);
    }

    public static int GetIndex(Grid grid)
    {
      if (object.ReferenceEquals(grid, null))
        throw new ArgumentNullException("grid");

      return (int)grid.GetValue(IndexProperty);
    }

    /// <summary>
    /// Only Grid targets work, since the cast fails on any other element. Example: rows [A, R, B]
    /// with Row R and Index 1; IsVisible false gives [A, B], and true inserts R again, giving [A,
    /// R, B].
    /// </summary>
    private static void OnHideableRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var grid = (Grid)d;
      var row = GetRow(grid);
      var index = GetIndex(grid);
      var isVisible = GetIsVisible(grid);
      if (row != null && index >= 0)
      {
        // Removing first stops the row being added twice, and Remove returns false when the row is
        // already absent. Index must not exceed the row count left after removal.
        grid.RowDefinitions.Remove(row);
        if (isVisible)
        {
          grid.RowDefinitions.Insert(index, row);
        }
      }
    }
    
    public static void SetRow(Grid grid, RowDefinition value)
    {
      if (object.ReferenceEquals(grid, null))
        throw new ArgumentNullException("grid");

      grid.SetValue(RowProperty, value);
    }

    public static void SetIsVisible(Grid grid, bool value)
    {
      if (object.ReferenceEquals(grid, null))
        throw new ArgumentNullException("grid");

      grid.SetValue(IsVisibleProperty, value);
    }
    
    public static void SetIndex(Grid grid, int value)
    {
      if (object.ReferenceEquals(grid, null))
        throw new ArgumentNullException("grid");

      grid.SetValue(IndexProperty, value);
    }
  }
}
