/*
 * Delegate signatures for application routed events: a data plot closed, a data color changed, a
 * data details request and a subchannel selection, each taking a sender and its own routed event
 * args type.
 */
using CyrizaWPF.Controls;

namespace NeuraviewWPF
{
    using System;
    using System.Windows;

    public delegate void DataPlotClosedRoutedEventHandler(Object sender, DataPlotClosedRoutedEventArgs e);

    public delegate void DataColorChangedRoutedEventHandler(Object sender, DataColorChangedRoutedEventArgs e);

    public delegate void ShowDataDetailsRoutedEventHandler(Object sender, ShowDataDetailsRoutedEventArgs e);

    public delegate void SubchannelsSelectedRoutedEventHandler(Object sender, SubchannelsSelectedRoutedEventArgs e);        
}
