/*
 * Public contract for overlays that are positioned through one arrange call.
 */
using System.Windows;
using System.Windows.Controls;

namespace Esri.ArcGISRuntime.UI
{
    public interface IViewOverlay
    {
        void ArrangeOverlay(ViewOverlayArrangeParameters parameters);
    }
}
