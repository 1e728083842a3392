/*
 * The other half of D3DScene: it creates the native scene, hands RaiseIsLoadingChanged to it, and
 * forwards the plot's sources, colour, Y axis, units and point values to it.
 */
using System.Collections.Generic;
using System.Windows.Media;
using NativeInterop;

namespace Cyriza
{
    public partial class D3DScene
    {
        public unsafe D3DScene()
        {
            // Kept in a field so the delegate lives as long as the native scene calls it.
            mIsLoadingChanged = RaiseIsLoadingChanged;
            NativeD3DScene* memory = (NativeD3DScene*)NativeMethods.@new(sizeof(NativeD3DScene));
            mNativeScene = NativeMethods.ConstructD3DScene(memory, mIsLoadingChanged);
        }

        public unsafe Color DataPlotColor
        {
            get
            {
                uint argb = NativeMethods.GetDataPlotColor(mNativeScene);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            set
            {
                NativeMethods.SetDataPlotColor(mNativeScene, ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B);
            }
        }

        /// <summary>
        /// Plots the source; the Y axis grows to its largest value.
        /// </summary>
        public unsafe void AddDataSource(IDataSourceInfo dataSource)
        {
            DataSourceInfo dataSourceInfo = dataSource as DataSourceInfo;
            if (dataSourceInfo != null)
            {
                NativeMethods.AddDataSource(mNativeScene, dataSourceInfo.NativeSource);
            }
        }

        public virtual unsafe void SetMaxVisibleYAxisValue(float maxVisibleYAxisValue)
        {
            NativeMethods.SetMaxVisibleYAxisValue(mNativeScene, maxVisibleYAxisValue);
        }

        public virtual unsafe string GetDataUnitsString()
        {
            return NativeMethods.GetDataUnitsString(mNativeScene);
        }

        public virtual unsafe List<MPlottedPointInfo> GetPlotInfoAtXCoordinate(int xCoordinate)
        {
            return NativeMethods.GetPlotInfoAtXCoordinate(mNativeScene, xCoordinate);
        }
    }
}
