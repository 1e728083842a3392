/*
 * Tests for NeuraviewEventMarkerManager, which keeps markers ordered by timestamp and loads them
 * from event files. It also tracks a current marker that Next and Previous move through, wrapping
 * around at the ends. Markers come either from the helpers, added one by one, or from event files
 * written with DataFiles. Loading a file also opens it as a data source, and closing the file
 * closes that source again.
 */
using System.Collections.Generic;
using System.Linq;
using Cyriza;
using Xunit;

namespace Neuraview.Tests
{
    public class EventMarkerTests
    {
        private static NeuraviewEventMarker Marker(ulong timestamp, string text = "m")
        {
            return new NeuraviewEventMarker { EventMarkerTimestamp = timestamp, EventMarkerText = text };
        }

        private static NeuraviewEventMarkerManager WithMarkers(params ulong[] timestamps)
        {
            var markers = new NeuraviewEventMarkerManager(new DataSourceManager());
            foreach (ulong ts in timestamps)
                markers.AddEventMarker(Marker(ts));
            return markers;
        }

        private static ulong[] Times(IEnumerable<NeuraviewEventMarker> markers) => markers.Select(m => m.EventMarkerTimestamp).ToArray();

        [Fact]
        public void LoadsOneMarkerPerEventRecordOfAFile()
        {
            using var files = new DataFiles();
            string path = files.Events("Events.nev", (100, 0, "start"), (300, 5, "tone"));
            var dataSources = new DataSourceManager();
            var markers = new NeuraviewEventMarkerManager(dataSources);
            int refreshes = 0;
            markers.RefreshDisplayedEventMarkers += (s, e) => refreshes++;

            Assert.True(markers.AddEventMarkersFromEventFile(path));

            // TTL 5 is shown as 16 binary digits, as in the asserted "0000000000000101".
            Assert.Equal(new ulong[] { 100, 300 }, Times(markers.ActiveEventMarkers));
            NeuraviewEventMarker tone = markers.ActiveEventMarkers[1];
            Assert.Equal("tone", tone.EventMarkerText);
            Assert.Equal(5, tone.EventMarkerTTL);
            Assert.Equal("0000000000000101", tone.EventMarkerTTLString);
            Assert.Equal(path, tone.EventFilePath);
            Assert.Equal(new[] { path }, markers.OpenedEventFiles);
            Assert.True(markers.HasOpenedEventFiles);
            Assert.Equal(new ulong[] { 300 }, Times(markers.GetEventMarkersBetweenTimestampsForFile(path, 200, 400)));
            // The whole file raises one refresh, not one per record.
            Assert.Equal(1, refreshes);
            // Loading markers also opens the event file as a source in the given
            // DataSourceManager.
            Assert.Single(dataSources.OpenedDataSources);
            Assert.False(markers.AddEventMarkersFromEventFile(files.Path("missing.nev")));
        }

        [Fact]
        public void NextAndPreviousWrapAround()
        {
            // Markers are added as 20, 10, 30 but are stepped through in timestamp order. At this
            // point 30 is current.
            var markers = WithMarkers(20, 10, 30);
            Assert.Equal(30UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);

            markers.MoveToNextEventMarker();
            // Next from the last marker, 30, wraps around to the first, 10.
            Assert.Equal(10UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);
            Assert.True(markers.GetCurrentEventMarker().IsCurrent);
            markers.MoveToPreviousEventMarker();
            // Previous from the first marker, 10, wraps around to the last, 30.
            Assert.Equal(30UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);
            markers.MoveToPreviousEventMarker();
            Assert.Equal(20UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);
        }

        [Fact]
        public void NextVisitsEachOfTwoMarkersWithTheSameTimestamp()
        {
            // The current marker starts at 30, so the first Next wraps to 10. The two markers at
            // 20 are then visited separately rather than one being skipped.
            var markers = WithMarkers(10, 20, 20, 30);
            var visited = new List<ulong>();
            for (int i = 0; i < 4; i++)
            {
                markers.MoveToNextEventMarker();
                visited.Add(markers.GetCurrentEventMarker().EventMarkerTimestamp);
            }
            Assert.Equal(new ulong[] { 10, 20, 20, 30 }, visited);
        }

        [Fact]
        public void LockedMarkersAreNotRemoved()
        {
            var markers = WithMarkers(10, 20);
            NeuraviewEventMarker locked = markers.ActiveEventMarkers[0];
            var removed = new List<NeuraviewEventMarker>();
            markers.OnEventMarkerRemoved += removed.Add;

            locked.IsLocked = true;
            // The change to 99 is ignored while the marker is locked, as the next assert shows.
            locked.EventMarkerTimestamp = 99;
            // A locked marker cannot be removed, and the call returns false.
            Assert.False(markers.RemoveEventMarker(locked));
            Assert.Equal(10UL, locked.EventMarkerTimestamp);

            Assert.True(markers.RemoveEventMarker(markers.ActiveEventMarkers[1]));
            Assert.Equal(new ulong[] { 10 }, Times(markers.ActiveEventMarkers));
            Assert.Equal(new ulong[] { 20 }, Times(removed));
            // The removed marker was the current one, so its next one takes its place.
            Assert.Same(locked, markers.GetCurrentEventMarker());

            // Removing the next marker makes Next step over it.
            markers = WithMarkers(10, 20, 30);
            markers.RemoveEventMarker(markers.ActiveEventMarkers[0]);
            markers.MoveToNextEventMarker();
            // The current marker, 30, wraps past the removed 10 straight to 20.
            Assert.Equal(20UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);
        }

