/*
 * A popup the user can resize by dragging a Thumb named PART_Thumb. Coercion wraps whatever is
 * assigned as Child in a ResizeablePopupContent. Drag events bubbling up from that thumb change
 * the popup's Width and Height and set a resize cursor while the drag lasts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace LogGrok.Controls
{
	[ContentProperty("Child")]
	public class ResizablePopup : Popup
	{
		static ResizablePopup()
		{
			// Keeps Popup's default value and change callback, so coercion is the only change.
			var originalMetadata = ChildProperty.GetMetadata(typeof(Popup));
			ChildProperty.OverrideMetadata(typeof(ResizablePopup), new FrameworkPropertyMetadata(originalMetadata.DefaultValue, originalMetadata.PropertyChangedCallback, CoerceChild));
		}

		public ResizablePopup()
		{
			// The handlers listen at the popup for routed events from any thumb inside it and
			// ignore every thumb not named PART_Thumb.
			AddHandler(Thumb.DragStartedEvent, (RoutedEventHandler)((_, e) =>
			{
				switch (e.OriginalSource)
				{
					case Thumb thumb when thumb.Name == @"PART_Thumb":
						{
							thumb.Cursor = Cursors.SizeNWSE;
						}
						break;

				}
			}));
			AddHandler(Thumb.DragCompletedEvent, (RoutedEventHandler)((_, e) =>
			{
				switch (e.OriginalSource)
				{
					case Thumb thumb when thumb.Name == @"PART_Thumb":
						{
							thumb.Cursor = null;
						}
						break;
				}
			}));
			AddHandler(Thumb.DragDeltaEvent, (RoutedEventHandler)((_, args) =>
			{
				var dragDeltaEventArgs = (DragDeltaEventArgs)args;
				switch (dragDeltaEventArgs.OriginalSource)
				{
					case Thumb thumb when thumb.Name == @"PART_Thumb":
						{
							// Sizes never drop below the minimums. For example, Height 200,
							// VerticalChange -150 and MinHeight 100 give Math.Max(50, 100) = 100.
							// Height and Width must have numeric values, because NaN, the default,
							// stays NaN.
							Height = Math.Max(Height + dragDeltaEventArgs.VerticalChange, MinHeight);
							Width = Math.Max(Width + dragDeltaEventArgs.HorizontalChange, MinWidth);
						}
						break;
				}
			}));
		}

		/// <summary>
		/// Every value, null included, becomes the Content of a new wrapper, so Child always holds
		/// a ResizeablePopupContent.
		/// </summary>
		private static object CoerceChild(DependencyObject _, object value)
		{
			return new ResizeablePopupContent { Content = value };
		}
	}
}
