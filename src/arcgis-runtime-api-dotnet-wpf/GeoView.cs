using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Ogc;

namespace Esri.ArcGISRuntime.UI.Controls
{
/// <summary>
/// The map view: turns mouse, touch, pen and keyboard input into navigation of its <see cref="Viewpoint"/>,
/// and arranges each child that is an <see cref="IViewOverlay"/> for that viewpoint.
/// </summary>
public class GeoView : Grid, IGeoViewInteraction
{
#region Fields

    /// <summary>
    /// 0.0254 m per inch over 96 DIPs per inch. At scale 50,000,000, one DIP covers about 13,229
    /// map units.
    /// </summary>
    private const double MapUnitsPerDipAtScaleOne = 0.0254 / 96; // A device-independent pixel is 1/96 inch
    private const double KeyPanSpeed = 400; // Device-independent pixels a second
    private const double KeyZoomSpeed = 4; // Zoom factor a second
    private const double WheelZoomFactor = 1.5; // Zoom factor a wheel notch

    /// <summary>
    /// Only these keys start repeat tracking and are reported handled on key up.
    /// </summary>
    private static readonly string[] s_navigationKeys =
    {
        UserInteractionHandler<GeoView>.AddKeyName, UserInteractionHandler<GeoView>.SubtractKeyName, "Left", "Right", "Up", "Down"
    };

    private readonly DesktopDeviceInteractionHandler<GeoView> _interactionHandler;
    private Viewpoint _viewpoint = new Viewpoint(0, 0, 50000000);

#endregion Fields

#region Constructors

    /// <summary>
    /// Runs once, before the first GeoView is created.
    /// </summary>
    static GeoView()
    {
        AudioPlayer.Register();
    }

    public GeoView()
    {
        // A transparent background, unlike a null one, makes empty areas hit-testable, so they
        // still receive input.
        Background = Brushes.Transparent;
        // Required for WPF to raise the Manipulation events the handler listens to.
        IsManipulationEnabled = true;
        _interactionHandler = new DesktopDeviceInteractionHandler<GeoView>(this);
        _interactionHandler.UpdateEventElement(this);
    }

#endregion Constructors

#region Events

    /// <summary>
    /// Raised when the view is tapped or clicked.
    /// </summary>
    public event EventHandler<GeoViewInputEventArgs> GeoViewTapped;

    /// <summary>
    /// Raised when the view is held.
    /// </summary>
    public event EventHandler<GeoViewInputEventArgs> GeoViewHolding;

#endregion Events

#region Properties

    /// <summary>
    /// Gets or sets the viewpoint; setting it arranges the view again.
    /// </summary>
    public Viewpoint Viewpoint
    {
        get { return _viewpoint; }
        set
        {
            _viewpoint = value;
            // Arranging again passes the new viewpoint to the overlays.
            InvalidateArrange();
        }
    }

    private Point ViewCenter
    {
        get { return new Point(ActualWidth / 2, ActualHeight / 2); }
    }

#endregion Properties

#region Methods

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        Size size = base.ArrangeOverride(arrangeSize);
        // The anchor is the centre of the arranged size, where the viewpoint centre is drawn.
        // Children that are not overlays are skipped.
        var parameters = new ViewOverlayArrangeParameters(Viewpoint, size, new Point(size.Width / 2, size.Height / 2), Viewpoint.Scale, LocationVisibility.Visible);
        foreach (UIElement child in Children)
        {
            (child as IViewOverlay)?.ArrangeOverlay(parameters);
        }

        return size;
    }

    // The map offset of a screen offset from the view's center: screen y grows down, map y up, and the map is rotated clockwise.
    private static Vector ToMapOffset(Vector screenOffset, double scale, double rotation)
    {
        double mapUnitsPerDip = scale * MapUnitsPerDipAtScaleOne;
        double angle = rotation * Math.PI / 180;
        double cos = Math.Cos(angle), sin = Math.Sin(angle);
        // At rotation 0, screen (x, y) maps to (x, -y) map units per DIP. At 90°, it maps to (y,
        // x).
        return new Vector((screenOffset.X * cos + screenOffset.Y * sin) * mapUnitsPerDip, (screenOffset.X * sin - screenOffset.Y * cos) * mapUnitsPerDip);
    }

