using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cyriza
{
    /// <summary>
    /// Drop Preview Adorner class
    /// </summary>
    public class DropPreviewAdorner : Adorner
    {
        #region Construction

        /// <summary>
        /// Instance constructor.
        /// </summary>
        /// <param name="feedbackUI">UIElement used at the drag UI.</param>
        public DropPreviewAdorner(UIElement feedbackUI, UIElement adornedElt) : base(adornedElt)
        {
            // Some common adorner settings.
            IsHitTestVisible = false;
            // The preview is drawn half transparent so the content under it stays visible.
            Opacity = 0.5;
            Visibility = Visibility.Visible;

            // Render the UIElement as bitmap for visual feedback.
            FrameworkElement feedbackElement = feedbackUI as FrameworkElement;
            // Only FrameworkElement supplies ActualWidth and ActualHeight; any other UIElement
            // makes the cast return null and these lines throw.
            double width = feedbackElement.ActualWidth;
            double height = feedbackElement.ActualHeight;

            // Sizes are rounded to whole pixels at 96 DPI, e.g. 120.6 x 40.4 gives a 121 x 40
            // bitmap.
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                (int) Math.Round(width),
                (int) Math.Round(height),
                96, 96,
                PixelFormats.Default);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Drawing through a VisualBrush captures the element from its own origin,
                // regardless of where it sits in its parent.
                VisualBrush vb = new VisualBrush(feedbackElement);
                dc.DrawRectangle(vb, null, new Rect(new Point(), new Size(width, height)));
            }
            rtb.Render(dv);

            // The snapshot is taken once, so later changes to the feedback element are not
            // reflected in the preview.
            _dragImage = rtb;
            _feedbackUISize = new Size(width, height);
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Left property.
        /// </summary>
        public double Left
        {
            get { return _left; }
            // Each set asks the adorner layer to recompute transforms, so the move shows at once.
            set { _left = value; UpdatePosition(); }
        }

        /// <summary>
        /// Top property.
        /// </summary>
        public double Top
        {
            get { return _top; }
            set { _top = value; UpdatePosition(); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Provides derived classes with an opportunity to inject render content
        /// into a layer.  If you wish to provide your own visual rendering,
        /// you can provide the override to Render.
        /// </summary>
        /// <param name="drawingContext">
        /// The drawing instructions for a specific element.  This context
        /// is provided to the layout system.
        /// </param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawn at the original unrounded size, so a rounded bitmap is scaled back to it.
            drawingContext.DrawImage(_dragImage, new Rect(_feedbackUISize));
        }

        /// <summary>
        /// Returns a transform that can be used to transform the Adorner.
        /// </summary>
        /// <param name="transform">
        /// The transform that is currently being applied to the adorned element.
        /// </param>
        /// <returns>
        /// The transform to apply.
        /// </returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            // The offset is applied before the adorned element's transform, so Left and Top are in
            // the adorned element's coordinates.
            result.Children.Add(new TranslateTransform(Left, Top));
            result.Children.Add(base.GetDesiredTransform(transform));
            return result;
        }

        #endregion Public Methods

        #region Private Methods

        private void UpdatePosition()
        {
            // Before the adorner is added to a layer, Parent is not an AdornerLayer and position
            // changes wait for the next layout.
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                adornerLayer.Update(AdornedElement);
            }
        }

        #endregion Private Methods

        #region Private Data

        private double _left;
        private double _top;
        private BitmapSource _dragImage;
        private Size _feedbackUISize;
        #endregion Private Data
    }
}
