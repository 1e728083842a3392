/*
 * Wraps a native 3D scene object for managed code. Every public call forwards the native pointer
 * to a matching `NativeMethods` routine and returns its result unchanged. Disposal destroys the
 * native scene, frees its memory and clears the pointer. The finalizer path performs the same
 * destroy and free but leaves the pointer as it is. Loading-state changes reach managed listeners
 * through `RaiseIsLoadingChanged`, which fires `IsLoadingChanged`.
 */
using System;
using System.Runtime.ExceptionServices;
using NativeInterop;

namespace Cyriza{

    /// <summary>
    /// This class describes any custom-defined operations for the
    /// corresponding native class managed wrapper.
    /// </summary>
    public partial class D3DScene : ID3DScene, IDisposable
    {
        /// <summary>
        /// Every forwarding method passes this pointer as is. The disposing path sets it to null
        /// afterwards, so a second `Dispose` skips the destroy and delete pair.
        /// </summary>
        private unsafe NativeD3DScene* mNativeScene;
        private IsLoadingChangedDelegate mIsLoadingChanged;

        public event IsLoadingChangedDelegate IsLoadingChanged;

        private unsafe void D3DScene_is_Disposing()
        {
            NativeD3DScene* nativeScene = mNativeScene;
            if (nativeScene != null)
            {
                // The native scene is destroyed before its memory is deleted, so teardown runs
                // while the object is still valid. Reversing these two calls would hand
                // `DestroyD3DScene` a freed pointer.
                NativeMethods.DestroyD3DScene(nativeScene);
                NativeMethods.delete(nativeScene);
                mNativeScene = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is the teardown used when `Dispose(false)` runs. It does the same destroy and
        /// delete as the disposing path but neither clears the field nor suppresses finalization.
        /// </summary>
        private unsafe void D3DScene_is_Finalizing()
        {
            NativeD3DScene* nativeScene = mNativeScene;
            if (nativeScene != null)
            {
                NativeMethods.DestroyD3DScene(nativeScene);
                NativeMethods.delete(nativeScene);
            }
        }

        public unsafe bool IsLoading
        {
            get
            {
                return NativeMethods.IsLoading(mNativeScene);
            }
        }

        public virtual unsafe long InitializeScene()
        {
            return NativeMethods.InitializeScene(mNativeScene);
        }

        public virtual unsafe IntPtr GetRenderTarget()
        {
            // The raw native render-target pointer is boxed in an `IntPtr`, so callers can hold
            // and pass it on without unsafe code.
            return new IntPtr(NativeMethods.GetRenderTarget(mNativeScene));
        }

        public virtual unsafe void RenderScene()
        {
            NativeMethods.RenderScene(mNativeScene);
        }

        public virtual unsafe void ReleaseScene()
        {
            NativeMethods.ReleaseScene(mNativeScene);
        }

        public virtual unsafe void SetSize(int width, int height)
        {
            NativeMethods.SetSize(mNativeScene, width, height);
        }

        public virtual unsafe void SetVisibleTime(ulong startTime, ulong stopTime)
        {
            NativeMethods.SetVisibleTime(mNativeScene, startTime, stopTime);
        }

        public virtual unsafe float GetMaxYAxisValue()
        {
            return NativeMethods.GetMaxYAxisValue(mNativeScene);
        }

        public virtual unsafe float GetMaxVisibleYAxisValue()
        {
            return NativeMethods.GetMaxVisibleYAxisValue(mNativeScene);
        }

        /// <summary>
        /// This always returns 0, whether or not a handler is attached. The argument is passed
        /// straight to subscribers.
        /// </summary>
        private int RaiseIsLoadingChanged(bool isLoading)
        {
            if (IsLoadingChanged != null)
                IsLoadingChanged(isLoading);
            return 0;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // When `disposing` is true (from `Dispose()`), the variant that also nulls the pointer
            // runs. Otherwise the finalizer variant runs.
            if (disposing)
            {
                D3DScene_is_Disposing();
            }
            else
            {
                D3DScene_is_Finalizing();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    } // class
} // namespace
