/*
 * Checks the flick speed FlickCalculationHandler reports from its queued samples, given a query
 * time and a maximum gesture age.
 */
using Esri.ArcGISRuntime.UI;
using Xunit;

namespace Esri.ArcGISRuntime.Tests
{
    public class FlickCalculationHandlerTests
    {
        [Fact]
        public void NoFlickFromASingleSample()
        {
            var handler = new FlickCalculationHandler();
            handler.Enqueue(0, 50, 50);

            // A lone sample gives no movement over time to measure, so the speed is zero.
            Assert.Equal(0, handler.GetFlickSpeed(10, 100).X);
        }

        [Fact]
        public void NoFlickFromAGestureOlderThanMaxGestureAge()
        {
            var handler = new FlickCalculationHandler();
            handler.Enqueue(0, 5, 5);
            handler.Enqueue(10, 5, 5);

            // The query at 101 is more than the maximum age of 100 after the first sample at 0.
            Assert.Equal(0, handler.GetFlickSpeed(101, 100).X);
        }

        [Fact]
        public void ASteadyDragFlicksAtItsSpeed()
        {
            var handler = new FlickCalculationHandler();
            for (int time = 0; time <= 30; time += 10)
            {
                handler.Enqueue(time, 5, -2);
            }

            // Four samples 10 apart, each moving 5 and -2, give 5 / 10 = 0.5 and -2 / 10 = -0.2 a
            // time unit.
            var speed = handler.GetFlickSpeed(40, 100);

            Assert.Equal(0.5, speed.X, 9);
            Assert.Equal(-0.2, speed.Y, 9);
        }
    }
}
