using SelvoNor.Helpers;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

/// <summary>
/// My Tickets, the ticket thread and the e-mail claim ask the tickets API with the install id the
/// settings hold (AppSettings.GetOrCreateInstallId); the client refuses any id outside its form.
/// </summary>
public sealed class TicketInstallIdTests
{
    [Fact]
    public void TheSettingsInstallId_IsOneTheTicketsClientAccepts()
    {
        var path = Path.Combine(Path.GetTempPath(), $"elrerio-settings-{Guid.NewGuid():N}", "settings.json");
        // A client of its own (not Instance), so the loopback base another test gives Instance stays its own.
        var client = (MyTicketsClient)Activator.CreateInstance(typeof(MyTicketsClient), nonPublic: true)!;

        var installId = new AppSettings(path).GetOrCreateInstallId();

        Assert.True(client.IsValidInstallId(installId), installId);
    }
}
