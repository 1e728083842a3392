/*
 * Implements a popup that edits a TimeManager's visible window length in a unit the user picks. On
 * load it seeds the input, the unit and the limits from the manager. Choosing a unit recomputes
 * the min and max limit properties by converting the manager's scaled limits to timestamps and
 * then into the new unit, raising PropertyChanged for each. Go To converts the entered value into
 * a timestamp length, writes it to TimeWindowLength and removes the control from its parent panel.
 * Escape, Cancel, or keyboard focus leaving the control remove it without applying anything.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Cyriza;

namespace NeuraviewWPF
{
    public partial class ChangeVisibleTimeframe : UserControl, INotifyPropertyChanged
    {
        // Dependency properties
        public static readonly DependencyProperty EnteredTimeValueProperty =
            DependencyProperty.Register("EnteredTimeValue", typeof(double), typeof(ChangeVisibleTimeframe));

        // Regular properties
        private TimeManager _timeManager = new TimeManager();
        /// <summary>
        /// The limits are held in whatever unit is currently selected, not in the manager's scaled
        /// unit, so they must be recomputed on every unit change.
        /// </summary>
        private double _minimumTimeWindowLengthValueForSelectedUnits = 0;
        private double _maximumTimeWindowLengthValueForSelectedUnits = 0;

        // Class members
        private ulong _newTimeframe = 0;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public TimeManager TimeManagerObject
        {
            get
            {
                return _timeManager;
            }
            set
            {
                // The reference comparison skips the work when the same manager is assigned again.
                if (value != _timeManager)
                {
                    _timeManager = value;
                    // DataContext is reassigned so that anything bound through it follows the new
                    // manager instead of the default one created by the field initializer.
                    this.DataContext = _timeManager;

                    OnPropertyChanged("TimeManagerObject");
                }
            }
        }
        public double EnteredTimeValue
        {
            get
            {
                return (double)base.GetValue(EnteredTimeValueProperty);
            }
            set
            {
                this.SetValue(EnteredTimeValueProperty, value);
            }
        }
        public double MinimumTimeWindowLengthValueForSelectedUnits
        {
            get
            {
                return _minimumTimeWindowLengthValueForSelectedUnits;
            }
            private set
            {
                // The equality guard raises PropertyChanged only on a real change, which avoids
                // redundant binding updates when a unit switch yields the same limit.
                if (value != _minimumTimeWindowLengthValueForSelectedUnits)
                {
                    _minimumTimeWindowLengthValueForSelectedUnits = value;
                    OnPropertyChanged("MinimumTimeWindowLengthValueForSelectedUnits");
                }
            }
        }

        public double MaximumTimeWindowLengthValueForSelectedUnits
        {
            get
            {
                return _maximumTimeWindowLengthValueForSelectedUnits;
            }
            private set
            {
                if (value != _maximumTimeWindowLengthValueForSelectedUnits)
                {
                    _maximumTimeWindowLengthValueForSelectedUnits = value;
                    OnPropertyChanged("MaximumTimeWindowLengthValueForSelectedUnits");
                }
            }
        }

        public ChangeVisibleTimeframe()
        {
            InitializeComponent();
            // Until TimeManagerObject is assigned, the context is the default TimeManager from the
            // field initializer.
            this.DataContext = TimeManagerObject;

            // The units are added in code, so the SelectedItem assigned in GoTo_Loaded must be one
            // of these five enum values to show as selected.
            _timeUnitsSelection.Items.Add(TimeUnits.us);
            _timeUnitsSelection.Items.Add(TimeUnits.ms);
            _timeUnitsSelection.Items.Add(TimeUnits.sec);
            _timeUnitsSelection.Items.Add(TimeUnits.min);
            _timeUnitsSelection.Items.Add(TimeUnits.hr);
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared; the limits then keep their
            // previous values.
            if (e.AddedItems.Count > 0)
            {
                TimeUnits selectedUnits = (Cyriza.TimeUnits)e.AddedItems[0];

                // The manager's limits are stored in its own ScaledTimeUnits, so they go through
                // timestamps as a common base before being expressed in the newly selected unit.
                ulong maximumTimeInTimestamp = TimeManagerObject.ConvertScaledToTimestamp(TimeManagerObject.MaximumTimeWindowLengthScaled,
                                                             TimeManagerObject.ScaledTimeUnits);
                ulong minimumTimeInTimestamp = TimeManagerObject.ConvertScaledToTimestamp(TimeManagerObject.MinimumTimeWindowLengthScaled,
                                                             TimeManagerObject.ScaledTimeUnits);

                MaximumTimeWindowLengthValueForSelectedUnits = TimeManagerObject.CalculateTimeFromTimestamp(maximumTimeInTimestamp, selectedUnits);
                MinimumTimeWindowLengthValueForSelectedUnits = TimeManagerObject.CalculateTimeFromTimestamp(minimumTimeInTimestamp, selectedUnits);
            }
        }

        #region InputMgmt

        private void GoTo_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first lets any pending edit in the text box be committed
            // before IsInError and EnteredTimeValue are read. Focus stays inside the control, so
            // GoTo_LostFocus does not close it.
            _goto.Focus();
            ProcessTimestamp();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void GoTo_Loaded(object sender, RoutedEventArgs e)
        {
            EnteredTimeValue = TimeManagerObject.TimeWindowLengthScaled;
            // Setting the unit fires ComboBox_SelectionChanged_1, which computes the limits. The
            // next two lines then set the same limits directly, because the selected unit equals
            // the manager's scaled unit.
            _timeUnitsSelection.SelectedItem = TimeManagerObject.ScaledTimeUnits;
            MaximumTimeWindowLengthValueForSelectedUnits = TimeManagerObject.MaximumTimeWindowLengthScaled;
            MinimumTimeWindowLengthValueForSelectedUnits = TimeManagerObject.MinimumTimeWindowLengthScaled;

            _timeWindowLengthInput.Focus();
        }

        private void GoTo_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus bubbles up from child elements, so this check keeps the popup open while
            // focus moves between the input, the combo box and the buttons. It closes only when
            // focus leaves the control entirely.
            if (this.IsKeyboardFocusWithin == false)
            {
                CloseWindow();
            }
        }

        /// <summary>
        /// Using the Preview (tunnelling) event lets Escape reach this handler before a focused
        /// child, such as the combo box, can handle the key itself.
        /// </summary>
        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }

        #endregion

        private void CloseWindow()
        {
            // Closing means removal from the parent Panel. If the parent is not a Panel, nothing
            // happens and the popup stays visible.
            Panel parent = VisualTreeHelper.GetParent(this) as Panel;
            if (parent != null)
            {
                parent.Children.Remove(this);                
            }
        }
        
        private void ProcessTimestamp()
        {
            if (!_timeWindowLengthInput.IsInError)
            {
                // This relies on a unit being selected, which GoTo_Loaded ensures before the user
                // can click Go To.
                TimeUnits selectedUnits = (TimeUnits)_timeUnitsSelection.SelectedItem;
                _newTimeframe = TimeManagerObject.ConvertScaledToTimestamp(EnteredTimeValue, selectedUnits);
                TimeManagerObject.TimeWindowLength = _newTimeframe;
                CloseWindow();
            }
            else
            {
                // On invalid input the popup stays open and the text is selected, so typing
                // replaces it.
                _timeWindowLengthInput.SelectAll();
            }
        }
    }
}
