using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.ViewModel;

// The recording toggle's guards (MainViewModel.ToggleRecordingAsync): a recording never starts
// without a running capture, and a toggle while the last recording is still finalizing does
// nothing. The view model is made without its WinUI-bound constructor; the services it is not
// given stay null, so touching one fails the test.
public sealed class MainViewModelRecordingToggleTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    private static MainViewModel NewViewModel() =>
        (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));

    private static Task Toggle(MainViewModel vm) =>
        (Task)typeof(MainViewModel).GetMethod("ToggleRecordingAsync", Private)!.Invoke(vm, null)!;

    [Fact]
    public async Task Toggle_WithoutARunningCapture_StartsNoRecording()
    {
        var vm = NewViewModel();
        typeof(MainViewModel).GetField("_recordingService", Private)!
            .SetValue(vm, RuntimeHelpers.GetUninitializedObject(typeof(RecordingService)));

        await Toggle(vm);

        Assert.False(vm.IsCapturing);
        Assert.False(vm.IsRecording);
    }

    [Fact]
    public async Task Toggle_WhileFinalizing_NeitherStopsNorStarts()
    {
        var vm = NewViewModel();
        typeof(MainViewModel).GetField("_isFinalizingRecording", Private)!.SetValue(vm, true);
        typeof(MainViewModel).GetField("_isRecording", Private)!.SetValue(vm, true);

        // No recording service is given: a toggle that went on to stop would fail here.
        await Toggle(vm);

        Assert.True(vm.IsRecording);
        Assert.True(vm.IsFinalizingRecording);
    }
}
