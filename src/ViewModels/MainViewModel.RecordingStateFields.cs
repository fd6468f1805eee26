/*
 * Holds the main view model's state for recording, audio, filters, toasts, highlights and instant
 * replay as CommunityToolkit observable fields. The source generator turns each field into a
 * public property that raises PropertyChanged, so bound views update when it changes. The code
 * here only declares storage and initial values, and the two registry lookups in field
 * initializers are its only logic.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Data;
using Microsoft.Win32;
using Microsoft.Windows.ApplicationModel.Resources;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// The generator exposes this as IsRecording, and only assignments made through that property
    /// raise change notifications.
    /// </summary>
    [ObservableProperty]
    private bool _isRecording;

    [ObservableProperty]
    private bool _isFinalizingRecording;

    [ObservableProperty]
    private bool _isRecordingPaused;

    /// <summary>
    /// Starts as a zero time in hours:minutes:seconds form, so bound text shows a value before any
    /// recording runs.
    /// </summary>
    [ObservableProperty]
    private string _recordingDuration = "00:00:00";

    /// <summary>
    /// Stored as display text with its unit rather than as a number, so views bind it directly.
    /// </summary>
    [ObservableProperty]
    private string _recordingFileSize = "0 MB";

    [ObservableProperty]
    private bool _isAudioEnabled = true;

    [ObservableProperty]
    private bool _isAudioMuted;

    [ObservableProperty]
    private bool _isAudioPassthroughEnabled;

    [ObservableProperty]
    private float _audioLevel;

    /// <summary>
    /// Starts at 100, full volume, and nothing in the int type limits its range.
    /// </summary>
    [ObservableProperty]
    private int _passthroughVolumePercent = 100;

    [ObservableProperty]
    private bool _isGameMode;
    /// <summary>
    /// Resolved by key while the view model is being constructed, so the registry must already
    /// answer for "normal" at that point.
    /// </summary>
    [ObservableProperty]
    private FilterPreset _activeFilter = FilterRegistry.Get("normal");

    [ObservableProperty]
    private int _activeFilterIndex;

    /// <summary>
    /// Uses the same initializer-time lookup, with key "pririlia".
    /// </summary>
    [ObservableProperty]
    private ConsolePreset _activeConsolePreset = ConsolePresetRegistry.Get("pririlia");

    [ObservableProperty]
    private string _toastMessage = "";

    [ObservableProperty]
    private bool _isToastVisible;

    [ObservableProperty]
    private string _toastFilePath = "";

    [ObservableProperty]
    private string _toastActionText = "";

    [ObservableProperty]
    private bool _isGameTimerRunning;

    // Highlight properties
    [ObservableProperty]
    private int _highlightCount;

    [ObservableProperty]
    private bool _isPririliaDevice;

    [ObservableProperty]
    private bool _isHighlightDetectionEnabled;

    [ObservableProperty]
    private bool _isInstantReplayEnabled;

    [ObservableProperty]
    private bool _isInstantReplayRunning;

    [ObservableProperty]
    private bool _isHlHourlyLimitEnabled;

    /// <summary>
    /// Starts at 3, while the flag above that enables the limit starts false.
    /// </summary>
    [ObservableProperty]
    private int _hlHourlyLimitCount = 3;

    [ObservableProperty]
    private RecordingMode _recordingMode;

    [ObservableProperty]
    private bool _isSignalSleeping;

    [ObservableProperty]
    private bool _showHighlightGuide;

    [ObservableProperty]
    private int _highlightGuideStep;

    [ObservableProperty]
    private bool _showFullscreenNudge;

    [ObservableProperty]
    private int _selectedLanguageIndex;

    /// <summary>
    /// These three highlight options all start enabled.
    /// </summary>
    [ObservableProperty]
    private bool _hlAudioEnabled = true;

    [ObservableProperty]
    private bool _hlVisualEnabled = true;

    [ObservableProperty]
    private bool _hlAutoSave = true;
}
