/*
 * Checks that DegToRad(180) equals pi to twelve places; parallel test runs are off for the whole
 * assembly.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace drariZa.Tests
{
    public class MathTests
    {
        [Fact]
        public void DegToRadConvertsDegreesToRadians()
        {
            Assert.Equal(Math.PI, Functions.DegToRad(180), 12);
        }
    }
}
