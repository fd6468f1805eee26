/*
 * Holds the main view model's capture, recording, audio, filter, toast, highlight and replay state
 * as backing fields. The CommunityToolkit.Mvvm source generator turns each [ObservableProperty]
 * field into a public property that raises PropertyChanged when it is given a different value. Two
 * of the fields also raise notifications for other named members, so bindings to those members
 * update without manual calls.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Models;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Assigning a new SignalHealthState also raises change notifications for StatusText and
    /// CaptureSignalStatusText, so views bound to those two members refresh with it. Without these
    /// attributes those bindings would keep showing old text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(CaptureSignalStatusText))]
    private CaptureSignalHealthState _signalHealthState;

    /// <summary>
    /// A change here also notifies IsFrameContentWarningVisible and FrameContentWarningText, so the
    /// warning's visibility and its text refresh together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFrameContentWarningVisible))]
    [NotifyPropertyChangedFor(nameof(FrameContentWarningText))]
    private CaptureFrameContentState _frameContentState;

    [ObservableProperty]
    private double _latencyMs;

    [ObservableProperty]
    private string _pixelFormat;

    [ObservableProperty]
    private string _colorSpace;

    [ObservableProperty]
    private int _actualFrameWidth;

    [ObservableProperty]
    private int _actualFrameHeight;

    [ObservableProperty]
    private bool _isRecording;

    [ObservableProperty]
    private bool _isRecordingPaused;

    [ObservableProperty]
    private string _recordingDuration;

    [ObservableProperty]
    private string _recordingFileSize;

    [ObservableProperty]
    private bool _isAudioEnabled;

    [ObservableProperty]
    private bool _isAudioMuted;

    [ObservableProperty]
    private bool _isAudioPassthroughEnabled;

    [ObservableProperty]
    private float _audioLevel;

    [ObservableProperty]
    private int _passthroughVolumePercent;

    [ObservableProperty]
    private bool _isGameMode;

    [ObservableProperty]
    private FilterPreset _activeFilter;

    [ObservableProperty]
    private int _activeFilterIndex;

    /// <summary>
    /// Nullable, so null means no console preset is active.
    /// </summary>
    [ObservableProperty]
    private ConsolePreset? _activeConsolePreset;

    [ObservableProperty]
    private string _toastMessage;

    [ObservableProperty]
    private bool _isToastVisible;

    /// <summary>
    /// Nullable; null leaves the toast with no file path attached.
    /// </summary>
    [ObservableProperty]
    private string? _toastFilePath;

    [ObservableProperty]
    private string? _toastActionText;

    [ObservableProperty]
    private bool _isGameTimerRunning;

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

    [ObservableProperty]
    private int _hlHourlyLimitCount;

    [ObservableProperty]
    private RecordingMode _recordingMode;
}
