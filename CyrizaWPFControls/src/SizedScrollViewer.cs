/*
 * Measures and arranges the scroll viewer's content against the viewer's own size instead of an
 * unbounded viewport. The base ScrollViewer pass runs first. The content is then measured again
 * with the available size and placed at the origin at exactly the final size, replacing the base
 * placement.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyriza
{
    /// <summary>
    /// A ScrollViewer that doesn't confuse its contents about the size of the viewable area;
    /// works great with DataGrids that need to grow but get weirdness from ViewPort dimensions
    /// </summary>
    public class SizedScrollViewer : ScrollViewer
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            Size measureSize = base.MeasureOverride(availableSize);

            var content = Content as UIElement;
            if (content != null)
            {
                content.Measure(availableSize);
            }

            return measureSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            var content = Content as UIElement;
            if (content != null)
            {
                content.Arrange(new Rect(new Point(0, 0), finalSize));
            }

            return finalSize; 
        }
    }
}
