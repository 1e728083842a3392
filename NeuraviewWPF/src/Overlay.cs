/*
 * Overlays such as dialogs are children of the main window's root grid and close by leaving
 * their parent panel.
 */
namespace NeuraviewWPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal static class Overlay
    {
        /// <summary>
        /// Removes the element from its parent panel; under any other parent nothing happens.
        /// </summary>
        internal static void Close(UIElement overlay)
        {
            Panel parent = VisualTreeHelper.GetParent(overlay) as Panel;
            if (parent != null)
            {
                parent.Children.Remove(overlay);
            }
        }
    }
}
