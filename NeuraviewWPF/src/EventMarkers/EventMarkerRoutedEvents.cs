/*
 * Delegate signatures for event-marker routed events: a bar moved, a button moved, and a removal
 * request, each with its own args type.
 */
namespace NeuraviewWPF.EventMarkers
{
    using System;

    public delegate void EventMarkerBarMovedRoutedEventHandler(Object sender, EventMarkerBarMovedEventArgs e);

    public delegate void EventMarkerButtonMovedRoutedEventHandler(Object sender, EventMarkerButtonMovedEventArgs e);

    public delegate void EventMarkerRemoveRequestRoutedEventHandler(Object sender, EventMarkerRemoveRequestEventArgs e);
}
