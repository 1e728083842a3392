/*
 * Edits a time value whose display unit is picked from a combo box, leaving the conversion to a
 * TimeManager taken from DataContext. DataValue_ms is a dependency property with a default of 0
 * and a change callback that does nothing. When the unit changes, the current scaled window length
 * is converted under the newly picked unit, and the result is stored in TimeWindowLength.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cyriza;

namespace NeuraviewWPF
{
    public partial class TimeEditor : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// The registered name must match the DataValue_ms wrapper so that XAML bindings resolve to
        /// this property.
        /// </summary>
        public static readonly DependencyProperty DataValueProperty =
            DependencyProperty.Register(
        "DataValue_ms",
        typeof(double),
        typeof(TimeEditor),
        new FrameworkPropertyMetadata(0.0,
            new PropertyChangedCallback(OnDataValueChange))); 

        public double DataValue_ms
        {
            get { return (double)GetValue(DataValueProperty); }
            set { SetValue(DataValueProperty, value); } 
        }

        /// <summary>
        /// A change has no effect here.
        /// </summary>
        private static void OnDataValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public TimeEditor()
        {
            InitializeComponent();
            // The items are TimeUnits enum values in the order us, ms, sec, min, which lets the
            // selection handler cast them straight back.
            _timeUnitsSelection.Items.Add(TimeUnits.us);
            _timeUnitsSelection.Items.Add(TimeUnits.ms);
            _timeUnitsSelection.Items.Add(TimeUnits.sec);
            _timeUnitsSelection.Items.Add(TimeUnits.min);
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and nothing is converted then.
            if (e.AddedItems.Count > 0)
            {
                TimeUnits selected = (TimeUnits)e.AddedItems[0];
                // Without a TimeManager as DataContext, a unit change only alters the combo box.
                TimeManager manager = DataContext as TimeManager;
                if (manager != null)
                {
                    // Picking the unit already in use skips the conversion, so the stored length
                    // is not rewritten.
                    if (selected != manager.ScaledTimeUnits)
                    {
                        // Change underlying length to current scaled value        
                        ulong convertedValue = manager.ConvertScaledToTimestamp(manager.TimeWindowLengthScaled, selected);
                        manager.TimeWindowLength = convertedValue;
                    }
                }
            }
        }
    }
}
