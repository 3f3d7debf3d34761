/*
 * Puts an overlay element over a target through the target's adorner layer while a modal state
 * lasts. Create builds the adorner, which adds itself to the layer at once, disables the target
 * and returns an IDisposable. Disposing it removes the overlay, enables the target again and
 * returns keyboard focus to the element that had it at creation.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LogGrok.Controls
{
	public class OverlayAdorner<TOverlay> : Adorner, IDisposable where TOverlay : FrameworkElement, new()
	{
		public static IDisposable Create(FrameworkElement elementToAdorn, TOverlay adorningElement)
		{
			return new OverlayAdorner<TOverlay>(elementToAdorn, adorningElement);
		}

		private OverlayAdorner(FrameworkElement elementToAdorn, FrameworkElement adorningElement)
			: base(elementToAdorn)
		{
			if (adorningElement == null)
			{
				throw new ArgumentNullException("adorningElement", "The NotNull contract of parameter adorningElement has been violated.");
			}
			if (elementToAdorn == null)
			{
				throw new ArgumentNullException("elementToAdorn", "The NotNull contract of parameter elementToAdorn has been violated.");
			}

			// Focus is recorded before the target is disabled, so Dispose can give it back.
			_focusedElement = Keyboard.FocusedElement;

			_adorningElement = adorningElement;
			_adorningElement.Focusable = true;
			// Registers the overlay as this adorner's only visual child, matching
			// VisualChildrenCount and GetVisualChild below.
			AddVisualChild(adorningElement);
          
			Focusable = true;
			IsHitTestVisible = true;

			// Disabling the target blocks its input while the overlay is shown. Dispose sets it to
			// true no matter what it was before.
			elementToAdorn.IsEnabled = false;
			_elementToAdorn = elementToAdorn;
			// GetAdornerLayer returns null when no adorner layer lies above the element, and the
			// next line then throws. The element must already be inside a tree that provides one.
			_layer = AdornerLayer.GetAdornerLayer(elementToAdorn);
			_layer.IsHitTestVisible = true;
			_layer.Add(this);
		}

		protected override int VisualChildrenCount
		{
			get
			{
				return 1;
			}
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// The overlay always covers the adorned element's full rendered size, starting at its
			// top-left corner.
			_adorningElement.Arrange(new Rect(new Point(0, 0), AdornedElement.RenderSize));
			return finalSize;
		}

		protected override Visual GetVisualChild(int index)
		{
			return index == 0 ? _adorningElement : base.GetVisualChild(index);
		}
        
		/// <summary>
		/// Undoes the constructor's steps: removes the child and the adorner, enables the target
		/// and restores focus when something had it.
		/// </summary>
		public void Dispose()
		{
			RemoveVisualChild(_adorningElement);
			_layer.Remove(this);
			_elementToAdorn.IsEnabled = true;
			if (_focusedElement != null)
			{
				_focusedElement.Focus();
			}
		}

		private readonly UIElement _adorningElement;
		private readonly FrameworkElement _elementToAdorn;
		private readonly AdornerLayer _layer;
		private readonly IInputElement _focusedElement;
	}
}
