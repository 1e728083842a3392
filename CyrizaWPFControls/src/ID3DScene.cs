/*
 * A scene that D3DImageControl draws through a D3DImage, and whose plot state
 * TimelineDataD3DImageControl reads and sets.
 */
using System;
using System.Collections.Generic;

namespace Cyriza
{
    public interface ID3DScene
    {
        /// <summary>
        /// Returns 0 on success.
        /// </summary>
        long InitializeScene();
        /// <summary>
        /// The Direct3D surface to show; IntPtr.Zero when there is none.
        /// </summary>
        IntPtr GetRenderTarget();
        void RenderScene();
        void ReleaseScene();
        void SetSize(int width, int height);
        void SetVisibleTime(ulong startTime, ulong stopTime);
        float GetMaxYAxisValue();
        float GetMaxVisibleYAxisValue();
        void SetMaxVisibleYAxisValue(float maxVisibleYAxisValue);
        string GetDataUnitsString();
        List<MPlottedPointInfo> GetPlotInfoAtXCoordinate(int xCoordinate);
    }
}
