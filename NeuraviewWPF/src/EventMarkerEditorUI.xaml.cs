namespace NeuraviewWPF
{
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

using Cyriza;

    /// <summary>
    /// Interaction logic for EventMarkerEditorUI.xaml
    /// </summary>
    public partial class EventMarkerEditorUI : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as a fresh marker, not null, so the binding has a source before any bar assigns
        /// one.
        /// </summary>
        private NeuraviewEventMarker _currentEventMarker = new NeuraviewEventMarker();
        public NeuraviewEventMarker CurrentEventMarker
        {
            get { return _currentEventMarker; }
            set 
            {
                // Reference comparison: assigning the same marker again skips the filter swap and
                // the change notification.
                if (_currentEventMarker != value)
                {
                    _currentEventMarker = value;

                    //need to tell the event timestamp box to use the event marker's CustomExceptionCallback method
                    //since the binding has already happened, we need to get the binding expression and change it's update source exception filter
                    BindingExpression be = this._eventMarkerTimestamp.GetBindingExpression(TextBox.TextProperty);
                    if (be != null)
                    {
                        // A binding in use is sealed and can't be changed, so a copy of it with the
                        // new marker's filter replaces it; only who handles conversion errors
                        // changes.
                        Binding b = new Binding();
                        b.Path = be.ParentBinding.Path;
                        b.ElementName = be.ParentBinding.ElementName;
                        b.ValidatesOnExceptions = be.ParentBinding.ValidatesOnExceptions;
                        b.UpdateSourceExceptionFilter = new UpdateSourceExceptionFilterCallback(_currentEventMarker.CustomExceptionCallback);
                        be = (BindingExpression)this._eventMarkerTimestamp.SetBinding(TextBox.TextProperty, b);

                        // Pushes the current text into the new marker right away, so any parse
                        // error goes through the new marker's filter instead of lingering from the
                        // old one.
                        be.UpdateSource();
                    }
                    
                    
                    // Raised after the filter swap so listeners never see the new marker while
                    // errors still route to the old one.
                    OnPropertyChanged("CurrentEventMarker");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Fires when the remove button of this UI is clicked
        /// </summary>
        public event RoutedEventHandler RemoveButtonClicked;

        /// <summary>
        /// Fires when the done editing button is clicked or when the control is unloaded
        /// </summary>
        public event RoutedEventHandler DoneEditingEventMarkerClicked;

        #region constructors
        /// <summary>
        /// Standard c'tor.  Inits component
        /// </summary>
        public EventMarkerEditorUI()
        {
            this.InitializeComponent();
        }
        #endregion

        #region ui handlers
        private void _deleteEventMarkerBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.RemoveButtonClicked != null)
            {
                this.RemoveButtonClicked(this, new RoutedEventArgs());
            }
        }

        private void editEventMarkerBtn_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            // Only the click that unchecks the toggle ends editing; checking it does nothing here.
            if ((tb != null) && (tb.IsChecked == false))
            {
                this.FireDoneEditing();
            }
        }

        //this is just to move the focus off of the relevent items when the mouse leaves
        private void dummyButtonClick(object sender, RoutedEventArgs e)
        {
            this.FireDoneEditing();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.FireDoneEditing();
        }
        #endregion

        /// <summary>
        /// Unchecks the toggle before raising the event so the button shows the finished state even
        /// if no one listens.
        /// </summary>
        private void FireDoneEditing()
        {
            this.editToggleButton.IsChecked = false;
            if (this.DoneEditingEventMarkerClicked != null)
            {
                this.DoneEditingEventMarkerClicked(this, new RoutedEventArgs());
            }
        }
  }
}