    // Moves the map by the translation, and zooms it by the scale and rotates it by the rotation (degrees) about the screen location,
    // so that the map location that was at screenLocation - translation ends at screenLocation.
    private void Navigate(Point screenLocation, double translateX, double translateY, double scale, double rotation)
    {
        Viewpoint viewpoint = Viewpoint;
        Point center = ViewCenter;
        // The map point under screenLocation before the move is kept under it after. Dragging 10
        // DIPs right at rotation 0 moves the centre 10 DIPs' worth of map units left.
        Vector before = ToMapOffset(new Point(screenLocation.X - translateX, screenLocation.Y - translateY) - center, viewpoint.Scale, viewpoint.Rotation);
        // A scale factor above 1 zooms in: 2 halves the map scale, and 0.5 doubles it.
        double newScale = viewpoint.Scale / scale;
        double newRotation = viewpoint.Rotation + rotation;
        Vector after = ToMapOffset(screenLocation - center, newScale, newRotation);
        Viewpoint = new Viewpoint(viewpoint.CenterX + before.X - after.X, viewpoint.CenterY + before.Y - after.Y, newScale, newRotation);
    }

    bool IGeoViewInteraction.OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
    {
        Navigate(screenLocation, translateX, translateY, scale, rotation);
        return true;
    }

    bool IGeoViewInteraction.OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
    {
        // One notch forward zooms in by 1.5. One notch back zooms out by 1/1.5.
        Navigate(screenLocation, 0, 0, Math.Pow(WheelZoomFactor, rollAmount), 0);
        return true;
    }

    bool IGeoViewInteraction.OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        Navigate(screenLocation, 0, 0, 2, 0);
        return true;
    }

    bool IGeoViewInteraction.OnGeoViewTwoFingerTap(Point screenLocation)
    {
        Navigate(screenLocation, 0, 0, 0.5, 0);
        return true;
    }

    bool IGeoViewInteraction.OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking)
    {
        startTracking = Array.IndexOf(s_navigationKeys, keyName) >= 0;
        // A first press pans 40 DIPs or zooms by 4^0.1 ≈ 1.15. Repeats scale with the time since
        // the last repeat.
        double seconds = isRepeat ? timeSinceLastRepeat.TotalSeconds : 0.1; // A first press steps as far as a tenth of a second held
        double pan = KeyPanSpeed * seconds;
        switch (keyName)
        {
            case UserInteractionHandler<GeoView>.AddKeyName:
                Navigate(ViewCenter, 0, 0, Math.Pow(KeyZoomSpeed, seconds), 0);
                break;
            case UserInteractionHandler<GeoView>.SubtractKeyName:
                Navigate(ViewCenter, 0, 0, Math.Pow(KeyZoomSpeed, -seconds), 0);
                break;
            case "Left":
                // A positive translation shows the map lying to the left of the view.
                Navigate(ViewCenter, pan, 0, 1, 0);
                break;
            case "Right":
                Navigate(ViewCenter, -pan, 0, 1, 0);
                break;
            case "Up":
                Navigate(ViewCenter, 0, pan, 1, 0);
                break;
            case "Down":
                Navigate(ViewCenter, 0, -pan, 1, 0);
                break;
        }

        return startTracking;
    }

    bool IGeoViewInteraction.OnGeoViewKeyUp(string keyName)
    {
        return Array.IndexOf(s_navigationKeys, keyName) >= 0;
    }

    bool IGeoViewInteraction.OnGeoViewTapped(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        GeoViewTapped?.Invoke(this, new GeoViewInputEventArgs(screenLocation));
        return true;
    }

    bool IGeoViewInteraction.OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        GeoViewHolding?.Invoke(this, new GeoViewInputEventArgs(screenLocation));
        return true;
    }

    bool IGeoViewInteraction.OnGeoViewPointerDown()
    {
        // The view never claims a press here, so mouse drags always start.
        return false;
    }

    void IGeoViewInteraction.OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device)
    {
    }

    void IGeoViewInteraction.OnGeoViewMouseMove(Point screenLocation, DeviceIndependentPointingDevice device)
    {
    }

    void IGeoViewInteraction.OnGeoViewMouseLeave(Point screenLocation, DeviceIndependentPointingDevice device)
    {
    }

    bool IGeoViewInteraction.OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        return false;
    }

    bool IGeoViewInteraction.OnGeoViewDoubleTapSlideStart(Point screenLocation)
    {
        return false;
    }

    bool IGeoViewInteraction.OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY)
    {
        return false;
    }

    bool IGeoViewInteraction.OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY)
    {
        return false;
    }

#endregion Methods
}

/// <summary>
/// The screen position of a tap or hold on a <see cref="GeoView"/>.
/// </summary>
public sealed class GeoViewInputEventArgs : EventArgs
{
    public GeoViewInputEventArgs(Point position)
    {
        Position = position;
    }

    public Point Position { get; }
}
}
