/*
 * Checks where IsNearlyMaxValue switches to true: 1 January 9999 counts, the last second of 9998
 * does not, and a null nullable value gives false.
 */
using System;
using VelneLio.CommonRuntime.Helper;
using Xunit;

namespace VelneLio.Tests.CommonRuntime;

public class DateTimeHelperTests
{
    [Fact]
    public void IsNearlyMaxValue_TrueFromTheLastYearOn()
    {
        Assert.True(new DateTime(9999, 1, 1).IsNearlyMaxValue());
        Assert.False(new DateTime(9998, 12, 31, 23, 59, 59).IsNearlyMaxValue());
        Assert.True(((DateTime?)DateTime.MaxValue).IsNearlyMaxValue());
        Assert.False(((DateTime?)null).IsNearlyMaxValue());
    }
}
