/*
 * Pins the gain slider mapping. Linear gain 1 sits at 0.75 of travel and 2.5 at 0.875. Gains below
 * 0 or far above clamp to 0 and 1, and ToLinear inverts ToPosition.
 */
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioGainControlTests
{
    [Fact]
    public void Gain_slider_puts_unity_at_three_quarters_and_maps_back()
    {
        Assert.Equal(0.75, StudioGainControl.ToPosition(1));
        Assert.Equal(0.875, StudioGainControl.ToPosition(2.5), 6);
        Assert.Equal(1, StudioGainControl.ToPosition(9));
        Assert.Equal(0, StudioGainControl.ToPosition(-1));

        Assert.Equal(2.5f, StudioGainControl.ToLinear(0.875), 4);
        Assert.Equal(0.5f, StudioGainControl.ToLinear(StudioGainControl.ToPosition(0.5)), 4);
    }
}