        [Theory]
        [InlineData(40, 50, new ulong[0])]
        [InlineData(0, 5, new ulong[0])]
        [InlineData(15, 30, new ulong[] { 20, 30 })]
        public void MarkersBetweenTimestampsHoldOnlyThoseInTheRange(ulong start, ulong end, ulong[] expected)
        {
            // Both range ends are included, so 15 to 30 holds 30. The per-file query gives the
            // same result for these markers, which were added directly.
            var markers = WithMarkers(10, 20, 30);

            Assert.Equal(expected, Times(markers.GetEventMarkersBetweenTimestamps(start, end)));
            Assert.Equal(expected, Times(markers.GetEventMarkersBetweenTimestampsForFile("", start, end)));
        }

        [Fact]
        public void AFileMarkerDraggedPastAnotherKeepsBothInTheirRanges()
        {
            var markers = WithMarkers(50, 100);
            // Moving the first marker to 150 puts it past 100. The range queries below then find
            // each marker at its new time.
            markers.ActiveEventMarkers[0].EventMarkerTimestamp = 150;

            Assert.Equal(new ulong[] { 100 }, Times(markers.GetEventMarkersBetweenTimestampsForFile("", 0, 120)));
            Assert.Equal(new ulong[] { 150 }, Times(markers.GetEventMarkersBetweenTimestampsForFile("", 120, 200)));
        }

        [Fact]
        public void SavedMarkersOpenAgain()
        {
            using var files = new DataFiles();
            var markers = WithMarkers(30, 10);
            // ActiveEventMarkers is in timestamp order, so index 0 is the marker at 10 and index 1
            // the marker at 30.
            markers.ActiveEventMarkers[1].EventMarkerTTL = 0xFFFF;
            // Setting the text to null is accepted here, and the text is then set again before
            // saving.
            markers.ActiveEventMarkers[0].EventMarkerText = null;
            markers.ActiveEventMarkers[0].EventMarkerText = "m";
            markers.ActiveEventMarkers[1].EventMarkerText = new string('x', 130);
            string path = files.Path("saved.nev");

            markers.SaveEventMarkers(path);

            var reopened = new NeuraviewEventMarkerManager(new DataSourceManager());
            Assert.True(reopened.AddEventMarkersFromEventFile(path));
            Assert.Equal(new ulong[] { 10, 30 }, Times(reopened.ActiveEventMarkers));
            Assert.Equal("m", reopened.ActiveEventMarkers[0].EventMarkerText);
            // The saved text field is 128 bytes, so the 130-character text comes back cut to 128
            // characters.
            Assert.Equal(new string('x', 128), reopened.ActiveEventMarkers[1].EventMarkerText);
            // The largest 16-bit TTL, 0xFFFF, comes back unchanged.
            Assert.Equal(0xFFFF, reopened.ActiveEventMarkers[1].EventMarkerTTL);
        }

        [Fact]
        public void ClosingAnEventFileTakesAllItsMarkersOffTheDisplays()
        {
            using var files = new DataFiles();
            string path = files.Events("Events.nev", (100, 0, "a"), (200, 0, "b"), (300, 0, "c"));
            var dataSources = new DataSourceManager();
            var markers = new NeuraviewEventMarkerManager(dataSources);
            markers.AddEventMarkersFromEventFile(path);
            markers.AddEventMarker(Marker(250, "mine"));
            // The current marker is set to one from the file, so closing the file must move it to
            // a marker that remains.
            markers.SetCurrentEventMarker(markers.ActiveEventMarkers[0]);
            int refreshes = 0;
            markers.RefreshDisplayedEventMarkers += (s, e) => refreshes++;

            markers.CloseEventMarkerFile(path);

            // Closing the file removes its three markers with a single refresh.
            Assert.Equal(1, refreshes);
            Assert.Equal(new ulong[] { 250 }, Times(markers.GetEventMarkersBetweenTimestamps(0, 1000)));
            Assert.Equal(250UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);
            markers.MoveToNextEventMarker();
            // With only one marker left, Next wraps around to that same marker.
            Assert.Equal(250UL, markers.GetCurrentEventMarker().EventMarkerTimestamp);
            Assert.Empty(markers.OpenedEventFiles);
            // The event file's data source is closed along with its markers.
            Assert.Empty(dataSources.OpenedDataSources);
        }
    }
}
