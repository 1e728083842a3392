/*
 * The other half of MFileSplitter: it creates the native splitter for an output directory and
 * cuts files at timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NativeInterop;

namespace Cyriza
{
    public partial class MFileSplitter
    {
        public unsafe MFileSplitter(string outputDirectory)
        {
            mOutputDirectory = outputDirectory;
            Ixnovio.FileSplitter* memory = (Ixnovio.FileSplitter*)NativeMethods.@new(sizeof(Ixnovio.FileSplitter));
            mFileSplitter = NativeMethods.ConstructFileSplitter(memory, outputDirectory);
        }

        /// <summary>
        /// Cuts the file at the timestamps into pieces from START_OF_FILE_TS to the first
        /// timestamp, from each timestamp to the next, and from the last to END_OF_FILE_TS, written
        /// into OutputDirectory as name_1.ext, name_2.ext and so on in the file's own format. A
        /// piece without records is not written. Returns the paths written; throws an IOException
        /// when the file cannot be read or a piece cannot be written.
        /// </summary>
        public unsafe List<string> SplitFile(string filePath, IEnumerable<ulong> splitTimestamps)
        {
            ulong[] boundaries = new[] { START_OF_FILE_TS }
                .Concat(splitTimestamps.Distinct().OrderBy(timestamp => timestamp))
                .Concat(new[] { END_OF_FILE_TS }).ToArray();
            string error;
            List<string> piecePaths = NativeMethods.SplitFile(mFileSplitter, filePath, DataSourceManager.GetDataTypeFromPath(filePath), boundaries, out error);
            if (piecePaths == null)
            {
                throw new System.IO.IOException(error);
            }
            return piecePaths;
        }
    }
}
