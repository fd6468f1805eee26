using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Studio;
using Microsoft.UI.Windowing;
using System;
using System.Linq;
using System.Reflection;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private static readonly TimeSpan ManualRescanEnumerationPoll = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan AutoRecoveredToastDedupe = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan DisconnectedToastDedupe = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan ManagedUhdStartDeadline = TimeSpan.FromSeconds(12);

private bool HasLinkAccess() => HasPririliaLinkAccess;

    /// <summary>
    /// Either flag counts as recording, so a view model state that lags the service still reports
    /// an active recording.
    /// </summary>
    private bool IsRecordingCore() => IsRecording || _recordingService.IsRecording;

    private bool HasLinkControlAccess() => HasPririliaLinkAccess;

    private int LinkIngressSourceLimit() => CreationAllowance.LinkIngressSources;

    private Func<bool> AndroidControlAdmission(string serial) =>
        CaptureMembershipAdmission(WindowsMembershipAccess.AndroidControlFeature(serial));

    private Func<bool> IosControlAdmission() =>
        CaptureMembershipAdmission(WindowsMembershipFeature.IosControl);

    private DateTime LastVideoFrameTime() => _captureService.LastVideoFrameTime;

    private bool IsCaptureActive() => _captureService.IsCapturing;

    private bool IsDisconnected() => IsDeviceDisconnected;

    private DateTime CaptureStartedAt() => _captureService.CaptureStartedAt;

    /// <summary>
    /// The native core reports a preview heartbeat counter while the managed path counts delivered
    /// frames; callers should only compare values taken from the same mode.
    /// </summary>
    private long CurrentFrameSequence() =>
        _captureService.IsNativeCoreActive
            ? _captureService.PreviewFrameHeartbeatSequence
            : _captureService.DeliveredFrameSequence;

    private bool IsPreviewOccluded() => _captureService.IsNativePreviewOccluded;

    partial void OnPreviewScaleModeChanged(int value)
    {
        StudioWindow.UpdatePreviewScale(this, value);
        // While settings are loading, changes come from stored values, not the user, so they are
        // neither saved nor flagged as a user override.
        if (!_isLoading)
        {
            AppSettings.Instance.Set(PreviewScaleModeUserOverrideKey, true);
            SaveSettings();
        }
        // Without the native capture DLL the scale mode applies only to the managed preview, and
        // the missing library is ignored.
        try
        {
            if (_captureService.UseNativeCore)
            {
                CaptureCore.cc_set_scale_mode(value);
            }
        }
        catch (DllNotFoundException)
        {
            // 原生采集核心不可用时忽略缩放模式同步
        }
    }

    partial void OnIsAlwaysOnTopChanged(bool value)
    {
        var window = App.MainWindow;
        if (window != null)
        {
            // Compact preview mode manages its own presenter, so only the setting is saved here
            // and the overlapped presenter is left untouched.
            if (window.IsCompactPreviewMode)
            {
                if (!_isLoading)
                {
                    SaveSettings();
                }
                return;
            }
            // Switching to the default presenter resets the window size, so the size is captured
            // first and restored after, keeping the user's window dimensions.
            if (window.AppWindow.Presenter is not OverlappedPresenter)
            {
                var size = window.AppWindow.Size;
                window.AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                window.AppWindow.Resize(size);
            }
            if (window.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsAlwaysOnTop = value;
            }
        }
        if (!_isLoading)
        {
            SaveSettings();
        }
    }

    partial void OnHudPinModeChanged(int value)
    {
        if (!_isLoading)
        {
            SaveSettings();
        }
    }

    partial void OnOrganizeMediaByDateChanged(bool value)
    {
        // The in-memory setting is updated even during loading so media paths match the loaded
        // value; only persistence is skipped.
        Settings.OrganizeMediaByDate = value;
        if (!_isLoading)
        {
            AppSettings.Instance.Set("media.organizeByDate.v1", value);
        }
    }

    partial void OnIsAutomaticUpdateCheckEnabledChanged(bool value)
    {
        if (!_isLoading)
        {
            AppSettings.Instance.Set(AutomaticUpdateCheckEnabledSetting, value);
        }
    }

    /// <summary>
    /// These derived 4K properties have no backing fields, so bindings are refreshed by hand
    /// whenever an input they read changes.
    /// </summary>
    partial void OnVerifiedFourKFpsTierChanged(int value)
    {
        OnPropertyChanged(nameof(IsFourKVerified));
        OnPropertyChanged(nameof(CanRestore1080p));
        OnPropertyChanged(nameof(CanTestFourK60));
    }

    partial void OnIsFourKControlAvailableChanged(bool value)
    {
        OnPropertyChanged(nameof(CanTestFourK30));
        OnPropertyChanged(nameof(CanTestFourK60));
    }
}
