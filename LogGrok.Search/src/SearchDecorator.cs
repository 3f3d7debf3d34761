/*
 * Custom control whose default style is looked up by its own type rather than its base.
 */
using System.Windows;
using LogGrok.Infrastructure.Decoration;

namespace LogGrok.Search
{
  public class SearchDecorator : DecoratorControl
  {
    static SearchDecorator()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchDecorator),
        new FrameworkPropertyMetadata(typeof(SearchDecorator)));
    }
  }
}
