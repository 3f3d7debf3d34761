/*
 * Control that holds one FrameworkElement in its Child property; DecoratorContentControl fills
 * Child with its content and displays this control in the content's place.
 */
using System.Windows;
using System.Windows.Controls;

namespace LogGrok.Infrastructure.Decoration
{
  public class DecoratorControl : Control 
  {
    public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(FrameworkElement), typeof(DecoratorControl), new PropertyMetadata());

    public FrameworkElement Child
    {
      get { return (FrameworkElement)this.GetValue(ChildProperty);  }
      set { this.SetValue(ChildProperty, value);    }
    }

  }
}
