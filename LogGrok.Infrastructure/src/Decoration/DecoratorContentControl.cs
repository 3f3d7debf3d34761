/*
 * Shows its content wrapped in an optional DecoratorControl. Content is coerced: with no Decorator
 * it passes through unchanged, and with one it becomes the decorator's Child while the decorator
 * itself is displayed. Setting Decorator re-runs that coercion, and DataContext changes are copied
 * onto the child, because the child sits below the decorator rather than directly under this
 * control.
 */
using System.Windows;
using System.Windows.Controls;

namespace LogGrok.Infrastructure.Decoration
{
    public class DecoratorContentControl : ContentControl
    {
      public static readonly DependencyProperty DecoratorProperty = DependencyProperty.Register("Decorator", typeof (DecoratorControl), typeof (DecoratorContentControl), new PropertyMetadata( null, OnDecoratorChanged) );

      static DecoratorContentControl()
      {
          // Keeps ContentControl's own change callback so normal content handling still runs, and
          // only adds CoerceContent.
          var metadata = new FrameworkPropertyMetadata( null, 
                                            ContentControl.ContentProperty.GetMetadata(typeof(ContentControl)).PropertyChangedCallback,
                                            CoerceContent );
                                        
          ContentControl.ContentProperty.OverrideMetadata(typeof(DecoratorContentControl), metadata );
                              
                                        
          FrameworkElement.DataContextProperty.OverrideMetadata(typeof(DecoratorContentControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDataContextChanged)) );                                
      }

      private static object CoerceContent( DependencyObject d, object baseValue )
      {           
          var decoratorInstance = (DecoratorContentControl)d;

          DecoratorControl optionalDecorator = decoratorInstance.Decorator;
          
          // Null content stays null even when a Decorator is set; with a Decorator, content must
          // be a FrameworkElement or the cast below throws.
          if (baseValue == null)
              return null;
          else if (optionalDecorator == null)
              return baseValue;
          else
          {
              decoratorInstance.Decorator.Child = (FrameworkElement)baseValue;
              // The child gets this control's current DataContext when it is wrapped; later
              // changes arrive through OnDataContextChanged.
              decoratorInstance.Decorator.Child.DataContext = decoratorInstance.DataContext;
              return decoratorInstance.Decorator;
          }
      }

      public DecoratorControl Decorator
      {
        get { return (DecoratorControl)this.GetValue(DecoratorProperty); }
        set { this.SetValue(DecoratorProperty, value); }
      }

      /// <summary>
      /// Re-coercion wraps existing content in a newly set Decorator, or returns the raw content
      /// when Decorator is cleared.
      /// </summary>
      private static void OnDecoratorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
        ((DecoratorContentControl)d).CoerceValue(ContentControl.ContentProperty);
      }

      private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
          var decoratorContentControl = (DecoratorContentControl)d;
          DecoratorControl decoration = decoratorContentControl.Decorator;
          
          FrameworkElement child = null;     
          if(decoration != null)     
            child = decoration.Child;

          if(child != null)
            decoratorContentControl.Decorator.Child.DataContext = e.NewValue;
      }
      
      protected override void OnContentChanged(object oldContent, object newContent)
      {
          base.OnContentChanged(oldContent, newContent);
      }
    }
}
