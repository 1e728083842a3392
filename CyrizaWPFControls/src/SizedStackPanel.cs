/*
 * Stacks children vertically at full width, shares the leftover height among children set to
 * stretch, and lets the user reorder children by dragging them up or down. MeasureOverride records
 * how much height the non-stretching children reserve, and ArrangeOverride reads those fields, so
 * arrange relies on the latest measure pass. A drag starts on mouse move after a left press. It
 * hides the child and shows a preview adorner on the main window's content that follows the
 * cursor. On drop, the child is removed and reinserted at the index of the child under the mouse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Cyriza
{
    public class SizedStackPanel : StackPanel
    {
        // Defines sizing behavior for child elements not explicitly sized
        // AutoSizeIfLarger: take an equal share of the panel height, but never
        //                   less than the desired size
        //   AutoSizeAlways: always stretch to available space
        //    AutoSizeNever: don't affect sizing (same as invalid)
        public enum AutoSizeType
        {
            AutoSizeNever,
            AutoSizeIfLarger,
            AutoSizeAlways
        }

        // Dependency properties
        public static readonly DependencyProperty AutoSizeProperty =
            DependencyProperty.RegisterAttached(
                "AutoSize",
                typeof(AutoSizeType),
                typeof(SizedStackPanel),
                new FrameworkPropertyMetadata(
                    AutoSizeType.AutoSizeAlways,
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentArrange)
            );
        public static readonly DependencyProperty IsDraggableProperty =
            DependencyProperty.RegisterAttached(
                "IsDraggable",
                typeof(bool),
                typeof(SizedStackPanel),
                new FrameworkPropertyMetadata(true)
            );

        // Constructor
        public SizedStackPanel()
        {
            // Required for this panel to receive the drag events wired below, and the drop handler
            // reorders this same panel.
            AllowDrop = true;

            PreviewDragOver += SizedStackPanel_DragOver;
            PreviewDrop += SizedStackPanel_Drop;
            PreviewDragLeave += SizedStackPanel_PreviewDragLeave; 

            MouseLeftButtonDown += SizedStackPanel_MouseLeftButtonDown;
            MouseMove += SizedStackPanel_MouseMove;

            QueryContinueDrag += SizedStackPanel_QueryContinueDrag;
        }

        // Adornment fields
        DropPreviewAdorner _overlayElt = null;

        // Drag and Drop fields
        readonly double VERTICAL_DRAG_DISTANCE = SystemParameters.MinimumVerticalDragDistance * 3;
        bool _mouseDown = false;
        Point _dragStartPoint;
        UIElement _dragChild;
        bool _isDragging = false;
        /// <summary>
        /// Set by DragOver and DragLeave and cleared after each QueryContinueDrag check, so each
        /// check needs a fresh event to let the drag go on.
        /// </summary>
        bool _continueDraggingFlag = false;

        // Panel measure scratch pad
        double _nonAutoSizedReservedHeight = 0;
        /// <summary>
        /// Written by MeasureOverride and read by ArrangeOverride: the total desired height and the
        /// count of children that are not AutoSizeAlways.
        /// </summary>
        int _numNonAutoSizedChildren = 0;

        #region Sizing

        /// <summary>
        /// Measures every child against the full available size, not the space left after earlier
        /// children, and returns the widest child width with the sum of all desired heights.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size measuredSize = new Size();
            _nonAutoSizedReservedHeight = 0;
            _numNonAutoSizedChildren = 0;

            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                if (child.DesiredSize.Width > measuredSize.Width)
                {
                    measuredSize.Width = child.DesiredSize.Width;
                }

                // AutoSizeIfLarger and AutoSizeNever children both reserve their desired height
                // here; only AutoSizeAlways children share what remains.
                if ((AutoSizeType)child.GetValue(AutoSizeProperty) != AutoSizeType.AutoSizeAlways)
                {
                    _nonAutoSizedReservedHeight += child.DesiredSize.Height;
                    _numNonAutoSizedChildren++;
                }

                measuredSize.Height += child.DesiredSize.Height;
            }

            return measuredSize; 
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Example: a panel 300 high with one AutoSizeNever child wanting 60 and two
            // AutoSizeAlways children wanting 50 and 100 leaves 240, or 120 each, so the children
            // land at 0, 60 and 180 with heights 60, 120 and 120.
            int numAutoSized = InternalChildren.Count - _numNonAutoSizedChildren;
            double availableHeightForAutoSizedChildren = finalSize.Height - _nonAutoSizedReservedHeight;

            double autoSizedHeight = 0;
            // Share used by AutoSizeIfLarger children: the whole height split over all children,
            // with reserved heights ignored; Math.Max guards the division when the panel is empty.
            double equalSizeHeight = finalSize.Height / Math.Max(InternalChildren.Count, 1);
            // An AutoSizeIfLarger child reserved only its desired height in MeasureOverride, so
            // the rest of its equal share is taken from what the AutoSizeAlways children share.
            foreach (UIElement child in InternalChildren)
            {
                if ((AutoSizeType)child.GetValue(AutoSizeProperty) == AutoSizeType.AutoSizeIfLarger && equalSizeHeight > child.DesiredSize.Height)
                {
                    availableHeightForAutoSizedChildren -= equalSizeHeight - child.DesiredSize.Height;
                }
            }
            // When the reserved heights already fill the panel or no child is AutoSizeAlways,
            // autoSizedHeight stays 0 and those children fall back to their desired height.
            if (availableHeightForAutoSizedChildren > 0  && numAutoSized != 0)
            {
                autoSizedHeight = availableHeightForAutoSizedChildren / numAutoSized;  
            }

            double position = 0;
            foreach (UIElement child in InternalChildren)
            {
                Size arrangedChildSize = new Size();

                // Set element to width of its parent, to match default VerticalStackPanel behavior
                arrangedChildSize.Width = finalSize.Width;

                switch ((AutoSizeType)child.GetValue(AutoSizeProperty))
                {
                    case AutoSizeType.AutoSizeIfLarger: // height is larger of equalSizeHeight and desiredSize height
                        arrangedChildSize.Height = (equalSizeHeight > child.DesiredSize.Height) ? equalSizeHeight : child.DesiredSize.Height;
                        break;
                    case AutoSizeType.AutoSizeAlways: // height is larger of autoSizedHeight and desiredSize height
                        arrangedChildSize.Height = (autoSizedHeight > child.DesiredSize.Height) ? autoSizedHeight : child.DesiredSize.Height;
                        break;
                    default:
                        arrangedChildSize.Height = child.DesiredSize.Height;
                        break;
                }
                child.Arrange(new Rect(new Point(0, position), arrangedChildSize));
                position += arrangedChildSize.Height;
            }

            return finalSize;
        }

        #endregion // Sizing

        #region Drag and Drop

        /// <summary>
        /// Records where the press happened and which child it hit; the drag itself only starts
        /// later in MouseMove, and a press on no child leaves _dragChild null, so no drag starts.
        /// </summary>
        private void SizedStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Grab everything we need to start a drag
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _mouseDown = true;
                _dragStartPoint = e.GetPosition(this);
                _dragChild = GetChildUnderMouse(_dragStartPoint);

                // If the item shouldn't be draggable, stop the current drag process (which will have just started)
                if (_dragChild != null && !(bool)_dragChild.GetValue(IsDraggableProperty))
                {
                    EndDragOperation();
                }
            }
        }

        private void SizedStackPanel_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // The Drag and Drop process is quirky, and sometimes fires Query Continue Drag when the mouse is already back
            // in the panel. Because of the quirk, using e.GetPosition(this) (iirc) would cause valid continuations to be
            // incorrectly tagged as invalid. The setting of this flag respects the fact that we've already determined it's
            // a reasonable continuation
            _continueDraggingFlag = true;
        }

        /// <summary>
        /// Raised on the drag source repeatedly while DoDragDrop runs. The drag is cancelled, with
        /// all state and the adorner cleared, whenever Escape is pressed. It is also cancelled if
        /// neither DragOver nor DragLeave fired since the previous query.
        /// </summary>
        private void SizedStackPanel_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (!_continueDraggingFlag || e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                e.Handled = true;
                EndDragOperation();
            }
            _continueDraggingFlag = false;
        }

        /// <summary>
        /// A drag begins only after a left press on a draggable child and enough vertical movement;
        /// DoDragDrop does not return until the drag ends.
        /// </summary>
        private void SizedStackPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Start drag process; the button must still be held, since a release is not tracked
            if (_mouseDown && e.LeftButton == MouseButtonState.Pressed && IsDragGesture(e.GetPosition(this)) && _dragChild != null)
            {
                // Don't do anything if we're already dragging
                if (_isDragging) { return; }

                // Package everything we need for a drop
                DataObject data = new DataObject();
                // The drop side reads DragChild and OffsetPoint back from this object; OffsetPoint
                // is the cursor position inside the child, used to keep the preview under the grab
                // point.
                data.SetData("DragChild", _dragChild);
                data.SetData("ChildIndex", Children.IndexOf(_dragChild));
                data.SetData("OffsetPoint", e.GetPosition(_dragChild));

                // Show visual feedback of the child being moved
                CreatePreviewAdorner(this, _dragChild);

                _isDragging = true;
                _continueDraggingFlag = true;
                // Hidden rather than Collapsed, so the child keeps its slot in the layout while
                // its preview follows the cursor.
                _dragChild.Visibility = Visibility.Hidden;

                // Start drag operation
                DragDrop.DoDragDrop(_dragChild, data, DragDropEffects.Move);

                // A drop outside this panel ends the drag without Drop or a cancel, so the drag
                // state is cleared here too; after those it is already clear.
                EndDragOperation();
            }
        }

        /// <summary>
        /// Accepts any drag whose data carries a DragChild entry as a move and marks the drag as
        /// still valid for the next QueryContinueDrag.
        /// </summary>
        private void SizedStackPanel_DragOver(object sender, DragEventArgs e)
        {
            // Validate data
            if (e.Data.GetDataPresent("DragChild"))
            {
                _continueDraggingFlag = true;
                e.Effects = DragDropEffects.Move;

                if (_overlayElt != null)
                {
                    // Move the preview visual adorner to indicate the drop point
                    Point currentMousePoint = e.GetPosition(this);
                    Point startMousePoint = (Point)e.Data.GetData("OffsetPoint");
                    // Keeps the grab point under the cursor: a cursor at (120, 200) with
                    // OffsetPoint (20, 15) puts the preview at Left 100, Top 185.
                    _overlayElt.Left = currentMousePoint.X - startMousePoint.X;
                    _overlayElt.Top = currentMousePoint.Y - startMousePoint.Y;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the dragged child within the panel that raised the event, then ends the drag; if
        /// the data holds no UIElement under DragChild, nothing changes and the event stays
        /// unhandled.
        /// </summary>
        private void SizedStackPanel_Drop(object sender, DragEventArgs e)
        {
            if (!e.Handled)
            {
                Panel destinationPanel = sender as Panel;

                // If a drop panel was found
                if (destinationPanel != null)
                {
                    // Locate child touched on drop
                    Point mousePoint = e.GetPosition(this);
                    UIElement targetChild = GetChildUnderMouse(mousePoint);
                    // The index is taken before the dragged child is removed; for example,
                    // dragging C in [A, B, C] onto A gives index 0 and the result [C, A, B].
                    int targetIndex = this.Children.IndexOf(targetChild);

                    // Find the dragged child
                    UIElement draggedChild = (e.Data.GetData("DragChild") as UIElement);

                    // If a dragged child was found
                    if (destinationPanel != null && draggedChild != null)
                    {
                        if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
                        {
                            // Move Child
                            destinationPanel.Children.Remove(draggedChild);
                            if (targetIndex == -1) // no target, drop at end
                            {
                                destinationPanel.Children.Add(draggedChild);
                            }
                            else  // Insert dragged child before target
                            {
                                destinationPanel.Children.Insert(targetIndex, draggedChild);
                            }
                            e.Effects = DragDropEffects.Move;
                        }

                        EndDragOperation();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resets all drag state, makes the hidden child visible again and removes the preview;
        /// called on a press on a non-draggable child, on cancel and after a drop.
        /// </summary>
        private void EndDragOperation()
        {
            _mouseDown = false;
            _dragStartPoint = new Point(0, 0);

            // Erase mouse down state
            if (_dragChild != null)
            {
                _dragChild.Visibility = Visibility.Visible;
                _dragChild = null;
            }
            _isDragging = false;

            // Erase continue drag state
            _continueDraggingFlag = false;

            // Remove feedback adorner
            RemovePreviewAdorner();
        }

        /// <summary>
        /// Translates the panel point into each child's coordinates and returns the first child
        /// whose bounds strictly contain it, so a point on an edge matches nothing; every child
        /// must be a FrameworkElement or the foreach cast throws.
        /// </summary>
        private UIElement GetChildUnderMouse(Point mousePoint)
        {
            foreach (FrameworkElement elt in this.Children)
            {
                Point testPoint = TranslatePoint(mousePoint, elt);
                if (testPoint.X > 0 && testPoint.X < elt.ActualWidth &&
                    testPoint.Y > 0 && testPoint.Y < elt.ActualHeight)
                {
                    return elt;
                }
            }
            return null;
        }

        /// <summary>
        /// Only vertical distance counts: the pointer must move more than three times the system
        /// minimum vertical drag distance up or down, and horizontal motion never starts a drag.
        /// </summary>
        private bool IsDragGesture(Point point)
        {
            return Math.Abs(point.Y - _dragStartPoint.Y) > VERTICAL_DRAG_DISTANCE;
        }

        #endregion // Drag and Drop

        #region visual feedback

        /// <summary>
        /// Any earlier preview is removed first so only one adorner exists at a time; the new one
        /// goes on the adorner layer of the main window's content.
        /// </summary>
        private void CreatePreviewAdorner(UIElement adornedElt, UIElement feedbackUI)
        {
            RemovePreviewAdorner();
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(GetTopContainer());
            _overlayElt = new DropPreviewAdorner(feedbackUI, adornedElt);
            adornerLayer.Add(_overlayElt);
        }

        private void RemovePreviewAdorner()
        {
            if (_overlayElt != null)
            {
                AdornerLayer.GetAdornerLayer(GetTopContainer()).Remove(_overlayElt);
                _overlayElt = null;
            }
        }

        /// <summary>
        /// Needs Application.Current with a MainWindow whose Content is a UIElement; adorners are
        /// added to and removed from this same layer.
        /// </summary>
        private static UIElement GetTopContainer()
        {
            return Application.Current.MainWindow.Content as UIElement;
        }

        #endregion // visual feedback
    }
}
