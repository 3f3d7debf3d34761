using Nemerle.Utility;

using System;
using System.Windows;

namespace LogGrok.Infrastructure.Behaviors
{
  /// <summary>
  /// Attached property that focuses an element once it has loaded, so focus can be requested in
  /// markup before the element is in the visual tree.
  /// </summary>
  public static class SetFocusBehaivor {
    ///<summary>Focused Dependency Property</summary>
    public static readonly DependencyProperty FocusedProperty = DependencyProperty.RegisterAttached( 
      "Focused", typeof( bool ), typeof( SetFocusBehaivor ), new PropertyMetadata( false, OnFocusedChanged ) 
      );

    ///<summary>Gets the Focused property.</summary>
    public static bool GetFocused( DependencyObject element ) {
      if( element == null )
        throw new ArgumentNullException("element");

      return (bool)element.GetValue( FocusedProperty );
    }

    ///<summary>Focused Changed Callback</summary>
    private static void OnFocusedChanged( DependencyObject d, DependencyPropertyChangedEventArgs args ) {
        // Only FrameworkElement targets work; any other DependencyObject fails this cast.
        var element = (FrameworkElement)d;
        // Focus waits for Loaded because an element not yet in the tree cannot take focus; a
        // loaded element takes it at once. The one Loaded handler tests the value at that time.
        element.Loaded -= OnLoaded;
        element.Loaded += OnLoaded;
        if( element.IsLoaded && (bool)args.NewValue )
          element.Focus();
      }

    private static void OnLoaded( object sender, RoutedEventArgs e ) {
      var element = (FrameworkElement)sender;
      if( GetFocused( element ) )
        element.Focus();
    }

    ///<summary>Sets the Focused property.</summary>
    public static void SetFocused( DependencyObject element, bool value ) {
      if( element == null )
        throw new ArgumentNullException("element");

      element.SetValue( FocusedProperty, value );
    }
  }
}
