using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using CyrizaDataTypes;
using NativeInterop;

namespace Cyriza
{
    /// <summary>
    /// Raised after a marker joins the active list, with that marker.
    /// </summary>
    public delegate void EventMarkerAddedEventHandler(NeuraviewEventMarker newEventMarker);
    public delegate void EventMarkerRemovedEventHandler(NeuraviewEventMarker removedEventMarker);
    public delegate void CurrentEventMarkerChangedEventHandler(NeuraviewEventMarker currentEventMarker);

    /// <summary>
    /// Owns the active marker list and a per-file marker list for each opened event file. The
    /// active list is sorted lazily: adds and marker edits only set mResortRequired, and the list
    /// is sorted the next time ActiveEventMarkers is read.
    /// </summary>
    public class NeuraviewEventMarkerManager : INotifyPropertyChanged
    {
        // event
        public virtual event EventMarkerAddedEventHandler OnEventMarkerAdded;
        public virtual event EventHandler RefreshDisplayedEventMarkers;
        public virtual event EventMarkerRemovedEventHandler OnEventMarkerRemoved;
        public virtual event CurrentEventMarkerChangedEventHandler OnCurrentEventMarkerChanged;

        // INotifyPropertyChanged interface: virtual event
        public virtual event PropertyChangedEventHandler PropertyChanged;

        // OnPropertyChanged method: call to notify that a property has changed.
        public void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        // Fields
        private List<NeuraviewEventMarker> mActiveEventMarkers;
        private Dictionary<string, IDataSourceInfo> mOpenedEventFileDataSources;
        private Dictionary<string, List<NeuraviewEventMarker>> mOpenedEventFileEvents;
        private DataSourceManager mDataSourceManager;
        private NeuraviewEventMarker mCurrentEventMarker;
        private NeuraviewEventMarker mNextEventMarker;
        private NeuraviewEventMarker mPreviousEventMarker;
        private bool mResortRequired;
        private ObservableCollection<string> mOpenedEventFiles;
        private bool mHasOpenedEventFiles;
        private bool mHasActiveEventMarkers;

        // Properties
        public List<NeuraviewEventMarker> ActiveEventMarkers
        {
            get
            {
                // The sort is deferred to here so several adds or edits cost one sort. The flag is
                // cleared before SetCurrentEventMarker runs, because that call reads this property
                // again; it then recomputes the previous and next markers against the new order.
                if (mResortRequired == true)
                {
                    this.mActiveEventMarkers.Sort(new NeuraviewEventMarkerComparer());
                    this.mResortRequired = false;
                    this.SetCurrentEventMarker(mCurrentEventMarker);
                }
                return mActiveEventMarkers;
            }
            set
            {
                this.mActiveEventMarkers = value;
            }
        }

        public ObservableCollection<String> OpenedEventFiles
        {
            get { return this.mOpenedEventFiles; }
        }

        public bool HasOpenedEventFiles
        {
            get { return this.mHasOpenedEventFiles; }
            private set
            {
                // Raises PropertyChanged only on a real change, so bindings are not refreshed
                // needlessly.
                if (value != this.mHasOpenedEventFiles)
                {
                    this.mHasOpenedEventFiles = value;
                    this.OnPropertyChanged("HasOpenedEventFiles");
                }
            }
        }

        public bool HasActiveEventMarkers
        {
            get { return this.mHasActiveEventMarkers; }
            private set
            {
                // Raises PropertyChanged only on a real change.
                if (value != this.mHasActiveEventMarkers)
                {
                    this.mHasActiveEventMarkers = value;
                    this.OnPropertyChanged("HasActiveEventMarkers");
                }
            }
        }

        // Constructors
        public NeuraviewEventMarkerManager(DataSourceManager dataSourceManager)
        {
            mActiveEventMarkers = new List<NeuraviewEventMarker>();
            mOpenedEventFileDataSources = new Dictionary<string, IDataSourceInfo>();
            mOpenedEventFileEvents = new Dictionary<string, List<NeuraviewEventMarker>>();

            mDataSourceManager = dataSourceManager;
            mCurrentEventMarker = null;
            mNextEventMarker = null;
            mPreviousEventMarker = null;
            mResortRequired = false;
            mOpenedEventFiles = new ObservableCollection<string>();
            mHasOpenedEventFiles = false;
            mHasActiveEventMarkers = false;

            // A per-file list is pre-registered under this key, so markers carrying that path are
            // tracked by file as well.
            this.mOpenedEventFileEvents.Add("", new List<NeuraviewEventMarker>());
        }

