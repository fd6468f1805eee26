using System.ComponentModel;
using System.Diagnostics;
using Microsoft.UI.Dispatching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Sentry;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using WindowsMembershipTier = SelvoNor.CoreLogic.WindowsMembershipTier;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    /// <summary>Actual captured resolution (e.g. "1280x720"). Empty when not capturing.</summary>
    public string CurrentResolution
    {
        get
        {
            // Zero or negative dimensions mean capture is not running, so the empty string is
            // returned.
            if (_captureService.CurrentWidth <= 0 || _captureService.CurrentHeight <= 0) return "";
            return $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}";
        }
    }

    /// <summary>Actual frame dimensions (e.g. "1280x720"). A dash when unknown.</summary>
    public string ActualResolutionText
    {
        get
        {
            if (ActualFrameWidth <= 0 || ActualFrameHeight <= 0)
                return "—";
            return $"{ActualFrameWidth}x{ActualFrameHeight}";
        }
    }

    /// <summary>
    /// Compact one-line diagnostic of the capture format evidence reported
    /// by the capture service.
    /// </summary>
    public string StreamResolutionDiagnosticText
    {
        get
        {
            return _captureService.ReadCaptureFormatEvidence().ToCompactString();
        }
    }

    /// <summary>
    /// Dimensions of the first entry in the available format list.
    /// </summary>
    public string MaxCapabilityText
    {
        get
        {
            if (AvailableFormats.Count == 0) return "";
            // The first entry in AvailableFormats is treated as the largest capability. This
            // relies on the list being ordered that way.
            var max = AvailableFormats[0];
            return $"{max.Width}x{max.Height}";
        }
    }

    public string GameTimerDisplay => _gameTimer.SessionDisplay;

    /// <summary>
    /// Pro membership entitlement, or the lab override.
    /// </summary>
    public bool HasProMembership => _entitlementStore.IsFeatureUnlocked(
        "membership.pro",
        IsPririliaDevice) || IsDevUnlocked;

    /// <summary>
    /// Latest verified subscription period end, retained as commercial state.
    /// It is never principal offline authorization truth.
    /// </summary>
    public DateTimeOffset? ProMembershipValidUntil => _entitlementStore.CommercialValidUntil("membership.pro");

    public async Task<bool> SyncEntitlementsAsync(CancellationToken cancellationToken = default)
    {
        // The gate serialises refreshes, so overlapping syncs cannot apply leases out of order.
        await _entitlementSyncGate.WaitAsync(cancellationToken);
        try
        {
            var result = await _entitlementSync.RefreshAsync("windows", cancellationToken);
            var refreshed = OfflineLeaseAfterRefresh(result);
            Logger.Log("Account", "Signed entitlement sync: " + _entitlementSync.LastRefreshStatus);
            // Presentation is refreshed only when the lease actually changed.
            if (refreshed)
                RefreshEntitlementPresentation();
            return refreshed;
        }
        finally
        {
            _entitlementSyncGate.Release();
        }
    }

    // ── Brand layer ───────────────────────────────────────────────────────────
    // These fields are presentation only. Entitlement remains a local signed
    // lease and does not depend on brand recognition.

    /// <summary>
    /// Uppercase membership tier name for the badge.
    /// </summary>
    public string BrandBadgeText => MembershipTier.ToString().ToUpperInvariant();

    private static string? CompanionDeviceKey(CaptureDevice device)
        => string.IsNullOrEmpty(device?.DevicePath) ? device?.Id : device!.DevicePath;

    private void OnEntitlementStoreChanged(object? sender, PropertyChangedEventArgs e)
    {
        RefreshEntitlementPresentation();
    }

    /// <summary>Highlight Detection service (exposed for HighlightDetectionView).</summary>
    public HighlightDetectionService HighlightDetection => _highlightDetection;

    /// <summary>Instant Replay service (exposed for InstantReplayView + MainWindow InlineMonitorPanel).</summary>
    public InstantReplayService InstantReplay => _instantReplay;

    /// <summary>System Monitor service (exposed for SystemMonitorView).</summary>
    public SystemMonitorService SystemMonitor => _systemMonitor;

    /// <summary>Signal-sleep idle detector (exposed for SoundCardView).</summary>
    public SignalSleepDetectionService SignalSleep => _signalSleep;

    /// <summary>
    /// Index of the highlight extend-seconds choice (0, 3, 5, 8 or 10 seconds).
    /// </summary>
    public int HlExtendSecondsIndex
    {
        // Values not in the table map to index 0. The setter maps unknown indices to 0 seconds.
        get => HlExtendSeconds switch { 3 => 1, 5 => 2, 8 => 3, 10 => 4, _ => 0 };
        set
        {
            HlExtendSeconds = value switch { 1 => 3, 2 => 5, 3 => 8, 4 => 10, _ => 0 };
            OnPropertyChanged(nameof(HlExtendSecondsIndex));
        }
    }

    private void UpdateHighlightFrameDemand()
    {
        // Frames are requested only while there is something to save: an active recording or a
        // running replay buffer.
        bool demand = _highlightDetection.IsEnabled &&
            IsHighlightDetectionEnabled &&
            IsCapturing &&
            (IsRecording || _instantReplay.IsRunning);
        _captureService.UpdateHighlightFrameDemand(
            _highlightDetection.CurrentDetectionRunGeneration,
            demand && HlVisualEnabled,
            demand && HlOcrEnabled);
    }

    private void StopHighlightDetectionWork()
    {
        _highlightDetection.Stop();
        UpdateHighlightFrameDemand();
    }

    private void ReconcileHighlightDetectionState()
    {
        // During loading, settings are still being applied, so the start/stop decision is
        // deferred.
        if (_isLoading)
            return;
        if (IsHighlightDetectionEnabled && IsCapturing &&
            (IsRecording || _instantReplay.IsRunning))
            _highlightDetection.Start();
        else
            _highlightDetection.Stop();
        UpdateHighlightFrameDemand();
    }

    /// <summary>Hourly highlight save count from the detection service.</summary>
    public int HlHourlySaveCount => _highlightDetection.HlHourlySaveCount;

    public RecordingSettings Settings { get; private set; }

    public string StatusText => SignalHealthState switch
    {
        CaptureSignalHealthState.Healthy => L10n.L("status/video_frame_flow_ok"),
        CaptureSignalHealthState.Stalled => L10n.L("status/signal_stalled"),
        CaptureSignalHealthState.DegradedFps => L10n.L("status/signal_degraded_fps"),
        CaptureSignalHealthState.FlowingUnverified => L10n.L("status/signal_flowing_unverified"),
        _ => L10n.L("status/waiting_device"),
    };

    public string FrameContentWarningText
        => IsFrameContentWarningVisible
            ? L10n.L("status/frame_content_near_black")
            : string.Empty;
}
