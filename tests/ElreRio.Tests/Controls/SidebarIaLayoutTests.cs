using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Controls;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Controls;

// The sidebar's "save replay" entry (SidebarIaLayout) names the seconds the replay keeps from the
// view model's duration index. The view model is made without its WinUI-bound constructor, with
// only the replay service it reads.
public sealed class SidebarIaLayoutTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Theory]
    [InlineData(ReplayDuration.Seconds15, 15)]
    [InlineData(ReplayDuration.Seconds30, 30)]
    [InlineData(ReplayDuration.Seconds60, 60)]
    public void SaveReplayLabel_NamesTheReplayDurationChosenOnTheViewModel(ReplayDuration duration, int seconds)
    {
        var replay = (InstantReplayService)RuntimeHelpers.GetUninitializedObject(typeof(InstantReplayService));
        replay.Duration = duration;
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        typeof(MainViewModel).GetField("_instantReplay", Private)!.SetValue(vm, replay);

        var replaySeconds = typeof(SidebarIaLayout).GetMethod("ReplaySeconds", BindingFlags.Static | BindingFlags.NonPublic)!;

        Assert.Equal(seconds, (int)replaySeconds.Invoke(null, [vm])!);
    }
}
