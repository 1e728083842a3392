/*
 * Holds the set of opened recording sources together with a native data-processor container and a
 * `TimeManager`. The constructor places the container in a raw native block and frees the block
 * again if construction fails. Opened sources live in an `ObservableCollection`, so bound UI sees
 * additions and removals. The path list and the earliest and latest timestamps are computed by
 * walking that collection on every call, with fixed fallbacks when it is empty. Disposing and
 * finalizing share one teardown.
 */
using System;
using NeuraviewManager.DataProcessorContainer;
using System.Threading;
using NativeInterop;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;

namespace Cyriza
{
    public partial class DataSourceManager : IDisposable
    {
        /// <summary>
        /// Stays null if the native allocation returned null.
        /// </summary>
        private unsafe DataProcessorContainer* mDataProcessorContainer;
        private Mutex mThreadSafety;
        private TimeManager mTimeManager;
        private ObservableCollection<IDataSourceInfo> mOpenedDataSources;

        public unsafe DataSourceManager()
        {
            mThreadSafety = new Mutex();
            mTimeManager = new TimeManager();
            mOpenedDataSources = new ObservableCollection<IDataSourceInfo>();
            // A 400-byte native block is allocated and the container is constructed in place. If
            // construction throws, the block is freed and the exception rethrown, so no raw memory
            // is left behind.
            DataProcessorContainer* memory = (DataProcessorContainer*)NativeMethods.@new(400);
            DataProcessorContainer* container = null;
            try
            {
                if (memory != null)
                {
                    container = NativeMethods.ConstructDataProcessorContainer(memory);
                }
            }
            catch
            {
                NativeMethods.delete(memory);
                throw;
            }
            mDataProcessorContainer = container;
        }

        /// <summary>
        /// Disposal and finalization run the same teardown.
        /// </summary>
        private void DataSourceManager_is_Disposing()
        {
            this.DataSourceManager_is_Finalizing();
        }

        #region Helper Functions
        public TimeManager TimeManagerObject
        {
            get
            {
                return mTimeManager;
            }
        }

        public ObservableCollection<IDataSourceInfo> OpenedDataSources
        {
            get
            {
                return mOpenedDataSources;
            }
        }

        public IDataSourceInfo OpenDataSource(String dataSourceName)
        {
            // Delegates to the two-argument overload with 0 as its second argument.
            return this.OpenDataSource(dataSourceName, 0);
        }

        /// <summary>
        /// Returns a list of all currently open file paths.
        /// </summary>
        public System.Collections.Generic.List<String> GetListOfOpenFiles()
        {
            IDataSourceInfo dataSourceInfo;
            System.Collections.Generic.List<String> openFilePaths = new System.Collections.Generic.List<string>();
            // Paths come back in collection order. An empty collection yields an empty list, not
            // null.
            for (int i = 0; i < mOpenedDataSources.Count; ++i)
            {
                dataSourceInfo = mOpenedDataSources[i];
                openFilePaths.Add(dataSourceInfo.GetDataSourcePath());
            }
            return openFilePaths;
        }

        /// <summary>
        /// Returns the earliest Ixnovio timestamp within all open data sources.
        /// </summary>
        public ulong GetEarliestOpenedTimestamp()
        {
            // The running minimum starts at `UInt64.MaxValue`, so any real first timestamp
            // replaces it. For example, sources starting at 500 and 300 give 300.
            ulong earliestTimestamp = UInt64.MaxValue;
            IDataSourceInfo dataSourceInfo;
            for (int i = 0; i < mOpenedDataSources.Count; ++i)
            {
                dataSourceInfo = mOpenedDataSources[i];
                ulong currDataSrcFirstTS = dataSourceInfo.GetFirstTimestamp();
                earliestTimestamp = (currDataSrcFirstTS < earliestTimestamp) ? currDataSrcFirstTS : earliestTimestamp;
            }
            // With no sources the sentinel survives and is reported as 0. A source whose first
            // timestamp is exactly `UInt64.MaxValue` is also reported as 0.
            if (earliestTimestamp == UInt64.MaxValue)
                earliestTimestamp = 0;
            return earliestTimestamp;
        }

        /// <summary>
        /// Returns the latest Ixnovio timestamp within all open data sources.
        /// </summary>
        public ulong GetLatestOpenedTimestamp()
        {
            // The running maximum starts at 0, so an empty collection returns 0 without a sentinel
            // check. For example, last timestamps of 900 and 1200 give 1200.
            ulong latestTimestamp = 0;
            IDataSourceInfo dataSourceInfo;
            for (int i = 0; i < mOpenedDataSources.Count; ++i)
            {
                dataSourceInfo = mOpenedDataSources[i];
                ulong currDataSrcLastTS = dataSourceInfo.GetLastTimestamp();
                latestTimestamp = (latestTimestamp < currDataSrcLastTS) ? currDataSrcLastTS : latestTimestamp;
            }
            return latestTimestamp;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(System.Boolean disposing)
        {
            if (disposing)
            {
                this.DataSourceManager_is_Disposing();
            }
            else
            {
                this.DataSourceManager_is_Finalizing();
            }
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    } // class
} // namespace
