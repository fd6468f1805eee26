using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Ui;

// The main window's own modes, overlays and start path, followed through the code the window and
// page run (WinUI itself does not run here).
public sealed class MainWindowModesTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    private const string Link =
        "jemdocapture://commerce/complete?intent_id=pi_0123456789abcdef0123456789abcdef&return_nonce=abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQ";

    // MainWindow.RegisterKeyboardAccelerators makes one accelerator per catalogue shortcut whose key
    // its TryResolveKey reads; two commands on one gesture would leave one of them unreachable.
    [Fact]
    public void EveryCatalogueShortcut_ResolvesToItsOwnKeyGesture()
    {
        var resolve = typeof(MainWindow).GetMethod("TryResolveKey", BindingFlags.NonPublic | BindingFlags.Static)!;
        var gestures = new HashSet<(object Key, ShortcutModifiers Modifiers)>();
        foreach (var descriptor in ShortcutCatalog.All.Where(d => d.Shortcut.Key.Length > 0))
        {
            var args = new object?[] { descriptor.Shortcut.Key, null };
            Assert.True((bool)resolve.Invoke(null, args)!, descriptor.Id.ToString());
            Assert.True(gestures.Add((args[1]!, descriptor.Shortcut.Modifiers)), descriptor.Id.ToString());
        }
        Assert.Contains(ShortcutCatalog.All, d => d.Id == AppCommandId.ToggleCompactPreview && d.Shortcut.Key == "T");
    }

    // A second launch with a purchase link hands it over the bridge to the running copy (Program.Main
    // -> App's bridge); App stores only a reconciliation marker, which the account's reconciliation
    // reads and clears. Nothing is granted on the way.
    [Fact]
    public async Task PurchaseLink_ReachesTheRunningCopy_AndLeavesOnlyAReconciliationMarker()
    {
        var received = new TaskCompletionSource<Uri>(TaskCreationOptions.RunContinuationsAsynchronously);
        using (var bridge = new PurchaseActivationBridge(uri => received.TrySetResult(uri)))
        {
            bridge.Start();
            var link = PurchaseCompletionActivation.FromArguments(new[] { "--qa-ui-health", Link })!;
            var forwarded = false;
            for (var attempt = 0; attempt < 25 && !forwarded; attempt++)
            {
                forwarded = await PurchaseActivationBridge.TryForwardAsync(link);
                if (!forwarded) await Task.Delay(40);
            }
            Assert.True(forwarded);
            var uri = await received.Task.WaitAsync(TimeSpan.FromSeconds(2));
            Assert.True(PurchaseCompletionActivation.TryParse(uri, out PurchaseCompletionCallback? callback));
            Assert.Equal("pi_0123456789abcdef0123456789abcdef", callback!.IntentId);
        }

        var settings = AppSettings.Instance;
        var key = PurchaseCompletionActivation.PendingReconciliationSettingKey;
        var before = settings.Get<string?>(key, null);
        try
        {
            settings.Set(key, PurchaseCompletionActivation.CreatePendingReconciliationMarker(null, DateTimeOffset.UtcNow));
            Assert.False(App.HasPendingPurchaseReconciliation(null));
            Assert.True(App.HasPendingPurchaseReconciliation("acct-1"));
            App.ClearPendingPurchaseReconciliation("acct-1");
            Assert.False(App.HasPendingPurchaseReconciliation("acct-1"));

            settings.Set(key, PurchaseCompletionActivation.CreatePendingReconciliationMarker(null, DateTimeOffset.UtcNow.AddHours(-73)));
            Assert.False(App.HasPendingPurchaseReconciliation("acct-1"));
        }
        finally
        {
            if (before is null) settings.Remove(key);
            else settings.Set(key, before);
        }
    }

    // EnterCompactPreview places the 384x216 window 20 px inside the work area's bottom-right corner
    // and pins it to the origin of a work area too small for it.
    [Fact]
    public void CompactPreview_SitsInTheBottomRightCorner_OrAtTheOriginOfASmallWorkArea()
    {
        Assert.Equal(new WindowBounds(100 + 1920 - 384 - 20, 50 + 1040 - 216 - 20, 384, 216),
            WindowPresentationPolicy.CompactAtBottomRight(new WindowBounds(100, 50, 1920, 1040)));
        Assert.Equal(new WindowBounds(10, 20, 384, 216),
            WindowPresentationPolicy.CompactAtBottomRight(new WindowBounds(10, 20, 300, 200)));
    }

    // The sleep detector's state change reaches the view model as IsSignalSleeping, the property the
    // page's handler reads to show the sleep overlay with the detector's reason.
    [Fact]
    public void SleepStateChange_RaisesIsSignalSleeping_ForTheOverlay()
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        typeof(MainViewModel).GetField("_userDataDisposed", Private)!.SetValue(vm, true);
        var raised = new List<string?>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        typeof(MainViewModel).GetMethod("OnSleepStateChanged", Private)!
            .Invoke(vm, new object?[] { null, new SleepStateChangedEventArgs(true, SleepReason.NoFrame) });

        Assert.True(vm.IsSignalSleeping);
        Assert.Contains("IsSignalSleeping", raised);
    }

    // A toast shown with its own action: the toast's action button (MainPage.OnMembershipGateTipAction)
    // takes the action once, with the page's theme, and dismisses the toast.
    [Fact]
    public void ToastAction_RunsOnceWithThePageTheme()
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        var themes = new List<Microsoft.UI.Xaml.ElementTheme>();
        typeof(MainViewModel).GetField("_toastAction", Private)!
            .SetValue(vm, new Action<Microsoft.UI.Xaml.ElementTheme>(themes.Add));

        Assert.True(vm.TakeToastAction(Microsoft.UI.Xaml.ElementTheme.Dark));
        Assert.False(vm.TakeToastAction(Microsoft.UI.Xaml.ElementTheme.Light));
        Assert.Equal(new[] { Microsoft.UI.Xaml.ElementTheme.Dark }, themes);
    }

    // The mute command and the volume slider end in AudioService: mute flips, the volume is held in
    // WASAPI's 0..1 range.
    [Fact]
    public void AudioService_MuteToggles_AndVolumeStaysInRange()
    {
        var audio = new AudioService();
        audio.ToggleMute();
        Assert.True(audio.IsMuted);
        audio.ToggleMute();
        Assert.False(audio.IsMuted);

        audio.SetPassthroughVolume(1.5f);
        Assert.Equal(1f, audio.PassthroughVolume);
        audio.SetPassthroughVolume(0.4f);
        Assert.Equal(0.4f, audio.PassthroughVolume);
    }

    // App.ApplySavedLanguage sets the resource override from the saved language: an open language
    // as it is, an unopened one as English, "system" as no override when the system language is open.
    [Fact]
    public void SavedLanguage_GivesTheStartupResourceOverride()
    {
        Assert.Equal("ja", LanguageResolver.StartupResourceOverride("ja", "en-US"));
        Assert.Equal("en", LanguageResolver.StartupResourceOverride("ko", "en-US"));
        Assert.Equal("", LanguageResolver.StartupResourceOverride("system", "zh-TW"));
        Assert.Equal("en", LanguageResolver.StartupResourceOverride("system", "de-DE"));
    }

    // The composition guides store their configuration as text and every overlay reads it back.
    [Fact]
    public void GuideConfiguration_ReadsBackWhatWasStored_AndRefusesOutOfRange()
    {
        var config = new GuideConfiguration(1, 2, 1, true, 3);
        Assert.Equal(config, GuideConfiguration.Decode(config.Encode()));
        Assert.Null(GuideConfiguration.Decode(new GuideConfiguration(1, 4, 0, false, 0).Encode()));
        Assert.Null(GuideConfiguration.Decode("not json"));
    }
}
