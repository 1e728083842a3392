/*
 * The unmanaged structures of the native core. Each is allocated with NativeMethods.@new and
 * released with NativeMethods.delete; managed state they need (strings, callbacks, lists) is
 * reached through a GCHandle held as an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace NeuraviewManager.DataProcessorContainer
{
    /// <summary>
    /// Owns the data sources opened through it; DataSourceManager holds one.
    /// </summary>
    internal struct DataProcessorContainer
    {
        internal int mNumOpenedDataSources;
    }
}

namespace NativeInterop
{
    /// <summary>
    /// One opened data file: its complete records in one native block, and what its header says.
    /// </summary>
    internal unsafe struct NativeDataSource
    {
        internal byte* mRecords;
        internal long mRecordCount;
        internal int mRecordSize;
        internal int mDataType;
        internal int mSubchannelCount;
        internal int mOpenedSubchannel;
        internal float mMaxDataValue;
        /// <summary>
        /// Nonzero when the file ended inside a record, which was left out.
        /// </summary>
        internal int mIsTruncated;
        /// <summary>
        /// GCHandle of the source's NativeDataSourceText.
        /// </summary>
        internal IntPtr mText;
    }

    /// <summary>
    /// The managed part of a NativeDataSource.
    /// </summary>
    internal class NativeDataSourceText
    {
        internal string Path;
        internal string Units;
        /// <summary>
        /// The header bytes through the -EndHeader line, written again at the top of split pieces.
        /// </summary>
        internal byte[] Header;
        internal Cyriza.NativeSystemMessageEventDelegate SystemMessageCallback;
    }

    /// <summary>
    /// The state of one plot: its sources, visible time, size, Y-axis maxima, colour and loading
    /// flag.
    /// </summary>
    internal struct NativeD3DScene
    {
        internal ulong mVisibleStartTime;
        internal ulong mVisibleStopTime;
        internal int mWidth;
        internal int mHeight;
        internal float mMaxYAxisValue;
        internal float mMaxVisibleYAxisValue;
        internal int mIsLoading;
        /// <summary>
        /// ARGB, 8 bits each.
        /// </summary>
        internal uint mDataPlotColor;
        /// <summary>
        /// GCHandle of the scene's NativeD3DSceneSources.
        /// </summary>
        internal IntPtr mSources;
    }

    internal class NativeD3DSceneSources
    {
        internal System.Collections.Generic.List<IntPtr> DataSources = new System.Collections.Generic.List<IntPtr>();
        internal Cyriza.IsLoadingChangedDelegate IsLoadingChanged;
    }
}

namespace CyrizaDataTypes
{
    /// <summary>
    /// One record of an event file, exactly as it lies in the file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct EventRec
    {
        internal const int EVENT_STRING_LENGTH = 128;

        internal ulong qwTimeStamp;
        internal ushort nttl;
        internal fixed byte EventString[EVENT_STRING_LENGTH];
    }
}

namespace Ixnovio
{
    /// <summary>
    /// Cuts data files into pieces; mOutputDirectory is the GCHandle of the directory it writes
    /// into.
    /// </summary>
    internal struct FileSplitter
    {
        internal IntPtr mOutputDirectory;
    }
}
