/*
 * A popup that centres the visible window on a timestamp the user types, closing like
 * ChangeVisibleTimeframe: Go applies and closes; Escape, Cancel, or keyboard focus leaving the
 * control close it without applying anything.
 */
namespace NeuraviewWPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Cyriza;

    /// <summary>
    /// Interaction logic for GoToTimestamp.xaml
    /// </summary>
    public partial class GoToTimestamp : UserControl
    {
        public static readonly DependencyProperty EnteredTimestampProperty =
            DependencyProperty.Register("EnteredTimestamp", typeof(ulong), typeof(GoToTimestamp));

        private TimeManager _timeManager = new TimeManager();

        public GoToTimestamp()
        {
            InitializeComponent();
            this.DataContext = _timeManager;
        }

        /// <summary>
        /// The manager whose window is centred; the data range shown comes from it.
        /// </summary>
        public TimeManager TimeManagerObject
        {
            get { return _timeManager; }
            set
            {
                _timeManager = value;
                this.DataContext = _timeManager;
            }
        }

        public ulong EnteredTimestamp
        {
            get { return (ulong)GetValue(EnteredTimestampProperty); }
            set { SetValue(EnteredTimestampProperty, value); }
        }

        /// <summary>
        /// Starts from the centre of the visible window.
        /// </summary>
        private void GoTo_Loaded(object sender, RoutedEventArgs e)
        {
            EnteredTimestamp = _timeManager.StartTimeWindowTimestamp + _timeManager.TimeWindowLength / 2;
            _timestampInput.Focus();
            _timestampInput.SelectAll();
        }

        private void GoTo_Click(object sender, RoutedEventArgs e)
        {
            // Focusing the button first commits the typed text to EnteredTimestamp.
            _goto.Focus();
            if (!_timestampInput.IsInError)
            {
                _timeManager.CenterCurrentTimeWindowOnTimestamp(EnteredTimestamp);
                Overlay.Close(this);
            }
            else
            {
                _timestampInput.SelectAll();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Overlay.Close(this);
        }

        private void GoTo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.IsKeyboardFocusWithin == false)
            {
                Overlay.Close(this);
            }
        }

        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Overlay.Close(this);
            }
        }
    }
}
