/*
 * The other half of DataSourceInfo: it takes ownership of a native source opened by
 * DataSourceManager, hands RaiseSystemMessageEvent to it, and reads its path, range, subchannels
 * and records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyrizaDataTypes;
using NativeInterop;

namespace Cyriza
{
    internal partial class DataSourceInfo
    {
        internal unsafe DataSourceInfo(NativeDataSource* nativeDataSource)
        {
            mNativeDataSource = nativeDataSource;
            mThreadSafety = new Mutex();
            // Kept in a field so the delegate lives as long as the native source calls it.
            mNativeSystemMessageEvent = RaiseSystemMessageEvent;
            NativeMethods.SetSystemMessageCallback(mNativeDataSource, mNativeSystemMessageEvent);
        }

        /// <summary>
        /// The native source, for the plot scene that draws it.
        /// </summary>
        internal unsafe NativeDataSource* NativeSource
        {
            get { return mNativeDataSource; }
        }

        private unsafe void DataSourceInfo_is_Finalizing()
        {
            NativeDataSource* nativeDataSource = mNativeDataSource;
            if (nativeDataSource != null)
            {
                NativeMethods.DestroyDataSource(nativeDataSource);
                NativeMethods.delete(nativeDataSource);
                mNativeDataSource = null;
            }
        }

        public virtual unsafe string GetDataSourcePath()
        {
            return NativeMethods.GetDataSourcePath(mNativeDataSource);
        }

        public virtual unsafe string GetDataUnits()
        {
            return NativeMethods.GetDataUnits(mNativeDataSource);
        }

        public virtual unsafe ulong GetRecordCount()
        {
            return (ulong)NativeMethods.GetRecordCount(mNativeDataSource);
        }

        /// <summary>
        /// The first record's timestamp, or 0 for a source without records.
        /// </summary>
        public virtual unsafe ulong GetFirstTimestamp()
        {
            return (GetRecordCount() > 0) ? NativeMethods.GetRecordTimestamp(mNativeDataSource, 0) : 0;
        }

        public virtual unsafe ulong GetLastTimestamp()
        {
            ulong recordCount = GetRecordCount();
            return (recordCount > 0) ? NativeMethods.GetRecordTimestamp(mNativeDataSource, (long)recordCount - 1) : 0;
        }

        public virtual unsafe int GetSubchannelCount()
        {
            return NativeMethods.GetSubchannelCount(mNativeDataSource);
        }

        /// <summary>
        /// E.g. "CSC1 subchannel 2" for subchannel 2 of CSC1.nrd.
        /// </summary>
        public virtual string GetLongSubchannelName(int subchannel)
        {
            return FileName + " subchannel " + subchannel;
        }

        public virtual unsafe List<Dictionary<string, string>> GetRecordsBetweenIndices(ulong startIndex, ulong endIndex, List<Dictionary<string, string>> records)
        {
            if (records == null)
            {
                records = new List<Dictionary<string, string>>();
            }

            bool isEventSource = NativeMethods.IsEventType(GetDataType());
            mThreadSafety.WaitOne();
            ulong recordCount = GetRecordCount();
            for (ulong index = startIndex; index <= endIndex && index < recordCount; index++)
            {
                byte* nativeRecord = NativeMethods.GetRecord(mNativeDataSource, (long)index);
                Dictionary<string, string> record = CreateDataSourceRecordFromCyrizaTimestamp((ulong*)nativeRecord, index);
                if (isEventSource)
                {
                    EventRec* eventRec = (EventRec*)nativeRecord;
                    record["nttl"] = eventRec->nttl.ToString();
                    record["EventString"] = NativeMethods.GetEventString(eventRec);
                }
                records.Add(record);
            }
            mThreadSafety.ReleaseMutex();
            return records;
        }
    }
}
