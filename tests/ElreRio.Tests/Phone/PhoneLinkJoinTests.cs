using System.Net;
using System.Net.Sockets;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.Views;

namespace ElreRio.Tests.Phone;

/// <summary>
/// The phone-as-camera jobs as the program joins them: the title-bar item and the toolbar button
/// to the Link hub, the hub's rows from the phone control service, and the dialog's wireless
/// pairing button to the service's pairing call.
/// </summary>
public sealed class PhoneLinkJoinTests
{
    [Fact]
    public void TitleBarItemAndToolbarButton_BothQueueTheLinkHub()
    {
        // MainWindow.xaml Tag="AndroidPhoneSource"; MainPage.xaml Tag="OpenAndroidPhoneSource"
        // (OnToolbarAppCommandClick parses the enum name). Both reach ExecuteAppCommand, which
        // requests DesktopNavigationDestination.Link (MainPage.ShowLinkHubAsync).
        Assert.True(TitleBarMenuCommands.TryResolve("AndroidPhoneSource", out var fromTitleBar));
        Assert.True(Enum.TryParse<AppCommandId>("OpenAndroidPhoneSource", out var fromToolbar));
        Assert.Equal(AppCommandId.OpenAndroidPhoneSource, fromTitleBar);
        Assert.Equal(fromTitleBar, fromToolbar);

        var queue = new DesktopNavigationQueue();
        Assert.True(queue.Request(DesktopNavigationDestination.Link));
        Assert.Equal(DesktopNavigationDestination.Link,
            queue.Take(ownerReady: true, transitioning: false, fullscreen: false, compact: false, modal: false));
    }

    [Fact]
    public void HubRow_AnActiveAndroidLinkWithoutPreparedControl_OffersAdbSetupNotControl()
    {
        // SidebarPanel.BuildPririliaLinkHubSnapshotAsync fills a row's control from the capture
        // service's PhoneAIControl; no device is prepared there until the user prepares one.
        var source = new AndroidPhoneSourceService(new NullVideoSink(), null, null, null, null, false, null);
        using var control = new PhoneAIControlService(source);
        var entry = new PririliaLinkDeviceDirectoryEntry(
            "phone-1", "Pixel", null, null, null, PririliaLinkDeviceDirectoryState.Active, false, false);
        var row = new PririliaLinkHubRow(
            entry, "single", false, true, false, false, false, true, true,
            PririliaLinkControlHealthSnapshot.Capture(control), " Android ", 1, null,
            new PririliaLinkHubHealthSnapshot(default, default, default), new PririliaLinkConnectionSnapshot());

        Assert.True(row.NeedsAdbControlSetup);
        Assert.False(row.CanUseControlActions);
        // A USB (ADB) row is no Link row: its control needs no Link preparation.
        Assert.False((row with { AdbTarget = new PririliaLinkAdbHubTarget(source.AIControlRevision, "R58M") }).NeedsAdbControlSetup);
    }

    [Fact]
    public void WirelessPairButton_IsOnlyEnabledForACodeTheClickAccepts()
    {
        // AndroidPhoneSourceDialog.OnWirelessPairClick checks the PasswordBox text as typed
        // (IsValidPairingCode, untrimmed, like PririliaLinkPendingProfile); the button's
        // availability must follow the same rule, or a padded code enables a button whose click
        // only shows the setup steps again.
        const string pair = "192.168.1.5:37099", connect = "192.168.1.5:41235";
        Assert.False(AndroidPhoneSourceService.IsValidPairingCode(" 482913"));
        Assert.False(AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(false, false, pair, " 482913", connect));
        Assert.True(AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(false, false, pair, "482913", connect));
    }

