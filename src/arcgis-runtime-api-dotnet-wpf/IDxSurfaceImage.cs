using System;
using System.Windows;

namespace Esri.ArcGISRuntime.Internal
{
    /// <summary>
    /// Surface hosting DirectX output in WPF. Rendering callbacks arrive on the UI thread between
    /// StartRendering and StopRendering.
    /// </summary>
    internal interface IDxSurfaceImage
    {
        FrameworkElement SurfaceContainer { get; }
        bool IsSurfaceInitialized { get; }
        bool IsSurfaceLocked { get; }

        /// <summary>
        /// Starts rendering and enables periodic callbacks that allow application code to render one frame
        /// of animation at a time. Callbacks raised on the UI thread.
        /// </summary>
        void StartRendering();

        /// <summary>
        /// Stops rendering and disables periodic rendering callbacks that were being raised on the UI Thread.
        /// </summary>
        void StopRendering();

        /// <summary>
        /// Raised when the DPI of this surface image changes.
        /// </summary>
        event EventHandler DpiChanged;

        /// <summary>
        /// Locks the surface for drawing.
        /// </summary>
        void LockSurfaceRequested(bool wasResized, bool dpiChanged);

        /// <summary>
        /// Unlocks the surface after drawing.
        /// </summary>
        /// <param name="wasResized">Flag for if the source has been resized since this lock was obtained.</param>
        void UnlockSurfaceRequested(bool wasResized);

        void Pause();

        void Resume();
    }
}
