/*
 * The other half of DataSourceManager: opening and closing sources, which keeps the TimeManager's
 * data range on the opened data, and the kind of a file from its extension.
 */
using System;
using System.IO;
using NativeInterop;
using NeuraviewManager.DataProcessorContainer;

namespace Cyriza
{
    public partial class DataSourceManager
    {
        private string mLastErrorMessage = "";

        /// <summary>
        /// Why the last open failed.
        /// </summary>
        public string LastErrorMessage
        {
            get { return mLastErrorMessage; }
        }

        /// <summary>
        /// .ncs a continuous channel, .nrd raw data, .ntt tetrode spikes, .nev events; any other
        /// extension is unknown data.
        /// </summary>
        public static CyrizaDataTypeManaged GetDataTypeFromPath(String path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".ncs":
                    return CyrizaDataTypeManaged.CONTINUOUS_CHANNEL;
                case ".nrd":
                    return CyrizaDataTypeManaged.AD_SUBCHANNEL;
                case ".ntt":
                    return CyrizaDataTypeManaged.TETRODE_SPIKE;
                case ".nev":
                    return CyrizaDataTypeManaged.CYRIZA_EVENTS;
                default:
                    return CyrizaDataTypeManaged.UNKNOWN_DATA;
            }
        }

        /// <summary>
        /// Opens one subchannel of a file and adds it to OpenedDataSources; returns null, with the
        /// reason in LastErrorMessage, when it cannot be opened.
        /// </summary>
        public unsafe IDataSourceInfo OpenDataSource(String dataSourceName, uint subchannel)
        {
            string error;
            NativeDataSource* nativeDataSource = NativeMethods.OpenDataSource(mDataProcessorContainer, dataSourceName,
                GetDataTypeFromPath(dataSourceName), (int)subchannel, out error);
            if (nativeDataSource == null)
            {
                mLastErrorMessage = error;
                return null;
            }

            DataSourceInfo dataSourceInfo = new DataSourceInfo(nativeDataSource);
            mThreadSafety.WaitOne();
            try
            {
                mOpenedDataSources.Add(dataSourceInfo);
                UpdateTimeManagerDataRange();
            }
            finally
            {
                mThreadSafety.ReleaseMutex();
            }
            return dataSourceInfo;
        }

        /// <summary>
        /// Removes the source from OpenedDataSources and frees it.
        /// </summary>
        public void CloseDataSource(IDataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                return;
            }

            mThreadSafety.WaitOne();
            try
            {
                mOpenedDataSources.Remove(dataSourceInfo);
                UpdateTimeManagerDataRange();
            }
            finally
            {
                mThreadSafety.ReleaseMutex();
            }
            dataSourceInfo.Dispose();
        }

        /// <summary>
        /// The TimeManager's data range follows the opened sources.
        /// </summary>
        private void UpdateTimeManagerDataRange()
        {
            mTimeManager.SetMaximumTimeWindow(GetEarliestOpenedTimestamp(), GetLatestOpenedTimestamp());
        }

        private unsafe void DataSourceManager_is_Finalizing()
        {
            foreach (IDataSourceInfo dataSourceInfo in mOpenedDataSources)
            {
                dataSourceInfo.Dispose();
            }
            mOpenedDataSources.Clear();

            DataProcessorContainer* container = mDataProcessorContainer;
            if (container != null)
            {
                NativeMethods.delete(container);
                mDataProcessorContainer = null;
            }
        }
    }
}