    [Fact]
    public void UsbQualityChoices_ConnectAtTheirOwnQuality()
    {
        // AndroidPhoneSourceDialog.ConnectUsbCardAsync parses the selected item's Tag; an item
        // without one connects as Balanced, whatever the user chose.
        var shipped = Path.Combine(AppContext.BaseDirectory, "Views", "AndroidPhoneSourceDialog.xaml");
        var xaml = System.Xml.Linq.XDocument.Load(shipped);
        System.Xml.Linq.XName name = System.Xml.Linq.XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml");
        PhoneSourceUsbQuality Quality(string item) => Enum.TryParse<PhoneSourceUsbQuality>(
            (string?)xaml.Descendants().Single(e => (string?)e.Attribute(name) == item).Attribute("Tag"), out var parsed) ? parsed : default;

        Assert.Equal(PhoneSourceUsbQuality.Balanced, Quality("ClearQualityItem"));
        Assert.Equal(PhoneSourceUsbQuality.Smooth, Quality("SmoothQualityItem"));
        Assert.Equal(PhoneSourceUsbQuality.High, Quality("UltraQualityItem"));

        // The desktop share's start (OnShareDesktopStartClicked) parses its items' Tags the same way.
        WindowsDesktopSenderQuality? Share(string item) => Enum.TryParse<WindowsDesktopSenderQuality>(
            (string?)xaml.Descendants().Single(e => (string?)e.Attribute(name) == item).Attribute("Tag"), out var parsed) ? parsed : null;
        Assert.Equal(WindowsDesktopSenderQuality.Smooth, Share("ShareDesktopSmoothQualityItem"));
        Assert.Equal(WindowsDesktopSenderQuality.Clear, Share("ShareDesktopClearQualityItem"));
        Assert.Equal(WindowsDesktopSenderQuality.Ultra, Share("ShareDesktopUltraQualityItem"));
    }

    [Fact]
    public void PreviewTouch_OnAFittedPortraitPhone_HitsThePictureNotTheBars()
    {
        // MainPage.SendPhonePreviewTouch maps the pointer on PreviewStage through the preview's
        // scale mode (0 = fit) before AndroidPhoneSourceService.SendTouchAsync gets video pixels.
        Assert.False(PreviewCoordinateMapper.TryMapNormalized(0, 1600, 900, 1080, 2340, 100, 450, false, out _, out _));
        Assert.True(PreviewCoordinateMapper.TryMapNormalized(0, 1600, 900, 1080, 2340, 800, 450, false, out var x, out var y));
        Assert.Equal(0.5, x, 6);
        Assert.Equal(0.5, y, 6);
        // Mirrored previews send the phone the unmirrored point.
        Assert.True(PreviewCoordinateMapper.TryMapNormalized(0, 1600, 900, 1080, 2340, 696.1538462, 450, true, out var mirroredX, out _));
        Assert.Equal(0.75, mirroredX, 3);
    }

    [Fact]
    public async Task LinkConnect_RemembersThePhoneThatAnsweredTheCode_ForRecentsAndTheHub()
    {
        // CaptureService hands the phone source a callback into the pairing credential store, which
        // the dialog's recent connections and the hub's saved rows read; the Link session calls it
        // once the phone has answered the pairing code with its hello.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var remembered = new List<AndroidPhonePairingEndpoint>();
            var source = new AndroidPhoneSourceService(new NullVideoSink(), null, null, null, null, false,
                endpoint => { remembered.Add(endpoint); return true; }) { AllowPririliaLinkLoopbackForTesting = true };

            var session = source.StartPririliaLinkWithProfileAsync("127.0.0.1", port, "123456", null, CancellationToken.None);
            using var phone = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Empty(remembered);
            var stream = phone.GetStream();
            await stream.WriteAsync(PririliaLinkProtocol.Encode(PririliaLinkPacketKind.ServerHello, PririliaLinkPacketFlags.None, 0, 0,
                """{"deviceName":"Pixel","platform":"android","width":1280,"height":720,"fps":30,"codec":"h264"}"""u8.ToArray()));
            await stream.WriteAsync(PririliaLinkProtocol.Encode(PririliaLinkPacketKind.VideoFrame, PririliaLinkPacketFlags.EndOfStream, 0, 0, [0, 0, 0, 1, 0x65]));
            await session.WaitAsync(TimeSpan.FromSeconds(5));

            var endpoint = Assert.Single(remembered);
            Assert.Equal(("127.0.0.1", port, "123456", "Pixel", "android"),
                (endpoint.Host, endpoint.Port, endpoint.PairingCode, endpoint.DeviceName, endpoint.Platform));
        }
        finally { listener.Stop(); }
    }

    private sealed class NullVideoSink : IAndroidVideoSink
    {
        public Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken) => Task.CompletedTask;
        public void SetConfiguration(ReadOnlySpan<byte> annexB) { }
        public void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame) { }
        public void Stop() { }
    }
}
