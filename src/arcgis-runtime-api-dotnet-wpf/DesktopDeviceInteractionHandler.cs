/*
 * Translates WPF mouse, touch, stylus and keyboard events on one attached element into the base
 * handler's device-independent calls (pointer down, tap, double tap, hold, manipulation delta,
 * wheel, key up/down, interaction completed). Mouse presses are tracked with capture and a
 * time/distance tap test; drags become manipulation deltas, and a fast release starts a timed loop
 * that replays decaying deltas as a flick. Touch arrives through WPF manipulation and stylus
 * gesture events, gated by `_isActiveManipulation` and `_isActiveMouseButtonDown` so one gesture
 * is not driven by both paths. `FlickCalculationHandler` keeps the last ten drag deltas and turns
 * them into a release speed. `ViewOverlayArrangeParameters` is a read-only bundle of view state
 * for overlay arrangement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Esri.ArcGISRuntime.Mapping;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.UI
{
  internal sealed class DesktopDeviceInteractionHandler<T> : UserInteractionHandler<T> where T : FrameworkElement, IGeoViewInteraction
  {
    /// <summary>
    /// Element whose events are subscribed; replaced or cleared only through `UpdateEventElement`.
    /// </summary>
    private FrameworkElement _eventElement;
    private FlickCalculationHandler _flickHandler = new FlickCalculationHandler();
    private Point _lastTouchTapPosition;
    /// <summary>
    /// Timestamp and position of the previous touch tap, compared with the next tap to emulate a
    /// double tap.
    /// </summary>
    private int _lastTouchTapEventTime = Int32.MinValue;
    /// <summary>
    /// Negative means the system double-click time has not been read yet; see `DoubleClickTime`.
    /// </summary>
    private int _doubleClickTime = -1;
    /// <summary>
    /// True from an accepted mouse down until the matching button up or loss of capture; while set,
    /// touch manipulations are ignored.
    /// </summary>
    private bool _isActiveMouseButtonDown;
    private bool _isActiveManipulation;
    private Point _originPosition;
    private Point _lastMousePosition;
    private DateTime _leftMouseButtonDownTime = DateTime.MinValue;
    /// <summary>
    /// True while a left press still counts as a click; cleared by movement beyond the fuzzy
    /// threshold, by touch deltas, and at release.
    /// </summary>
    private bool _isTapInProgress;
    private MouseButton _mouseButton;
    /// <summary>
    /// Cancels the running simulated flick loop; null when no flick is running.
    /// </summary>
    private System.Threading.CancellationTokenSource _flickLoopCancellation;

    public DesktopDeviceInteractionHandler(T element) :
        base(element)
    {
    }

    /// <summary>
    /// Detaches every handler from the previous element before attaching to the new one, so
    /// switching elements never leaves duplicate subscriptions; passing null only detaches.
    /// </summary>
    public void UpdateEventElement(FrameworkElement element)
    {
      if (_eventElement != null)
      {
        _eventElement.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick));
        _eventElement.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick));
        _eventElement.MouseDown -= MouseDown;
        _eventElement.MouseUp -= MouseUp;
        _eventElement.MouseMove -= MouseMove;
        _eventElement.MouseLeave -= MouseLeave;
        _eventElement.MouseWheel -= MouseWheel;
        _eventElement.LostMouseCapture -= LostMouseCapture;
        _eventElement.ManipulationStarted -= ManipulationStarted;
        _eventElement.ManipulationDelta -= ManipulationDelta;
        _eventElement.ManipulationCompleted -= ManipulationCompleted;
        _eventElement.PreviewKeyDown -= KeyDown;
        _eventElement.PreviewKeyUp -= KeyUp;
        _eventElement.StylusSystemGesture -= StylusSystemGesture;
        _eventElement.StylusOutOfRange -= StylusOutOfRange;
        _eventElement.ManipulationInertiaStarting -= ManipulationInertiaStarting;
        _eventElement.ManipulationStarting -= ManipulationStarting;
        _eventElement = null;
      }

      if (element != null)
      {
        // Registered with handledEventsToo set, so the second click of a double click is seen even
        // when another handler already marked the button-down event handled.
        element.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick), true);
        element.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(HandleDoubleClick), true);
        element.MouseDown += MouseDown;
        element.MouseUp += MouseUp;
        element.MouseMove += MouseMove;
        element.MouseLeave += MouseLeave;
        element.MouseWheel += MouseWheel;
        element.LostMouseCapture += LostMouseCapture;
        element.ManipulationStarted += ManipulationStarted;
        element.ManipulationDelta += ManipulationDelta;
        element.ManipulationCompleted += ManipulationCompleted;
        element.PreviewKeyDown += KeyDown;
        element.PreviewKeyUp += KeyUp;
        element.StylusSystemGesture += StylusSystemGesture;
        element.StylusOutOfRange += StylusOutOfRange;
        element.ManipulationInertiaStarting += ManipulationInertiaStarting;
        element.ManipulationStarting += ManipulationStarting;
        // Focusable is required for the preview key handlers to receive input; local navigation
        // keeps Ctrl+Tab and arrow-key focus movement scoped within the element.
        element.Focusable = true;
        KeyboardNavigation.SetControlTabNavigation(element, KeyboardNavigationMode.Local);
        KeyboardNavigation.SetDirectionalNavigation(element, KeyboardNavigationMode.Local);
        _eventElement = element;
      }
    }

    private void ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
    {
      // Sets the deceleration used while WPF generates inertial deltas after a touch release;
      // those deltas reach `ManipulationDelta` with IsInertial set.
      e.TranslationBehavior.DesiredDeceleration = 0.00384;
    }

    private void ManipulationStarting(object sender, ManipulationStartingEventArgs e)
    {
      // Marks the event handled so it does not route further to ancestor elements.
      e.Handled = true;
    }

    public override bool IsKeyPressed(string keyName)
    {
      // The add and subtract names each match both the main-keyboard key and the numeric keypad
      // key.
      if (keyName == UserInteractionHandler<T>.AddKeyName)
      {
        return Keyboard.IsKeyDown(Key.OemPlus) || Keyboard.IsKeyDown(Key.Add);
      }
      if (keyName == UserInteractionHandler<T>.SubtractKeyName)
      {
        return Keyboard.IsKeyDown(Key.OemMinus) || Keyboard.IsKeyDown(Key.Subtract);
      }
      Key key;
      // Try to parse as a key name (https://msdn.microsoft.com/en-us/library/system.windows.input.key(v=vs.110).aspx)
      return Enum.TryParse(keyName, out key) && Keyboard.IsKeyDown(key);
    }

    public override bool IsModifierKeyPressed(string modifierKeyName)
    {
      // Enum.TryParse also accepts comma-separated flags, so "Control, Shift" returns true when
      // either modifier is held; "None" parses to zero and always yields false.
      ModifierKeys modifierKey;
      // Try to parse as a modifier key name (https://msdn.microsoft.com/en-us/library/System.Windows.Input.ModifierKeys(v=vs.110).aspx)
      return Enum.TryParse(modifierKeyName, out modifierKey) && (Keyboard.Modifiers & modifierKey) > 0;
    }

    public override bool SimulatesFlick
    {
      get { return true; }
    }

    private void ManipulationStarted(object sender, ManipulationStartedEventArgs e)
    {
      CancelFlick();  // Cancel any ongoing flick in progress.

      // A touch that WPF promotes while a mouse press is active is ignored, so it never emits
      // deltas or completion.
      if (!_isActiveMouseButtonDown)
      {
        _isActiveManipulation = true;
        
        _eventElement?.Focus();
        e.Handled = OnPointerDown();
      }
    }

    private void ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
    {
      CancelFlick();

      // Any touch movement cancels a pending mouse click tap.
      _isTapInProgress = false;

      // Inertial and ordinary deltas are forwarded only for manipulations accepted in
      // `ManipulationStarted`.
      if (!_isActiveManipulation)
        return;

      var devicePoint = new DeviceIndependentPointingDevice(e.Device, null);
      devicePoint.PointerCount = e.Manipulators.Count();

      // NOTE: Calculating manipulation origin in the root visual space
      // and converting back to the local manipulation element
      //
      Point manipulationOriginRoot = ((UIElement)e.ManipulationContainer).TransformToVisual(Element).Transform(e.ManipulationOrigin);

      // The first argument is where the gesture started (current origin minus accumulated
      // translation); scale is the mean of both axes, e.g. X 1.2 and Y 1.0 give 1.1.
      OnManipulationDelta(manipulationOriginRoot - e.CumulativeManipulation.Translation,   // Impractical to have independent centers of translation/scale/rotation
        manipulationOriginRoot,
        e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y,
        (e.DeltaManipulation.Scale.X + e.DeltaManipulation.Scale.Y) * 0.5,
        e.DeltaManipulation.Rotation,
        e.IsInertial, devicePoint);
    }

    private void ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
    {
      if (_isActiveManipulation)
      {
        // Uses the first manipulator's position relative to the manipulation container, falling
        // back to the manipulation origin when there are no manipulators.
        Point position = e.Manipulators?.FirstOrDefault()?.GetPosition(e.ManipulationContainer) ?? e.ManipulationOrigin;

        OnInteractionCompleted(position, new DeviceIndependentPointingDevice(e.Device, null));
      }

      // Cleared unconditionally so a stale flag cannot block a later mouse press.
      _isActiveManipulation = false;
    }

    private void StylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
    {
      CancelFlick();

      bool handled = false;

      if (e.SystemGesture == SystemGesture.TwoFingerTap)
      {
        handled = this.OnTwoFingerTap(e.GetPosition(this.Element));
      }
      else if (e.SystemGesture == SystemGesture.Tap)
      {
        Point tapPosition = e.GetPosition(this.Element);
        int timestamp = e.Timestamp;

        // Calculate parameters for emulating double-tap
        int timeElapsed = timestamp - _lastTouchTapEventTime;
        // Squared distance avoids a square root; it is compared with 10 * 10, e.g. taps 5 and 5
        // units apart give 50, which is within range.
        double dist = Math.Pow(tapPosition.X - _lastTouchTapPosition.X, 2) + Math.Pow(tapPosition.Y - _lastTouchTapPosition.Y, 2);

        // Perform tap or double tap
        _lastTouchTapEventTime = timestamp;
        _lastTouchTapPosition = tapPosition;

        // Both conditions must hold: within the system double-click time and under 10 units apart;
        // otherwise it is a single tap.
        if (timeElapsed < DoubleClickTime && dist < 10 * 10)
        {
          handled = this.OnDoubleTapped(tapPosition, new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
        }
        else
        {
          handled = this.OnTapped(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
        }
        _isTapInProgress = false;
      }
      else if (e.SystemGesture == SystemGesture.HoldEnter)
      {
        handled = this.OnHoldBegin(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
      }
      else if (e.SystemGesture == SystemGesture.HoldLeave)
      {
        handled = this.OnHoldEnd(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
      }
      // Focus is taken only when the base handler consumed the gesture.
      if (handled)
      {
        e.Handled = handled;
        _eventElement?.Focus();
      }
    }

    /// <summary>
    /// Reads the system double-click time once on first use and caches it for later taps.
    /// </summary>
    private int DoubleClickTime
    {
      get
      {
        if (_doubleClickTime < 0)
          _doubleClickTime = User32Interop.GetDoubleClickTime();
        return _doubleClickTime;
      }
    }

    private void KeyUp(object sender, KeyEventArgs e)
    {
      // OemPlus and OemMinus are mapped to the shared add and subtract names; every other key is
      // passed by its enum name.
      if (e.Key == Key.OemPlus) // And its English (US) keboard equivalent, see https://msdn.microsoft.com/en-us/library/system.windows.input.key(v=vs.110).aspx
        e.Handled = this.OnKeyUp(UserInteractionHandler<T>.AddKeyName);
      else if (e.Key == Key.OemMinus) // See above
        e.Handled = this.OnKeyUp(UserInteractionHandler<T>.SubtractKeyName);
      else
        e.Handled = this.OnKeyUp(e.Key.ToString());
    }

    private void KeyDown(object sender, KeyEventArgs e)
    {
      // Any key press stops a running flick before the key is handled.
      CancelFlick();
      if (e.Key == Key.OemPlus) // And its English (US) keboard equivalent, see https://msdn.microsoft.com/en-us/library/system.windows.input.key(v=vs.110).aspx
        e.Handled = this.OnKeyDown(UserInteractionHandler<T>.AddKeyName, e.IsRepeat);
      else if (e.Key == Key.OemMinus) // See above
        e.Handled = this.OnKeyDown(UserInteractionHandler<T>.SubtractKeyName, e.IsRepeat);
      else
        e.Handled = this.OnKeyDown(e.Key.ToString(), e.IsRepeat);
    }

    private static DeviceIndependentPointingDevice.Button ToButton(MouseButton mouseButton)
    {
      // Buttons other than left, middle and right (the X buttons) map to None.
      if (mouseButton == MouseButton.Left) return DeviceIndependentPointingDevice.Button.Left;
      if (mouseButton == MouseButton.Middle) return DeviceIndependentPointingDevice.Button.Middle;
      if (mouseButton == MouseButton.Right) return DeviceIndependentPointingDevice.Button.Right;
      return DeviceIndependentPointingDevice.Button.None;
    }

    private void MouseDown(object sender, MouseButtonEventArgs e)
    {
      _flickHandler.Reset();
      CancelFlick();

      // The base handler sees every press first; if it handles the press, no tracking or capture
      // starts.
      e.Handled = OnPointerDown();

      // A second button pressed during an active press, or a press during a touch manipulation, is
      // ignored.
      if (e.Handled || _isActiveMouseButtonDown || _isActiveManipulation)
        return;

      _eventElement?.Focus();

      _mouseButton = e.ChangedButton;
      _originPosition = e.GetPosition(this.Element);
      _lastMousePosition = _originPosition;


      _isActiveMouseButtonDown = true;
      // Only the left button starts a click-tap candidate and its timer.
      if (_mouseButton == MouseButton.Left)
      {
        _leftMouseButtonDownTime = DateTime.Now;
        _isTapInProgress = true;
      }

      // Capture keeps MouseMove and MouseUp arriving when the pointer leaves the element during a
      // drag.
      _eventElement?.CaptureMouse();
    }
    private void MouseMove(object sender, MouseEventArgs e)
    {
      if (_isActiveMouseButtonDown)
      {
        var newPosition = e.GetPosition(this.Element);
        // Once the drag leaves the tap dead zone it stays a drag for the rest of this press.
        if (IsBeyondFuzzyTapThreshold(_originPosition.X - newPosition.X, _originPosition.Y - newPosition.Y, DateTime.Now - _leftMouseButtonDownTime))
          _isTapInProgress = false;

        if (!_isTapInProgress)
        {
          var devicePoint = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
          double deltaX = (newPosition.X - _lastMousePosition.X);
          // In right-to-left layout horizontal movement is mirrored, and the mirrored value is
          // also what the flick handler records, so a flick continues in the same direction.
          if (this.Element.FlowDirection == FlowDirection.RightToLeft)
          {
            deltaX = -deltaX;
          }
          _flickHandler.Enqueue(e.Timestamp, deltaX, newPosition.Y - _lastMousePosition.Y);
          devicePoint.PointingDeviceButton = ToButton(_mouseButton);
          e.Handled = this.OnManipulationDelta(_originPosition, newPosition, deltaX, (newPosition.Y - _lastMousePosition.Y), 1.0, 0.0, false, devicePoint);
          _lastMousePosition = newPosition;
        }
      }
      else if (e.LeftButton == MouseButtonState.Released && e.MiddleButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
      {
        this.OnMouseMove(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
      }
    }

    private void MouseLeave(object sender, MouseEventArgs e)
    {
      this.OnMouseLeave(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
    }
    private void StylusOutOfRange(object sender, StylusEventArgs e)
    {
      this.OnMouseLeave(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
    }

    /// <summary>
    /// Compares squared distances. Inside 9 (3 units) it is always a tap; beyond that the allowed
    /// radius shrinks as time grows. Example: the Milliseconds component 100 gives 500 / 100 * 9 =
    /// 45, clamped to the range 9–900, so a squared distance of 50 exceeds it. With integer
    /// division, values above 500 give 0 and are clamped to 9.
    /// </summary>
    private static bool IsBeyondFuzzyTapThreshold(double dx, double dy, TimeSpan time)
    {
      double distanceSquared = Math.Pow(dx, 2) + Math.Pow(dy, 2);
      const int MinRadiusDeadZone = 3 * 3;
      const int MaxRadiusDeadZone = 30 * 30;
      int maxRadiusTapThreshold = MinRadiusDeadZone;
      if (time.Milliseconds != 0 && distanceSquared > MinRadiusDeadZone)
      {
        const int milisecTreshold = 500;
        maxRadiusTapThreshold = milisecTreshold / time.Milliseconds * MinRadiusDeadZone;
        maxRadiusTapThreshold = Math.Min(Math.Max(maxRadiusTapThreshold, MinRadiusDeadZone), MaxRadiusDeadZone);
      }

      return distanceSquared > maxRadiusTapThreshold;
    }


    private void MouseUp(object sender, MouseButtonEventArgs e)
    {
      CancelFlick();

      // Computed before the early return; a tap needs the press still to be a tap candidate and
      // released within 500 ms.
      bool isTap = _isTapInProgress && (DateTime.Now - _leftMouseButtonDownTime).TotalMilliseconds < 500;

      // Only the button that started the press ends it; releases of other buttons are ignored.
      if (!_isActiveMouseButtonDown || _mouseButton != e.ChangedButton)
      {
        return;
      }

      _isActiveMouseButtonDown = false;
      _isTapInProgress = false;
      _eventElement?.ReleaseMouseCapture();
      var devicePoint = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
      devicePoint.PointingDeviceButton = ToButton(_mouseButton);

      if (isTap)
      {
        // A tap reports the press position, not the release position, then completes the
        // interaction.
        this.OnTapped(_originPosition, devicePoint);
        this.OnInteractionCompleted(e.GetPosition(this.Element), devicePoint);
      }
      else
      {
        if (_mouseButton == MouseButton.Left)
        {

          // Only samples no older than this many milliseconds contribute to the release speed: 100
          // for mouse, 250 for stylus.
          var maxGestureAge = e.StylusDevice == null ? 100 : 250; // W8 Bug: WPF does not provide a last manipulation update event for a mouse event.
          // W8 Bug: WPF does always provide an a stylus up event at the end. Instead the last stylus move event is identical to the stylus up event. This results in flick speed 0. Therefore, we relax the duration to calculate an average flick speed
          Point flickSpeed = _flickHandler.GetFlickSpeed(e.Timestamp, maxGestureAge);
          // Speed is in units per timestamp millisecond; a flick starts only above 0.5 on either
          // axis, otherwise the drag simply completes.
          if (Math.Abs(flickSpeed.X) > 0.5 || Math.Abs(flickSpeed.Y) > 0.5)
          {
            SimulateFlick(e, flickSpeed);
          }
          else
          {
            OnInteractionCompleted(e.GetPosition(Element), devicePoint);
          }
        }
        else
        {
          OnInteractionCompleted(e.GetPosition(Element), devicePoint);
        }
      }
    }

    /// <summary>
    /// Runs on the UI thread as a fire-and-forget loop. Each frame sends a decaying delta until
    /// cancelled, until both components fall to 0.5 or below, or until `OnManipulationDelta`
    /// returns false. Example: speed 1.0 gives dx 20, and 20 × 0.95^n drops to 0.5 after 72 frames,
    /// about 1.2 s at 16 ms each.
    /// </summary>
    private async void SimulateFlick(MouseButtonEventArgs e, Point flickSpeed)
    {
      // The loop keeps its own token, so `CancelFlick` can null the field without affecting a
      // cancellation already requested.
      _flickLoopCancellation = new System.Threading.CancellationTokenSource();

      var flickLoopCancellationToken = _flickLoopCancellation.Token;

      const double flickInitialSpeedFactor = 20.0;
      // Fixed exponential decrease: speed_factor = decrease_factor ^ frame_count
      // Start flick as fast as the flick was performed, slow down each frame until the speed is negligible
      const double flickDecreaseFactor = 0.95;
      double dx = flickSpeed.X * flickInitialSpeedFactor;
      double dy = flickSpeed.Y * flickInitialSpeedFactor;
      var devicePoint = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
      var mousePoint = e.GetPosition(this.Element);
      var position = mousePoint;
      // `OnManipulationDelta` runs as part of the condition, so the first delta is sent at the
      // release point before the position moves.
      while (!flickLoopCancellationToken.IsCancellationRequested && (Math.Abs(dx) > 0.5 || Math.Abs(dy) > 0.5) &&
        OnManipulationDelta(mousePoint, position, dx, dy, 1.0, 0.0, true, devicePoint))
      {
        position = new Point(position.X + dx, position.Y + dy);
        dx *= flickDecreaseFactor;
        dy *= flickDecreaseFactor;
        await Task.Delay(16); // ~60 fps
      }

      // Reached on every exit, including cancellation, so each flick ends with exactly one
      // completion.
      OnInteractionCompleted(position, devicePoint);
    }

    public override void CancelFlick()
    {
      base.CancelFlick();

      // Cancels the loop and drops the source so a later flick creates a fresh one.
      if (_flickLoopCancellation != null)
      {
        _flickLoopCancellation.Cancel();
        _flickLoopCancellation = null;
      }
    }

    private void LostMouseCapture(object sender, MouseEventArgs e)
    {
      // Resets press state whenever capture is lost, including capture taken by another element,
      // so a missing MouseUp cannot leave the press active.
      _isActiveMouseButtonDown = false;
      _isTapInProgress = false;
      _eventElement?.ReleaseMouseCapture();
      if (_isActiveManipulation)
        this.OnInteractionCompleted(e.GetPosition(this.Element), new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
    }
    private void MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      CancelFlick();

      _isTapInProgress = false;

      var devicePoint = new DeviceIndependentPointingDevice(e.Device, e.StylusDevice);
      // Uses the button recorded at the last accepted press rather than the event's changed
      // button.
      devicePoint.PointingDeviceButton = ToButton(_mouseButton);
      e.Handled = this.OnDoubleTapped(e.GetPosition(this.Element), devicePoint);
    }
    private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Only the second click of a sequence is forwarded, as a fresh argument object so its
      // handled flag is tracked separately.
      if (e.ClickCount == 2 && sender is UIElement)
      {
        var newMouseButtonArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice);
        newMouseButtonArgs.RoutedEvent = e.RoutedEvent;
        newMouseButtonArgs.Source = e.Source;
        MouseDoubleClick(sender, newMouseButtonArgs);
        // Handled is copied back only when set, so an event already handled elsewhere is never
        // cleared.
        if (newMouseButtonArgs.Handled)
        {
          e.Handled = true;
        }
      }
    }

    private void MouseWheel(object sender, MouseWheelEventArgs e)
    {
      CancelFlick();

      // The delta is expressed in wheel lines, e.g. one notch of 120 gives 1.0 and -240 gives
      // -2.0.
      e.Handled = this.OnPointerWheel(e.GetPosition(this.Element), (double)e.Delta / Mouse.MouseWheelDeltaForOneLine, new DeviceIndependentPointingDevice(e.Device, e.StylusDevice));
      _eventElement?.Focus();
    }
  }

  /// <summary>
  /// Keeps the ten most recent drag deltas with their timestamps and derives a release speed from
  /// them; `MouseDown` resets it for each press.
  /// </summary>
  internal sealed class FlickCalculationHandler
  {
    private struct ManipulationState
    {
      public int Timestamp;
      public double DeltaTranslationX;
      public double DeltaTranslationY;
    };

    private Queue<ManipulationState> _events = new Queue<ManipulationState>(10);

    public FlickCalculationHandler()
    {
    }

    public void Reset()
    {
      _events.Clear();
    }

    public void Enqueue(int timestamp, double deltaX, double deltaY)
    {
      var manipulationState = new ManipulationState() { Timestamp = timestamp, DeltaTranslationX = deltaX, DeltaTranslationY = deltaY };
      // Bounded to ten samples; the oldest is dropped before adding a new one.
      if (_events.Count == 10)
      {
        _events.Dequeue();
      }
      _events.Enqueue(manipulationState);
    }

    /// <summary>
    /// Returns zero when there are fewer than two samples or when the oldest sample is older than
    /// maxGestureAge relative to currentTime. The first sample supplies only a timestamp; samples
    /// with the same timestamp as the previous one are skipped.
    /// </summary>
    public Point GetFlickSpeed(int currentTime, int maxGestureAge)
    {
      var states = _events.ToArray();

      if (states.Length <= 1)
        return s_DefaultPoint;

      if (currentTime - states[0].Timestamp > maxGestureAge)
        return s_DefaultPoint;

      int sampleCount = 0;
      double vx = 0;
      double vy = 0;
      double weightSum = 0.0;
      int lastTimestamp = 0;
      foreach (var evt in states)
      {
        var deltaX = evt.DeltaTranslationX;
        var deltaY = evt.DeltaTranslationY;
        if (sampleCount > 0)
        {
          var diffTime = evt.Timestamp - lastTimestamp;
          if (diffTime == 0)
            continue;
          // Each sample's speed (delta / time gap) is weighted by its index, so later samples
          // count more. Example: samples at 0, 10, 20 ms with dx 0, 5, 10 give 1·5/10 + 2·10/10 =
          // 2.5.
          weightSum = (double)sampleCount / diffTime;
          vx += weightSum * deltaX;
          vy += weightSum * deltaY;
        }
        lastTimestamp = evt.Timestamp;
        ++sampleCount;
      }
      if (sampleCount <= 1)
        return s_DefaultPoint;
      // Divides by the sum of weights 1..n-1, which is n(n-1)/2; in the example n = 3, so 2.5 ×
      // 2/6 ≈ 0.83 units per ms.
      weightSum = 2.0 / (sampleCount * (sampleCount - 1.0));
      vx *= weightSum;
      vy *= weightSum;
      return new Point(vx, vy);
    }

    private static readonly Point s_DefaultPoint = new Point(0, 0);
  }

  /// <summary>
  /// Result object passed to validation and arrangement in the view overlay.
  /// See the <see cref="ViewOverlayViewManager">LocationViewManager</see> class.
  /// </summary>
  public class ViewOverlayArrangeParameters
  {
    /// <summary>
    /// Constructor for ViewOverlayArrangeParameters.
    /// </summary>
    /// <param name="extent">The ViewpointAware expanded extent for the view.</param>
    /// <param name="size">Size of the <see cref="System.Windows.Controls.Canvas">Canvas</see> used to arrange
    /// the child elements of the overlay.</param>
    /// <param name="anchor">The Screen position on the <see cref="System.Windows.Controls.Canvas">Canvas</see> for the
    ///  passed in map extent.</param>
    /// <param name="scale"><see cref="ViewOverlayBase.MapScale">MapScale</see> for the passed in extent.</param>
    /// <param name="visibility">Visibility of the <see cref="System.Windows.Controls.Canvas">Canvas</see> (currently not used.)</param>
    internal ViewOverlayArrangeParameters(Viewpoint extent, Size size, Point anchor, double scale, LocationVisibility visibility)
    {
      // All properties have private setters and are assigned only here, so an instance cannot be
      // changed after construction.
      this.Viewpoint = extent;
      this.ViewportSize = size;
      this.OverlayAnchor = anchor;
      this.Visibility = visibility;
      this.Scale = scale;
    }

    /// <summary>
    /// Gets the thread-safe camera / viewpoint representing the view at the start of the arrange.
    /// </summary>
    public Viewpoint Viewpoint { get; private set; }

    /// <summary>
    /// Gets the size of the canvas.
    /// </summary>
    public Size ViewportSize { get; private set; }

    /// <summary>
    /// Gets the screen position on the canvas for the viewpoint location.
    /// </summary>
    public Point OverlayAnchor { get; private set; }

    /// <summary>
    /// Gets the current scale.
    /// </summary>
    public double Scale { get; private set; }

    /// <summary>
    /// Gets the visibility of the canvas (currently not used.)
    /// </summary>
    public LocationVisibility Visibility { get; private set; }
  }
}
