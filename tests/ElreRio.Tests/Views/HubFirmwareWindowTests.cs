/*
 * StatusRunner acts as the worker. It reads request_id from each request and answers with a single
 * result line that echoes that id and carries the given JSON, so
 * HubFirmwareClient.RequestAsync("status") produces the status the tests pass on.
 * WindowWithStatusAsync pairs that status with a window made without a constructor whose _client
 * is set. The private members under test are then reached through Call.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

/// <summary>
/// The window's own decisions that touch no control. A WinUI window can't be created here, so the
/// managed object is made without its constructor and handed a real HubFirmwareClient whose worker
/// answers from a fixed status.
/// </summary>
public sealed class HubFirmwareWindowTests
{
    private sealed class StatusRunner(string resultJson) : IHubFirmwareRunner
    {
        /// <summary>
        /// The executing flag is ignored, and the run always reports exit code 0.
        /// </summary>
        public Task<int> RunAsync(string request, bool executing, Action<string> onLine)
        {
            var id = JsonDocument.Parse(request).RootElement.GetProperty("request_id").GetString();
            // The doubled braces are literal braces in the interpolated string. resultJson is
            // inserted as-is, so it must already be valid JSON.
            onLine($"{{\"schema_version\":1,\"request_id\":\"{id}\",\"type\":\"result\",\"ok\":true,\"result\":{resultJson}}}");
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Looks up both instance and static non-public members. Static methods such as SafeDeviceField
    /// take a null target.
    /// </summary>
    private static T Call<T>(object? target, string name, params object[] args) =>
        (T)typeof(HubFirmwareWindow).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)!
            .Invoke(target, args)!;

    private static async Task<(HubFirmwareWindow Window, JsonElement Status)> WindowWithStatusAsync(string statusJson)
    {
        var client = new HubFirmwareClient(new StatusRunner(statusJson));
        var status = await client.RequestAsync("status");
        var window = (HubFirmwareWindow)RuntimeHelpers.GetUninitializedObject(typeof(HubFirmwareWindow));
        // Suppressing the finalizer keeps it from running on a window whose constructor never ran.
        GC.SuppressFinalize(window);
        typeof(HubFirmwareWindow).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, client);
        return (window, status);
    }

    /// <summary>
    /// A single operation in recovery_required for product cs5366-4k60, spliced into each status
    /// object below.
    /// </summary>
    private const string PendingRecovery =
        "\"operations\":[{\"operation_id\":\"op-1\",\"phase\":\"recovery_required\",\"product_id\":\"cs5366-4k60\"}]";

    /// <summary>
    /// In lab mode, only a matching product or an empty detected product is blocked. Outside lab
    /// mode, every device is blocked. With bootloader_recovery_mode set, or with no operations,
    /// nothing is blocked.
    /// </summary>
    [Theory]
    [InlineData("{\"mapping_lab_mode\":true," + PendingRecovery + "}", "cs5466-4k144", false)] // lab: another product's recovery
    [InlineData("{\"mapping_lab_mode\":true," + PendingRecovery + "}", "cs5366-4k60", true)]
    [InlineData("{\"mapping_lab_mode\":true," + PendingRecovery + "}", "", true)]
    [InlineData("{" + PendingRecovery + "}", "cs5466-4k144", true)] // outside the lab every device waits
    [InlineData("{\"bootloader_recovery_mode\":true," + PendingRecovery + "}", "cs5366-4k60", false)]
    [InlineData("{\"operations\":[]}", "cs5366-4k60", false)]
    public async Task GuidedUpdates_AreBlockedOnlyWhileRecoveryAppliesToTheDetectedDevice(string statusJson, string detectedProduct, bool blocked)
    {
        var (window, status) = await WindowWithStatusAsync(statusJson);

        Assert.Equal(blocked, Call<bool>(window, "RecoveryBlocksCurrentDevice", status, detectedProduct));
    }

    [Fact]
    public void DeviceFields_AreShownWithoutControlCharactersAndCapped()
    {
        // The manufacturer has surrounding spaces, a BEL and a newline; the product is 200
        // characters long; the vid is a single control character; pid is absent.
        var device = JsonDocument.Parse(
            "{\"manufacturer\":\" Acme\\u0007\\nHub \",\"product\":\"" + new string('x', 200) + "\",\"vid\":\"\\u0001\"}").RootElement;

        // Spaces are trimmed and control characters are removed without a replacement, giving
        // "AcmeHub". The product is cut to 128 characters.
        Assert.Equal("AcmeHub", Call<string>(null, "SafeDeviceField", device, "manufacturer"));
        Assert.Equal(new string('x', 128), Call<string>(null, "SafeDeviceField", device, "product"));
        // A field that is empty after cleaning, or that is missing like pid, shows as "—".
        Assert.Equal("—", Call<string>(null, "SafeDeviceField", device, "vid"));
        Assert.Equal("—", Call<string>(null, "SafeDeviceField", device, "pid"));
    }

    [Fact]
    public void UsbChanges_AreTrackedForEverySupportedHubOnly()
    {
        var window = (HubFirmwareWindow)RuntimeHelpers.GetUninitializedObject(typeof(HubFirmwareWindow));
        GC.SuppressFinalize(window);
        // The set compares IDs without regard to case.
        var tracked = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        typeof(HubFirmwareWindow).GetField("_supportedUsbDevices", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, tracked);
        var trackUsb = typeof(HubFirmwareWindow).GetMethod("TrackUsb", BindingFlags.NonPublic | BindingFlags.Instance)!;

        // Before the watcher's first enumeration completes, devices are only recorded.
        foreach (var id in new[] { @"\\?\USB#VID_050D&PID_5361#A1", @"\\?\USB#VID_343C&PID_0000#B2", @"\\?\USB#VID_046D&PID_C52B#C3" })
            trackUsb.Invoke(window, new object[] { id, true });

        // Of the three IDs, the VID_050D and VID_343C devices are kept and the VID_046D one is
        // left out.
        Assert.Equal(2, tracked.Count);
        Assert.DoesNotContain(tracked, id => id.Contains("VID_046D"));
        // Passing false removes a tracked device.
        trackUsb.Invoke(window, new object[] { @"\\?\USB#VID_050D&PID_5361#A1", false });
        Assert.Single(tracked);
    }
}
