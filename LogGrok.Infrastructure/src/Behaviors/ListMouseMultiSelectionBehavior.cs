/*
 * Adds drag-rectangle multi-selection to a WPF ListView through attached properties. Setting
 * Enabled to true builds a target, adorner and controller trio the first time for each list view,
 * stores the controller in a private attached property and enables it. Setting Enabled to false
 * disables that same stored controller, which is kept for reuse if Enabled is turned on again.
 * Brush and Pen values are read when the controller is built and are pushed to its adorner on
 * later changes. IsHighlighted is a plain stored flag with no change callback here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LogGrok.Infrastructure.Behaviors.ListMouseMultiSelectionBehaviorBackend;

namespace LogGrok.Infrastructure.Behaviors
{
    public static class ListMouseMultiSelectionBehavior
    {
        /// <summary>
        /// Defaults to false. Its change callback casts the owner to ListView, so this property is
        /// meant only for ListView instances.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty;

        /// <summary>
        /// Has no change callback, so this class only stores and returns the flag.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty;

        public static readonly DependencyProperty SelectionRectangleBrushProperty;

        public static readonly DependencyProperty SelectionRectanglePenProperty;

        /// <summary>
        /// A private slot on each ListView that holds the controller created on the first enable,
        /// so later toggles reuse it instead of building a new adorner chain.
        /// </summary>
        private static readonly DependencyProperty MouseMultiSelectionControllerProperty;

        static ListMouseMultiSelectionBehavior()
        {
            EnabledProperty =
                DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ListMouseMultiSelectionBehavior),
                new PropertyMetadata(false, EnabledChanged));

            IsHighlightedProperty =
                DependencyProperty.RegisterAttached("IsHighlighted", typeof(bool), typeof(ListMouseMultiSelectionBehavior),
                new PropertyMetadata(false));

            SelectionRectangleBrushProperty =
                DependencyProperty.RegisterAttached("SelectionRectangleBrush", typeof(Brush), typeof(ListMouseMultiSelectionBehavior),
                new PropertyMetadata(null, SelectionRectangleBrushChanged));

            SelectionRectanglePenProperty =
                DependencyProperty.RegisterAttached("SelectionRectanglePen", typeof(Pen), typeof(ListMouseMultiSelectionBehavior),
                new PropertyMetadata(null, SelectionRectanglePenChanged));

            // Registered without metadata, so its default is null. EnabledChanged and the brush
            // and pen callbacks treat null as "no controller yet".
            MouseMultiSelectionControllerProperty =
                DependencyProperty.RegisterAttached("MouseMultiSelectionController", typeof(MouseMultiSelectionController), typeof(ListMouseMultiSelectionBehavior));
        }

        public static bool GetEnabled(ListView listView)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");
            return (bool)listView.GetValue(EnabledProperty);
        }

        public static bool GetIsHighlighted(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (bool)element.GetValue(IsHighlightedProperty);
        }

        public static Brush GetSelectionRectangleBrush(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (Brush)element.GetValue(SelectionRectangleBrushProperty);
        }

        public static Pen GetSelectionRectanglePen(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (Pen)element.GetValue(SelectionRectanglePenProperty);
        }

        private static MouseMultiSelectionController GetMouseMultiSelectionController(ListView listView)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");
            return (MouseMultiSelectionController)listView.GetValue(MouseMultiSelectionControllerProperty);
        }

        private static void EnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var listView = (ListView)dependencyObject;
            MouseMultiSelectionController mouseMultiSelectionController;
            // A true old value means a controller was stored when Enabled was last set, so that
            // controller is disabled before the new value is applied.
            if ((bool)args.OldValue)
            {
                mouseMultiSelectionController = GetMouseMultiSelectionController(listView);
                mouseMultiSelectionController.Disable();
            }

            if ((bool)args.NewValue)
            {
                // Reuses the controller stored by an earlier enable, so only the first enable on a
                // list view calls CreateController. For example, false→true→false→true creates one
                // controller and enables it twice.
                mouseMultiSelectionController = GetMouseMultiSelectionController(listView) == null ? CreateController(listView) : GetMouseMultiSelectionController(listView);
                SetMouseMultiSelectionController(listView, mouseMultiSelectionController);
                mouseMultiSelectionController.Enable();
            }
        }

        private static void SelectionRectangleBrushChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var mouseMultiSelectionController = GetMouseMultiSelectionController((ListView)dependencyObject);
            // Before the first enable there is no controller. The new brush stays in the attached
            // property, and CreateController reads it then.
            if (mouseMultiSelectionController != null)
                mouseMultiSelectionController.Adorner.Brush = (Brush)args.NewValue;
        }

        private static void SelectionRectanglePenChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var mouseMultiSelectionController = GetMouseMultiSelectionController((ListView)dependencyObject);
            // As with the brush, a pen set before the first enable is picked up by
            // CreateController.
            if (mouseMultiSelectionController != null)
                mouseMultiSelectionController.Adorner.Pen = (Pen)args.NewValue;
        }

        private static MouseMultiSelectionController CreateController(ListView listView)
        {
            // This one target instance is passed to both the adorner and the controller.
            var mouseMultiSelectionTarget = new MouseMultiSelectionTarget(listView);
            var mouseMultiSelectionAdorner = new MouseMultiSelectionAdorner(mouseMultiSelectionTarget);
            var mouseMultiSelectionController = new MouseMultiSelectionController(mouseMultiSelectionTarget, mouseMultiSelectionAdorner);
            // Copies the current attached values. Later changes arrive through
            // SelectionRectangleBrushChanged and SelectionRectanglePenChanged.
            mouseMultiSelectionAdorner.Brush = GetSelectionRectangleBrush(listView);
            mouseMultiSelectionAdorner.Pen = GetSelectionRectanglePen(listView);
            return mouseMultiSelectionController;
        }

        public static void SetEnabled(ListView listView, bool value)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");
            listView.SetValue(EnabledProperty, value);
        }

        public static void SetIsHighlighted(DependencyObject element, bool value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(IsHighlightedProperty, value);
        }

        public static void SetSelectionRectangleBrush(DependencyObject element, Brush value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(SelectionRectangleBrushProperty, value);
        }

        public static void SetSelectionRectanglePen(DependencyObject element, Pen value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(SelectionRectanglePenProperty, value);
        }

        private static void SetMouseMultiSelectionController(ListView listView, MouseMultiSelectionController value)
        {
            if (listView == null)
                throw new ArgumentNullException("listView");
            listView.SetValue(MouseMultiSelectionControllerProperty, value);
        }
    }
}
