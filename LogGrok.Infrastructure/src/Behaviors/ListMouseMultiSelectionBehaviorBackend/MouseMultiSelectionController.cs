
/*
 * Implements rubber-band multi-selection and shift-click range selection for a list view, by
 * driving a selection target and an adorner that draws the selection rectangle. Enable wires the
 * same handlers to both objects and Disable removes them. A plain left press inside the list
 * starts a drag and captures the mouse. Mouse moves and scrolling then resize the rectangle and
 * highlight the items between its corners. Release or a resize ends the drag and turns those items
 * into the selection. The handlers share the drag flag, the start mouse and scroll positions, the
 * first item pressed and the list of highlighted items.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Nemerle.Core;

namespace LogGrok.Infrastructure.Behaviors.ListMouseMultiSelectionBehaviorBackend
{
  public class MouseMultiSelectionController
  {
    private readonly MouseMultiSelectionTarget _target;

    private readonly MouseMultiSelectionAdorner _adorner;

    /// <summary>
    /// Item under the mouse when the drag began, or null. A release over this same item is treated
    /// as a click that selects it.
    /// </summary>
    private ListViewItem _firstSelectedItem;


    private Point _startMousePosition;

    /// <summary>
    /// Scroll offset at drag start, kept so the rectangle's start corner can follow the content
    /// when the list scrolls mid-drag.
    /// </summary>
    private Point _startScrollBarPosition;

    /// <summary>
    /// Set only by StartDragging and cleared only by EndDragging; the move, scroll and release
    /// handlers do nothing unless it is set.
    /// </summary>
    private bool _isDragging;

    /// <summary>
    /// Items currently flagged as highlighted, so that exactly these can be unflagged later.
    /// </summary>
    private readonly IList<ListViewItem> _highlightedItems = new List<ListViewItem>();

    public MouseMultiSelectionController(MouseMultiSelectionTarget target, MouseMultiSelectionAdorner adorner)
    {
      if (adorner == null)
        throw new ArgumentNullException("adorner");
      if (target == null)
        throw new ArgumentNullException("target");

      _target = target;
      _adorner = adorner;
    }

    public MouseMultiSelectionTarget Target { get { return _target; } }

    public MouseMultiSelectionAdorner Adorner { get { return _adorner; } }

    public void Enable()
    {
      _target.Attach();

      _target.ScrollChanged += OnScrollChanged;
      _target.MouseDown += OnMouseDown;
      _target.SizeChanged += OnSizeChanged;
      _target.PreviewMouseDown += OnPreviewMouseDown;
      _target.MouseUp += OnMouseUp;
      _target.MouseMove += OnMouseMove;

      _adorner.Attach();

      // The adorner shares the move, release and preview-press handlers, so the drag is tracked
      // the same way whichever of the two raises the event.
      _adorner.MouseMove += OnMouseMove;
      _adorner.MouseUp += OnMouseUp;
      _adorner.PreviewMouseDown += OnPreviewMouseDown;
    }

    public void Disable()
    {
      _target.Detach();

      _target.ScrollChanged -= OnScrollChanged;
      _target.MouseDown -= OnMouseDown;
      _target.SizeChanged -= OnSizeChanged;
      _target.PreviewMouseDown -= OnPreviewMouseDown;
      _target.MouseUp -= OnMouseUp;
      _target.MouseMove -= OnMouseMove;

      _adorner.Detach();

      _adorner.MouseMove -= OnMouseMove;
      _adorner.MouseUp -= OnMouseUp;
      _adorner.PreviewMouseDown -= OnPreviewMouseDown;
    }

    private void OnScrollChanged(object sender, RoutedEventArgs e)
    {
      // Scrolling moves the content under a still pointer, so the rectangle must be recomputed
      // even without a mouse move.
      if (_isDragging && Mouse.LeftButton == MouseButtonState.Pressed)
      {
        UpdateAdornerPosition();
      }
    }

    private void OnSizeChanged(object sender, RoutedEventArgs e)
    {
      // Ends any drag in progress and commits a rectangle selection that is already under way.
      EndDragging();
    }

    private void OnMouseDown(object sender, RoutedEventArgs e)
    {
      _target.UnselectAllItems();
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (_isDragging && Mouse.LeftButton == MouseButtonState.Pressed)
      {
        UpdateAdornerPosition();
      }
    }

    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs args)
    {
      var isLeftButton = args.ChangedButton == MouseButton.Left;
      var originalSource = (DependencyObject)args.OriginalSource;

      var isChild = _target.IsChild(originalSource);
      var isHeader = VisualTreeWalker.FindAncestor<GridViewColumnHeader>(originalSource).IsSome;
      var isScrollbar = VisualTreeWalker.FindAncestor<ScrollBar>(originalSource).IsSome;

      var isShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
      var isControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
      // Shift is folded into the modifier flag, so a shift-click never starts a drag; it falls
      // through to the range branch below.
      isControl = isShift || isControl;

      var itemUnderMouse = _target.GetItemUnderMouse();

      if (isLeftButton)
      {
        if (!isControl && !isHeader && !isScrollbar && isChild)
        {
          // A press on an already selected item, or a double click, starts no drag and is left
          // unhandled for the list's own behaviour.
          var shouldStartDragging = itemUnderMouse.IsSome && itemUnderMouse.Value.IsSelected;

          if (!shouldStartDragging && args.ClickCount == 1)
          {
            StartDragging();
            args.Handled = true;
          }
        }
        else if (itemUnderMouse.IsSome && isShift && isChild)
        {
          // Selects a range from the current SelectedIndex to the clicked item, for example 3 to
          // 7. If nothing is selected (SelectedIndex -1), nothing happens and the event stays
          // unhandled.
          var itemIndex = _target.GetItemIndex(itemUnderMouse.Value);

          var firstSelectedIndex = _target.SelectedIndex;
          int secondSelectedIndex;

          if (!itemIndex.IsSome)
          {
            // Получили выделение на ... фиг пойми где
            secondSelectedIndex = _target.ItemsCount - 1;
          }
          else
          {
            secondSelectedIndex = itemIndex.Value;
          }

          if (firstSelectedIndex >= 0 && secondSelectedIndex >= 0)
          {
            _target.SelectItems(firstSelectedIndex, secondSelectedIndex);
            args.Handled = true;
          }
        }
      }

      if (args.Handled)
      {
        // Because the press was consumed here, focus is moved to the list explicitly.
        _target.Focus();
      }
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs args)
    {
      if (args.ChangedButton == MouseButton.Left && _isDragging)
      {
        var point = _target.GetMousePosition();
        var itemUnderMouse = _target.GetItemUnderMouse();

        // A release on the item where the drag began selects that item. Otherwise a release within
        // 10 units of the start point clears the selection: for example, (100,50) to (104,53) is a
        // distance of 5.
        if (itemUnderMouse.IsSome && itemUnderMouse.Value.Equals(_firstSelectedItem))
        {
          _target.SelectItem(itemUnderMouse.Value);
        }
        else if (point.IsSome && Point.Subtract(_startMousePosition, point.Value).Length < 10)
        {
          _target.UnselectAllItems();
        }

        EndDragging();
      }
    }

    private void StartDragging()
    {
      // A missing item or position falls back to null or (0,0).
      _firstSelectedItem = _target.GetItemUnderMouse().WithDefault(null);
      _startMousePosition = _target.GetMousePosition().WithDefault(new Point(0, 0));

      var scrollBarPosition = _target.GetScrollbarPosition();

      _startScrollBarPosition =
          scrollBarPosition.IsSome
            ? scrollBarPosition.Value
            : new Point(0, 0);

      var contentPresenter = _target.ScrollContentPresenter;

      if (contentPresenter.IsSome)
      {
        // Capturing the pointer keeps move and release events arriving even if the pointer leaves
        // the list; the drag flag is set even when no presenter is available.
        Mouse.Capture(contentPresenter.Value);
      }

      _isDragging = true;
    }

    private void EndDragging()
    {
      // The guard makes repeated calls harmless, for example a resize followed by a release.
      if (_isDragging)
      {
        if (_adorner.IsSelecting)
        {
          SelectItemsUnderAdorner();
          UnhighlightAllItems();

          _adorner.IsSelecting = false;
        }

        _firstSelectedItem = null;

        _startMousePosition = new Point(0, 0);
        _startScrollBarPosition = new Point(0, 0);

        Mouse.Capture(null);
        _isDragging = false;
      }
    }

    private Rect? GetVisualSelectionBounds()
    {
      var point = _target.GetMousePosition();
      var scrollbarPosition = _target.GetScrollbarPosition();

      var contentPresenter = _target.ScrollContentPresenter;

      if (_isDragging && point.IsSome && scrollbarPosition.IsSome && contentPresenter.IsSome)
      {
        // The start corner is shifted by the scroll delta. Starting at (20,100) with scroll
        // (0,300), scrolling to (0,340) gives the corner (20,60); with the mouse at (80,150) the
        // Rect is 60 wide and 90 high. Rect normalizes its corners, so dragging up or left works
        // too.
        var position = Point.Add(_startMousePosition, Point.Subtract(_startScrollBarPosition, scrollbarPosition.Value));
        var corner = point.Value;

        return new Rect(position, corner);
      }
      else
      {
        return null;
      }
    }

    private void UpdateAdornerPosition()
    {
      var bounds = GetVisualSelectionBounds();

      if (bounds.HasValue)
      {
        if (_adorner.IsSelecting)
        {
          _adorner.SelectionBounds = bounds.Value;
          HighlightItemsUnderAdorner();
        }
        else
        {
          // The rectangle becomes active only once it exceeds the system drag distance; the update
          // that crosses the threshold sets only the flag, and the bounds are applied on the next
          // one.
          _adorner.IsSelecting = bounds.Value.Width > SystemParameters.MinimumHorizontalDragDistance || bounds.Value.Height > SystemParameters.MinimumVerticalDragDistance;
          UnhighlightAllItems();
        }
      }
    }

    private void HighlightItemsUnderAdorner()
    {
      // Highlighting is rebuilt from scratch each time, so items that leave the rectangle lose
      // their highlight.
      UnhighlightAllItems();

      foreach (var item in GetItemsUnderAdorner())
      {
        ListMouseMultiSelectionBehavior.SetIsHighlighted(item, true);
        _highlightedItems.Add(item);
      }
    }

    private void UnhighlightAllItems()
    {
      foreach (var item in _highlightedItems)
      {
        ListMouseMultiSelectionBehavior.SetIsHighlighted(item, false);
      }

      _highlightedItems.Clear();
    }

    private void SelectItemsUnderAdorner()
    {
      _target.SelectItems(GetItemsUnderAdorner());
    }

    private IEnumerable<ListViewItem> GetItemsUnderAdorner()
    {
      var indexBounds = GetAdornerIndexBounds();

      if (indexBounds != null)
      {
        // Inclusive index range, yielded lazily; indices for which GetItemByIndex returns nothing
        // are skipped.
        for (var i = indexBounds.Item1; i <= indexBounds.Item2; ++i)
        {
          var item = _target.GetItemByIndex(i);

          if (item.IsSome)
          {
            yield return item.Value;
          }
        }
      }
    }

    private Tuple<int, int> GetAdornerIndexBounds()
    {
      // Only the items under the two corners decide the range. If either corner is not over an
      // item, or its index is unknown, null is returned and nothing is highlighted or selected.
      var firstItem = _target.GetItemUnderPoint(_adorner.SelectionBounds.TopLeft);
      var lastItem = _target.GetItemUnderPoint(_adorner.SelectionBounds.BottomRight);

      if (firstItem.IsSome && lastItem.IsSome)
      {
        var firstIndex = _target.GetItemIndex(firstItem.Value);
        var lastIndex = _target.GetItemIndex(lastItem.Value);

        if (firstIndex.IsSome && lastIndex.IsSome)
          return Tuple.Create(firstIndex.Value, lastIndex.Value);
        else
          return null;
      }
      else
      {
        return null;
      }
    }
  }
}
