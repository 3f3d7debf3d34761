/*
 * Wraps a list view for a mouse-driven multi-selection behavior: it forwards the list's routed
 * mouse, scroll and size events, hit-tests points against the list's own scroll content presenter,
 * maps between item containers and indices, and applies selections. The presenter is cached and
 * looked up again on Attach, on every Loaded and whenever the list's View property changes, and
 * each lookup raises ScrollContentPresenterChanged. Unloaded calls Detach, so Attach must be
 * called again to keep tracking the list. Mouse, point and scrollbar queries return None while no
 * presenter is cached.
 */
namespace LogGrok.Infrastructure.Behaviors.ListMouseMultiSelectionBehaviorBackend
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  using Nemerle.Core;
  using ListView = LogGrok.Infrastructure.ListView;

  public class MouseMultiSelectionTarget
  {
    readonly ListView _listView;
    /// <summary>
    /// Cached result of UpdateScrollContentPresenter; mouse positions and hit tests are in this
    /// presenter's coordinates.
    /// </summary>
    option<ScrollContentPresenter> _scrollContentPresenter;
    EventHandler _scrollContentPresenterChanged;
    /// <summary>
    /// Shared by all instances and used to watch changes of the list's View property.
    /// </summary>
    static readonly System.ComponentModel.DependencyPropertyDescriptor ViewPropertyDescriptor =
        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ListView.ViewProperty, typeof(ListView));

    public MouseMultiSelectionTarget(ListView listView)
    {
      if (listView == null)
      {
        throw new ArgumentNullException("listView");
      }

      _listView = listView;
      // A no-op subscriber keeps the delegate non-null, so UpdateScrollContentPresenter can invoke
      // it without a null check.
      this.ScrollContentPresenterChanged += (_, __) => { };
    }
    
    public event EventHandler ScrollContentPresenterChanged
    {
      add
      {
        lock (this)
        {
          _scrollContentPresenterChanged += value;
        }
      }

      remove
      {
        lock (this)
        {
          _scrollContentPresenterChanged -= value;
        }
      }
    }

    /// <summary>
    /// Handlers are registered on the list itself, so they also receive these routed events when
    /// they bubble up from its descendants, such as the inner ScrollViewer.
    /// </summary>
    public event RoutedEventHandler ScrollChanged
    {
      add { _listView.AddHandler(ScrollViewer.ScrollChangedEvent, value); }
      remove { _listView.RemoveHandler(ScrollViewer.ScrollChangedEvent, value); }
    }

    public event RoutedEventHandler SizeChanged
    {
      add { _listView.AddHandler(FrameworkElement.SizeChangedEvent, value); }
      remove { _listView.RemoveHandler(FrameworkElement.SizeChangedEvent, value); }
    }

    public event RoutedEventHandler MouseDown
    {
      add { _listView.AddHandler(UIElement.MouseDownEvent, value); }
      remove { _listView.RemoveHandler(UIElement.MouseDownEvent, value); }
    }

    public event MouseButtonEventHandler PreviewMouseDown
    {
      add { _listView.AddHandler(UIElement.PreviewMouseDownEvent, value); }
      remove { _listView.RemoveHandler(UIElement.PreviewMouseDownEvent, value); }
    }

    public event MouseButtonEventHandler MouseUp
    {
      add { _listView.AddHandler(UIElement.MouseUpEvent, value); }
      remove { _listView.RemoveHandler(UIElement.MouseUpEvent, value); }
    }

    public event MouseEventHandler MouseMove
    {
      add { _listView.AddHandler(UIElement.MouseMoveEvent, value); }
      remove { _listView.RemoveHandler(UIElement.MouseMoveEvent, value); }
    }

    public int SelectedIndex
    {
      [Pure]
      get
      {
        return _listView.SelectedIndex;
      }
    }

    public int ItemsCount
    {
      [Pure]
      get
      {
        return _listView.Items.Count;
      }
    }

    public option<ScrollContentPresenter> ScrollContentPresenter
    {
      [Pure]
      get
      {
        return _scrollContentPresenter;
      }
    }

    /// <summary>
    /// Looks up the presenter at once as well, so a list that is already loaded gets one without
    /// waiting for Loaded.
    /// </summary>
    public void Attach()
    {
      _listView.Loaded += OnListViewLoaded;
      _listView.Unloaded += OnListViewUnloaded;
      ViewPropertyDescriptor.AddValueChanged(_listView, OnListViewChanged);

      UpdateScrollContentPresenter();
    }

    /// <summary>
    /// Leaves the cached presenter in place, so position queries keep using the last one found.
    /// </summary>
    public void Detach()
    {
      _listView.Loaded -= OnListViewLoaded;
      _listView.Unloaded -= OnListViewUnloaded;
      ViewPropertyDescriptor.RemoveValueChanged(_listView, OnListViewChanged);
    }

    /// <summary>
    /// True only when the nearest ListView ancestor found for obj is this list; an element inside a
    /// nested list view gives false.
    /// </summary>
    public bool IsChild(DependencyObject obj)
    {
      var answer = VisualTreeWalker.FindAncestor<ListView>(obj);

      return answer.IsSome && answer.Value.Equals(_listView);
    }
    
    public option<Point> GetMousePosition()
    {
      var presenter = ScrollContentPresenter;

      if (presenter.IsSome)
      {
        return new option<Point>.Some(Mouse.GetPosition(presenter.Value));
      }

      return option<Point>.None._N_constant_object;
    }

    public option<ListViewItem> GetItemUnderMouse()
    {
      var point = GetMousePosition();

      if (point.IsSome)
      {
        return GetItemUnderPoint(point.Value);
      }

      return option<ListViewItem>.None._N_constant_object;
    }

    /// <summary>
    /// p must be in presenter coordinates, as GetMousePosition returns; the hit visual is walked up
    /// to its ListViewItem container.
    /// </summary>
    public option<ListViewItem> GetItemUnderPoint(Point p)
    {
      var presenter = ScrollContentPresenter;
      var result = presenter.IsSome ? VisualTreeHelper.HitTest(presenter.Value, p) : null;

      if (result != null)
      {
        return VisualTreeWalker.FindAncestor<ListViewItem>(result.VisualHit, presenter.Value);
      }

      return option<ListViewItem>.None._N_constant_object;
    }

    /// <summary>
    /// IndexFromContainer gives -1 for an element that is not a container of this list, and a null
    /// item is mapped to -1, so both yield None.
    /// </summary>
    public option<int> GetItemIndex(ListViewItem item)
    {
      int index = item == null ? -1 : _listView.ItemContainerGenerator.IndexFromContainer(item);

      if (index >= 0)
      {
        return new option<int>.Some(index);
      }

      return option<int>.None._N_constant_object;
    }

    /// <summary>
    /// ContainerFromIndex gives null when no container is generated for the index, for example a
    /// virtualized row, which yields None; negative indices skip the call.
    /// </summary>
    public option<ListViewItem> GetItemByIndex(int index)
    {
      var container = index < 0 ? null : _listView.ItemContainerGenerator.ContainerFromIndex(index);

      if (container != null)
      {
        return new option<ListViewItem>.Some((ListViewItem)container);
      }

      return option<ListViewItem>.None._N_constant_object;
    }

    /// <summary>
    /// Scales each scroll offset by the list's size over the viewport size; e.g. ActualHeight 400,
    /// ViewportHeight 20 and VerticalOffset 50 give 400 / 20 * 50 = 1000.
    /// </summary>
    public option<Point> GetScrollbarPosition()
    {
      var presenter = ScrollContentPresenter;
      var scrollViewer =
        presenter.IsSome
          ? VisualTreeWalker.FindAncestor<ScrollViewer>(presenter.Value)
          : option<ScrollViewer>.None._N_constant_object;

      if (scrollViewer.IsSome)
      {
        var viewer = scrollViewer.Value;
        var width = _listView.ActualWidth / viewer.ViewportWidth * viewer.HorizontalOffset;
        var height = _listView.ActualHeight / viewer.ViewportHeight * viewer.VerticalOffset;
        return new option<Point>.Some(new Point(width, height));
      }

      return option<Point>.None._N_constant_object;
    }

    public void UnselectAllItems()
    {
      _listView.SelectedItems.Clear();
    }

    /// <summary>
    /// Clearing first makes the item the only selection.
    /// </summary>
    public void SelectItem(ListViewItem item)
    {
      _listView.SelectedItems.Clear();
      item.IsSelected = true;
    }

    public void SelectItems(IEnumerable<ListViewItem> items)
    {
      _listView.SelectedItems.Clear();
      foreach (var item in items)
      {
        item.IsSelected = true;
      }
    }

    /// <summary>
    /// Selects the inclusive range between the two indices in either order. When endIndex is the
    /// larger, GetEnd caps the span at 524288 above startIndex; e.g. start 10 and end 600000 give
    /// count 599990 and end 600000 - 75702 = 524298.
    /// </summary>
    public void SelectItems(int startIndex, int endIndex)
    {
      int maxContainerSelection = 1000;

      int GetEnd(int start, int end)
      {
        const int maxCount = 524288;
        int count = end - start;

        return
          count <= maxCount
            ? end
            : end - (count - maxCount);
      }

      var min = Math.Min(startIndex, endIndex);
      var max = GetEnd(startIndex, Math.Max(startIndex, endIndex));

      var allItems = new List<object>();
      for (var i = min; i <= max; i++)
      {
        allItems.Add(_listView.Items[i]);
      }

      // Spans above 1000 go straight to the list's bulk selection of data items without looking up
      // containers.
      if ((max - min) > maxContainerSelection)
      {
        _listView.SelectItems(allItems);
        return;
      }

      var items = allItems.Select(a => _listView.ItemContainerGenerator.ContainerFromItem(a)).ToArray();

      // A missing container means a row is not generated, so selection falls back to the data
      // items.
      if (items.Any(o => o == null))
      {
        _listView.SelectItems(allItems);
      }
      else
      {
        // Every item in the range has a container here, so selection goes through the container
        // overload, which clears first.
        SelectItems(items.OfType<ListViewItem>());
      }
    }

    public void Focus()
    {
      _listView.Focus();
    }

    void UpdateScrollContentPresenter()
    {
      // Picks the presenter whose content is the ItemsPresenter and whose ScrollViewer is the
      // list's own, the one its template makes, which skips presenters inside item templates.
      var presenter =
        (from container in VisualTreeWalker.GetVisualChildren<ScrollContentPresenter>(_listView)
        where container.Content is ItemsPresenter
        where container.LocateAncestor<ScrollViewer>().TemplatedParent == _listView
        select container).FirstOrDefault();

      if (presenter != null)
      {
        _scrollContentPresenter = new option<ScrollContentPresenter>.Some(presenter);
      }
      else
      {
        _scrollContentPresenter = option<ScrollContentPresenter>.None._N_constant_object;
      }

      _scrollContentPresenterChanged(this, EventArgs.Empty);
    }

    void OnListViewLoaded(object sender, RoutedEventArgs e)
    {
      UpdateScrollContentPresenter();
    }

    void OnListViewChanged(object sender, EventArgs e)
    {
      UpdateScrollContentPresenter();
    }

    /// <summary>
    /// Unloading drops the event subscriptions; a reload is only seen after Attach is called again.
    /// </summary>
    void OnListViewUnloaded(object sender, RoutedEventArgs e)
    {
      Detach();
    }
  }
}
