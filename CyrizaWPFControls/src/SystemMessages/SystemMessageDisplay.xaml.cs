/*
 * Message box code-behind that gives its close button the shared button style resource and removes
 * the control from its parent panel when that button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cyriza.SystemMessages
{
    /// <summary>
    /// Interaction logic for SystemMessageDisplay.xaml
    /// </summary>
    public partial class SystemMessageDisplay : UserControl
    {
        public SystemMessageDisplay()
        {
            InitializeComponent();

            _closeButton.SetResourceReference(StyleProperty, "WP7Button");
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Removal only happens when the direct visual parent is a Panel; under any other
            // parent the click does nothing.
            var parent = VisualTreeHelper.GetParent(this) as Panel;
            if (parent != null)
            {
                parent.Children.Remove(this);
            }
        }
    }
}
