/*
 * Keeps the page's status controls in step with the view model, the system monitor and appearance
 * events, and passes capture frames to a single drain loop. The nested pp class subscribes and
 * unsubscribes in matched Loaded/Unloaded pairs, using its own flags so repeated Loaded events add
 * no duplicate handlers. Changes raised off the UI thread are sent to the page's DispatcherQueue
 * before any control is touched. The scope classes carry a backend, page or frame for later
 * callbacks. FrameDrainScope shares _pendingFrame and _frameUpdateInProgress with the page under
 * _pendingBitmapLock, and callers must run QueueFrame before checking shouldStartDrain and calling
 * StartDrain.
 */
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SelvoNor.Views
{
    public sealed partial class MainPage : Page
    {
        private sealed partial class pp
        {
            /// <summary>
            /// Attaches the appearance and high-contrast handlers at most once each, then always
            /// calls knb.dox, even when both handlers were already attached.
            /// </summary>
            internal void OnAppearanceLoaded(object sender, RoutedEventArgs e)
            {
                // Loaded can fire again after an Unloaded or on re-templating, so the flag stops
                // the same handler from being added twice.
                if (!appearanceSubscribed)
                {
                    StudioAppearance.Changed += knb.doy;
                    appearanceSubscribed = true;
                }
                try
                {
                    // Only a COMException with this one HRESULT is caught, and any other failure
                    // propagates. When it is caught, contrastSubscribed stays false, so the next
                    // Loaded tries to subscribe again.
                    if (!contrastSubscribed)
                    {
                        accessibility.HighContrastChanged += knb.doz;
                        contrastSubscribed = true;
                    }
                }
                catch (COMException ex) when (ex.HResult == unchecked((int)0x80070490))
                {
                    Logger.Log("Appearance", "High contrast event provider unavailable hr=0x80070490; app theme remains active");
                }
                knb.dox();
            }

            /// <summary>
            /// Reverses OnAppearanceLoaded, removing only the handlers whose flags show they were
            /// attached.
            /// </summary>
            internal void OnAppearanceUnloaded(object sender, RoutedEventArgs e)
            {
                if (appearanceSubscribed)
                {
                    StudioAppearance.Changed -= knb.doy;
                    appearanceSubscribed = false;
                }
                // When the contrast subscription failed or never happened, there is nothing to
                // remove and no COM call is made.
                if (!contrastSubscribed)
                {
                    return;
                }
                try
                {
                    accessibility.HighContrastChanged -= knb.doz;
                }
                catch (COMException ex) when (ex.HResult == unchecked((int)0x80070490))
                {
                    Logger.Log("Appearance", "High contrast event provider unavailable during unsubscribe hr=0x80070490");
                }
                finally
                {
                    // The flag is cleared even when removal throws, so a later Loaded always
                    // attempts a fresh subscription.
                    contrastSubscribed = false;
                }
            }

            /// <summary>
            /// Copies the health dot colour, health text and clock text from knb into their
            /// controls. The flag check drops refreshes that were queued on the dispatcher before
            /// OnHealthStatusUnloaded ran.
            /// </summary>
            internal void RefreshHealthStatus()
            {
                if (!periodicStatusSubscribed)
                {
                    return;
                }
                knb.CaptureHealthStatusDot.Fill = knb.HealthGradeColor;
                knb.CaptureHealthStatusTextBlock.Text = knb.HealthGradeText;
                knb.CaptureSystemClockTextBlock.Text = knb.SystemClockText;
            }

            internal void OnSystemMonitorPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                if (args.PropertyName != "HealthDisplay")
                {
                    return;
                }
                // Changes raised on a worker thread are queued to the UI thread. The bool from
                // TryEnqueue is ignored, so a refresh that cannot be queued is lost.
                if (knb.DispatcherQueue.HasThreadAccess)
                {
                    RefreshHealthStatus();
                    return;
                }
                knb.DispatcherQueue.TryEnqueue(RefreshHealthStatus);
            }

            internal void OnHealthStatusLoaded(object sender, RoutedEventArgs e)
            {
                if (periodicStatusSubscribed)
                {
                    return;
                }
                // The flag must be true before RefreshHealthStatus runs, or that call returns
                // early. The first refresh shows current values without waiting for a
                // HealthDisplay change.
                periodicStatusSubscribed = true;
                knb.ViewModel.SystemMonitor.PropertyChanged += OnSystemMonitorPropertyChanged;
                RefreshHealthStatus();
            }

            internal void OnHealthStatusUnloaded(object sender, RoutedEventArgs e)
            {
                // Runs without a guard, so an Unloaded that arrives without a matching Loaded
                // still clears the flag and removes the handler.
                periodicStatusSubscribed = false;
                knb.ViewModel.SystemMonitor.PropertyChanged -= OnSystemMonitorPropertyChanged;
            }

            /// <summary>
            /// Maps each view-model property change to the controls it affects. The checks are
            /// independent ifs, so one name can reach several branches. For example,
            /// IsDeviceDisconnected refreshes bindings in the switch and then updates the overlay
            /// and preview panel.
            /// </summary>
            internal void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!knb.DispatcherQueue.HasThreadAccess)
                {
                    // Only the name string is captured for the queued lambda, and new event args
                    // are built from it. The lambda replays the change through
                    // viewModelPropertyChanged on the UI thread and does nothing if that delegate
                    // is null.
                    string propertyName = e.PropertyName;
                    if (!knb.DispatcherQueue.TryEnqueue(() =>
                    {
                        viewModelPropertyChanged?.Invoke(knb.ViewModel, new PropertyChangedEventArgs(propertyName));
                    }))
                    {
                        // TryEnqueue returns false once the dispatcher queue is shutting down. In
                        // that case the change is only logged and no UI update happens.
                        Logger.Log("MainPage", "PropertyChanged UI dispatch unavailable: '" + propertyName + "'");
                    }
                    return;
                }

                if (e.PropertyName == "MeasuredFps")
                {
                    knb.CaptureFpsStatusTextBlock.Text = knb.FpsText;
                    knb.CaptureFpsStatusTextBlock.Foreground = knb.FpsColor;
                }
                if (e.PropertyName == "GameTimerDisplay")
                {
                    knb.GameTimerToolbarTextBlock.Text = knb.GameTimerToolbarText;
                    // The timer text is visible only when the toolbar policy allows status details
                    // and HasGameTimerToolbar is Visible. If either condition fails, the text is
                    // collapsed.
                    knb.GameTimerToolbarTextBlock.Visibility = knb._toolbarContentPolicy.ShowStatusDetails && knb.HasGameTimerToolbar == Visibility.Visible
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }

                // Every name listed here calls Bindings.Update, which refreshes all compiled
                // bindings on the page. This happens before any of the more specific handling
                // below.
                switch (e.PropertyName)
                {
                    case "IsGameMode":
                    case "IsMirrored":
                    case "PreviewScaleMode":
                    case "IsRecording":
                    case "IsCapturing":
                    case "IsFinalizingRecording":
                    case "ReplayDurationDisplay":
                    case "IsDirectorMode":
                    case "HighlightCount":
                    case "SelectedFormat":
                    case "BrandBadgeText":
                    case "IsWatchingStudioProgram":
                    case "Recommend4kSignalHeight":
                    case "IsStudioProgramRecording":
                    case "PassthroughVolumePercent":
                    case "FourKVerificationSummary":
                    case "ToolbarUpgradeVisibility":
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
                    case "ToolbarUpgradeText":
                    case "IsDeviceDisconnected":
                    case "VerifiedFourKFpsTier":
                    case "ObsConflictWarningMessage":
                    case "IsRecommend4kBannerVisible":
                    case "IsFourKUsb3GuidanceVisible":
                        knb.Bindings.Update();
                        break;
                }

                if (e.PropertyName == "PhoneSourceStatus" || e.PropertyName == "IsCurrentAndroidControlUnlocked")
                {
                    knb.UpdatePhoneSourcePresentation();
                }
                if (e.PropertyName == "IsDeviceDisconnected")
                {
                    knb.UpdateDisconnectedOverlay();
                    knb.PreviewPanel.SetDisconnectedState(knb.ViewModel.IsDeviceDisconnected);
                }
                // HasVerifiedPririliaDevice and HasProMembership are not in the list above, so
                // this branch triggers its own binding update after refreshing the badge.
                if (e.PropertyName == "IsPririliaDevice" || e.PropertyName == "BrandBadgeText" || e.PropertyName == "HasVerifiedPririliaDevice" || e.PropertyName == "HasProMembership")
                {
                    knb.UpdateBrandBadge();
                    knb.Bindings.Update();
                }
                if (e.PropertyName == "ShowHighlightGuide" || e.PropertyName == "HighlightGuideStep")
                {
                    knb.UpdateGuideDots();
                }
                if (e.PropertyName == "IsGameMode")
                {
                    knb.UpdateGameModeLayout();
                }

                // These branches are chained, but each tests a different name, so at most one runs
                // per event. Each runs only when the flag turned true, and the returned tasks are
                // discarded without being awaited.
                if (e.PropertyName == "ForceUpdate" && knb.ViewModel.ForceUpdate)
                {
                    if (knb.ViewModel.IsUpdatePreviewMode)
                    {
                        _ = ForceUpdateDialog.ShowForceUpdate(knb.Content.XamlRoot, knb.ViewModel.UpdateUrl, knb.ViewModel.UpdateMessage, knb.ViewModel.UpdateReleaseNotes, knb.ViewModel.LatestVersion);
                    }
                    else
                    {
                        _ = knb.ViewModel.TriggerInAppUpdateAsync(true, false);
                    }
                }
                else if (e.PropertyName == "IsDeprecated" && knb.ViewModel.IsDeprecated)
                {
                    _ = ForceUpdateDialog.ShowDeprecated(knb.Content.XamlRoot, knb.ViewModel.UpdateMessage, knb.ViewModel.UpdateUrl, knb.ViewModel.UpdateReleaseNotes);
                }
                else if (e.PropertyName == "HasUpdate" && knb.ViewModel.HasUpdate && !knb._shownOptionalUpdate)
                {
                    // The flag is set before the dialog task starts, so a second HasUpdate=true
                    // while the first dialog is open shows nothing. Nothing shown here resets the
                    // flag.
                    knb._shownOptionalUpdate = true;
                    _ = knb.ShowOptionalUpdateDialogAsync(knb.ViewModel.LatestVersion, knb.ViewModel.UpdateUrl);
                }

                if (e.PropertyName == "IsCapturing")
                {
                    if (knb.ViewModel.IsCapturing)
                    {
                        knb.PreviewPanel.SetDisconnectedState(knb.ViewModel.IsDeviceDisconnected);
                        knb.PreviewPanel.ShowSignal();
                        // Native spatial preview settings are applied again when capture starts.
                        // CAS takes priority: with an amount of 0.3 only CAS is set, and with 0
                        // only FXAA is set. Video enhancement is reapplied in both cases.
                        if (knb.ViewModel.IsNativeSpatialPreviewAvailable)
                        {
                            if (PreviewCAS.Amount > 0f)
                            {
                                PreviewCAS.Set(PreviewCAS.Amount, false);
                            }
                            else
                            {
                                PreviewFXAA.Set(PreviewFXAA.Enabled, false);
                            }
                            PreviewVideoEnhancement.ReapplyCurrentForActiveEpoch();
                        }
                    }
                    else
                    {
                        knb.PreviewPanel.SetDisconnectedState(knb.ViewModel.IsDeviceDisconnected);
                        knb.PreviewPanel.SetPhoneSourceConnectionState(knb.PhoneStatus);
                        // The no-signal view appears only while the device is still connected, so
                        // a disconnected device keeps the state set just above.
                        if (!knb.ViewModel.IsDeviceDisconnected)
                        {
                            knb.PreviewPanel.ShowNoSignal();
                        }
                    }
                    knb.UpdateBrandBadge();
                }
                if (e.PropertyName == "IsMirrored")
                {
                    knb.PreviewPanel.SetMirrored(knb.ViewModel.IsMirrored);
                }
                if (e.PropertyName == "UserDataTimeFormat")
                {
                    knb.Bindings.Update();
                }
                if (e.PropertyName == "EffectiveReduceMotion")
                {
                    knb.ApplySidebarMotion();
                }
                // EffectiveReduceMotion reaches this branch and the one above it, so the nudge
                // animates again with the current ShowFullscreenNudge value.
                if (e.PropertyName == "ShowFullscreenNudge" || e.PropertyName == "EffectiveReduceMotion")
                {
                    knb.AnimateFullscreenNudge(knb.ViewModel.ShowFullscreenNudge);
                }
            }
        }

        /// <summary>
        /// Captures a backend and its page so that ApplyBackend can be passed as a parameterless
        /// callback that runs page.dps with that backend.
        /// </summary>
        private sealed class BackendPresentationScope
        {
            public CaptureService.CaptureBackend backend;
            public MainPage page;

            internal void ApplyBackend()
            {
                page.dps(backend);
            }
        }

        private sealed class PhonePresentationScope
        {
            public CapturePublicationToken phonePublication;
            public BackendPresentationScope backendScope;

            /// <summary>
            /// For PhoneSource, the token decides whether ApplyBackend runs, and a null token means
            /// nothing happens. For Native, page.dps runs only when the capture service declines to
            /// publish. For every other backend, page.dps runs directly.
            /// </summary>
            internal void Publish()
            {
                if (backendScope.backend == CaptureService.CaptureBackend.PhoneSource)
                {
                    phonePublication?.TryPublish(backendScope.ApplyBackend);
                    return;
                }
                if (backendScope.backend == CaptureService.CaptureBackend.Native)
                {
                    // The callback passed is empty, so when publishing succeeds page.dps is not
                    // called. A false result falls back to calling it directly.
                    if (!backendScope.page.ViewModel.CaptureService.TryPublishCurrentNativePresentation(() => { }))
                    {
                        backendScope.page.dps(backendScope.backend);
                    }
                }
                else
                {
                    backendScope.page.dps(backendScope.backend);
                }
            }
        }

        /// <summary>
        /// Hands one arriving frame to the page's latest-wins slot. shouldStartDrain reports
        /// whether this caller must start the drain.
        /// </summary>
        private sealed class FrameDrainScope
        {
            public MainPage page;
            public CaptureFrameReadyEventArgs frame;
            public bool shouldStartDrain;

            internal void QueueFrame()
            {
                lock (page._pendingBitmapLock)
                {
                    // The newest frame replaces the pending one, and the bitmap of the replaced
                    // frame is disposed. For example, if frames A and B arrive while a drain is
                    // running, A's bitmap is disposed and only B stays pending.
                    var previous = page._pendingFrame;
                    page._pendingFrame = frame;
                    previous?.Bitmap.Dispose();
                    // When a drain is already running, shouldStartDrain stays false, so at most
                    // one drain is started while the in-progress flag is set.
                    if (page._frameUpdateInProgress)
                    {
                        return;
                    }
                    page._frameUpdateInProgress = true;
                    shouldStartDrain = true;
                }
            }

            /// <summary>
            /// Being async void, this method catches every exception itself so that none escapes to
            /// the caller's context.
            /// </summary>
            internal async void StartDrain()
            {
                try
                {
                    await page.DrainPendingFrameAsync();
                }
                catch
                {
                    // Clearing the in-progress flag after a failure lets the next QueueFrame start
                    // a new drain. Without it, every later QueueFrame would see a running drain
                    // and none would start. The frame left behind is disposed and removed.
                    lock (page._pendingBitmapLock)
                    {
                        page._frameUpdateInProgress = false;
                        page._pendingFrame?.Bitmap.Dispose();
                        page._pendingFrame = null;
                    }
                }
            }
        }
    }
}
