/*
 * Wrapper that ResizablePopup puts around its child, styled by the default style keyed to this
 * type.
 */
using System.Windows.Controls;

namespace LogGrok.Controls
{
	public class ResizeablePopupContent : ContentControl
	{
		static ResizeablePopupContent()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeablePopupContent), new System.Windows.FrameworkPropertyMetadata(typeof(ResizeablePopupContent)));
		}
	}
}
