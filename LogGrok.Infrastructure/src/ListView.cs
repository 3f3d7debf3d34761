/*
 * Extends the WPF ListView with a Copy command for the selected items, a ReadOnlySelectedItems
 * mirror of the selection, and auto-fitting of GridView columns when the list loads or first gets
 * items. Arrow keys focus the current row before the base handles them. Above a large item count,
 * range-selection keys are suppressed; _storedItemCount feeds both of these checks.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;
using Nemerle.Collections;

namespace LogGrok.Infrastructure
{
  public class ListView : System.Windows.Controls.ListView
  {
    public ListView() : base()
    {
      // Copy is enabled only while something is selected; marking the CanExecute query handled
      // stops it from routing further.
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (sender, e) => CopySelectedItemsToClipboard(), (sender, e) => { e.CanExecute = !((ICollection)this.SelectedItems).IsEmpty(); e.Handled = true; } ));
      this.Loaded += (sender, e) => ResetColumnsWidth(); 
    }

    public static readonly DependencyProperty ReadOnlySelectedItemsProperty = DependencyProperty.Register("ReadOnlySelectedItems", typeof (IEnumerable), typeof (ListView));

    public void SelectItems(IEnumerable items) { SetSelectedItems(items); }

    public IEnumerable ReadOnlySelectedItems { get { return (IEnumerable)GetValue(ReadOnlySelectedItemsProperty); } set { SetValue(ReadOnlySelectedItemsProperty, value); } }

    protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
      base.OnItemsSourceChanged(oldValue, newValue);
      
      if(newValue == null)
        _storedItemCount = 0;
      else
      {
        var source = newValue.Cast<object>();
        // Columns are refitted only when the new source has items; an empty source waits for
        // OnItemsChanged to see the first item.
        if(source.Any())
          ResetColumnsWidth();

        _storedItemCount = this.Items.Count;        
      }
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
      switch(e.Action)
      {
        // Reset notifications skip the base handler, but the stored count below is still
        // refreshed.
        case NotifyCollectionChangedAction.Reset: break;
        default: base.OnItemsChanged(e); break;
      }

      // Refits only on the move from empty to filled, for example a stored count of 0 and 5 items
      // now; growing from 5 to 9 does not refit.
      if(_storedItemCount == 0 && this.Items.Count > 0)
        ResetColumnsWidth();

      _storedItemCount = this.Items.Count;
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);
      if(SelectedIndex >= 0)
        this.Items.MoveCurrentToPosition(SelectedIndex);
        
      this.ReadOnlySelectedItems = this.SelectedItems;
    }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With more than 524288 items, Shift+Up, Shift+Down and Ctrl+A are marked handled
            // here, so they never reach OnKeyDown.
            if(_storedItemCount > 524288)
            {
                var modifiersMask = Keyboard.Modifiers;
                switch(e.Key)
                {
                case Key.Up: e.Handled = modifiersMask.HasFlag(ModifierKeys.Shift); break;
                case Key.Down: e.Handled = modifiersMask.HasFlag(ModifierKeys.Shift); break;
                case Key.A: e.Handled = modifiersMask.HasFlag(ModifierKeys.Control); break;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
                switch(e.Key)
                {
                    case Key.Down:
                    case Key.Up:
                        {
                            // Picks the row to focus: the current item's container, else the
                            // container at the current position, else the one at SelectedIndex;
                            // each lookup is null when that row has no generated container.
                            DependencyObject selectedContainer =
                                ItemContainerGenerator.ContainerFromItem(Items.CurrentItem) == null
                                    ? (ItemContainerGenerator.ContainerFromIndex(Items.CurrentPosition) == null
                                        ? ItemContainerGenerator.ContainerFromIndex(SelectedIndex)
                                        : ItemContainerGenerator.ContainerFromIndex(Items.CurrentPosition))
                                    : ItemContainerGenerator.ContainerFromItem(Items.CurrentItem);

                            // With no container found, the key goes straight to the base handler;
                            // otherwise the row is focused first, so arrow navigation starts from
                            // it.
                            if(selectedContainer == null)
                                base.OnKeyDown(e);
                            else if(selectedContainer is UIElement selectedUIElementContainer)
                            {
                                if(!ReferenceEquals(Keyboard.FocusedElement, selectedUIElementContainer))
                                    selectedUIElementContainer.Focus();

                                base.OnKeyDown(e);
                            }
                        }
                        break;
                    default:
                        base.OnKeyDown(e);
                        break;
                }
        }

    private void ResetColumnsWidth()
    {
      // Only GridView views have columns to fit; ApplicationIdle priority lets pending layout
      // finish before widths change.
      var view = View as GridView;
      if(view != null)
        Dispatcher.BeginInvoke(new Action(() => ResetWidth(view)), DispatcherPriority.ApplicationIdle);      
    }

    private void CopySelectedItemsToClipboard()
    {
      
      var builder = new StringBuilder();
      foreach(var item in SelectedItems)
      {
        builder.Append(item);
        builder.Append("\r\n");
      }

      builder.Replace("\0", string.Empty);
      Clipboard.SetText(builder.ToString());
    }

    // Calculates ListView.Width - (Summary of ActualWidth Columns.Take(Columns.Count-1)) - ScrollBars.ActualWidth
    private double CalculateRemainingSpace(GridView gridView)
    {
      if(this.ActualWidth == double.NaN)
        Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

      // Example: ActualWidth 800, earlier columns 100 and 150 wide, and ScrollWidth 17 give 800 -
      // 250 - 34 = 516.
      var remainingSpace = ActualWidth 
        - gridView.Columns.Take(gridView.Columns.Count - 1).Sum(c => c.ActualWidth) 
        - SystemParameters.ScrollWidth * 2;

      return remainingSpace;
    }

    // Calculates and updates last column width
    private void UpdateLastColumnWidth(GridView view)
    {
      // Last throws on an empty column list; the last column only grows here and is never
      // narrowed.
      var lastColumn = view.Columns.Last();
      var remainingSpace = CalculateRemainingSpace(view);
      if(lastColumn.ActualWidth < remainingSpace)
        lastColumn.Width = remainingSpace;
    }

    private void ResetWidth(GridView view)
    {
      // Clearing Width returns every column but the last to automatic size; the last column is
      // sized in a second idle pass, after those widths are measured.
      foreach(var column in view.Columns.Take(view.Columns.Count - 1))
      {
        column.Width = 1; // Hack for start AutofitGridViewColumn Load
        column.ClearValue(GridViewColumn.WidthProperty);
      }
      Dispatcher.BeginInvoke(new Action(() => UpdateLastColumnWidth(view)), DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Item count at the last ItemsSource or Items change, used to spot the first items arriving
    /// and for the large-list key limit.
    /// </summary>
    private int _storedItemCount;
  }
}
