/*
 * Pins the text FormatCompactSummary builds from a connection snapshot: the rounded round-trip
 * milliseconds, a middle dot, then the receive rate converted from bytes to bits and scaled in
 * steps of 1000. A disconnected snapshot gives an empty string.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

public class PririliaLinkConnectionStatisticsTests
{
    [Fact]
    public void CompactSummaryShowsRoundTripThenReceiveRateInDecimalBits()
    {
        var snapshot = new PririliaLinkConnectionSnapshot { Connected = true, RoundTripMilliseconds = 41.6, ReceiveBytesPerSecond = 250_000 };

        // 41.6 ms rounds to 42. 250,000 B/s × 8 = 2,000,000 bps, which shows as 2.00 Mbps.
        Assert.Equal("42 ms · 2.00 Mbps", PririliaLinkConnectionStatistics.FormatCompactSummary(snapshot));
    }

    [Fact]
    public void CompactSummaryIsEmptyWhileDisconnected()
    {
        var snapshot = new PririliaLinkConnectionSnapshot { Connected = false, RoundTripMilliseconds = 10, ReceiveBytesPerSecond = 1_000 };

        // The text is empty even though both measurements are set.
        Assert.Equal("", PririliaLinkConnectionStatistics.FormatCompactSummary(snapshot));
    }

    [Theory]
    [InlineData(double.NaN)]
    [InlineData(-1.0)]
    public void UnmeasuredRoundTripLeavesTheReceiveRateAlone(double roundTrip)
    {
        var snapshot = new PririliaLinkConnectionSnapshot { Connected = true, RoundTripMilliseconds = roundTrip, ReceiveBytesPerSecond = 150 };

        // A NaN or negative round trip drops the round-trip part and the separator. 150 B/s × 8 =
        // 1,200 bps, which shows as 1.2 Kbps.
        Assert.Equal("1.2 Kbps", PririliaLinkConnectionStatistics.FormatCompactSummary(snapshot));
    }

    [Fact]
    public void ReceiveRateBelowOneKilobitStaysInBits()
    {
        var snapshot = new PririliaLinkConnectionSnapshot { Connected = true, ReceiveBytesPerSecond = 100 };

        // 100 B/s × 8 = 800 bps, below 1,000, so it stays in bps.
        Assert.Equal("800 bps", PririliaLinkConnectionStatistics.FormatCompactSummary(snapshot));
    }
}
