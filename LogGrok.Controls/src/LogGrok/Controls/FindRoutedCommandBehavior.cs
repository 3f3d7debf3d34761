/*
 * Lets a keyboard Find command focus a chosen element. An element marked as root publishes its own
 * CommandBindings through an inherited attached property, and each descendant marked as target
 * adds a Find binding to that collection that moves keyboard focus to it. Because the inherited
 * collection and the target flag share one change callback, the binding is added whichever of the
 * two reaches the element last. The target must sit below the root, or it never receives a
 * collection.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace LogGrok.Controls
{
	public static class FindRoutedCommandBehavior
	{
		static FindRoutedCommandBehavior()
		{
			// Inherits passes the root's collection down to its descendants, and
			// OverridesInheritanceBehavior lets it cross boundaries that would normally stop
			// inheritance. The callback is the target handler, so a target that is already flagged
			// is served when the collection arrives.
			RoutedCommandsProperty = DependencyProperty.RegisterAttached("RoutedCommands", typeof(CommandBindingCollection), typeof(FindRoutedCommandBehavior), new FrameworkPropertyMetadata
			{
				Inherits = true,
				OverridesInheritanceBehavior = true,
				PropertyChangedCallback = IsRoutedCommandTargetPropertyChanged
			});
			IsRoutedCommandRootProperty = DependencyProperty.RegisterAttached("IsRoutedCommandRoot", typeof(bool), typeof(FindRoutedCommandBehavior), new FrameworkPropertyMetadata
			{
				Inherits = false,
				PropertyChangedCallback = IsRoutedCommandRootPropertyChanged
			});
			IsRoutedCommandTargetProperty = DependencyProperty.RegisterAttached("IsRoutedCommandTarget", typeof(bool), typeof(FindRoutedCommandBehavior), new FrameworkPropertyMetadata
			{
				Inherits = false,
				PropertyChangedCallback = IsRoutedCommandTargetPropertyChanged
			});
		}

		/// <summary>
		/// Private accessor; only the callbacks below read this property.
		/// </summary>
		private static CommandBindingCollection GetRoutedCommands(UIElement d)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d");
			}
			return (CommandBindingCollection)d.GetValue(RoutedCommandsProperty);
		}

		public static bool GetIsRoutedCommandRoot(DependencyObject element)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			return (bool)element.GetValue(IsRoutedCommandRootProperty);
		}

		public static bool GetIsRoutedCommandTarget(DependencyObject element)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			return (bool)element.GetValue(IsRoutedCommandTargetProperty);
		}

		/// <summary>
		/// Runs on any change, to false as well as to true, and publishes the element's
		/// CommandBindings. The cast means a root must be a UIElement, or this throws
		/// InvalidCastException.
		/// </summary>
		private static void IsRoutedCommandRootPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs _)
		{
			d.SetValue(RoutedCommandsProperty, ((UIElement)d).CommandBindings);
		}

		/// <summary>
		/// Adds a binding only when the flag is true and a collection has been inherited. Each call
		/// that meets both conditions adds another binding.
		/// </summary>
		private static void IsRoutedCommandTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs _)
		{
			if (GetIsRoutedCommandTarget(d) && d.GetValue(RoutedCommandsProperty) != null)
			{
				CommandBindingCollection commandBindings = (CommandBindingCollection)d.GetValue(RoutedCommandsProperty);
				commandBindings.Add(new CommandBinding(ApplicationCommands.Find, (sender, e) =>
				{
					// The handler captures d, so Find focuses this target even though the binding
					// lives on the root.
					Keyboard.Focus((IInputElement)d);
				}));
			}
		}

		/// <summary>
		/// Private and not called by the shown code; the root callback sets the value directly.
		/// </summary>
		private static void SetRoutedCommands(UIElement d, CommandBindingCollection value)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d");
			}
			d.SetValue(RoutedCommandsProperty, value);
		}

		public static void SetIsRoutedCommandRoot(DependencyObject element, bool value)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			element.SetValue(IsRoutedCommandRootProperty, value);
		}

		public static void SetIsRoutedCommandTarget(DependencyObject element, bool value)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			element.SetValue(IsRoutedCommandTargetProperty, value);
		}

		/// <summary>
		/// Assigned in the static constructor, like the two public fields below.
		/// </summary>
		private static readonly DependencyProperty RoutedCommandsProperty;

		public static readonly DependencyProperty IsRoutedCommandRootProperty;

		public static readonly DependencyProperty IsRoutedCommandTargetProperty;
	}
}
