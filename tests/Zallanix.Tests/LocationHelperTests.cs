using System;
using Xunit;
using Zallanix.Helpers;

namespace Zallanix.Tests
{
    public class LocationHelperTests
    {
        [Fact]
        public void ScatteredLocationStaysWithinTheRadius()
        {
            // 500 m at 60 degrees north, where a degree of longitude is half as long as at the equator.
            for (int i = 0; i < 200; i++)
            {
                Tuple<double, double> location = LocationHelper.GetScatteredLocation(10.0, 60.0, 500);
                double north = (location.Item1 - 60.0) * 111000;
                double east = (location.Item2 - 10.0) * 111000 * Math.Cos(Math.PI / 180 * 60.0);
                Assert.True(Math.Sqrt(north * north + east * east) <= 500.5);
            }
        }
    }
}
