/*
 * Connects the main page to view-model, system-monitor, studio-appearance and high-contrast
 * events, and moves each change onto the UI thread before it touches controls. The name of a
 * changed view-model property decides which controls are refreshed, whether compiled bindings are
 * re-evaluated, and which update dialogs appear. Capture frames pass through a single-slot buffer
 * guarded by _pendingBitmapLock. StorePendingFrame keeps only the newest frame and returns true
 * only when no drain is marked in progress, so callers start one StartPendingFrameDrain at a time.
 * Flags record which event sources are attached so that a repeated subscribe does not attach
 * twice.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.ViewManagement;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views;

/// <summary>
/// 主窗口页面
/// </summary>
public sealed partial class MainPage : Page
{
    /// <summary>
    /// Set while ApplyStudioAppearanceOnUi is attached to StudioAppearance.Changed, and cleared
    /// once it is detached.
    /// </summary>
    private bool _appearanceSubscribed;
    /// <summary>
    /// Set while OnAccessibilityChanged is attached to _accessibility. It is cleared in a finally
    /// block even when detaching throws.
    /// </summary>
    private bool _contrastSubscribed;
    /// <summary>
    /// Gates RefreshPeriodicStatus, so a refresh queued before UnsubscribePeriodicStatus does
    /// nothing when it finally runs.
    /// </summary>
    private bool _periodicStatusSubscribed;
    private AccessibilitySettings _accessibility;
    /// <summary>
    /// Invoked on the UI thread when a view-model change arrives from another thread.
    /// </summary>
    private PropertyChangedEventHandler _viewModelPropertyChanged;

    private void UnsubscribeAppearanceEvents(object? sender, RoutedEventArgs? e)
    {
        if (_appearanceSubscribed)
        {
            StudioAppearance.Changed -= ApplyStudioAppearanceOnUi;
            _appearanceSubscribed = false;
        }
        if (!_contrastSubscribed) return;
        // The exception filter swallows and logs only that one HRESULT. Any other COM error
        // propagates, but finally still clears the flag.
        try { _accessibility.HighContrastChanged -= OnAccessibilityChanged; }
        catch (COMException ex) when (ex.HResult == unchecked((int)0x80070490))
        {
            // 进程正在退出时 AccessibilitySettings 事件提供方可能已不可用 (0x80070490)
            Helpers.Logger.Log("Appearance", "High contrast event provider unavailable during unsubscribe hr=0x80070490");
        }
        finally { _contrastSubscribed = false; }
    }

    private void RefreshPeriodicStatus()
    {
        if (!_periodicStatusSubscribed) return;
        this.CaptureHealthStatusDot.Fill = this.HealthGradeColor;
        this.CaptureHealthStatusTextBlock.Text = HealthGradeText;
        this.CaptureSystemClockTextBlock.Text = SystemClockText;
    }

    private void OnSystemMonitorPropertyChanged(object? sender, PropertyChangedEventArgs? args)
    {
        // Only HealthDisplay changes matter here; any other property name is ignored.
        if (args!.PropertyName != "HealthDisplay") return;
        // On the UI thread the refresh runs at once. Otherwise it is queued, and the TryEnqueue
        // result is ignored, so the refresh is silently dropped if the queue rejects it.
        if (DispatcherQueue.HasThreadAccess)
        {
            RefreshPeriodicStatus();
            return;
        }
        DispatcherQueue.TryEnqueue(RefreshPeriodicStatus);
    }

    private void SubscribePeriodicStatus(object? sender, RoutedEventArgs? e)
    {
        if (_periodicStatusSubscribed) return;
        // The flag is set before the handler is attached, so a second call returns early instead
        // of attaching twice.
        _periodicStatusSubscribed = true;
        // Each subscription passes a fresh Guid, while unsubscribing calls the overload without
        // one.
        ViewModel.SystemMonitor.SetPeriodicSnapshotsActive(true, Guid.NewGuid());
        ViewModel.SystemMonitor.PropertyChanged += OnSystemMonitorPropertyChanged;
        // Fills the status controls immediately instead of waiting for the first HealthDisplay
        // change.
        RefreshPeriodicStatus();
    }

    private void UnsubscribePeriodicStatus(object? sender, RoutedEventArgs? e)
    {
        // Clearing the flag first makes any refresh already queued return without touching
        // controls.
        _periodicStatusSubscribed = false;
        ViewModel.SystemMonitor.PropertyChanged -= OnSystemMonitorPropertyChanged;
        ViewModel.SystemMonitor.SetPeriodicSnapshotsActive(false);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!this.DispatcherQueue.HasThreadAccess)
        {
            // Only the property name is captured and re-raised on the dispatcher. The rest of this
            // method is skipped on the background call.
            var dispatched = DispatcherQueue.TryEnqueue(() => _viewModelPropertyChanged?.Invoke(ViewModel, new PropertyChangedEventArgs(e.PropertyName)));
            if (!dispatched)
                Logger.Log("MainPage", $"PropertyChanged UI dispatch unavailable: '{e.PropertyName}'");
            return;
        }

        if (e.PropertyName == "MeasuredFps")
        {
            CaptureFpsStatusTextBlock.Text = FpsText;
            CaptureFpsStatusTextBlock.Foreground = FpsColor;
        }
        if (e.PropertyName == "GameTimerDisplay")
        {
            GameTimerToolbarTextBlock.Text = GameTimerToolbarText;
            // The timer text is shown only when the toolbar policy allows status details, and
            // the view model also reports it as visible.
            GameTimerToolbarTextBlock.Visibility = _toolbarContentPolicy.ShowStatusDetails &&
                HasGameTimerToolbar == Visibility.Visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }
        // Bindings.Update re-evaluates every compiled binding on the page, so a binding that
        // depends on a newly added property needs its name here. Several names also fall through
        // to the targeted handlers below.
        switch (e.PropertyName)
        {
            case "IsGameMode":
            case "IsMirrored":
            case "PreviewScaleMode":
            case "IsRecording":
            case "IsCapturing":
            case "IsDirectorMode":
            case "HighlightCount":
            case "SelectedFormat":
            case "IsWatchingStudioProgram":
            case "Recommend4kSignalHeight":
            case "IsStudioProgramRecording":
            case "PassthroughVolumePercent":
            case "FourKVerificationSummary":
            case "IsRecordingPaused":
            case "SignalHealthState":
            case "IsHighlightDetectionEnabled":
            case "IsObsConflictWarningVisible":
            case "IsHardwareGiftPromptVisible":
            case "IsInstantReplayEnabled":
            case "IsInstantReplayRunning":
            case "Recommend4kSignalWidth":
            case "IsAudioMuted":
            case "RecordingMode":
            case "IsPririliaDevice":
            case "IsGameTimerRunning":
            case "ShowHighlightGuide":
            case "HighlightGuideStep":
            case "ReplayDurationDisplay":
            case "IsDeviceDisconnected":
            case "VerifiedFourKFpsTier":
            case "ObsConflictWarningMessage":
            case "IsRecommend4kBannerVisible":
            case "IsFourKUsb3GuidanceVisible":
                Bindings.Update();
                break;
        }
        if (e.PropertyName is "PhoneSourceStatus" or "IsCurrentAndroidControlUnlocked")
            UpdatePhoneSourcePresentation();
        if (e.PropertyName == "IsDeviceDisconnected")
        {
            UpdateDisconnectedOverlay();
            PreviewPanel.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
        }
        // IsPririliaDevice reaches Bindings.Update both in the switch above and here.
        if (e.PropertyName is "IsPririliaDevice" or "BrandBadgeText" or "HasVerifiedPririliaDevice" or "HasProMembership")
        {
            UpdateBrandBadge();
            Bindings.Update();
        }
        if (e.PropertyName == "ShowHighlightGuide" || e.PropertyName == "HighlightGuideStep")
            UpdateGuideDots();
        if (e.PropertyName == "IsGameMode") UpdateGameModeLayout();
        if (e.PropertyName == "IsSignalSleeping")
        {
            if (ViewModel.IsSignalSleeping) SleepOverlay.Show(ViewModel.SignalSleep.SleepReason);
            else SleepOverlay.Hide();
        }

        // This is an else-if chain, so a single change takes at most one update path. A forced
        // update shows the dialog only in preview mode; otherwise it starts the in-app update with
        // autoStart false.
        if (e.PropertyName == "ForceUpdate" && ViewModel.ForceUpdate)
        {
            if (ViewModel.IsUpdatePreviewMode)
                _ = ForceUpdateDialog.ShowForceUpdate(Content.XamlRoot,
                    ViewModel.UpdateUrl, ViewModel.UpdateMessage, ViewModel.UpdateReleaseNotes);
            else
                _ = ViewModel.TriggerInAppUpdateAsync(force: true, autoStart: false);
        }
        else if (e.PropertyName == "IsDeprecated" && ViewModel.IsDeprecated)
        {
            _ = ForceUpdateDialog.ShowDeprecated(Content.XamlRoot, ViewModel.UpdateMessage,
                ViewModel.UpdateUrl, ViewModel.UpdateReleaseNotes);
        }
        else if (e.PropertyName == "HasUpdate" && ViewModel.HasUpdate && !_shownOptionalUpdate)
        {
            // The flag is set before the dialog opens, so later HasUpdate notifications do not
            // show it again while the flag stays set.
            _shownOptionalUpdate = true;
            _ = ShowOptionalUpdateDialogAsync(ViewModel.LatestVersion, ViewModel.UpdateUrl);
        }

        if (e.PropertyName == "IsCapturing")
        {
            if (ViewModel.IsCapturing)
            {
                PreviewPanel.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
                PreviewPanel.ShowSignal();
                // PreviewCAS wins when its Amount is above zero; for example, 0.4 is reapplied and
                // PreviewFXAA is left untouched. At 0 the PreviewFXAA setting is reapplied
                // instead.
                if (ViewModel.IsNativeSpatialPreviewAvailable)
                {
                    if (PreviewCAS.Amount > 0f)
                        PreviewCAS.Set(PreviewCAS.Amount);
                    else
                        PreviewFXAA.Set(PreviewFXAA.Enabled);
                    PreviewVideoEnhancement.ReapplyCurrentForActiveEpoch();
                }
            }
            else
            {
                PreviewPanel.SetDisconnectedState(ViewModel.IsDeviceDisconnected);
                PreviewPanel.SetPhoneSourceConnectionState(PhoneStatus);
                // The no-signal view is shown only while connected, so the disconnected state set
                // just above is not replaced.
                if (!ViewModel.IsDeviceDisconnected)
                {
                    PreviewPanel.ShowNoSignal();
                }
            }

            UpdateBrandBadge();
        }
        if (e.PropertyName == "IsMirrored")
            PreviewPanel.SetMirrored(ViewModel.IsMirrored);
        if (e.PropertyName == "UserDataTimeFormat")
            Bindings.Update();
        if (e.PropertyName == "EffectiveReduceMotion") ApplySidebarMotion();
        // EffectiveReduceMotion also restarts the nudge animation with the current
        // ShowFullscreenNudge value.
        if (e.PropertyName == "ShowFullscreenNudge" || e.PropertyName == "EffectiveReduceMotion")
            AnimateFullscreenNudge(ViewModel.ShowFullscreenNudge);
    }

    private void PublishCurrentPresentation(CaptureService.CaptureBackend backend, CapturePublicationToken? phonePublication)
    {
        // A phone source renders only through the token's TryPublish, so a null token renders
        // nothing.
        if (backend == CaptureService.CaptureBackend.PhoneSource)
        {
            phonePublication?.TryPublish(() => ApplyBackendRender(backend));
            return;
        }
        if (backend == CaptureService.CaptureBackend.NativeCore)
        {
            // The native path first tries the capture service's own publication with an empty
            // callback. Only when that returns false does it render directly.
            if (!ViewModel.CaptureService.TryPublishCurrentNativePresentation(() => { }))
                ApplyBackendRender(backend);
        }
        else
        {
            ApplyBackendRender(backend);
        }
    }

    private bool StorePendingFrame(CaptureFrameReadyEventArgs frame)
    {
        bool shouldStartDrain = false;
        lock (_pendingBitmapLock)
        {
            // The newest frame replaces the older one, and the older frame's bitmap is disposed
            // under the lock. If frames A and B arrive during a drain, A is stored, then B
            // replaces it and A is disposed, and both calls return false.
            var old = _pendingFrame;
            _pendingFrame = frame;
            old?.Bitmap.Dispose();  // 丢弃旧帧

            // Returning false means a drain is already marked in progress, so the caller must not
            // start another.
            if (_frameUpdateInProgress) return shouldStartDrain;
            _frameUpdateInProgress = true;
            shouldStartDrain = true;
        }
        return shouldStartDrain;
    }

    /// <summary>
    /// This method is async void, so it catches failures itself; a caller cannot observe them.
    /// </summary>
    private async void StartPendingFrameDrain()
    {
        try
        { await DrainPendingFrameAsync(); }
        catch
        {
            // 处理失败时释放挂起帧并解除进行中标记，以便后续帧还能继续处理
            lock (_pendingBitmapLock)
            {
                // Resetting the flag and dropping the frame lets the next StorePendingFrame return
                // true and start a fresh drain.
                _frameUpdateInProgress = false;
                _pendingFrame?.Bitmap.Dispose();
                _pendingFrame = null;
            }
        }
    }

    private async Task ShowNativeCoreFailureDialogAsync()
    {
        try
        {
            // XamlRoot is null before the page is in the visual tree. In that case the dialog is
            // skipped and the diagnosis is recorded only in the log.
            var xamlRoot = Content?.XamlRoot;
            if (xamlRoot == null)
            {
                Helpers.Logger.Log("MainPage", "ShowNativeCoreFailureDialog: XamlRoot not ready — skipping dialog, diagnosis stays in log");
                return;
            }
            var dialog = new ContentDialog
            {
                Title = L10n.L("dialog/native_core_failed_title"),
                Content = NativeCoreHealth.Diagnosis,
                CloseButtonText = L10n.L("common/ok"),
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = xamlRoot
            };
            await dialog.ShowAsync();
        }
        catch (Exception ex)
        {
            // Any failure, including one from ShowAsync, is logged and not rethrown, so the
            // returned task completes normally.
            Helpers.Logger.Error("MainPage", ex, "ShowNativeCoreFailureDialog");
        }
    }
}
