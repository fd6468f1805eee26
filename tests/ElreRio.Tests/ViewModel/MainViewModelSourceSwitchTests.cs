/*
 * Both tests set a view model's private fields by reflection and call its private members
 * directly. The first test feeds the phone status handler a series of status changes and checks
 * the suggested device after each one. The second test calls the soft-reconnect core while a
 * device switch is flagged, and checks that the call reports no recovery and leaves the session
 * generation where it was.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.ViewModel;

// The source-switch suggestion (SourceSwitchSuggestionBanner shows MainViewModel.SourceSwitchSuggestion):
// the phone source's status handler, which the view model's constructor subscribes to the phone
// source's StatusChanged, evaluates it. The view model and capture service are made without their
// WinUI/device constructors; the capture service's backend stands for the phone being published.
public sealed class MainViewModelSourceSwitchTests
{
    /// <summary>
    /// These flags reach private instance fields and methods; every lookup ends in `!`, so a
    /// renamed member makes the test throw.
    /// </summary>
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public void LosingThePhoneSource_SuggestsThePresentCaptureCard_UntilThePhoneReturns()
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        var capture = (CaptureService)RuntimeHelpers.GetUninitializedObject(typeof(CaptureService));
        var watcher = new DeviceWatcherService();
        typeof(MainViewModel).GetField("_captureService", Private)!.SetValue(vm, capture);
        typeof(MainViewModel).GetField("_deviceWatcher", Private)!.SetValue(vm, watcher);
        var backend = typeof(CaptureService).GetField("_activeBackend", Private)!;
        // Invoking the handler by hand stands in for the StatusChanged subscription that the
        // skipped constructor would have made.
        var statusChanged = typeof(MainViewModel).GetMethod("OnPhoneSourceStatusChanged", Private)!;
        var banner = new List<string?>();
        vm.PropertyChanged += (_, e) => banner.Add(e.PropertyName);

        void PhoneStatus(bool published, AndroidPhoneSourceState state)
        {
            // Enum.ToObject builds a value of the field's own enum type from a number, so this
            // test names no backend type. The sender passed to the handler is null.
            backend.SetValue(capture, Enum.ToObject(backend.FieldType, published ? 4 : 0));
            statusChanged.Invoke(vm, new object?[] { null, new AndroidPhoneSourceStatus(state) });
        }

        // The webcam is added first, so the suggestion landing on the card shows that the choice
        // is not just the first device in the list. Only the card has IsExternal set.
        var webcam = new CaptureDevice { Id = "cam", Name = "Integrated Webcam" };
        var card = new CaptureDevice { Id = "card", Name = "USB3 HDMI Capture", IsExternal = true };
        watcher.VideoDevices.Add(webcam);
        watcher.VideoDevices.Add(card);

        PhoneStatus(true, AndroidPhoneSourceState.Streaming);
        Assert.Null(vm.SourceSwitchSuggestion);

        PhoneStatus(false, AndroidPhoneSourceState.Stopped);
        Assert.Same(card, vm.SourceSwitchSuggestion);
        // The suggestion must also raise PropertyChanged, or a bound banner would not update.
        Assert.Contains(nameof(MainViewModel.SourceSwitchSuggestion), banner);

        // The phone coming back withdraws it.
        PhoneStatus(true, AndroidPhoneSourceState.Streaming);
        Assert.Null(vm.SourceSwitchSuggestion);
    }

    [Fact]
    public async Task WatchdogReconnect_DuringAUserSwitch_LeavesTheSwitchSessionCurrent()
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        var capture = (CaptureService)RuntimeHelpers.GetUninitializedObject(typeof(CaptureService));
        typeof(CaptureService).GetField("_phoneSourceService", Private)!
            .SetValue(capture, RuntimeHelpers.GetUninitializedObject(typeof(AndroidPhoneSourceService)));
        // A new coordinator starts at generation 0. The assertion below expects 0 still, so the
        // reconnect must not have opened a session of its own.
        var sessions = new SelvoNor.CoreLogic.DeviceSessionStateCoordinator();
        foreach (var (name, value) in new (string, object)[]
        {
            ("_captureService", capture),
            ("_audioService", RuntimeHelpers.GetUninitializedObject(typeof(AudioService))),
            ("_captureSelectionIntentGate", new SelvoNor.CoreLogic.CaptureSelectionIntentGate()),
            ("_deviceSessionCoordinator", sessions),
            ("_isDeviceSwitching", true),
        })
        {
            // Fields left out of this list stay null, so a reconnect that went past its guard
            // would throw instead of returning false.
            typeof(MainViewModel).GetField(name, Private)!.SetValue(vm, value);
        }
        var card = new CaptureDevice { Id = "card", Name = "USB3 HDMI Capture", IsExternal = true };
        var reconnect = typeof(MainViewModel).GetMethod("TrySoftReconnectCoreAsync", Private)!;

        var recovered = await (Task<bool>)reconnect.Invoke(vm, new object?[] { card, false, false, false })!;

        // The watchdog skips, and the switch's session is still the current one.
        Assert.False(recovered);
        Assert.Equal(0, sessions.CurrentGeneration);
    }
}
