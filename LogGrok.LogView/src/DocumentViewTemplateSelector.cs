/*
 * Gives every Document one shared DataTemplate, built on first use, whose LogView takes the
 * document's ViewModel as its DataContext; any other item gets no template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LogGrok.LogView
{
    /// <summary>
    /// Shows a Document as a LogView over the document's view model.
    /// </summary>
    public class DocumentViewTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _documentTemplate;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is Document))
                return null;
            if (_documentTemplate == null)
            {
                var view = new FrameworkElementFactory(typeof(LogView));
                // Through the binding, the document's view model is resolved only when a view is
                // made.
                view.SetBinding(FrameworkElement.DataContextProperty, new Binding("ViewModel"));
                _documentTemplate = new DataTemplate(typeof(Document)) { VisualTree = view };
            }
            return _documentTemplate;
        }
    }
}
