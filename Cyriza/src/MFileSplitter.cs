/*
 * Owns a native file-splitter object and the directory it writes to. The public start and end
 * timestamps span the whole unsigned 64-bit range. Disposal and finalization share one teardown,
 * which destroys the native splitter, frees its memory and clears the pointer.
 */
using System;
using CyrizaDataTypes;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices; //for marshal class
using NativeInterop;

namespace Cyriza
{
    public partial class MFileSplitter : IDisposable
    {
        /// <summary>
        /// Cleared after teardown, so repeated disposal does nothing.
        /// </summary>
        private unsafe Ixnovio.FileSplitter* mFileSplitter;
        private string mOutputDirectory;

        private unsafe void MFileSplitter_is_Finalizing()
        {
            Ixnovio.FileSplitter* fileSplitter = mFileSplitter;
            if (fileSplitter != null)
            {
                // The native object is destroyed before its memory is freed, while it is still
                // valid.
                NativeMethods.DestroyFileSplitter(fileSplitter);
                NativeMethods.delete(fileSplitter);
                mFileSplitter = null;
            }
        }

        private void MFileSplitter_is_Disposing()
        {
            MFileSplitter_is_Finalizing();
        }

        #region Helper Functions

        public string OutputDirectory
        {
            get
            {
                return mOutputDirectory;
            }
        }


        #endregion

        /// <summary>
        /// Together these two constants cover every timestamp: 0 through `UInt64.MaxValue`.
        /// </summary>
        public static UInt64 START_OF_FILE_TS { get { return 0; } }
        public static UInt64 END_OF_FILE_TS { get { return UInt64.MaxValue; } }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                MFileSplitter_is_Disposing();
            }
            else
            {
                MFileSplitter_is_Finalizing();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    
}
