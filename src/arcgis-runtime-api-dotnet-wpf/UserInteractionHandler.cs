/*
 * Forwards each pointer, wheel, tap, hold and key event to the matching method of the wrapped
 * element and returns whether the element handled it. Key presses are tracked per key name. A
 * first press starts a stopwatch. If the element asks for tracking, an async loop reports the key
 * as a repeat about every 16 ms. The loop stops on key up, on a new press of the same key, or when
 * IsKeyPressed returns false. Platform subclasses supply the key state and the flick behavior.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace Esri.ArcGISRuntime.UI
{
/// <summary>
/// Hands a platform's input on to the view's <see cref="IGeoViewInteraction"/> methods, and keeps a held key navigating.
/// </summary>
internal abstract class UserInteractionHandler<T> where T : IGeoViewInteraction
{
#region Nested Types

    /// <summary>
    /// State of one held key: Held times it from the press, LastReport is the elapsed time at the
    /// last report, and IsTracked tells whether a TrackKey loop owns its repeats.
    /// </summary>
    private sealed class KeyPress
    {
        internal readonly Stopwatch Held = Stopwatch.StartNew();
        internal TimeSpan LastReport;
        internal bool IsTracked;
    }

#endregion Nested Types

#region Fields

    internal const string AddKeyName = "Add";
    internal const string SubtractKeyName = "Subtract";

    private const int KeyTrackingInterval = 16; // ~60 fps

    /// <summary>
    /// Keyed by key name; an entry lives from a key's first down until its key up.
    /// </summary>
    private readonly Dictionary<string, KeyPress> _keyPresses = new Dictionary<string, KeyPress>();

#endregion Fields

#region Constructors

    protected UserInteractionHandler(T element)
    {
        Element = element;
    }

#endregion Constructors

#region Properties

    internal T Element { get; }

    public abstract bool SimulatesFlick { get; }

#endregion Properties

#region Methods

    public abstract bool IsKeyPressed(string keyName);

    public abstract bool IsModifierKeyPressed(string modifierKeyName);

    public virtual void CancelFlick()
    {
    }

    internal bool OnPointerDown()
    {
        return Element.OnGeoViewPointerDown();
    }

    internal bool OnManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device)
    {
        return Element.OnGeoViewManipulationDelta(origin, screenLocation, translateX, translateY, scale, rotation, isFlick, device);
    }

    internal void OnInteractionCompleted(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        Element.OnGeoViewManipulationComplete(screenLocation, device);
    }

    internal bool OnTapped(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        return Element.OnGeoViewTapped(screenLocation, device);
    }

    internal bool OnDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        return Element.OnGeoViewDoubleTapped(screenLocation, device);
    }

    internal bool OnTwoFingerTap(Point screenLocation)
    {
        return Element.OnGeoViewTwoFingerTap(screenLocation);
    }

    internal bool OnHoldBegin(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        return Element.OnGeoViewHolding(screenLocation, device);
    }

    internal bool OnHoldEnd(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        return Element.OnGeoViewHoldEnded(screenLocation, device);
    }

    internal bool OnPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device)
    {
        return Element.OnGeoViewPointerWheel(screenLocation, rollAmount, device);
    }

    internal void OnMouseMove(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        Element.OnGeoViewMouseMove(screenLocation, device);
    }

    internal void OnMouseLeave(Point screenLocation, DeviceIndependentPointingDevice device)
    {
        Element.OnGeoViewMouseLeave(screenLocation, device);
    }

    internal bool OnKeyUp(string keyName)
    {
        KeyPress keyPress;
        // The loop holds the KeyPress itself, not the dictionary entry, so IsTracked must be
        // cleared to stop a running TrackKey loop at its next tick.
        if (_keyPresses.TryGetValue(keyName, out keyPress))
        {
            keyPress.IsTracked = false;
            _keyPresses.Remove(keyName);
        }

        return Element.OnGeoViewKeyUp(keyName);
    }

    internal bool OnKeyDown(string keyName, bool isRepeat)
    {
        KeyPress keyPress;
        // A repeat of a known key keeps its KeyPress; a non-repeat press, or a repeat with no
        // entry, starts a fresh one with a new stopwatch.
        if (_keyPresses.TryGetValue(keyName, out keyPress) && isRepeat)
        {
            if (keyPress.IsTracked)
            {
                return true; // The tracking reports this key itself
            }
        }
        else
        {
            if (keyPress != null)
            {
                keyPress.IsTracked = false; // A new press ends the tracking of the earlier one
            }

            keyPress = new KeyPress();
            _keyPresses[keyName] = keyPress;
        }

        bool startTracking;
        // The element decides through startTracking whether the loop should repeat this key;
        // repeats of a key already tracked return early and never reach here.
        bool handled = ReportKeyDown(keyName, isRepeat, keyPress, out startTracking);
        if (startTracking)
        {
            keyPress.IsTracked = true;
            TrackKey(keyName, keyPress);
        }

        return handled;
    }

    private bool ReportKeyDown(string keyName, bool isRepeat, KeyPress keyPress, out bool startTracking)
    {
        // Example: reports at 48 ms and then 64 ms give totalDuration 48 and 64, and
        // timeSinceLastRepeat 48 (LastReport starts at zero) and 16.
        TimeSpan totalDuration = keyPress.Held.Elapsed;
        TimeSpan timeSinceLastRepeat = totalDuration - keyPress.LastReport;
        keyPress.LastReport = totalDuration;
        return Element.OnGeoViewKeyDown(keyName, isRepeat, totalDuration, timeSinceLastRepeat, out startTracking);
    }

    /// <summary>
    /// After each await the loop resumes on the caller's synchronization context, so when started
    /// from the UI thread its reports arrive there.
    /// </summary>
    private async void TrackKey(string keyName, KeyPress keyPress)
    {
        bool startTracking;
        while (true)
        {
            await Task.Delay(KeyTrackingInterval);
            if (!keyPress.IsTracked || !IsKeyPressed(keyName))
            {
                keyPress.IsTracked = false;
                return;
            }

            // The startTracking answer is ignored here, because tracking is already running.
            ReportKeyDown(keyName, true, keyPress, out startTracking);
        }
    }

#endregion Methods
}
}
