/*
 * Wraps one opened native recording source and exposes its path, data type, subchannel and record
 * lookups. `FindDataRelativeToTimestampRange` takes the mutex and runs four native index searches
 * around a start and end timestamp. It then sorts the result into before, after, between, during
 * or no data, and reads single records to fill in the nearest neighbouring timestamps. Records
 * move between native and managed code as string dictionaries keyed `Index` and `qwTimestamp`.
 * Native system messages become `SystemMessage` objects raised through `SystemMessageEvent`.
 * Disposing and finalizing share one teardown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyrizaDataTypes;
using Cyriza.SystemMessages;
using NativeInterop;
using System.IO; // to deal with Path
using System.Runtime.ExceptionServices; // exceptions

namespace Cyriza
{
    internal partial class DataSourceInfo : IDataSourceInfo, IDisposable
    {
        private unsafe NativeDataSource* mNativeDataSource;
        private Mutex mThreadSafety;
        private NativeSystemMessageEventDelegate mNativeSystemMessageEvent;
        private static int DEFAULT_NUM_TTL_BITS_EVENT = 16;
        private static int DEFAULT_NUM_TTL_BITS_NRD = 32;

        public virtual event SystemMessageEventDelegate SystemMessageEvent;

        /// <summary>
        /// Disposal and finalization run the same teardown here.
        /// </summary>
        private void DataSourceInfo_is_Disposing()
        {
            this.DataSourceInfo_is_Finalizing();
        }

        #region Helper Functions
        /// <summary>
        /// Stores file path.
        /// </summary>
        public virtual string FilePath
        {
            get
            {
                return this.GetDataSourcePath();
            }
        }

        /// <summary>
        /// Stores file name (with file extension).
        /// </summary>
        public virtual string FileName
        {
            get
            {
                // Both the directory and the extension are stripped, so `C:\rec\run1.dat` gives
                // `run1`.
                return Path.GetFileNameWithoutExtension(this.GetDataSourcePath());
            }
        }

        /// <summary>
        /// Retrieves the file path annotated with
        /// the subchannel it was opened with.
        /// </summary>
        public virtual string AnnotatedFilePath
        {
            get
            {
                // Only raw-data sources get a subchannel suffix. For example, subchannel 3 yields
                // the path followed by ` AD 3`; all other types return the plain path.
                if (GetDataType() == CyrizaDataTypeManaged.RawData)
                {
                    int openedSubchannel = GetOpenedSubchannel();
                    return FilePath + " AD " + openedSubchannel.ToString();
                }
                else
                {
                    return FilePath;
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(System.Boolean disposing)
        {
            if (disposing)
            {
                this.DataSourceInfo_is_Disposing();
            }
            else
            {
                this.DataSourceInfo_is_Finalizing();
            }
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual unsafe CyrizaDataRelativeToRangeInfo FindDataRelativeToTimestampRange(ulong startTimestamp, ulong endTimestamp)
        {
            // The mutex serialises the four lookups and the record reads, so one caller's
            // classification isn't interleaved with another's. It is released just before
            // returning.
            mThreadSafety.WaitOne();
            CyrizaDataRelativeToRangeInfo rangeInfo = new CyrizaDataRelativeToRangeInfo();
            // The branches below treat -1 from a lookup as meaning no record exists on that side
            // of the timestamp.
            int firstIndexInRange = NativeMethods.FindRecordIndexAfterTimestamp(mNativeDataSource, startTimestamp);
            int lastIndexInRange = NativeMethods.FindRecordIndexBeforeTimestamp(mNativeDataSource, endTimestamp);
            int indexBeforeRange = NativeMethods.FindRecordIndexBeforeTimestamp(mNativeDataSource, startTimestamp);
            int indexAfterRange = NativeMethods.FindRecordIndexAfterTimestamp(mNativeDataSource, endTimestamp);

            // No record lies after the start, but one lies before the end, so everything precedes
            // the range. For example, with records at 10 and 20 and a range of 30..40: first=-1
            // and last=1, so this gives `HasDataBeforeRange` with a previous timestamp of 20.
            if (firstIndexInRange == -1 && lastIndexInRange >= 0)
            {
                // All data lies before the range.
                List<Dictionary<string, string>> recordsBefore = GetRecordsBetweenIndices((ulong)indexBeforeRange, (ulong)indexBeforeRange, null);
                if (recordsBefore.Count > 0)
                {
                    // A single record is read by passing the same index as both start and end. If
                    // no record comes back, `PreviousTimestampBeforeRange` keeps its default.
                    rangeInfo.PreviousTimestampBeforeRange = ulong.Parse(recordsBefore[0]["qwTimestamp"]);
                }
                rangeInfo.ReleativeDataLocationToRange = CyrizaRelativeDataLocationToRange.HasDataBeforeRange;
            }
            else if (firstIndexInRange >= 0 && lastIndexInRange == -1)
            {
                // All data lies after the range.
                List<Dictionary<string, string>> recordsAfter = GetRecordsBetweenIndices((ulong)indexAfterRange, (ulong)indexAfterRange, null);
                if (recordsAfter.Count > 0)
                {
                    rangeInfo.NextTimestampAfterRange = ulong.Parse(recordsAfter[0]["qwTimestamp"]);
                }
                rangeInfo.ReleativeDataLocationToRange = CyrizaRelativeDataLocationToRange.HasDataAfterRange;
            }
            else if (firstIndexInRange > lastIndexInRange)
            {
                // Data on both sides of the range, none within it.
                List<Dictionary<string, string>> recordsBefore = GetRecordsBetweenIndices((ulong)indexBeforeRange, (ulong)indexBeforeRange, null);
                if (recordsBefore.Count > 0)
                {
                    rangeInfo.PreviousTimestampBeforeRange = ulong.Parse(recordsBefore[0]["qwTimestamp"]);
                }
                List<Dictionary<string, string>> recordsAfter = GetRecordsBetweenIndices((ulong)indexAfterRange, (ulong)indexAfterRange, null);
                if (recordsAfter.Count > 0)
                {
                    rangeInfo.NextTimestampAfterRange = ulong.Parse(recordsAfter[0]["qwTimestamp"]);
                }
                rangeInfo.ReleativeDataLocationToRange = CyrizaRelativeDataLocationToRange.HasDataBeforeAndAfterRange;
            }
            else if (firstIndexInRange != -1)
            {
                rangeInfo.ReleativeDataLocationToRange = CyrizaRelativeDataLocationToRange.HasDataDuringRange;
            }
            else
            {
                rangeInfo.ReleativeDataLocationToRange = CyrizaRelativeDataLocationToRange.HasNoData;
            }

            mThreadSafety.ReleaseMutex();
            return rangeInfo;
        }

        public virtual unsafe CyrizaDataTypeManaged GetDataType()
        {
            // The native data-type code is cast directly to the managed enum, so the two
            // enumerations' numeric values must stay aligned.
            return (CyrizaDataTypeManaged)NativeMethods.GetDataType(mNativeDataSource);
        }

        public virtual unsafe float GetMaxDataValue()
        {
            return NativeMethods.GetMaxDataValue(mNativeDataSource);
        }

        public virtual unsafe int GetOpenedSubchannel()
        {
            return NativeMethods.GetOpenedSubchannel(mNativeDataSource);
        }

        /// <summary>
        /// The native character buffer is copied into a managed string before raising. The handler
        /// is read into a local, so a concurrent unsubscribe can't leave a null invoke. This always
        /// returns 0.
        /// </summary>
        private unsafe int RaiseSystemMessageEvent(NativeSystemMessageType errorType, char* errorMsg)
        {
            SystemMessage message = new SystemMessage();
            message.MessageType = errorType;
            message.MessageText = new string(errorMsg);
            SystemMessageEventDelegate handler = SystemMessageEvent;
            if (handler != null)
            {
                handler(message);
            }
            return 0;
        }

        /// <summary>
        /// This builds the record shape the range lookup reads back. `qwTimestamp` holds the
        /// decimal text that `ulong.Parse` converts above.
        /// </summary>
        private static unsafe Dictionary<string, string> CreateDataSourceRecordFromCyrizaTimestamp(ulong* cyrizaRecord, ulong recordIndex)
        {
            Dictionary<string, string> record = new Dictionary<string, string>();
            record["Index"] = recordIndex.ToString();
            record["qwTimestamp"] = (*cyrizaRecord).ToString();
            return record;
        }
    } // class
} // namespace
