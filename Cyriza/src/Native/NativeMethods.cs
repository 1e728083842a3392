/*
 * The native core of the data layer: memory, the data-file reader and its record searches, the
 * plot scene's state and the file splitter. Data files are little-endian: text header lines
 * "-Key value" ended by "-EndHeader", then fixed-size records that start with a uint64 timestamp
 * in microseconds. Sampled records hold one int16 per subchannel; event records are an EventRec.
 * The Direct3D drawing of the scene is a stand-in, in stubs/D3DRenderer.cs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Cyriza;
using CyrizaDataTypes;
using Ixnovio;
using NeuraviewManager.DataProcessorContainer;

namespace NativeInterop
{
    internal static unsafe partial class NativeMethods
    {
        /// <summary>
        /// Marks the end of the text header; FindRecordsStart compares each whole line against it
        /// after dropping a trailing '\r', and the error messages quote it.
        /// </summary>
        private const string END_HEADER = "-EndHeader";
        /// <summary>
        /// Units reported for a source whose header has no "-Units" line.
        /// </summary>
        private const string DEFAULT_UNITS = "AD";
        /// <summary>
        /// Subchannel count assumed for tetrode spike files; a "-Subchannels" header line overrides
        /// it, and every other kind starts at 1.
        /// </summary>
        private const int TETRODE_SUBCHANNELS = 4;
        /// <summary>
        /// Colour of a new plot, ARGB: opaque green.
        /// </summary>
        private const uint DEFAULT_DATA_PLOT_COLOR = 0xFF00FF00;

        #region Memory

        /// <summary>
        /// AllocHGlobal does not clear the memory, so whoever receives it must set the fields it
        /// reads, and must release it with delete.
        /// </summary>
        internal static void* @new(long size)
        {
            return (void*)Marshal.AllocHGlobal(new IntPtr(size));
        }

        internal static void delete(void* memory)
        {
            // A null pointer is ignored, so callers can pass a field that an earlier teardown
            // already set to null.
            if (memory != null)
            {
                Marshal.FreeHGlobal((IntPtr)memory);
            }
        }

        private static IntPtr NewHandle(object target)
        {
            // A normal GCHandle keeps the object alive and lets a native struct hold it as a plain
            // IntPtr; it stays alive until FreeHandle releases it.
            return GCHandle.ToIntPtr(GCHandle.Alloc(target));
        }

        private static T HandleTarget<T>(IntPtr handle)
        {
            // The type argument must be the type that was stored, otherwise the cast throws.
            return (T)GCHandle.FromIntPtr(handle).Target;
        }

        private static void FreeHandle(ref IntPtr handle)
        {
            // The field is cleared through ref, so a second call on the same field does nothing.
            if (handle != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(handle).Free();
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Copies byteCount bytes of native records into the stream.
        /// </summary>
        internal static void WriteRecords(Stream stream, void* records, long byteCount)
        {
            // The stream reads the native bytes in place; byteCount must stay inside the allocated
            // records.
            using (var source = new UnmanagedMemoryStream((byte*)records, byteCount))
            {
                source.CopyTo(stream);
            }
        }

        #endregion

        #region Data sources

        internal static DataProcessorContainer* ConstructDataProcessorContainer(DataProcessorContainer* memory)
        {
            // Only the count of opened sources is set; OpenDataSource raises it for each source
            // opened with a container.
            memory->mNumOpenedDataSources = 0;
            return memory;
        }

        /// <summary>
        /// Reads a whole data file into a new NativeDataSource. Returns null with the reason in
        /// error when the kind is unknown, the file is missing or unreadable, the header has no
        /// -EndHeader line or the subchannel is not in the file.
        /// </summary>
        internal static NativeDataSource* OpenDataSource(DataProcessorContainer* container, string path, CyrizaDataTypeManaged dataType, int subchannel, out string error)
        {
            error = null;
            // The kind is checked before the disk is touched, because the record layout below
            // depends on it.
            if (dataType == CyrizaDataTypeManaged.UNKNOWN_DATA)
            {
                error = "The kind of data in " + path + " is not known from its extension.";
                return null;
            }
            if (!File.Exists(path))
            {
                error = "The file " + path + " does not exist.";
                return null;
            }

            byte[] bytes;
            try
            {
                // The whole file is read at once; header and records are then cut out of this
                // array.
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                error = "The file " + path + " could not be read: " + e.Message;
                return null;
            }

            // recordsStart is both the header length and the offset of the first record.
            int recordsStart = FindRecordsStart(bytes);
            if (recordsStart < 0)
            {
                error = "The file " + path + " has no " + END_HEADER + " line ending its header.";
                return null;
            }

            // The raw header bytes, "-EndHeader" line included, are kept so SplitFile can copy
            // them unchanged to the front of each piece.
            var text = new NativeDataSourceText { Path = path, Units = DEFAULT_UNITS, Header = new byte[recordsStart] };
            Array.Copy(bytes, text.Header, recordsStart);
            int subchannelCount = (dataType == CyrizaDataTypeManaged.TETRODE_SPIKE) ? TETRODE_SUBCHANNELS : 1;
            // The header is parsed as ASCII lines; the Trim below drops the '\r' of CRLF line
            // ends.
            foreach (string line in Encoding.ASCII.GetString(bytes, 0, recordsStart).Split('\n'))
            {
                // Splits into a key and the rest of the line at the first space or tab; a line
                // with only a key, such as "-EndHeader", gives one part and is skipped.
                string[] keyAndValue = line.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (keyAndValue.Length < 2)
                {
                    continue;
                }
                if (keyAndValue[0] == "-Subchannels")
                {
                    // A later "-Subchannels" line overrides an earlier one; a value that does not
                    // parse, or is below 1, fails the open.
                    if (!int.TryParse(keyAndValue[1].Trim(), out subchannelCount) || subchannelCount < 1)
                    {
                        error = "The file " + path + " gives no valid number after -Subchannels.";
                        return null;
                    }
                }
                else if (keyAndValue[0] == "-Units")
                {
                    text.Units = keyAndValue[1].Trim();
                }
            }

            bool isEventFile = IsEventType(dataType);
            // Event files have no subchannels, so the subchannel argument is not checked for them.
            if (!isEventFile && (subchannel < 0 || subchannel >= subchannelCount))
            {
                error = "The file " + path + " has no subchannel " + subchannel + "; it has " + subchannelCount + ".";
                return null;
            }

            // A sampled record is a uint64 timestamp plus one int16 per subchannel, e.g. 8 + 2 * 4
            // = 16 bytes for four subchannels.
            int recordSize = isEventFile ? sizeof(EventRec) : sizeof(ulong) + sizeof(short) * subchannelCount;
            // Integer division drops a trailing partial record: 100 bytes after the header with
            // 16-byte records gives 6 records and 4 bytes left over.
            long recordCount = (bytes.Length - recordsStart) / recordSize;

            NativeDataSource* source = (NativeDataSource*)@new(sizeof(NativeDataSource));
            // At least one byte is allocated, so a file without records still gets a non-null
            // block that DestroyDataSource frees.
            source->mRecords = (byte*)@new(Math.Max(1, recordCount * recordSize));
            Marshal.Copy(bytes, recordsStart, (IntPtr)source->mRecords, (int)(recordCount * recordSize));
            source->mRecordCount = recordCount;
            source->mRecordSize = recordSize;
            source->mDataType = (int)dataType;
            source->mSubchannelCount = subchannelCount;
            source->mOpenedSubchannel = subchannel;
            // Set when bytes were left over; AddDataSource later warns about it through the
            // source's message callback.
            source->mIsTruncated = ((bytes.Length - recordsStart) % recordSize != 0) ? 1 : 0;
            source->mText = NewHandle(text);

            // The largest absolute sample of the opened subchannel, e.g. samples -300 and 120 give
            // 300; for event files the loop does not run and it stays 0.
            source->mMaxDataValue = 0;
            for (long i = 0; !isEventFile && i < recordCount; i++)
            {
                source->mMaxDataValue = Math.Max(source->mMaxDataValue, Math.Abs((float)GetSample(source, i)));
            }

            // SplitFile opens with a null container, so its temporary source is not counted.
            if (container != null)
            {
                container->mNumOpenedDataSources++;
            }
            return source;
        }

        /// <summary>
        /// Index of the first byte after the "-EndHeader" line, or -1 when there is none.
        /// </summary>
        private static int FindRecordsStart(byte[] bytes)
        {
            // Scans bytes rather than decoded text, so the binary records after the header are
            // never decoded.
            int lineStart = 0;
            while (lineStart < bytes.Length)
            {
                int newline = Array.IndexOf(bytes, (byte)'\n', lineStart);
                if (newline < 0)
                {
                    // A last line without '\n' ends the search, so "-EndHeader" only counts when a
                    // newline follows it.
                    return -1;
                }
                if (Encoding.ASCII.GetString(bytes, lineStart, newline - lineStart).TrimEnd('\r') == END_HEADER)
                {
                    return newline + 1;
                }
                lineStart = newline + 1;
            }
            return -1;
        }

        internal static bool IsEventType(CyrizaDataTypeManaged dataType)
        {
            // Both event kinds share the EventRec layout and have no samples.
            return dataType == CyrizaDataTypeManaged.CYRIZA_EVENTS || dataType == CyrizaDataTypeManaged.TT_EVENTS;
        }

        /// <summary>
        /// Frees the records and the managed part; the caller deletes the source itself.
        /// </summary>
        internal static void DestroyDataSource(NativeDataSource* source)
        {
            // The order matters: the records and the text handle are read through the source,
            // which the caller may only delete after this call.
            delete(source->mRecords);
            source->mRecords = null;
            source->mRecordCount = 0;
            FreeHandle(ref source->mText);
        }

        internal static void SetSystemMessageCallback(NativeDataSource* source, NativeSystemMessageEventDelegate callback)
        {
            // The delegate is stored in the managed text object, so every source keeps its own
            // callback.
            HandleTarget<NativeDataSourceText>(source->mText).SystemMessageCallback = callback;
        }

        private static void RaiseSystemMessage(NativeDataSource* source, NativeSystemMessageType messageType, string message)
        {
            NativeSystemMessageEventDelegate callback = HandleTarget<NativeDataSourceText>(source->mText).SystemMessageCallback;
            if (callback != null)
            {
                // Pinning the string keeps the pointer valid while the callback runs; .NET strings
                // end with a NUL char, which the callback relies on.
                fixed (char* messageChars = message)
                {
                    callback(messageType, messageChars);
                }
            }
        }

        internal static int GetDataType(NativeDataSource* source)
        {
            return source->mDataType;
        }

        internal static float GetMaxDataValue(NativeDataSource* source)
        {
            return source->mMaxDataValue;
        }

        internal static int GetOpenedSubchannel(NativeDataSource* source)
        {
            return source->mOpenedSubchannel;
        }

        internal static int GetSubchannelCount(NativeDataSource* source)
        {
            return source->mSubchannelCount;
        }

        internal static long GetRecordCount(NativeDataSource* source)
        {
            return source->mRecordCount;
        }

        internal static string GetDataSourcePath(NativeDataSource* source)
        {
            return HandleTarget<NativeDataSourceText>(source->mText).Path;
        }

        internal static string GetDataUnits(NativeDataSource* source)
        {
            return HandleTarget<NativeDataSourceText>(source->mText).Units;
        }

        internal static byte* GetRecord(NativeDataSource* source, long index)
        {
            // No bounds check: index must lie in 0 to mRecordCount - 1.
            return source->mRecords + index * source->mRecordSize;
        }

        internal static ulong GetRecordTimestamp(NativeDataSource* source, long index)
        {
            // Every record starts with its uint64 timestamp, whatever its kind.
            return *(ulong*)GetRecord(source, index);
        }

        /// <summary>
        /// The opened subchannel's sample in a sampled record.
        /// </summary>
        internal static short GetSample(NativeDataSource* source, long index)
        {
            // The samples follow the timestamp; subchannel 2 of 4 is read at byte offset 8 + 2 * 2
            // = 12.
            return ((short*)(GetRecord(source, index) + sizeof(ulong)))[source->mOpenedSubchannel];
        }

        internal static string GetEventString(EventRec* eventRec)
        {
            int length = 0;
            // Stops at the first NUL or after EVENT_STRING_LENGTH bytes, so a field filled to its
            // end still gives a bounded string.
            while (length < EventRec.EVENT_STRING_LENGTH && eventRec->EventString[length] != 0)
            {
                length++;
            }
            return Encoding.ASCII.GetString(eventRec->EventString, length);
        }

        /// <summary>
        /// Stores the text as ASCII, cut to 128 bytes and padded with NULs.
        /// </summary>
        internal static void SetEventString(EventRec* eventRec, string text)
        {
            // null is stored as an empty string; ASCII encoding turns characters outside ASCII
            // into '?', and text beyond the field length is cut off.
            byte[] ascii = Encoding.ASCII.GetBytes(text ?? "");
            for (int i = 0; i < EventRec.EVENT_STRING_LENGTH; i++)
            {
                eventRec->EventString[i] = (i < ascii.Length) ? ascii[i] : (byte)0;
            }
        }

        /// <summary>
        /// The first record at or after the timestamp, or -1 when there is none.
        /// </summary>
        internal static int FindRecordIndexAfterTimestamp(NativeDataSource* source, ulong timestamp)
        {
            // Binary search for the first timestamp not below the one sought; it needs the records
            // in ascending timestamp order. With timestamps 10, 20, 20, 30: 20 gives 1, 25 gives
            // 3, 35 gives -1.
            long low = 0, high = source->mRecordCount;
            while (low < high)
            {
                long middle = low + (high - low) / 2;
                if (GetRecordTimestamp(source, middle) < timestamp)
                    low = middle + 1;
                else
                    high = middle;
            }
            return (low < source->mRecordCount) ? (int)low : -1;
        }

        /// <summary>
        /// The last record at or before the timestamp, or -1 when there is none.
        /// </summary>
        internal static int FindRecordIndexBeforeTimestamp(NativeDataSource* source, ulong timestamp)
        {
            // Finds the first timestamp above the one sought and steps back one. With timestamps
            // 10, 20, 20, 30: 20 gives 2, 35 gives 3, 5 gives -1.
            long low = 0, high = source->mRecordCount;
            while (low < high)
            {
                long middle = low + (high - low) / 2;
                if (GetRecordTimestamp(source, middle) <= timestamp)
                    low = middle + 1;
                else
                    high = middle;
            }
            return (int)(low - 1);
        }

        #endregion

        #region Plot scene

        internal static NativeD3DScene* ConstructD3DScene(NativeD3DScene* scene, IsLoadingChangedDelegate isLoadingChanged)
        {
            *scene = new NativeD3DScene();
            scene->mDataPlotColor = DEFAULT_DATA_PLOT_COLOR;
            // The loading callback and the list of added sources live in a managed object that the
            // native struct reaches through a handle.
            scene->mSources = NewHandle(new NativeD3DSceneSources { IsLoadingChanged = isLoadingChanged });
            return scene;
        }

        internal static void DestroyD3DScene(NativeD3DScene* scene)
        {
            // Only the handle is released; the scene's own memory is still for the caller to
            // delete.
            FreeHandle(ref scene->mSources);
        }

        internal static bool IsLoading(NativeD3DScene* scene)
        {
            return scene->mIsLoading != 0;
        }

        private static void SetIsLoading(NativeD3DScene* scene, bool isLoading)
        {
            // The flag is set before the callback runs, so a callback that asks IsLoading sees the
            // new state.
            scene->mIsLoading = isLoading ? 1 : 0;
            IsLoadingChangedDelegate isLoadingChanged = HandleTarget<NativeD3DSceneSources>(scene->mSources).IsLoadingChanged;
            if (isLoadingChanged != null)
            {
                isLoadingChanged(isLoading);
            }
        }

        internal static void SetSize(NativeD3DScene* scene, int width, int height)
        {
            // Width and height are read by GetPlotInfoAtXCoordinate to map X to time and values to
            // Y.
            scene->mWidth = width;
            scene->mHeight = height;
        }

        internal static void SetVisibleTime(NativeD3DScene* scene, ulong startTime, ulong stopTime)
        {
            // The visible window that GetPlotInfoAtXCoordinate maps the X coordinate into.
            scene->mVisibleStartTime = startTime;
            scene->mVisibleStopTime = stopTime;
        }

        internal static float GetMaxYAxisValue(NativeD3DScene* scene)
        {
            return scene->mMaxYAxisValue;
        }

        internal static float GetMaxVisibleYAxisValue(NativeD3DScene* scene)
        {
            return scene->mMaxVisibleYAxisValue;
        }

        internal static void SetMaxVisibleYAxisValue(NativeD3DScene* scene, float maxVisibleYAxisValue)
        {
            // AddDataSource resets this to the full Y axis, so a value set here lasts only until
            // the next source is added.
            scene->mMaxVisibleYAxisValue = maxVisibleYAxisValue;
        }

        internal static uint GetDataPlotColor(NativeD3DScene* scene)
        {
            return scene->mDataPlotColor;
        }

        internal static void SetDataPlotColor(NativeD3DScene* scene, uint argb)
        {
            scene->mDataPlotColor = argb;
        }

        /// <summary>
        /// Loads a source into the scene: the Y axis grows to its largest value and shows it all,
        /// and a file that ended inside a record is reported through the source's messages.
        /// </summary>
        internal static void AddDataSource(NativeD3DScene* scene, NativeDataSource* source)
        {
            // The loading state brackets the whole add, and both callbacks run synchronously on
            // the calling thread.
            SetIsLoading(scene, true);
            HandleTarget<NativeD3DSceneSources>(scene->mSources).DataSources.Add((IntPtr)source);
            // The Y axis only grows: at 300, a source peaking at 1200 raises it to 1200, and a
            // later one peaking at 500 leaves it at 1200.
            scene->mMaxYAxisValue = Math.Max(scene->mMaxYAxisValue, source->mMaxDataValue);
            scene->mMaxVisibleYAxisValue = scene->mMaxYAxisValue;
            if (source->mIsTruncated != 0)
            {
                // Reported here rather than at open, because only now is the scene's loading state
                // on while the source is added.
                RaiseSystemMessage(source, NativeSystemMessageType.WarningMessage,
                    GetDataSourcePath(source) + " ends inside a record; that last incomplete record is left out.");
            }
            SetIsLoading(scene, false);
        }

        /// <summary>
        /// The units of the scene's first source, or "" without one.
        /// </summary>
        internal static string GetDataUnitsString(NativeD3DScene* scene)
        {
            List<IntPtr> sources = HandleTarget<NativeD3DSceneSources>(scene->mSources).DataSources;
            // Only the first added source's units are used, even when later sources differ.
            return (sources.Count > 0) ? GetDataUnits((NativeDataSource*)sources[0]) : "";
        }

        /// <summary>
        /// For each sampled source, the last record at or before the time under the X coordinate,
        /// if it lies in the visible window: its value and timestamp, and the Y coordinate of the
        /// value with zero in the middle of the plot and the visible maximum at its top.
        /// </summary>
        internal static List<MPlottedPointInfo> GetPlotInfoAtXCoordinate(NativeD3DScene* scene, int xCoordinate)
        {
            var pointInfos = new List<MPlottedPointInfo>();
            ulong start = scene->mVisibleStartTime, stop = scene->mVisibleStopTime;
            // Without a width or a non-empty window there is nothing to map, and the division
            // below would be by zero.
            if (scene->mWidth <= 0 || stop <= start)
            {
                return pointInfos;
            }

            // Maps X linearly into the window: start 1000, stop 2000, width 500 and X 250 give
            // 1000 + 0.5 * 1000 = 1500.
            ulong timestamp = start + (ulong)((double)xCoordinate / scene->mWidth * (stop - start));
            double halfHeight = scene->mHeight / 2.0;
            foreach (IntPtr sourcePointer in HandleTarget<NativeD3DSceneSources>(scene->mSources).DataSources)
            {
                NativeDataSource* source = (NativeDataSource*)sourcePointer;
                int index = FindRecordIndexBeforeTimestamp(source, timestamp);
                // Skips event sources, sources with no record at or before that time, and sources
                // whose nearest such record lies before the visible start.
                if (IsEventType((CyrizaDataTypeManaged)source->mDataType) || index < 0 || GetRecordTimestamp(source, index) < start)
                {
                    continue;
                }

                short value = GetSample(source, index);
                // Value over the visible maximum: 150 over 300 gives 0.5, and with height 200 the
                // Y is 100 - 0.5 * 100 = 50; -300 gives 200, the bottom; a zero maximum puts every
                // point at the middle.
                double yScale = (scene->mMaxVisibleYAxisValue > 0) ? value / scene->mMaxVisibleYAxisValue : 0;
                pointInfos.Add(new MPlottedPointInfo
                {
                    DataTimestamp = GetRecordTimestamp(source, index),
                    DataValueText = value + " " + GetDataUnits(source),
                    DataYCoordinate = halfHeight - yScale * halfHeight
                });
            }
            return pointInfos;
        }

        #endregion

        #region File splitter

        internal static FileSplitter* ConstructFileSplitter(FileSplitter* splitter, string outputDirectory)
        {
            // The directory string is held through a handle, since the native struct cannot hold a
            // managed reference.
            splitter->mOutputDirectory = NewHandle(outputDirectory);
            return splitter;
        }

        internal static void DestroyFileSplitter(FileSplitter* splitter)
        {
            FreeHandle(ref splitter->mOutputDirectory);
        }

        /// <summary>
        /// Writes the records of the file from each boundary up to the next, the last piece up to
        /// and including the last boundary, as name_N.ext in the output directory, N counting the
        /// pieces from 1; a piece with no record is not written. Returns the paths written, or null
        /// with the reason in error.
        /// </summary>
        internal static List<string> SplitFile(FileSplitter* splitter, string filePath, CyrizaDataTypeManaged dataType, ulong[] boundaries, out string error)
        {
            // Subchannel 0 is always valid, since the count is at least 1, and each piece copies
            // whole records with all subchannels, so the subchannel chosen does not change the
            // output.
            NativeDataSource* source = OpenDataSource(null, filePath, dataType, 0, out error);
            if (source == null)
            {
                return null;
            }

            var piecePaths = new List<string>();
            try
            {
                string outputDirectory = HandleTarget<string>(splitter->mOutputDirectory);
                byte[] header = HandleTarget<NativeDataSourceText>(source->mText).Header;
                // n boundaries give n - 1 pieces.
                for (int piece = 0; piece + 1 < boundaries.Length; piece++)
                {
                    bool isLastPiece = (piece + 2 == boundaries.Length);
                    long first = FindRecordIndexAfterTimestamp(source, boundaries[piece]);
                    // end is exclusive: the next boundary's first record, or for the last piece
                    // one past the last record at or before the final boundary, so records exactly
                    // on it are kept. With timestamps 10, 20, 30, 40 and boundaries 5, 25, 45, the
                    // pieces hold records 0 to 1 and 2 to 3.
                    long end = isLastPiece ? FindRecordIndexBeforeTimestamp(source, boundaries[piece + 1]) + 1
                                           : FindRecordIndexAfterTimestamp(source, boundaries[piece + 1]);
                    if (end < 0)
                    {
                        // No record at or after the next boundary means the piece runs to the end
                        // of the file.
                        end = source->mRecordCount;
                    }
                    if (first < 0 || end <= first)
                    {
                        // Skipped pieces keep their numbers, so written names can have gaps, e.g.
                        // name_2 and name_3 without name_1.
                        continue;
                    }

                    string piecePath = Path.Combine(outputDirectory,
                        Path.GetFileNameWithoutExtension(filePath) + "_" + (piece + 1) + Path.GetExtension(filePath));
                    // FileMode.Create overwrites a piece of the same name from an earlier split.
                    using (var stream = new FileStream(piecePath, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(header, 0, header.Length);
                        WriteRecords(stream, GetRecord(source, first), (end - first) * source->mRecordSize);
                    }
                    piecePaths.Add(piecePath);
                }
            }
            catch (Exception e)
            {
                // Any failure returns null, but pieces already written remain in the output
                // directory.
                error = "Splitting " + filePath + " failed: " + e.Message;
                piecePaths = null;
            }
            finally
            {
                // The temporary source is freed whether or not splitting succeeded; records first,
                // then the struct.
                DestroyDataSource(source);
                delete(source);
            }
            return piecePaths;
        }

        #endregion
    }
}
