/*
 * STAND-IN for the Direct3D renderer of the plot scene (NativeD3DScene). It creates no device,
 * draws nothing and returns no render surface: GetRenderTarget gives null (IntPtr.Zero), which
 * D3DImage accepts and which makes D3DImageControl skip rendering. Everything else the scene does
 * (its sources, visible time, size, Y-axis maxima, units, colour, loading flag and the values
 * under an X coordinate) is real, in Cyriza/src/Native/NativeMethods.cs.
 */
namespace NativeInterop
{
    internal static unsafe partial class NativeMethods
    {
        /// <summary>
        /// Returns 0, success: there is no device to create.
        /// </summary>
        internal static long InitializeScene(NativeD3DScene* scene)
        {
            return 0;
        }

        internal static void* GetRenderTarget(NativeD3DScene* scene)
        {
            return null;
        }

        internal static void RenderScene(NativeD3DScene* scene)
        {
        }

        internal static void ReleaseScene(NativeD3DScene* scene)
        {
        }
    }
}
