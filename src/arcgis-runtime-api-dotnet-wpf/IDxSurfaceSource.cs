using System;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Internal
{
    /// <summary>
    /// Describes the rendering mode, to determine whether or not the surface should be locked when drawing.
    /// </summary>
    internal enum RenderingMode
    {
        /// <summary>
        /// Used until the mode is determined; only Software and Hardware name a concrete mode.
        /// </summary>
        Unknown,
        Software,
        Hardware,
    }

    /// <summary>
    /// Surface size, DPI and buffers for drawing. Errors raised while drawing go to OnDrawException
    /// along with a context string.
    /// </summary>
    internal interface IDxSurfaceSource
    {
        RenderingMode DxRenderingMode { get; }
        float SurfaceDpi { get; }
        System.Windows.Size SurfaceSize { get; }
        bool IsRemoteDesktop { get; }

        void SetSoftwarePixelBuffer(IntPtr buffer);
        IntPtr GetD3DBackBuffer();
        void Pulse();
        void Pause();
        Task ResetDeviceAsync();
        void OnDrawException(string errorContext, Exception ex);
    }
}
