/*
 * Pairs an input event's device with its stylus device, and carries a settable pointer count and
 * pressed button for the pointer handlers.
 */
using System.Windows.Input;

namespace Esri.ArcGISRuntime.UI
{
/// <summary>
/// The pointing device of an input event: mouse, touch or pen.
/// </summary>
internal sealed class DeviceIndependentPointingDevice
{
#region Nested Types

    internal enum Button
    {
        None,
        Left,
        Middle,
        Right
    }

#endregion Nested Types

#region Constructors

    internal DeviceIndependentPointingDevice(InputDevice device, StylusDevice stylusDevice)
    {
        Device = device;
        StylusDevice = stylusDevice;
    }

#endregion Constructors

#region Properties

    internal InputDevice Device { get; }

    internal StylusDevice StylusDevice { get; }

    /// <summary>
    /// Starts at one; set it higher when more pointers, such as several touch fingers, take part.
    /// </summary>
    internal int PointerCount { get; set; } = 1;

    internal Button PointingDeviceButton { get; set; }

#endregion Properties
}
}
