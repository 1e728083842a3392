using System.Windows;
using System.Windows.Controls;

namespace Cyriza
{
    /// <summary>
    /// This class is used to allow an element's size to grow larger than its
    /// specified size.  
    /// 
    /// This is required in the application because we wish to use derived classes
    /// of ContentPresenter for our scrolling, draggiable shapes.  However, because
    /// the ContentPresenter's default control template is just a ContentControl,
    /// the element that we create from the DataTemplate will be instantiated to
    /// its desired size, and THEN stretched to the size we really wish it to be.
    /// What this class does is allow that element, which would otherwise have its
    /// size constrained, to have whatever size the ContentPresenter needs it to
    /// be to render its content.
    /// </summary>
    public class RestrictDesiredSize : Decorator
    {
        /// <summary>
        /// Negative infinity guarantees the first arrange counts as a size change.
        /// </summary>
        private Size lastArrangeSize = new Size(double.NegativeInfinity, double.NegativeInfinity);

        protected override Size MeasureOverride(Size constraint)
        {
            // Always measure the content regardless

            // We measure with the bigger of the the constraint or the last arrange size (so we can grow larger than whatever we were constrained to)
            base.MeasureOverride(new Size(System.Math.Max(this.lastArrangeSize.Width, constraint.Width), System.Math.Max(this.lastArrangeSize.Height, constraint.Height)));

            // We always return a null size since we don't really want to count the size of the content
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Remeasuring only on a new size avoids repeated measure work on unchanged arranges.
            if (this.lastArrangeSize != arrangeSize)
            {
                // Size is different, only then invalidate measure and arrange with new size
                this.lastArrangeSize = arrangeSize;
                base.MeasureOverride(arrangeSize);
            }

            return base.ArrangeOverride(arrangeSize);
        }
    }
}
