using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;

namespace MapViewer
{
    // A window with a GeoView: drag, wheel, double click, touch and the arrow, + and - keys navigate it,
    // an overlay keeps a marker on a map location, and a tap shows where it was.
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var view = new GeoView { Viewpoint = new Viewpoint(-13046000, 4036000, 100000) };
            view.Children.Add(new MarkerOverlay(-13046000, 4036000));
            var status = new TextBlock { Text = "Tap the map", VerticalAlignment = VerticalAlignment.Bottom, Background = Brushes.White };
            view.Children.Add(status);
            view.GeoViewTapped += (sender, e) => status.Text = "Tapped at " + e.Position;

            new Application().Run(new Window { Title = "MapViewer", Width = 800, Height = 600, Content = view });
        }
    }

    // Places a marker on screen at a map location, from the view's arrange parameters.
    internal sealed class MarkerOverlay : Canvas, IViewOverlay
    {
        private readonly double _x;
        private readonly double _y;
        private readonly Ellipse _marker = new Ellipse { Width = 16, Height = 16, Fill = Brushes.Red };

        public MarkerOverlay(double x, double y)
        {
            _x = x;
            _y = y;
            Children.Add(_marker);
        }

        public void ArrangeOverlay(ViewOverlayArrangeParameters parameters)
        {
            Viewpoint viewpoint = parameters.Viewpoint;
            double dipsPerMapUnit = 96 / (0.0254 * parameters.Scale);
            double angle = viewpoint.Rotation * Math.PI / 180;
            double dx = (_x - viewpoint.CenterX) * dipsPerMapUnit;
            double dy = (viewpoint.CenterY - _y) * dipsPerMapUnit;
            SetLeft(_marker, parameters.OverlayAnchor.X + dx * Math.Cos(angle) - dy * Math.Sin(angle) - _marker.Width / 2);
            SetTop(_marker, parameters.OverlayAnchor.Y + dx * Math.Sin(angle) + dy * Math.Cos(angle) - _marker.Height / 2);
        }
    }
}
