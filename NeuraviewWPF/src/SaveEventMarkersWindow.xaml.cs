/*
 * Lists the event markers and saves them, through the manager, to an event file the user picks.
 * It closes itself by leaving its parent panel, like the other overlays.
 */
namespace NeuraviewWPF
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Cyriza;

    /// <summary>
    /// Interaction logic for SaveEventMarkersWindow.xaml
    /// </summary>
    public partial class SaveEventMarkersWindow : UserControl
    {
        private NeuraviewEventMarkerManager _eventMarkerManager = null;

        public SaveEventMarkersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The markers of this manager are listed and saved.
        /// </summary>
        public NeuraviewEventMarkerManager EventMarkerManager
        {
            get { return _eventMarkerManager; }
            set
            {
                _eventMarkerManager = value;
                _eventMarkerList.Items.Clear();
                foreach (NeuraviewEventMarker eventMarker in _eventMarkerManager.ActiveEventMarkers)
                {
                    _eventMarkerList.Items.Add(CreateEventMarkerItemDisplay(eventMarker));
                }
            }
        }

        /// <summary>
        /// A list row for a marker: its timestamp, and its TTL in binary with its text.
        /// </summary>
        internal static EventMarkerItemDisplay CreateEventMarkerItemDisplay(NeuraviewEventMarker eventMarker)
        {
            EventMarkerItemDisplay itemDisplay = new EventMarkerItemDisplay();
            itemDisplay._timestampDisplay.Content = eventMarker.EventMarkerTimestamp;
            itemDisplay._ttlDisplay.Content = eventMarker.EventMarkerTTLString + "  " + eventMarker.EventMarkerText;
            itemDisplay.Tag = eventMarker;
            return itemDisplay;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Filter = "Event Files (*.nev)|*.nev";
            fileDialog.DefaultExt = ".nev";
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                _eventMarkerManager.SaveEventMarkers(fileDialog.FileName);
                CloseWindow();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _errorText.Text = "Saving to " + fileDialog.FileName + " failed: " + ex.Message;
                _errorText.Visibility = Visibility.Visible;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            Overlay.Close(this);
        }
    }
}
