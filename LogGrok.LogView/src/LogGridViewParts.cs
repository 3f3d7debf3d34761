using System.Windows.Controls;
using System.Windows.Data;
using LogGrok.Controls;

namespace LogGrok.LogView
{
    public class LogGridViewColumn : GridViewColumn
    {
    }

    /// <summary>
    /// A column header showing its DataContext, the field's header.
    /// </summary>
    public class LogGridViewHeader : TextBlock
    {
        public LogGridViewHeader()
        {
            SetBinding(TextProperty, new Binding());
        }
    }

    /// <summary>
    /// An indexed field's column header: its header and its filter, from a HeaderViewModel.
    /// </summary>
    public class LogGridViewIndexedHeader : DockPanel
    {
        public LogGridViewIndexedHeader()
        {
            var filter = new ContentPresenter();
            filter.SetBinding(ContentPresenter.ContentProperty, new Binding("Filter"));
            SetDock(filter, Dock.Right);
            var header = new TextBlock();
            header.SetBinding(TextBlock.TextProperty, new Binding("Header"));
            Children.Add(filter);
            Children.Add(header);
        }
    }

    /// <summary>
    /// A cell showing its DataContext, the field's value, with the inherited highlighted text marked.
    /// </summary>
    public class LogGridViewCell : HighlightedTextBlock
    {
        public LogGridViewCell()
        {
            SetBinding(TextProperty, new Binding { StringFormat = "{0}" });
        }
    }
}
