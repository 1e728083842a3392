/*
 * Message window code-behind that gives its close button the shared button style resource and
 * takes the control out of its parent panel when that button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cyriza.SystemMessages
{
    /// <summary>
    /// Interaction logic for SystemMessageWindow.xaml
    /// </summary>
    public partial class SystemMessageWindow : UserControl
    {
        public SystemMessageWindow()
        {
            InitializeComponent();

            _closeButton.SetResourceReference(StyleProperty, "WP7Button");
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Removal only happens when the direct visual parent is a Panel; otherwise the click
            // has no effect.
            var parent = VisualTreeHelper.GetParent(this) as Panel;
            if(parent != null)
            {
                parent.Children.Remove(this);
            }
        }
    }
}
