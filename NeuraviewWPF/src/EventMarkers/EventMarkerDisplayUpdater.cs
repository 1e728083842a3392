/*
 * Lets a display of event markers follow a manager: whenever the manager adds, removes or
 * refreshes its markers, the display rebuilds them on its UI thread.
 */
namespace NeuraviewWPF.EventMarkers
{
    using System;
    using System.Windows.Threading;
    using Cyriza;

    internal class EventMarkerDisplayUpdater
    {
        private readonly Dispatcher _dispatcher;
        private readonly Action _refreshEventMarkers;
        private NeuraviewEventMarkerManager _eventMarkerManager = null;

        /// <param name="dispatcher">The display's dispatcher</param>
        /// <param name="refreshEventMarkers">Rebuilds the display's markers</param>
        internal EventMarkerDisplayUpdater(Dispatcher dispatcher, Action refreshEventMarkers)
        {
            _dispatcher = dispatcher;
            _refreshEventMarkers = refreshEventMarkers;
        }

        /// <summary>
        /// The manager followed; setting it, even to null, rebuilds the display.
        /// </summary>
        internal NeuraviewEventMarkerManager EventMarkerManager
        {
            get { return _eventMarkerManager; }
            set
            {
                if (_eventMarkerManager != null)
                {
                    _eventMarkerManager.OnEventMarkerAdded -= EventMarkerManager_OnEventMarkerChanged;
                    _eventMarkerManager.OnEventMarkerRemoved -= EventMarkerManager_OnEventMarkerChanged;
                    _eventMarkerManager.RefreshDisplayedEventMarkers -= EventMarkerManager_RefreshDisplayedEventMarkers;
                }
                _eventMarkerManager = value;
                if (_eventMarkerManager != null)
                {
                    _eventMarkerManager.OnEventMarkerAdded += EventMarkerManager_OnEventMarkerChanged;
                    _eventMarkerManager.OnEventMarkerRemoved += EventMarkerManager_OnEventMarkerChanged;
                    _eventMarkerManager.RefreshDisplayedEventMarkers += EventMarkerManager_RefreshDisplayedEventMarkers;
                }
                RequestRefresh();
            }
        }

        private void EventMarkerManager_OnEventMarkerChanged(NeuraviewEventMarker eventMarker)
        {
            RequestRefresh();
        }

        private void EventMarkerManager_RefreshDisplayedEventMarkers(object sender, EventArgs e)
        {
            RequestRefresh();
        }

        /// <summary>
        /// The manager's events and MainWindow's plot setup may come from another thread, so the
        /// rebuild is queued on the display's dispatcher.
        /// </summary>
        private void RequestRefresh()
        {
            _dispatcher.BeginInvoke(_refreshEventMarkers);
        }
    }
}