        // Functions
        /// <summary>
        /// Adds a NeuraviewEventMarker to the list of displayable event markers
        /// </summary>
        /// <param name="newEventMarker"> The NeuraviewEventMarker to add to the list of displayable event markers</param>
        public void AddEventMarker(NeuraviewEventMarker newEventMarker)
        {
            // add new NeuraviewEventMarker to correct list of event markers
            if (this.mOpenedEventFileEvents.ContainsKey(newEventMarker.EventFilePath))
            {
                this.mOpenedEventFileEvents[newEventMarker.EventFilePath].Add(newEventMarker);
                // Per-file lists are kept sorted right away, since
                // GetEventMarkersBetweenTimestampsForFile scans them in order.
                this.mOpenedEventFileEvents[newEventMarker.EventFilePath].Sort(new NeuraviewEventMarkerComparer());
            }

            // add new NeuraviewEventMarker to list of displayable event markers
            this.AddEventMarkerToManager(newEventMarker);
            // Reading ActiveEventMarkers inside this call sorts the list first, so the new
            // marker's neighbours are found in time order.
            this.SetCurrentEventMarker(newEventMarker);
        }

        /// <summary>
        /// Removes a NeuraviewEventMarker from the list of displayable event markers
        /// </summary>
        /// <param name="eventMarkerToRemove"> The NeuraviewEventMarker to remove</param>
        /// <returns> True if the provided NeuraviewEventMarker was removed from the list, false otherwise</returns>
        public bool RemoveEventMarker(NeuraviewEventMarker eventMarkerToRemove)
        {
            // Can't remove locked event markers
            if (eventMarkerToRemove.IsLocked == true)
            {
                return false;
            }

            // remove from list
            bool retVal = this.ActiveEventMarkers.Remove(eventMarkerToRemove);

            // Updated even when the marker was not found, so the flag always matches the list
            // count.
            this.HasActiveEventMarkers = this.ActiveEventMarkers.Count > 0;

            // remove from opened files list
            if (this.mOpenedEventFileEvents.ContainsKey(eventMarkerToRemove.EventFilePath))
            {
                this.mOpenedEventFileEvents[eventMarkerToRemove.EventFilePath].Remove(eventMarkerToRemove);
            }

            // fire event only if removal was successful or not if removal failed
            if (retVal == false)
            {
                return false;
            }
            else
            {
                // The current marker and its neighbours are chosen again from the markers left; a
                // removed current marker hands over to its next one, unless it was the only one.
                NeuraviewEventMarker newCurrentEventMarker = ReferenceEquals(eventMarkerToRemove, this.mCurrentEventMarker) ? this.mNextEventMarker : this.mCurrentEventMarker;
                this.SetCurrentEventMarker(ReferenceEquals(newCurrentEventMarker, eventMarkerToRemove) ? null : newCurrentEventMarker);
                if (this.OnEventMarkerRemoved != null)
                {
                    this.OnEventMarkerRemoved(eventMarkerToRemove);
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the list of all the event markers between the two given timestamps
        /// </summary>
        /// <param name="startTimestamp"> The timestamp to start getting timestamps from </param>
        /// <param name="endTimestamp"> The timestamp to stop getting timestamps from </param>
        /// <returns> The list of all the NeuraviewEventMarkers between the given timestamps </returns>
        public ICollection<NeuraviewEventMarker> GetEventMarkersBetweenTimestamps(ulong startTimestamp, ulong endTimestamp)
        {
            if (this.ActiveEventMarkers.Count == 0)
            {
                return new List<NeuraviewEventMarker>();
            }

            // The scan relies on the sorted order and includes both ends of the range. With 10,
            // 20, 30 and a range of 15..25, the start index is 1, the stop index is 1 (30 > 25),
            // and one marker is returned. When every marker lies before the range the start index
            // stays at Count and the range is empty.
            int startIndex = this.ActiveEventMarkers.Count;
            for (int i = 0; i < this.ActiveEventMarkers.Count; i++)
            {
                if (this.ActiveEventMarkers[i].EventMarkerTimestamp >= startTimestamp)
                {
                    startIndex = i;
                    break;
                }
            }

            int endIndex = this.ActiveEventMarkers.Count - 1;
            for (int i = startIndex; i < this.ActiveEventMarkers.Count; i++)
            {
                if (this.ActiveEventMarkers[i].EventMarkerTimestamp > endTimestamp)
                {
                    endIndex = i - 1;
                    break;
                }
            }

            return this.ActiveEventMarkers.GetRange(startIndex, endIndex - startIndex + 1);
        }


        public ICollection<NeuraviewEventMarker> GetEventMarkersBetweenTimestampsForFile(string filePath, ulong startTimestamp,
                                                                                              ulong endTimestamp)
        {
            List<NeuraviewEventMarker> allEvents;
            if (!this.mOpenedEventFileEvents.ContainsKey(filePath))
            {
                return new List<NeuraviewEventMarker>();
            }

            if (!this.mOpenedEventFileEvents.TryGetValue(filePath, out allEvents))
            {
                return new List<NeuraviewEventMarker>();
            }

            if (allEvents.Count == 0)
            {
                return new List<NeuraviewEventMarker>();
            }

            // Same inclusive scan as GetEventMarkersBetweenTimestamps, applied to this file's own
            // sorted list.
            int startIndex = allEvents.Count;
            for (int i = 0; i < allEvents.Count; i++)
            {
                if (allEvents[i].EventMarkerTimestamp >= startTimestamp)
                {
                    startIndex = i;
                    break;
                }
            }

            int stopIndex = allEvents.Count - 1;
            for (int i = startIndex; i < allEvents.Count; i++)
            {
                if (allEvents[i].EventMarkerTimestamp > endTimestamp)
                {
                    stopIndex = i - 1;
                    break;
                }
            }

            return allEvents.GetRange(startIndex, stopIndex - startIndex + 1);
        }

        public void CloseEventMarkerFile(string eventFilePath)
        {
            if (this.mOpenedEventFiles.Contains(eventFilePath))
            {
                NeuraviewEventMarker markerToRemove = null;
                // The scan walks backwards so RemoveAt does not shift entries that have not been
                // visited yet. Only the last match found, the one with the lowest index, is
                // reported through OnEventMarkerRemoved.
                for (int i = this.mActiveEventMarkers.Count - 1; i >= 0; --i)
                {
                    if (this.mActiveEventMarkers[i].EventFilePath.Equals(eventFilePath))
                    {
                        markerToRemove = this.mActiveEventMarkers[i];
                        this.mActiveEventMarkers.RemoveAt(i);
                    }
                }

                // The indexer throws if the path is in OpenedEventFiles but has no data source
                // entry.
                this.mDataSourceManager.CloseDataSource(this.mOpenedEventFileDataSources[eventFilePath]);
                this.mOpenedEventFileDataSources.Remove(eventFilePath);
                this.mOpenedEventFileEvents.Remove(eventFilePath);
                this.mOpenedEventFiles.Remove(eventFilePath);

                this.HasOpenedEventFiles = this.mOpenedEventFiles.Count > 0;
                this.HasActiveEventMarkers = this.ActiveEventMarkers.Count > 0;

                if (markerToRemove != null && this.OnEventMarkerRemoved != null)
                {
                    this.OnEventMarkerRemoved(markerToRemove);
                }

                // The current marker and its neighbours are chosen again from the markers left,
                // and every display rebuilds its markers without the file's.
                bool wasCurrentInFile = this.mCurrentEventMarker != null && this.mCurrentEventMarker.EventFilePath.Equals(eventFilePath);
                this.SetCurrentEventMarker(wasCurrentInFile ? null : this.mCurrentEventMarker);
                this.RefreshAllEventMarkers();
            }
        }

        /// <summary>
        /// Opens an event file through the DataSourceManager and adds a marker for each of its
        /// event records, with the record's timestamp, TTL and text.
        /// </summary>
        /// <param name="eventFilePath"> The event file to read </param>
        /// <returns> False when the file is already open or cannot be opened; the reason for the
        /// latter is in the DataSourceManager's LastErrorMessage </returns>
        public bool AddEventMarkersFromEventFile(string eventFilePath)
        {
            if (this.mOpenedEventFiles.Contains(eventFilePath))
            {
                return false;
            }

            IDataSourceInfo eventFileDataSource = this.mDataSourceManager.OpenDataSource(eventFilePath);
            if (eventFileDataSource == null)
            {
                return false;
            }

            // The records are in time order, so the file's list is sorted as it is filled.
            List<NeuraviewEventMarker> eventFileEvents = new List<NeuraviewEventMarker>();
            ulong recordCount = eventFileDataSource.GetRecordCount();
            if (recordCount > 0)
            {
                foreach (Dictionary<string, string> record in eventFileDataSource.GetRecordsBetweenIndices(0, recordCount - 1, null))
                {
                    NeuraviewEventMarker eventMarker = new NeuraviewEventMarker();
                    eventMarker.EventMarkerTimestamp = ulong.Parse(record["qwTimestamp"]);
                    eventMarker.EventMarkerTTL = ushort.Parse(record["nttl"]);
                    eventMarker.EventMarkerText = record["EventString"];
                    eventMarker.EventFilePath = eventFilePath;
                    eventFileEvents.Add(eventMarker);
                    this.AddEventMarkerToManager(eventMarker, false);
                }
            }

            this.mOpenedEventFileDataSources.Add(eventFilePath, eventFileDataSource);
            this.mOpenedEventFileEvents.Add(eventFilePath, eventFileEvents);
            this.mOpenedEventFiles.Add(eventFilePath);
            this.HasOpenedEventFiles = true;

            // One refresh instead of an added event per marker.
            this.RefreshAllEventMarkers();
            return true;
        }

        /// <summary>
        /// Saves all event markers, in time order, as an event file the program can open again.
        /// </summary>
        /// <param name="eventFilePath"> The file to write; an existing file is replaced </param>
        public unsafe void SaveEventMarkers(string eventFilePath)
        {
            List<NeuraviewEventMarker> eventMarkers = this.ActiveEventMarkers;
            EventRec* eventRecs = (EventRec*)NativeMethods.@new(sizeof(EventRec) * (long)NUM_RECS_PER_WRITE);
            try
            {
                using (FileStream stream = new FileStream(eventFilePath, FileMode.Create, FileAccess.Write))
                {
                    byte[] header = Encoding.ASCII.GetBytes("-EndHeader\n");
                    stream.Write(header, 0, header.Length);

                    // Markers are written NUM_RECS_PER_WRITE records at a time.
                    for (int written = 0; written < eventMarkers.Count; )
                    {
                        int count = Math.Min((int)NUM_RECS_PER_WRITE, eventMarkers.Count - written);
                        for (int i = 0; i < count; i++)
                        {
                            NeuraviewEventMarker eventMarker = eventMarkers[written + i];
                            eventRecs[i].qwTimeStamp = eventMarker.EventMarkerTimestamp;
                            eventRecs[i].nttl = eventMarker.EventMarkerTTL;
                            NativeMethods.SetEventString(&eventRecs[i], eventMarker.EventMarkerText);
                        }
                        NativeMethods.WriteRecords(stream, eventRecs, (long)count * sizeof(EventRec));
                        written += count;
                    }
                }
            }
            finally
            {
                NativeMethods.delete(eventRecs);
            }
        }

        public void MoveToNextEventMarker()
        {
            // Wraps from the last marker back to the first.
            this.SetCurrentEventMarker(this.mNextEventMarker);
        }

        public void MoveToPreviousEventMarker()
        {
            // Wraps from the first marker back to the last.
            this.SetCurrentEventMarker(this.mPreviousEventMarker);
        }

        /// <summary>
        /// Sets the new current event marker
        /// </summary>
        /// <param name="currentEventMarker"> The new current event marker </param>
        public void SetCurrentEventMarker(NeuraviewEventMarker currentEventMarker)
        {
            IEnumerator<NeuraviewEventMarker> eventMarkerEnumerator = this.ActiveEventMarkers.GetEnumerator();
            NeuraviewEventMarker newCurrentEventMarker;
            // A null request selects the first marker, or nothing when the list is empty.
            if (currentEventMarker == null)
            {
                if (eventMarkerEnumerator.MoveNext())
                {
                    newCurrentEventMarker = eventMarkerEnumerator.Current;
                }
                else
                {
                    newCurrentEventMarker = null;
                }
            }
            else
            {
                int currentEventIndex = this.ActiveEventMarkers.IndexOf(currentEventMarker);
                eventMarkerEnumerator = this.ActiveEventMarkers.Skip(currentEventIndex).GetEnumerator();
                eventMarkerEnumerator.MoveNext();

                newCurrentEventMarker = currentEventMarker;
            }

            // Previous is the entry just before the current one, wrapping to the last entry. With
            // markers at 10, 20 and 30 and current 10, its index is 0, so previousIndex becomes
            // -1 and is set to 2 (the marker at 30). The marker itself is looked up, not its
            // timestamp, so markers sharing a timestamp are each visited in turn.
            int previousIndex = 
                this.ActiveEventMarkers.IndexOf(newCurrentEventMarker) - 1;
            if (previousIndex < 0)
            {
                previousIndex = this.ActiveEventMarkers.Count - 1;
            }

            // The enumerator starts on the previous marker. The first MoveNext below steps onto
            // the current one and the second onto the next one. Each step that runs off the end
            // restarts at the first marker, so the navigation wraps around.
            eventMarkerEnumerator = this.ActiveEventMarkers.Skip(previousIndex).GetEnumerator();
            eventMarkerEnumerator.MoveNext();
            this.mPreviousEventMarker = eventMarkerEnumerator.Current;

            // With current 30 in 10, 20, 30, previous is 20. The first step lands on 30, the
            // second runs off the end and restarts, so next is 10.
            if (eventMarkerEnumerator.MoveNext() == false)
            {
                eventMarkerEnumerator = this.ActiveEventMarkers.GetEnumerator();
                eventMarkerEnumerator.MoveNext();
            }

            if (eventMarkerEnumerator.MoveNext() == false)
            {
                eventMarkerEnumerator = this.ActiveEventMarkers.GetEnumerator();
                eventMarkerEnumerator.MoveNext();
            }
            this.mNextEventMarker = eventMarkerEnumerator.Current;

            // Fire an OnCurrentEventMarkerChanged event if we have changed the current event marker or
            // if the CurrentEventMarker was created for the first time
            if (ReferenceEquals(newCurrentEventMarker, mCurrentEventMarker) == false)
            {
                if (mCurrentEventMarker != null)
                {
                    this.mCurrentEventMarker.IsCurrent = false;
                }

                this.mCurrentEventMarker = newCurrentEventMarker;

                if (newCurrentEventMarker != null)
                {
                    newCurrentEventMarker.IsCurrent = true;
                }

                if (this.OnCurrentEventMarkerChanged != null)
                {
                    this.OnCurrentEventMarkerChanged(this.mCurrentEventMarker);
                }
            }
        }

        /// <summary>
        /// Gets the current event marker for the event marker manager
        /// </summary>
        /// <returns> If a current event marker exists, it is returned. If not, null is returned. </returns>
        public NeuraviewEventMarker GetCurrentEventMarker()
        {
            return this.mCurrentEventMarker;
        }

        public void RefreshAllEventMarkers()
        {
            if (this.RefreshDisplayedEventMarkers != null)
            {
                this.RefreshDisplayedEventMarkers(this, new EventArgs());
            }
        }

        // Private members

        /// <summary>
        /// Adds a new NeuraviewEventMarker to the list of displayable event markers
        /// </summary>
        /// <param name="newEventMarker"> The new NeuraviewEventMarker to add </param>
        /// <param name="fireAddedEvent"> Determines whether or not the added event should be fired </param>
        private void AddEventMarkerToManager(NeuraviewEventMarker newEventMarker, bool fireAddedEvent)
        {
            // Assign properties
            newEventMarker.PropertyChanged += new PropertyChangedEventHandler(this.EventMarkerChanged);

            this.mActiveEventMarkers.Add(newEventMarker);
            // The new marker may sit out of order until the next read of ActiveEventMarkers sorts
            // the list.
            this.mResortRequired = true;

            if (fireAddedEvent == true && this.OnEventMarkerAdded != null)
            {
                this.OnEventMarkerAdded(newEventMarker);
            }

            this.HasActiveEventMarkers = this.mActiveEventMarkers.Count > 0;
        }

        private void AddEventMarkerToManager(NeuraviewEventMarker eventMarker)
        {
            this.AddEventMarkerToManager(eventMarker, true);
        }

        /// <summary>
        /// IsCurrent changes are excluded from resorting because SetCurrentEventMarker sets
        /// IsCurrent itself, and those changes do not affect time order.
        /// </summary>
        private void EventMarkerChanged(object sender, PropertyChangedEventArgs e)
        {
            NeuraviewEventMarker senderEventMarker = sender as NeuraviewEventMarker;
            if (e.PropertyName != "IsCurrent")
            {
                this.mResortRequired = true;

                // The marker's file list is sorted right away, as AddEventMarker keeps it, since a
                // changed timestamp may move the marker past another.
                List<NeuraviewEventMarker> eventFileEvents;
                if (senderEventMarker != null && this.mOpenedEventFileEvents.TryGetValue(senderEventMarker.EventFilePath, out eventFileEvents))
                {
                    eventFileEvents.Sort(new NeuraviewEventMarkerComparer());
                }
            }

            // A marker that flags itself as current is made the manager's current marker, which
            // also clears the old one's flag.
            if (senderEventMarker != null && senderEventMarker.IsCurrent == true)
            {
                this.SetCurrentEventMarker(senderEventMarker);
            }
        }

        private static ulong NUM_RECS_PER_WRITE = 5000;
    }
}
