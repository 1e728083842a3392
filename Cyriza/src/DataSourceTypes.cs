/*
 * The types the data layer's classes share: the public face of an opened data source, the kinds
 * of data file, where data lies relative to a time range, and the delegates that carry messages
 * and the loading state out of the native core.
 */
global using NativeSystemMessageType = Cyriza.SystemMessages.SystemMessageType;

using System;
using System.Collections.Generic;
using Cyriza.SystemMessages;

namespace Cyriza
{
    public delegate void SystemMessageEventDelegate(SystemMessage message);

    /// <summary>
    /// The native core reports a message through this; the text is NUL-terminated.
    /// </summary>
    internal unsafe delegate int NativeSystemMessageEventDelegate(NativeSystemMessageType errorType, char* errorMsg);

    public delegate int IsLoadingChangedDelegate(bool isLoading);

    /// <summary>
    /// The kind of a data file, given by its extension (DataSourceManager.GetDataTypeFromPath).
    /// </summary>
    public enum CyrizaDataTypeManaged
    {
        UNKNOWN_DATA,
        CONTINUOUS_CHANNEL,
        RawData,
        TETRODE_SPIKE,
        CYRIZA_EVENTS,
        TT_EVENTS,

        AD_SUBCHANNEL = RawData
    }

    public enum CyrizaRelativeDataLocationToRange
    {
        HasNoData,
        HasDataBeforeRange,
        HasDataAfterRange,
        HasDataBeforeAndAfterRange,
        HasDataDuringRange,

        EQUAL = HasDataDuringRange
    }

    /// <summary>
    /// Where a source's records lie relative to a range, with the nearest timestamps outside it
    /// when there is no record inside.
    /// </summary>
    public class CyrizaDataRelativeToRangeInfo
    {
        public CyrizaRelativeDataLocationToRange ReleativeDataLocationToRange { get; set; }
        public ulong PreviousTimestampBeforeRange { get; set; }
        public ulong NextTimestampAfterRange { get; set; }
    }

    /// <summary>
    /// An opened data source, as DataSourceManager.OpenDataSource returns it.
    /// </summary>
    public interface IDataSourceInfo : IDisposable
    {
        event SystemMessageEventDelegate SystemMessageEvent;

        string FilePath { get; }
        string FileName { get; }
        string AnnotatedFilePath { get; }

        string GetDataSourcePath();
        CyrizaDataTypeManaged GetDataType();
        string GetDataUnits();
        ulong GetFirstTimestamp();
        ulong GetLastTimestamp();
        ulong GetRecordCount();
        float GetMaxDataValue();
        int GetSubchannelCount();
        int GetOpenedSubchannel();
        string GetLongSubchannelName(int subchannel);
        CyrizaDataRelativeToRangeInfo FindDataRelativeToTimestampRange(ulong startTimestamp, ulong endTimestamp);

        /// <summary>
        /// Records startIndex to endIndex inclusive, each as a dictionary with "Index" and
        /// "qwTimestamp", and for events "nttl" and "EventString". They are appended to records,
        /// or to a new list when it is null.
        /// </summary>
        List<Dictionary<string, string>> GetRecordsBetweenIndices(ulong startIndex, ulong endIndex, List<Dictionary<string, string>> records);
    }

    /// <summary>
    /// Orders event markers by timestamp.
    /// </summary>
    public class NeuraviewEventMarkerComparer : IComparer<NeuraviewEventMarker>
    {
        public int Compare(NeuraviewEventMarker x, NeuraviewEventMarker y)
        {
            return x.EventMarkerTimestamp.CompareTo(y.EventMarkerTimestamp);
        }
    }
}
