/*
 * Declares the native pieces for OLE file drag-and-drop: the COM IDropTarget interface that
 * receives drag notifications, plus imports for reading a dropped file list and then releasing its
 * storage medium.
 */
using CyrizaWPF.Controls;

namespace Cyriza
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Interop;
    using System.Windows.Media;

    internal static class DropTargetNativeMethods
    {
        /// <summary>
        /// Clipboard format id for a file-drop list, for which the storage medium holds an HDROP
        /// handle.
        /// </summary>
        public const int CF_HDROP = 15;

        /// <summary>
        /// Frees what the STGMEDIUM holds once its data has been read.
        /// </summary>
        [DllImport("ole32.dll")]
        internal static extern void ReleaseStgMedium(ref STGMEDIUM medium);
        
        /// <summary>
        /// Copies the name of file iFile into lpszFile, whose capacity is cch characters, and
        /// returns the characters copied.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "DragQueryFile")]
        public static extern int DragQueryFile(HandleRef hDrop, int iFile, [Out] StringBuilder lpszFile, int cch);
    }

    // IUnknown-based interface, so the declared method order must match the native vtable.
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
#pragma warning disable 108
    internal interface IDropTarget
#pragma warning restore 108
    {
        void DragEnter(
            [In] System.Runtime.InteropServices.ComTypes.IDataObject dataObject, 
            [In] uint keyState, 
            [In] System.Drawing.Point pt, 
            [In, Out]ref uint effect);

        void DragOver(
            [In] DragDropKeyStates keyState, 
            [In] System.Drawing.Point pt, 
            [In, Out]ref uint effect);

        void DragLeave();

        void Drop(
            [In] System.Runtime.InteropServices.ComTypes.IDataObject dataObject, 
            [In] uint keyState, 
	        [In] System.Drawing.Point pt, 
            [In, Out]ref uint effect);
    }
}
