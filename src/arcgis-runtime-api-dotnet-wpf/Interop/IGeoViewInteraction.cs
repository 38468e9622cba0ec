/*
 * Lists the input callbacks a geo view must handle, covering pointer, mouse, wheel, manipulation,
 * tap, hold, double-tap-slide and keyboard events. Most take a screen location in
 * device-independent points, and many also take the pointing device that produced the event. Most
 * return a bool, while manipulation completion, mouse move and mouse leave return nothing.
 */
using System;
using System.Windows;
using Esri.ArcGISRuntime.UI.Controls;


namespace Esri.ArcGISRuntime.UI
{
internal interface IGeoViewInteraction : IGeoView
{
#region Methods

    bool OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device);

    bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device);

    bool OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device);

    void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device);

    void OnGeoViewMouseMove(Point screenLocation, DeviceIndependentPointingDevice device);

    void OnGeoViewMouseLeave(Point screenLocation, DeviceIndependentPointingDevice device);

    bool OnGeoViewTapped(Point screenLocation, DeviceIndependentPointingDevice device);

    bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device);

    bool OnGeoViewTwoFingerTap(Point screenLocation);

    bool OnGeoViewDoubleTapSlideStart(Point screenLocation);

    bool OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY);

    bool OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY);

    bool OnGeoViewKeyUp(string keyName);

    bool OnGeoViewPointerDown();

    /// <summary>
    /// Unlike the other handlers, this one returns a second flag through startTracking, and it also
    /// receives timing for held and repeated keys.
    /// </summary>
    bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking);

    bool OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device);

#endregion Methods
}
}
