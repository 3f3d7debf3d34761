/*
 * Owns the WPF adorner that draws the selection rectangle over a list's scroll content presenter
 * and relays that adorner's mouse events to its own subscribers. Attach places a SelectionAdorner
 * in the presenter's adorner layer, and Detach removes it. While attached, a new presenter
 * reported by the target causes the adorner to be rebuilt on it. Brush and Pen are held here so
 * they survive that rebuild. IsSelecting and SelectionBounds read and write the live adorner, so
 * they need Attach to have found a presenter first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace LogGrok.Infrastructure.Behaviors.ListMouseMultiSelectionBehaviorBackend
{
    public class MouseMultiSelectionAdorner
    {
        private MouseButtonEventHandler _previewMouseDown;

        private MouseButtonEventHandler _mouseUp;

        private MouseEventHandler _mouseMove;

        private readonly MouseMultiSelectionTarget _target;

        private SelectionAdorner _adorner;

        private ScrollContentPresenter _adornerScrollContentPresenter;

        private bool _isAttached;

        public MouseMultiSelectionAdorner(MouseMultiSelectionTarget target)
        {
            if (target == null)
                throw new ArgumentNullException("target", "The ``NotNull'' contract of parameter ``target'' has been violated. See Behaviors\\ListMouseMultiSelectionBehaviorBackend\\MouseMultiSelectionAdorner.n:27:31:27:37: .");
            _target = target;
            // Each event starts with an empty handler, so the forwarding methods can invoke the
            // delegate fields without a null check. Callers cannot remove these anonymous
            // handlers.
            PreviewMouseDown += (sender, e) => { };
            MouseUp += (sender, e) => { };
            MouseMove += (sender, e) => { };
        }

        public event MouseButtonEventHandler PreviewMouseDown
        {
            add
            {
                lock (this)
                    _previewMouseDown += value;
            }

            remove
            {
                lock (this)
                    _previewMouseDown -= value;
            }
        }

        public event MouseButtonEventHandler MouseUp
        {
            add
            {
                lock (this)
                    _mouseUp += value;
            }

            remove
            {
                lock (this)
                    _mouseUp -= value;
            }
        }

        public event MouseEventHandler MouseMove
        {
            add
            {
                lock (this)
                    _mouseMove += value;
            }

            remove
            {
                lock (this)
                    _mouseMove -= value;
            }
        }

        private Brush _brush;

        private Pen _pen;

        public Brush Brush
        {
            get { return _brush; }
            // Stored so that a later Attach or rebuild can apply it, and pushed at once to any
            // live adorner.
            set { _brush = value; if (_adorner != null) _adorner.Brush = value; }
        }

        public Pen Pen
        {
            get { return _pen; }
            set { _pen = value; if (_adorner != null) _adorner.Pen = value; }
        }

        public bool IsSelecting
        {
            get { return _adorner.IsSelecting; }

            set { _adorner.IsSelecting = value; }
        }

        public Rect SelectionBounds
        {
            // Rect(Point, Point) normalizes the corners. A start of (50,40) and an end of (10,10)
            // give X=10, Y=10, width 40 and height 30, so the drag direction is not kept.
            get { return new Rect(_adorner.StartPosition, _adorner.EndPosition); }

            set
            {
                // Writes the normalized corners back, so after a set, StartPosition holds the
                // top-left corner.
                _adorner.StartPosition = value.TopLeft;
                _adorner.EndPosition = value.BottomRight;
            }
        }

        /// <summary>
        /// Brush and Pen are copied to the adorner when it is created; later changes reach it
        /// through their setters.
        /// </summary>
        public void Attach()
        {
            _isAttached = true;
            // Subscribed even when no presenter exists yet, so a presenter that appears later
            // triggers the rebuild in OnScrollContentPresenterChanged.
            _target.ScrollContentPresenterChanged += OnScrollContentPresenterChanged;
            var scrollContentPresenter = _target.ScrollContentPresenter;
            if (scrollContentPresenter.HasValue)
            {
                var adornerScrollContentPresenter = scrollContentPresenter.Value;
                var adorner = new SelectionAdorner(adornerScrollContentPresenter);
                adorner.Brush = Brush;
                adorner.Pen = Pen;
                adorner.PreviewMouseDown += OnAdornerPreviewMouseDown;
                adorner.MouseUp += OnAdornerMouseUp;
                adorner.MouseMove += OnAdornerMouseMove;
                AdornerLayer.GetAdornerLayer(adornerScrollContentPresenter).Add(adorner);
                _adorner = adorner;
                // Remembered so that Detach removes the adorner from the layer of the presenter it
                // was added to, even after the target reports a different presenter.
                _adornerScrollContentPresenter = adornerScrollContentPresenter;
            }
        }

        public void Detach()
        {
            _isAttached = false;
            _target.ScrollContentPresenterChanged -= OnScrollContentPresenterChanged;
            if (_adorner != null)
            {
                _adorner.PreviewMouseDown -= OnAdornerPreviewMouseDown;
                _adorner.MouseUp -= OnAdornerMouseUp;
                _adorner.MouseMove -= OnAdornerMouseMove;
                var adornerLayer = AdornerLayer.GetAdornerLayer(_adornerScrollContentPresenter);
                // GetAdornerLayer returns null when no adorner layer is found above the presenter.
                // The adorner reference is still dropped in that case.
                if (adornerLayer != null)
                    adornerLayer.Remove(_adorner);
                _adorner = null;
                _adornerScrollContentPresenter = null;
            }
        }

        private void OnAdornerPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _previewMouseDown(sender, e);
        }

        private void OnAdornerMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseUp(sender, e);
        }

        private void OnAdornerMouseMove(object sender, MouseEventArgs e)
        {
            _mouseMove(sender, e);
        }

        private void OnScrollContentPresenterChanged(object sender, EventArgs e)
        {
            // The flag stops a presenter change that arrives after Detach from re-creating the
            // adorner. Detach followed by Attach moves the adorner to the new presenter,
            // reapplying the stored Brush and Pen.
            if (_isAttached)
            {
                Detach();
                Attach();
            }
        }
    }
}
