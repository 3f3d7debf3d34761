/*
 * Builds a WPF `GridView` for the log grid, with one column per field described by the meta
 * information. A synthetic `Index` column comes first. Both the header and the cell templates are
 * made from `FrameworkElementFactory` trees by one helper. Headers of indexed fields can carry an
 * `IndexedFilterView` built by the injected factory.
 */
using System;
using System.Windows.Controls;
using LogGrok.Core;
using System.Windows;
using System.Windows.Data;
using LogGrok.IndexedFilter;
using System.ComponentModel;
using Nemerle.Builtins;
using Nemerle.Core;

namespace LogGrok.LogView {
  public class LogGridViewFactory {
    public LogGridViewFactory(MetaInformation meta, Function<string, IndexedFilterView> indexedFilterViewFactory) {
      if (meta == null)
        throw new ArgumentNullException("meta");
      if (indexedFilterViewFactory == null)
        throw new ArgumentNullException("indexedFilterViewFactory");

      _meta = meta;
      _indexedFilterViewFactory = indexedFilterViewFactory;
    }

    public ViewBase CreateView(bool withIndices) {
      var view = new GridView();
      // `Cons` prepends the non-indexed `Index` descriptor to the meta field list, so it is always
      // the first column.
      foreach (var field in new list<FieldDescriptor>.Cons(new FieldDescriptor("Index", "Index", false), _meta.Fields)) {
        // An indexed field gets the filterable header only when `withIndices` is true. The factory
        // is called once for each such column on every `CreateView` call. Every other field gets a
        // header bound to its header text.
        view.Columns.Add(new LogGridViewColumn {
          HeaderTemplate =
            field.IsIndexed && withIndices 
            ? CreateTemplate(typeof(LogGridViewIndexedHeader), factory => factory.SetValue(FrameworkElement.DataContextProperty, new HeaderViewModel(field.FieldHeader, _indexedFilterViewFactory.apply(field.FieldName))))
            : CreateTemplate(typeof(LogGridViewHeader), factory => factory.SetValue(FrameworkElement.DataContextProperty, field.FieldHeader)),
          CellTemplate = 
            CreateTemplate(typeof(LogGridViewCell), factory => factory.SetBinding(FrameworkElement.DataContextProperty, new Binding("["+field.FieldName+"]")))
        });
      }
      return view;
    }

    static DataTemplate CreateTemplate(Type elementType, Action<FrameworkElementFactory> setup) {
      var factory = new FrameworkElementFactory(elementType);
      setup(factory);
      // The template is typed to `DependencyObject`, and its visual tree is the single element
      // that `setup` configured.
      return new DataTemplate(typeof(DependencyObject)) { VisualTree = factory };
    }

    public class HeaderViewModel : INotifyPropertyChanged {
      public string Header { get; private set; }

      public IndexedFilterView Filter { get; private set; }

      public event PropertyChangedEventHandler PropertyChanged;

      protected virtual void OnPropertyChanged(string propertyName) {
        var handler = PropertyChanged;
        if (handler != null)
          handler(this, new PropertyChangedEventArgs(propertyName));
      }

      public HeaderViewModel(string header, IndexedFilterView filter) {
        Header = header;
        Filter = filter;
      }
    }

    readonly MetaInformation _meta;
    readonly Function<string, IndexedFilterView> _indexedFilterViewFactory;
  }
}
