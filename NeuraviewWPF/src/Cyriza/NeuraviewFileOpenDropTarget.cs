/*
 * The COM class App registers at startup, so another process can hand files to the running
 * program by dropping them on it: the dropped file list is read from the data object and passed
 * to App.OpenFilesAsync.
 */
namespace Cyriza
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Text;
    using System.Windows;

    [ComVisible(true)]
    [Guid("6B0E7A4C-2F1D-4C7B-9E55-3A8D2C41F0B7")]
    [ClassInterface(ClassInterfaceType.None)]
    public class NeuraviewFileOpenDropTarget : IDropTarget
    {
        /// <summary>
        /// The drop copies the files into the program.
        /// </summary>
        private const uint DROPEFFECT_COPY = 1;

        void IDropTarget.DragEnter(System.Runtime.InteropServices.ComTypes.IDataObject dataObject, uint keyState, System.Drawing.Point pt, ref uint effect)
        {
            effect = DROPEFFECT_COPY;
        }

        void IDropTarget.DragOver(DragDropKeyStates keyState, System.Drawing.Point pt, ref uint effect)
        {
            effect = DROPEFFECT_COPY;
        }

        void IDropTarget.DragLeave()
        {
        }

        void IDropTarget.Drop(System.Runtime.InteropServices.ComTypes.IDataObject dataObject, uint keyState, System.Drawing.Point pt, ref uint effect)
        {
            FORMATETC format = new FORMATETC
            {
                cfFormat = (short)DropTargetNativeMethods.CF_HDROP,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = -1,
                tymed = TYMED.TYMED_HGLOBAL
            };
            STGMEDIUM medium;
            dataObject.GetData(ref format, out medium);

            string[] files;
            try
            {
                HandleRef dropHandle = new HandleRef(this, medium.unionmember);
                // Index -1 (0xFFFFFFFF) asks for the number of files.
                files = new string[DropTargetNativeMethods.DragQueryFile(dropHandle, -1, null, 0)];
                for (int i = 0; i < files.Length; i++)
                {
                    StringBuilder path = new StringBuilder(DropTargetNativeMethods.DragQueryFile(dropHandle, i, null, 0) + 1);
                    DropTargetNativeMethods.DragQueryFile(dropHandle, i, path, path.Capacity);
                    files[i] = path.ToString();
                }
            }
            finally
            {
                DropTargetNativeMethods.ReleaseStgMedium(ref medium);
            }

            ((NeuraviewWPF.App)Application.Current).OpenFilesAsync(files);
            effect = DROPEFFECT_COPY;
        }
    }
}
