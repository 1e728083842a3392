/*
 * Carries the colour the user picked in the ColorPicker.
 */
using System.Windows;
using System.Windows.Media;

namespace CyrizaWPF.Controls
{
    public class DataColorChangedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The picked colour, which becomes the plot's data colour.
        /// </summary>
        public Color DataColor { get; set; }
    }
}
