using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace ElreRio.Tests.ViewModel;

/// <summary>
/// MainViewModel starts the automatic update check when UpdateCheckPolicy finds it due from the
/// last check time that CheckForUpdateAsync stores ("update.lastCheckedUtc").
/// </summary>
public sealed class AutomaticUpdateCheckTests
{
    [Fact]
    public void TheCheckIsDueAtFirstStart_ThenOnceSixHoursHavePassedSinceTheStoredCheck()
    {
        var path = Path.Combine(Path.GetTempPath(), $"elrerio-settings-{Guid.NewGuid():N}", "settings.json");
        var now = new DateTimeOffset(2026, 12, 1, 8, 0, 0, TimeSpan.Zero);
        DateTimeOffset? LastCheck() => new AppSettings(path).Get<DateTimeOffset?>("update.lastCheckedUtc", null);

        Assert.True(UpdateCheckPolicy.ShouldCheckAutomatically(true, LastCheck(), now));

        new AppSettings(path).Set("update.lastCheckedUtc", now);
        Assert.False(UpdateCheckPolicy.ShouldCheckAutomatically(true, LastCheck(), now.AddHours(5)));
        Assert.True(UpdateCheckPolicy.ShouldCheckAutomatically(true, LastCheck(), now.AddHours(6)));
        Assert.False(UpdateCheckPolicy.ShouldCheckAutomatically(false, null, now));
    }
}
