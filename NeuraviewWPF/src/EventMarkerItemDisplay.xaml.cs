/*
 * Code-behind that only loads the markup; both labels are internal fields, so other code in the
 * assembly sets their content.
 */
using System.Windows;
using System.Windows.Controls;


namespace NeuraviewWPF
{
	/// <summary>
	/// Interaction logic for EventMarkerItemDisplay.xaml
	/// </summary>
	public partial class EventMarkerItemDisplay : UserControl
	{
		public EventMarkerItemDisplay()
		{
			// The label fields stay null until this call runs.
			this.InitializeComponent();
		}
	}
}
