/*
 * Writes known values into the process-wide AppSettings.Instance and builds a MainViewModel and
 * four of its services without constructors. It then calls the private LoadSettings through
 * reflection and checks that the values reach vm.Settings, the highlight service and the replay
 * service. Afterwards it reads the stored keys back to prove that loading wrote nothing over them.
 * Because the settings object is shared, every touched key is first captured as JSON text, and the
 * finally block puts each one back or removes it.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.ViewModel;

// MainViewModel.LoadSettings, run at start, brings back what SaveSettings stored: the recording and
// screenshot formats, the highlight sensitivity and the replay length, and hands the replay service
// the recording settings it encodes with; a setter that saves on change writes nothing while it loads. The view model and its services are made without their WinUI/device
// constructors.
public sealed class MainViewModelSettingsLoadTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public void LoadSettings_RestoresWhatSaveSettingsStored_AndHandsReplayItsSettings()
    {
        var settings = AppSettings.Instance;
        // A GUID-named folder under the temp path keeps runs apart; the finally block deletes it.
        var root = Path.Combine(Path.GetTempPath(), $"elrerio-media-{Guid.NewGuid():N}");
        string[] keys = { "RootDirectory", "OutputDirectory", "ScreenshotDirectory", "ReplayDirectory", "GifDirectory", "LogDirectory",
            "ScreenshotFormat", "RateControl", "AudioBitrateKbps", "HighlightSensitivity", "ReplayDuration", "IsAudioPassthroughEnabled" };
        // Each value is kept as JSON text, and a missing key gives null, so the restore step can
        // tell a missing key from a stored one.
        var before = keys.ToDictionary(k => k, k => settings.Get<System.Text.Json.Nodes.JsonNode?>(k, null)?.ToJsonString());
        try
        {
            // The first six keys are the directory settings. Removing them leaves RootDirectory as
            // the only stored directory.
            foreach (var k in keys.Take(6)) settings.Remove(k);
            settings.Set("RootDirectory", root);
            settings.Set("ScreenshotFormat", (int)ScreenshotFileFormat.JPEG);
            settings.Set("RateControl", (int)VideoRateControl.Quality);
            settings.Set("AudioBitrateKbps", 320);
            settings.Set("HighlightSensitivity", (int)HighlightSensitivity.High);
            settings.Set("ReplayDuration", (int)ReplayDuration.Seconds60);
            settings.Set("IsAudioPassthroughEnabled", true); // its setter saves the settings

            var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            var replay = (InstantReplayService)RuntimeHelpers.GetUninitializedObject(typeof(InstantReplayService));
            var highlights = (HighlightDetectionService)RuntimeHelpers.GetUninitializedObject(typeof(HighlightDetectionService));
            // Only the services LoadSettings passes values to are set; every other field stays
            // null. AudioService alone is built through its real constructor.
            typeof(MainViewModel).GetField("_instantReplay", Private)!.SetValue(vm, replay);
            typeof(MainViewModel).GetField("_highlightDetection", Private)!.SetValue(vm, highlights);
            typeof(MainViewModel).GetField("_audioService", Private)!.SetValue(vm, new AudioService());
            typeof(MainViewModel).GetField("_captureService", Private)!.SetValue(vm, RuntimeHelpers.GetUninitializedObject(typeof(CaptureService)));

            // Invoke wraps any exception LoadSettings throws in a TargetInvocationException.
            typeof(MainViewModel).GetMethod("LoadSettings", Private)!.Invoke(vm, null);

            Assert.Equal(ScreenshotFileFormat.JPEG, vm.Settings.ScreenshotFormat);
            Assert.Equal(VideoRateControl.Quality, vm.Settings.RateControl);
            Assert.Equal(320, vm.Settings.AudioBitrateKbps);
            Assert.Equal(HighlightSensitivity.High, highlights.Sensitivity);
            // Assert.Same requires the replay service to hold the very same settings object, not
            // an equal copy.
            Assert.Same(vm.Settings, replay.RecordingSettings);
            Assert.Equal(ReplayDuration.Seconds60, replay.Duration);
            // Loading saved nothing over the stored values.
            Assert.Equal((int)HighlightSensitivity.High, settings.Get("HighlightSensitivity", -1));
            // The -1 default tells a missing key apart from a stored value.
            Assert.Equal((int)ReplayDuration.Seconds60, settings.Get("ReplayDuration", -1));
        }
        finally
        {
            foreach (var (k, v) in before)
            {
                // A key that was missing before, or that held JSON null, is removed instead of
                // being set.
                if (v is null) settings.Remove(k);
                else settings.Set(k, System.Text.Json.Nodes.JsonNode.Parse(v));
            }
            // Delete fails with DirectoryNotFoundException, an IOException, when the folder was
            // never created; that case is ignored.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
