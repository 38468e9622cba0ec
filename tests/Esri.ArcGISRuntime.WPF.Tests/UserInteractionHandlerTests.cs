/*
 * Drives a UserInteractionHandler through its key methods from the test thread and checks what
 * reaches the element's OnGeoViewKeyDown. RecordingElement logs each report with its repeat flag,
 * durations and thread, and tells the handler whether to start tracking; TestHandler lets a test
 * say which key counts as pressed. Once tracking starts, further reports arrive from other
 * threads, so the log is locked and tests wait on it with WaitForKeyReports and
 * ReportCountAfterTrackingEnds. xUnit builds a new instance for each test, so the handler and its
 * log begin empty every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Esri.ArcGISRuntime.UI;
using Xunit;

namespace Esri.ArcGISRuntime.Tests
{
    public class UserInteractionHandlerTests
    {
        /// <summary>
        /// One call to OnGeoViewKeyDown as the element saw it, with the managed id of the thread
        /// that made it.
        /// </summary>
        private sealed class KeyReport
        {
            internal bool IsRepeat;
            internal TimeSpan TotalDuration;
            internal TimeSpan TimeSinceLastRepeat;
            internal int ThreadId;
        }

        // Records the key reports; answers startTracking as told, and handles no other input.
        private sealed class RecordingElement : IGeoViewInteraction
        {
            /// <summary>
            /// Written from the handler's tracking threads and read from the test thread, so every
            /// access takes a lock on the list.
            /// </summary>
            private readonly List<KeyReport> _keyReports = new List<KeyReport>();

            internal bool StartTracking;

            internal KeyReport[] KeyReports
            {
                // Returns a copy, so a test can enumerate it while more reports are added.
                get { lock (_keyReports) return _keyReports.ToArray(); }
            }

            public bool OnGeoViewKeyDown(string keyName, bool isRepeat, TimeSpan totalDuration, TimeSpan timeSinceLastRepeat, out bool startTracking)
            {
                lock (_keyReports)
                {
                    _keyReports.Add(new KeyReport { IsRepeat = isRepeat, TotalDuration = totalDuration, TimeSinceLastRepeat = timeSinceLastRepeat, ThreadId = Thread.CurrentThread.ManagedThreadId });
                }
                // The tests set StartTracking to true to have the handler go on reporting the key
                // by itself.
                startTracking = StartTracking;
                return false;
            }

            public bool OnGeoViewKeyUp(string keyName) => false;
            public bool OnGeoViewHoldEnded(Point screenLocation, DeviceIndependentPointingDevice device) => false;
            public bool OnGeoViewPointerWheel(Point screenLocation, double rollAmount, DeviceIndependentPointingDevice device) => false;
            public bool OnGeoViewManipulationDelta(Point origin, Point screenLocation, double translateX, double translateY, double scale, double rotation, bool isFlick, DeviceIndependentPointingDevice device) => false;
            public void OnGeoViewManipulationComplete(Point screenLocation, DeviceIndependentPointingDevice device) { }
            public void OnGeoViewMouseMove(Point screenLocation, DeviceIndependentPointingDevice device) { }
            public void OnGeoViewMouseLeave(Point screenLocation, DeviceIndependentPointingDevice device) { }
            public bool OnGeoViewTapped(Point screenLocation, DeviceIndependentPointingDevice device) => false;
            public bool OnGeoViewDoubleTapped(Point screenLocation, DeviceIndependentPointingDevice device) => false;
            public bool OnGeoViewTwoFingerTap(Point screenLocation) => false;
            public bool OnGeoViewDoubleTapSlideStart(Point screenLocation) => false;
            public bool OnGeoViewDoubleTapSlideDrag(Point screenLocation, double translateX, double translateY) => false;
            public bool OnGeoViewDoubleTapSlideEnd(Point screenLocation, double translateX, double translateY) => false;
            public bool OnGeoViewPointerDown() => false;
            public bool OnGeoViewHolding(Point screenLocation, DeviceIndependentPointingDevice device) => false;
        }

        private sealed class TestHandler : UserInteractionHandler<RecordingElement>
        {
            internal TestHandler() : base(new RecordingElement())
            {
            }

            /// <summary>
            /// Volatile because tracking threads read it through IsKeyPressed while the test thread
            /// changes it.
            /// </summary>
            internal volatile string PressedKey;

            public override bool IsKeyPressed(string keyName) => keyName == PressedKey;

            public override bool IsModifierKeyPressed(string modifierKeyName) => false;

            public override bool SimulatesFlick => false;
        }

        private readonly TestHandler _handler = new TestHandler();
        /// <summary>
        /// Id of the thread that builds this test instance; the tracked-repeat test expects exactly
        /// one report made on it.
        /// </summary>
        private readonly int _testThreadId = Thread.CurrentThread.ManagedThreadId;

        public UserInteractionHandlerTests()
        {
            // The key tracking goes on in the thread pool, not on a context that waits for this test's thread.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        private void WaitForKeyReports(int count)
        {
            // Spins for up to 5000 ms until at least count reports exist, and fails the test if
            // they never come.
            Assert.True(SpinWait.SpinUntil(() => _handler.Element.KeyReports.Length >= count, 5000));
        }

        private int ReportCountAfterTrackingEnds()
        {
            // Gives tracking 50 ms to see the key is no longer held, then requires the count to
            // stay the same for 100 ms more.
            Thread.Sleep(50);
            int count = _handler.Element.KeyReports.Length;
            Thread.Sleep(100);
            Assert.Equal(count, _handler.Element.KeyReports.Length);
            return count;
        }

        [Fact]
        public void KeyDownTellsHowLongTheKeyIsHeldAndSinceItsLastReport()
        {
            // StartTracking stays false here, so every report comes straight from these calls on
            // this thread.
            _handler.OnKeyDown("A", false);
            Thread.Sleep(30);
            _handler.OnKeyDown("A", true);
            Thread.Sleep(20);
            _handler.OnKeyDown("A", true);
            _handler.OnKeyUp("A");
            _handler.OnKeyDown("A", false);

            var reports = _handler.Element.KeyReports;
            // A first press reports equal total and since-last durations; each repeat's since-last
            // time covers at least the sleep before it, and its total is the previous total plus
            // that gap, so report 2's total is report 1's total plus at least 20 ms.
            Assert.Equal(new[] { false, true, true, false }, reports.Select(r => r.IsRepeat));
            Assert.Equal(reports[0].TotalDuration, reports[0].TimeSinceLastRepeat);
            Assert.True(reports[1].TimeSinceLastRepeat >= TimeSpan.FromMilliseconds(30));
            Assert.True(reports[2].TimeSinceLastRepeat >= TimeSpan.FromMilliseconds(20));
            Assert.Equal(reports[1].TotalDuration + reports[2].TimeSinceLastRepeat, reports[2].TotalDuration);
            // The key-up starts a new hold, so the fourth press reports less time held than the 30
            // ms or more of report 1.
            Assert.True(reports[3].TotalDuration < reports[1].TotalDuration);
        }

        [Fact]
        public void ATrackedKeyRepeatsUntilKeyUpAndItsOwnRepeatsAreIgnored()
        {
            _handler.Element.StartTracking = true;
            _handler.PressedKey = "Up";

            _handler.OnKeyDown("Up", false);
            WaitForKeyReports(3);
            // While tracking runs, a repeat of the same key from the caller is answered true and
            // not passed on, so only the first report comes from the test thread and the rest are
            // the handler's own repeats.
            Assert.True(_handler.OnKeyDown("Up", true));
            _handler.OnKeyUp("Up");

            ReportCountAfterTrackingEnds();
            var reports = _handler.Element.KeyReports;
            Assert.All(reports.Skip(1), r => Assert.True(r.IsRepeat));
            Assert.Single(reports, r => r.ThreadId == _testThreadId);
        }

        [Fact]
        public void TrackingStopsWhenTheKeyIsNoLongerPressed()
        {
            _handler.Element.StartTracking = true;
            _handler.PressedKey = "Up";

            _handler.OnKeyDown("Up", false);
            WaitForKeyReports(2);
            // Clearing the pressed key without any key-up must still end tracking.
            _handler.PressedKey = null;

            int count = ReportCountAfterTrackingEnds();
            // Once tracking has ended, a repeat from the caller reaches the element again, adding
            // exactly one report before the call returns.
            _handler.OnKeyDown("Up", true);
            Assert.Equal(count + 1, _handler.Element.KeyReports.Length);
        }
    }
}
