/*
 * Supplies the bindable text, glyphs, brushes and visibilities that MainPage's menu flyout, notice
 * banners, recording pills, mode strip and toolbar read, plus the click handlers those surfaces
 * raise. Almost every property is computed on each read from ViewModel state, the localization
 * lookup L, StudioText keys, or the page fields _toolbarLayoutMode, _isCompactPreviewMode and
 * _sidebarVisible. Nothing here raises change notifications, so a binding shows a new value only
 * when it is re-evaluated. The avatar getter is the only one that caches, through
 * _accountAvatarIdentity and _accountAvatarSource. Handlers mostly flip ViewModel flags or call
 * ViewModel operations, and the two async handlers disable their button until their work ends.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using static SelvoNor.Helpers.L10n;

namespace SelvoNor.Views
{
    public sealed partial class MainPage : Page
    {
        // ===== V2.1 lab-build Menu flyout strings =====
        //
        // Localized labels for the lab-build menu items that are added on top
        // of the regular Menu flyout.
        public string MenuV21PictureTabLabel
            => L("v21_hub/top_open_tab");
        public string MenuV21HighlightTabLabel
            => L("v21_hub/tab/highlight_guide");
        public string MenuV21VirtualCameraLabel
        {
            get
            {
                // Uses a hard-coded per-language table instead of an L key; any language code
                // other than the three listed falls back to the English text.
                var label = SelvoNor.Helpers.L10n.GetCurrentLanguage() switch
                {
                    "zh-Hans" => "虚拟摄像头（OBS / 直播软件）",
                    "zh-Hant" => "虛擬攝影機（OBS / 直播軟體）",
                    "ja"      => "仮想カメラ（OBS / 配信ソフト）",
                    _         => "Virtual Camera (OBS / Streaming Apps)"
                };
                // Reads the live controller state on each get, so the check-mark prefix appears or
                // disappears the next time the menu binding is evaluated.
                return SinglePreviewVirtualCameraController.IsActive ? "✓ " + label : label;
            }
        }

        public string MenuV21InboxLabel
            => L("highlight/inbox/title");
        public string MenuV21GuideLabel
            => L("v21_hub/top_guide_btn");

        /// <summary>
        /// V2.1 lab-build top-menu action dispatcher.
        /// </summary>
        internal void ExecuteV21MenuAction(string action)
        {
            // The whole dispatcher is a no-op unless the lab hub is active, and an action string
            // matching no case falls through the switch with no effect.
            if (!global::SelvoNor.Controls.V21HubCoordinator.IsV21LabHubActive)
                return;

            switch (action)
            {
                case "ToggleMaster":
                    // Passes true only when the current Enabled value is 0, so the call flips the
                    // master switch: Enabled 0 gives SetMasterEnabled(true), and any nonzero value
                    // gives false.
                    global::SelvoNor.Controls.VideoEnhancementControls.SetMasterEnabled(
                        global::SelvoNor.Helpers.PreviewVideoEnhancement.CurrentConfig.Enabled == 0);
                    // Tab 0 is the tab that "OpenPictureTab" selects, so the user lands on the tab
                    // whose state just changed.
                    global::SelvoNor.Controls.V21HubCoordinator.SelectTab(0);
                    break;
                case "ToggleCompare":
                    global::SelvoNor.Controls.VideoEnhancementControls.ToggleSplitCompare();
                    global::SelvoNor.Controls.V21HubCoordinator.SelectTab(0);
                    break;
                case "Scenario0":
                case "Scenario1":
                case "Scenario2":
                case "Scenario3":
                    // Strips the "Scenario" prefix and parses the digit, so "Scenario2" becomes
                    // Substring(8) = "2", then 2. Only the four listed labels reach this call, so
                    // the parse cannot fail.
                    global::SelvoNor.Controls.V21HubCoordinator.TriggerScenario(
                        int.Parse(action.Substring("Scenario".Length)));
                    break;
                case "OpenPictureTab":
                    global::SelvoNor.Controls.V21HubCoordinator.SelectTab(0);
                    break;
                case "OpenHighlightTab":
                    global::SelvoNor.Controls.V21HubCoordinator.SelectTab(1);
                    break;
                case "ToggleVirtualCamera":
                    global::SelvoNor.Controls.V21HubCoordinator.SelectTab(0);
                    // Starting the camera needs entitlement or lab access, but a running camera
                    // can always be toggled off. For example, IsActive false with no entitlement
                    // opens the membership prompt instead of toggling.
                    if (!SinglePreviewVirtualCameraController.IsActive
                        && !SinglePreviewVirtualCameraController.IsEntitledOrLab(ViewModel))
                    {
                        ViewModel.RequireMembershipFeature(
                            WindowsMembershipFeature.Beauty,
                            "pro/beauty_locked");
                    }
                    else
                    {
                        // The task is discarded, so the menu returns at once and this method does
                        // not observe a failure inside ToggleAsync.
                        _ = SinglePreviewVirtualCameraController.ToggleAsync();
                    }
                    break;
                case "OpenInbox":
                    global::SelvoNor.Controls.V21HubCoordinator.SelectTab(1);
                    // Tab 1 is selected first so the inbox opens over the highlight tab, using the
                    // page's current theme.
                    ViewModel.TryOpenV21HighlightInbox(ActualTheme);
                    break;
                case "OpenGuide":
                    // Unlike the other actions, this one opens a shared window and changes no hub
                    // tab.
                    global::SelvoNor.Controls.V21GuideWindow.ShowShared(ActualTheme, ViewModel);
                    break;
            }
        }

        // ===== Account entry =====
        // A signed-in user sees their own name instead of the generic
        // "Account" label.
        public string AccountEntryLabel =>
            ViewModel.AccountProfile.IsSignedIn
                ? ViewModel.AccountProfile.DisplayName
                : L("account/dialog_title");

        // Account avatar image shown next to the entry label. Null when the
        // user is signed out or the account has no avatar. The BitmapImage is
        // cached by account id and avatar URI so repeated binding refreshes
        // reuse the same instance.
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage? AccountAvatarSource
        {
            get
            {
                // When signed out, the profile is treated as null, so the avatar URI and the
                // identity below are null too.
                var accountProfile = ViewModel.AccountProfile.IsSignedIn ? ViewModel.AccountProfile.Profile : null;
                var uri = accountProfile?.AvatarUri;
                // The identity joins account id and absolute URI with "|"; it is null whenever
                // there is no avatar URI.
                var identity = uri is null ? null : accountProfile!.AccountId + "|" + uri.AbsoluteUri;
                // A matching identity returns the cached instance, so repeated binding reads
                // create no new BitmapImage. A changed account id or avatar URI misses the cache.
                if (identity == _accountAvatarIdentity) return _accountAvatarSource;

                _accountAvatarIdentity = identity;
                // Stores the new identity and source together. A missing avatar stores a null
                // source, which later reads with a null identity return as a hit.
                return _accountAvatarSource = uri is null
                    ? null
                    : new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(uri);
            }
        }

        // ===== Menu flyout shortcut keycap text =====
        // Taken from ShortcutCatalog for each command.
        public string RecordShortcutText => ShortcutText(AppCommandId.ToggleRecording);

        public string ScreenshotShortcutText => ShortcutText(AppCommandId.TakeScreenshot);

        public string FullscreenShortcutText => ShortcutText(AppCommandId.ToggleFullscreen);

        public string SidebarShortcutText => ShortcutText(AppCommandId.ToggleSidebar);

        public string HudShortcutText => ShortcutText(AppCommandId.ToggleHud);

        public string AlwaysOnTopShortcutText => ShortcutText(AppCommandId.ToggleAlwaysOnTop);

        public string CompactPreviewShortcutText => ShortcutText(AppCommandId.ToggleCompactPreview);

        public string RefreshShortcutText => ShortcutText(AppCommandId.RefreshDevices);

        public string MuteShortcutText => ShortcutText(AppCommandId.ToggleMute);

        public string AdjustmentShortcutText => ShortcutText(AppCommandId.OpenAdjustment);

        /// <summary>
        /// Unlike its neighbours, this is a localized title rather than a keycap looked up in the
        /// catalog.
        /// </summary>
        public string MonitoringToolsText => L("guides/title");

        public string SettingsShortcutText => ShortcutText(AppCommandId.OpenSettings);

        public string LogsShortcutText => ShortcutText(AppCommandId.OpenLogs);

        public string ShortcutsShortcutText => ShortcutText(AppCommandId.ShowShortcuts);

        /// <summary>
        /// Queries the catalog on every call, so each keycap shows whatever ShortcutFor returns
        /// when the binding is evaluated.
        /// </summary>
        private static string ShortcutText(AppCommandId id)
            => ShortcutCatalog.ShortcutFor(id).DisplayText;

        // ----- OBS conflict banner content -----

        /// <summary>Localized title for the warning banner.</summary>
        public string ObsConflictTitle => L("infobar/obs_conflict/title");

        /// <summary>Localized label for the "Preempt OBS" button inside the banner.</summary>
        public string PreemptObsLabel => L("infobar/obs_conflict/preempt_button");

        /// <summary>Localized tooltip for the banner's dismiss (×) button.</summary>
        public string DismissTooltip => L("infobar/obs_conflict/dismiss_tooltip");

        /// <summary>Visibility for the OBS conflict warning.</summary>
        public Microsoft.UI.Xaml.Visibility ObsConflictBannerVisibility =>
            ViewModel.IsObsConflictWarningVisible
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Only hides the banner for now; no OBS process is touched, and nothing is persisted here.
        /// </summary>
        private void OnObsConflictDismissClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Banner visibility follows this flag through ObsConflictBannerVisibility on the next
            // binding evaluation.
            ViewModel.IsObsConflictWarningVisible = false;
            Logger.Log("MainPage", "OBS conflict banner dismissed by user (× button)");
        }

        /// <summary>
        /// Banner button handler: closes running OBS processes on a background
        /// thread and reports the result with a toast. The device watcher picks
        /// up the released device on its own.
        /// </summary>
        private async void OnPreemptObsClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Disable the button while the close operation runs so a rapid
            // double-click doesn't start a second one.
            if (sender is Microsoft.UI.Xaml.Controls.Button btn) btn.IsEnabled = false;
            try
            {
                // The banner is hidden and the in-progress toast is shown before the close work
                // starts, so the user gets feedback right away.
                ViewModel.IsObsConflictWarningVisible = false;
                ViewModel.ShowToast(L("infobar/obs_conflict/preempt_in_progress"));

                // Task.Run keeps process shutdown off the UI thread. The await resumes on the UI
                // context, so the toast calls after it run there. An exception thrown inside
                // CloseRunningObs surfaces at this await.
                int closed = await System.Threading.Tasks.Task.Run(
                    () => ObsConflictDetector.CloseRunningObs());

                Logger.Log("MainPage",
                    $"User clicked Preempt-OBS — CloseRunningObs returned closed={closed} processes; " +
                    $"DeviceWatcher will pick up the released device automatically");

                // Any count above zero reports success. Zero, or any other non-positive count,
                // shows the "no target" message rather than an error.
                ViewModel.ShowToast(closed > 0
                    ? L("infobar/obs_conflict/preempt_succeeded")
                    : L("infobar/obs_conflict/preempt_no_target"));
            }
            catch (Exception ex)
            {
                // The banner stays hidden after a failure, since it was already cleared before the
                // work began; only the failure toast tells the user.
                Logger.Error("MainPage", ex, "OnPreemptObsClick failed");
                ViewModel.ShowToast(L("infobar/obs_conflict/preempt_failed"));
            }
            finally
            {
                // Runs on success, failure and early exit alike, so the button is re-enabled in
                // every case.
                if (sender is Microsoft.UI.Xaml.Controls.Button btn2) btn2.IsEnabled = true;
            }
        }

        // ----- 4K USB3.0 LINK-SPEED GUIDANCE CARD -----

        /// <summary>
        /// Visibility for the 4K USB3 guidance card, driven by the ViewModel flag.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility FourKUsb3GuidanceVisibility =>
            ViewModel.IsFourKUsb3GuidanceVisible
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Body copy for the guidance card: the unsupported-status text plus the
        /// first troubleshooting step.
        /// </summary>
        public string FourKUsb3GuidanceBody
        {
            get
            {
                // Trimming first means leading whitespace in the localized text cannot hide the
                // step marker checked below.
                var checkline = L("troubleshoot/stuttering_step1").Trim();
                // If the loc text starts with a numbered step marker, strip it.
                if (checkline.StartsWith("1.", System.StringComparison.Ordinal))
                    checkline = checkline[2..].TrimStart();
                // For example, a step text "1.  Check the cable" becomes "Check the cable",
                // appended after the unsupported-status text with a " · " separator.
                return L("res4k/status/unsupported") + " · " + checkline;
            }
        }

        /// <summary>
        /// Dismiss button: hides the guidance card.
        /// </summary>
        private void OnDismissFourKUsb3GuidanceClick(
            object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Hiding, and any bookkeeping behind it, is left to the ViewModel call.
            ViewModel.DismissFourKUsb3Guidance();
        }

        // ----- 4K RECOMMEND BANNER (post-1080p-switch hint) -----

        /// <summary>
        /// Visibility for the recommend-4K banner.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility Recommend4kBannerVisibility =>
            ViewModel.IsRecommend4kBannerVisible
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>Localized banner title.</summary>
        public string Recommend4kTitle =>
            L("infobar/recommend_4k/title");

        /// <summary>
        /// Localized banner body with the current signal width and height.
        /// </summary>
        public string Recommend4kBody =>
            L("infobar/recommend_4k/body",
                ViewModel.Recommend4kSignalWidth,
                ViewModel.Recommend4kSignalHeight);

        /// <summary>Localized label for the "Switch to 4K validation" button.</summary>
        public string SwitchTo4kLabel =>
            L("infobar/recommend_4k/switch_button");

        /// <summary>Localized label for the permanent suppression button.</summary>
        public string DontShowAgain4kLabel =>
            L("infobar/recommend_4k/dont_show_again_button");

        /// <summary>Localized tooltip for the X dismiss button.</summary>
        public string Recommend4kDismissTooltip =>
            L("infobar/recommend_4k/dismiss_tooltip");

        /// <summary>
        /// Primary CTA — switches the device that flagged 1080p to 4K. Errors
        /// are logged instead of crashing the app.
        /// </summary>
        private async void OnSwitchTo4kClick(
            object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Disable the button while the switch runs so a rapid double-click
            // doesn't start a second switch.
            if (sender is Microsoft.UI.Xaml.Controls.Button btn) btn.IsEnabled = false;
            try
            {
                // A null target means the banner outlived the device that raised it. The null
                // branch hides the banner and returns, and the finally block still re-enables the
                // button.
                var targetDevice = ViewModel.Recommend4kTargetDevice;
                if (targetDevice == null)
                {
                    Logger.Log("MainPage",
                        "OnSwitchTo4kClick: no target device — banner state stale, dismissing");
                    ViewModel.IsRecommend4kBannerVisible = false;
                    return;
                }

                Logger.Log("MainPage",
                    $"User clicked Switch-to-4K — device='{targetDevice.Name}'");
                // Failures propagate to the catch below, which logs only; no toast is shown for a
                // failed switch.
                await ViewModel.SwitchTo4kAsync(targetDevice);
            }
            catch (Exception ex)
            {
                Logger.Error("MainPage", ex,
                    "OnSwitchTo4kClick failed (rollback should have run inside SwitchTo4kAsync)");
            }
            finally
            {
                // Re-enables the button after success, failure or the stale-state early return.
                if (sender is Microsoft.UI.Xaml.Controls.Button btn2) btn2.IsEnabled = true;
            }
        }

        /// <summary>
        /// Permanent suppression — persists the flag through
        /// ViewModel.DismissRecommend4kForever.
        /// </summary>
        private void OnDontShowAgain4kClick(
            object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Applies the same stale-state guard as the switch handler: with no target there is
            // nothing to persist, so the banner is just hidden.
            var targetDevice = ViewModel.Recommend4kTargetDevice;
            if (targetDevice == null)
            {
                ViewModel.IsRecommend4kBannerVisible = false;
                return;
            }

            Logger.Log("MainPage",
                $"User clicked Don't-Show-Again — persisting for device='{targetDevice.Name}'");
            // Persists suppression keyed to this device.
            ViewModel.DismissRecommend4kForever(targetDevice);
        }

        /// <summary>
        /// Soft dismiss — hides the banner for this session without persisting.
        /// </summary>
        private void OnDismissRecommend4kClick(
            object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Logger.Log("MainPage",
                "User dismissed recommend-4K banner (session only — banner may re-fire on next device select)");
            // Only the session flag changes; a later device selection can raise the banner again.
            ViewModel.IsRecommend4kBannerVisible = false;
        }

        /// <summary>
        /// Mode 0 means fit, and any other value is treated as fill, the same test FitFillLabel and
        /// FitFillIcon use.
        /// </summary>
        public string FitFillTooltip => ViewModel.PreviewScaleMode == 0
            ? L("sidebar/scale_fit")
            : L("sidebar/scale_fill");

        public string FitFillLabel
        {
            get
            {
                var label = ViewModel.PreviewScaleMode == 0
                    ? L("sidebar/scale_fit")
                    : L("sidebar/scale_fill");
                // Outside the compact toolbar layout the full localized label is returned
                // unchanged.
                if (_toolbarLayoutMode != ToolbarLayoutMode.Compact)
                    return label;

                var suffixIndex = label.IndexOf(" (", StringComparison.Ordinal);
                // Compact layout cuts at the first " (", so "Fit (keep ratio)" becomes "Fit". An
                // index of -1 (no suffix) or 0 (label starts with it) leaves the label whole.
                return suffixIndex > 0 ? label[..suffixIndex] : label;
            }
        }

        public string FitFillIcon => ViewModel.PreviewScaleMode == 0
            ? "\uE73F"
            : "\uE9A6";

        // ----- Bound visibility/text properties -----

        public Microsoft.UI.Xaml.Visibility ToolbarVisibility =>
            ViewModel.IsGameMode || _isCompactPreviewMode
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;
        /// <summary>
        /// All three conditions must hold, so game mode or compact preview hides the sidebar even
        /// while _sidebarVisible is true.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility SidebarVisibility =>
            !ViewModel.IsGameMode && !_isCompactPreviewMode && _sidebarVisible
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// The state-to-brush mapping lives in CaptureSignalHealthPresentation; this property only
        /// forwards the current state.
        /// </summary>
        public Microsoft.UI.Xaml.Media.SolidColorBrush SignalDotColor =>
            CaptureSignalHealthPresentation.Brush(ViewModel.SignalHealthState);
        /// <summary>
        /// Accessible name built as a StudioText label, ": ", then the live status text.
        /// </summary>
        public string CaptureStatusAutomationName =>
            Studio.StudioText.Key("s_eb59661ad0") + ": " + ViewModel.CaptureSignalStatusText;
        /// <summary>
        /// The record button stays disabled for the whole finalizing phase, whatever the recording
        /// flags say.
        /// </summary>
        public bool IsRecordButtonEnabled => !ViewModel.IsFinalizingRecording;

        /// <summary>
        /// Top-right "Recording X" pill — only while recording and not finalizing.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility LiveRecordingPillVisibility =>
            ViewModel.IsRecording && !ViewModel.IsFinalizingRecording
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Top-right "Finalizing" pill — visible only while the recording is
        /// being finalized.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility FinalizingRecordingPillVisibility =>
            ViewModel.IsFinalizingRecording
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>"Finalizing video &amp; highlights…" label shown inside that pill.</summary>
        public string FinalizingRecordingLabel =>
            SelvoNor.Helpers.L10n.GetCurrentLanguage() switch
            {
                "zh-Hans" => "正在封装保存视频并生成高光…",
                "zh-Hant" => "正在封裝儲存影片並產生高光…",
                "ja"      => "動画を保存してハイライトを生成中…",
                _         => "Finalizing video & highlights…"
            };

        /// <summary>Status-strip record icon — Clock while finalizing.</summary>
        public string RecordIcon =>
            ViewModel.IsFinalizingRecording
                ? "\uE895" // Clock
                : (ViewModel.IsRecording || ViewModel.IsStudioProgramRecording
                    ? "\uE71A" // Square
                    : "\uE7C8"); // Video

        /// <summary>
        /// Priority runs finalizing, then normal recording, then studio program recording, then
        /// idle, so finalizing text wins even while IsRecording is still true.
        /// </summary>
        public string RecordButtonText =>
            ViewModel.IsFinalizingRecording
                ? (SelvoNor.Helpers.L10n.GetCurrentLanguage() switch
                    {
                        "zh-Hans" => "正在封装…",
                        "zh-Hant" => "正在封裝…",
                        "ja"      => "保存中…",
                        _         => "Saving…"
                    })
                : (ViewModel.IsRecording ? L("toolbar/stop") :
                   ViewModel.IsStudioProgramRecording ? StudioText.Key("s_3637c2c9cc") :
                   L("toolbar/full_recording"));

        /// <summary>True while the preview is the normal single source view.</summary>
        public bool IsSingleViewMode => !ViewModel.IsDirectorMode;

        /// <summary>Visible in single view only.</summary>
        public Microsoft.UI.Xaml.Visibility SingleViewVisibility =>
            IsSingleViewMode ? Microsoft.UI.Xaml.Visibility.Visible
                             : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Uses the same single-view condition as SingleViewVisibility.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility ToolbarPririliaLinkVisibility =>
            IsSingleViewMode ? Microsoft.UI.Xaml.Visibility.Visible
                             : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Collapsed in the simple layout regardless of view mode.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility AudioToolbarVisibility =>
            IsSimpleLayout ? Microsoft.UI.Xaml.Visibility.Collapsed
                           : Microsoft.UI.Xaml.Visibility.Visible;

        /// <summary>
        /// Needs both single view and a non-simple layout; either director mode or the simple
        /// layout hides it.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility ToolbarGifVisibility =>
            IsSingleViewMode && !IsSimpleLayout ? Microsoft.UI.Xaml.Visibility.Visible
                                                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>Visible in Director mode only.</summary>
        public Microsoft.UI.Xaml.Visibility DirectorViewVisibility =>
            ViewModel.IsDirectorMode ? Microsoft.UI.Xaml.Visibility.Visible
                                     : Microsoft.UI.Xaml.Visibility.Collapsed;

        public string SingleViewModeLabel => StudioText.Key("s_0fed71b7dd");

        public string DirectorModeLabel => StudioText.Key("s_546af6d77e");

        public string DirectorProgramToolsLabel => StudioText.Key("s_1cb43237b3");

        public string DirectorProgramToolsTooltip => StudioText.Key("s_f525831b4b");

        public string PauseIcon =>
            ViewModel.IsRecordingPaused ? "\uE768" : "\uE769"; // Play : Pause

        public string PauseButtonText =>
            ViewModel.IsRecordingPaused ? L("toolbar/resume") : L("toolbar/pause");

        /// <summary>Toolbar row-2 control surface — only meaningful while full-recording is active.</summary>
        public Microsoft.UI.Xaml.Visibility RecordingButtonVisibility =>
            ViewModel.IsRecording && IsSingleViewMode
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Checked in order: detection off wins first, then recording or instant replay running,
        /// otherwise enabled but idle.
        /// </summary>
        public string HighlightIcon =>
            !ViewModel.IsHighlightDetectionEnabled ? "\uE734" :
            (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning) ? "\uE735" : "\uE7C6";

        /// <summary>
        /// Follows the same three-way order as HighlightIcon and builds a new brush on each read.
        /// </summary>
        public Microsoft.UI.Xaml.Media.SolidColorBrush HighlightIconColor =>
            !ViewModel.IsHighlightDetectionEnabled ? new Microsoft.UI.Xaml.Media.SolidColorBrush(new Windows.UI.Color
                { A = 0xFF, R = 0x8E, G = 0x8E, B = 0x93 }) :
            (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning) ? new Microsoft.UI.Xaml.Media.SolidColorBrush(new Windows.UI.Color
                { A = 0xFF, R = 0xFF, G = 0xCC, B = 0x00 }) : new Microsoft.UI.Xaml.Media.SolidColorBrush(new Windows.UI.Color
                { A = 0xFF, R = 0xFF, G = 0xD6, B = 0x66 });

        public Microsoft.UI.Xaml.Visibility HighlightGuideVisibility =>
            ViewModel.ShowHighlightGuide ? Microsoft.UI.Xaml.Visibility.Visible
                                         : Microsoft.UI.Xaml.Visibility.Collapsed;

        /// <summary>
        /// Steps 0 to 2 map to the three guide pages; any other step yields an empty title.
        /// </summary>
        public string GuideTitle => ViewModel.HighlightGuideStep switch
        {
            0 => L("highlight_guide/step1_title"),
            1 => L("highlight_guide/step2_title"),
            2 => L("highlight_guide/step3_title"),
            _ => "",
        };

        /// <summary>
        /// Mirrors GuideTitle, including the empty fallback for out-of-range steps.
        /// </summary>
        public string GuideBody => ViewModel.HighlightGuideStep switch
        {
            0 => L("highlight_guide/step1_body"),
            1 => L("highlight_guide/step2_body"),
            2 => L("highlight_guide/step3_body"),
            _ => "",
        };

        /// <summary>
        /// An out-of-range step falls back to the step-0 glyph rather than an empty string.
        /// </summary>
        public string GuideStepIcon => ViewModel.HighlightGuideStep switch
        {
            0 => "\uE735", // Lightning (Enable)
            1 => "\uE713", // Settings (Setup)
            2 => "\uE74E", // Save (Complete)
            _ => "\uE735",
        };

        /// <summary>
        /// Steps 0 and 1 show "next"; step 2 and any higher value show "done".
        /// </summary>
        public string GuideActionLabel =>
            ViewModel.HighlightGuideStep >= 2 ? L("highlight_guide/done") : L("highlight_guide/next");

        public string GuideSkipLabel => L("highlight_guide/skip");

        /// <summary>
        /// Recording pill's inline pause state — empty string when not paused.
        /// </summary>
        public string RecordingPauseIndicator =>
            ViewModel.IsRecordingPaused ? "❚❚ " + L("toast/paused") : "";

        /// <summary>Glyph the mute button uses, source-of-truth: ViewModel.IsAudioMuted.</summary>
        public string MuteIcon =>
            ViewModel.IsAudioMuted ? "\uE74F" : "\uE767";

        /// <summary>Volume icon chosen from the passthrough output volume percentage.</summary>
        public string VolumeIcon
        {
            get
            {
                int pct = ViewModel.PassthroughVolumePercent;
                // Thresholds: 0 or below uses the mute glyph, 1 to 32 low, 33 to 65 medium, 66 and
                // up high. For example, 50 fails the first two checks and passes pct < 66, giving
                // medium.
                if (pct <= 0) return ((char)0xE74F).ToString();      // speaker mute
                if (pct < 33) return ((char)0xE993).ToString();      // low
                if (pct < 66) return ((char)0xE994).ToString();      // medium
                return ((char)0xE995).ToString();                    // high
            }
        }

        /// <summary>
        /// Shows the raw percent with no clamping, so for example 75 reads "75%".
        /// </summary>
        public string VolumeLabel => $"{ViewModel.PassthroughVolumePercent}%";

        /// <summary>Toolbar audio button glyph: the mute glyph while audio is
        /// muted, otherwise the volume glyph.</summary>
        public string AudioToolbarIcon =>
            ViewModel.IsAudioMuted ? "\uE74F" : VolumeIcon;

        /// <summary>
        /// While muted the label is the mute text; otherwise it is the percent from VolumeLabel.
        /// </summary>
        public string AudioToolbarLabel =>
            ViewModel.IsAudioMuted ? L("toolbar/mute") : VolumeLabel;

        // ----- Menu flyout item labels -----
        public string MuteToggleLabel =>
            L("toolbar/mute");

        /// <summary>
        /// In director mode the tooltip and the flyout hint both use the monitor-scope key, while
        /// the title uses its own monitor-volume key.
        /// </summary>
        public string VolumeTooltip => L(ViewModel.IsDirectorMode ? "windows/director/monitor_scope" : "toolbar/volume_tooltip");
        public string VolumeFlyoutTitle => L(ViewModel.IsDirectorMode ? "windows/director/monitor_volume" : "toolbar/volume_title");
        public string VolumeFlyoutHint => L(ViewModel.IsDirectorMode ? "windows/director/monitor_scope" : "toolbar/volume_hint");

        // ----- Mode strip (Full / Replay) bound consumers -----
        //
        // Text and color are derived from the recording mode and the
        // recording / replay running state.
        public string ModeStatusText
        {
            get
            {
                // Studio program recording is checked first and reported as active full recording,
                // whatever RecordingMode is.
                if (ViewModel.IsStudioProgramRecording)
                    return L("mode/full_recording_active");
                // Matches on mode, recording and replay together. A RecordingMode value other than
                // the two listed falls to the dash.
                return (ViewModel.RecordingMode, ViewModel.IsRecording, ViewModel.IsInstantReplayRunning) switch
                {
                    (Models.RecordingMode.FullRecording, true,  _    ) => L("mode/full_recording_active"),
                    (Models.RecordingMode.FullRecording, false, _    ) => L("mode/full_recording_idle"),
                    (Models.RecordingMode.SilentReplay,  _,     true ) => L("mode/silent_replay_active"),
                    (Models.RecordingMode.SilentReplay,  _,     false) => L("mode/silent_replay_idle"),
                    _ => "—",
                };
            }
        }

        public Microsoft.UI.Xaml.Media.SolidColorBrush ModeStatusColor
        {
            get
            {
                // Replay-running idle is teal so the user can tell "buffering;
                // ready to save" apart from the grey "not armed".
                var stateUsesRedRecord = ViewModel.IsRecording || ViewModel.IsStudioProgramRecording;
                // Teal requires replay running without normal recording. The red case is matched
                // first anyway, so studio program recording plus replay still gives red.
                var stateUsesTealReplay = ViewModel.IsInstantReplayRunning && !ViewModel.IsRecording;
                // For example, not recording, no studio recording and replay running gives (false,
                // true), the teal brush; all false gives the third, default brush.
                return (stateUsesRedRecord, stateUsesTealReplay) switch
                {
                    (true , _    ) => new Microsoft.UI.Xaml.Media.SolidColorBrush(new Windows.UI.Color { A = 0xFF, R = 0xFF, G = 0x3B, B = 0x30 }),
                    (_    , true ) => new Microsoft.UI.Xaml.Media.SolidColorBrush(new Windows.UI.Color { A = 0xFF, R = 0x00, G = 0xC7, B = 0xC7 }),
                    _              => new Microsoft.UI.Xaml.Media.SolidColorBrush(new Windows.UI.Color { A = 0xFF, R = 0x8E, G = 0x8E, B = 0x93 }),
                };
            }
        }

        /// <summary>
        /// Any mode other than FullRecording offers a switch to recording, which is the same text
        /// SilentReplay gets.
        /// </summary>
        public string ModeSwitchText => ViewModel.RecordingMode switch
        {
            Models.RecordingMode.SilentReplay => L("toolbar/switch_to_recording"),
            Models.RecordingMode.FullRecording => L("toolbar/switch_to_replay"),
            _ => L("toolbar/switch_to_recording"),
        };

        /// <summary>Visibility of the recording-only / replay-only sub-rows.</summary>
        public Microsoft.UI.Xaml.Visibility IsFullRecordingMode =>
            !ViewModel.IsDirectorMode && !ViewModel.IsStudioProgramRecording &&
            ViewModel.RecordingMode != Models.RecordingMode.FullRecording
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;

        /// <summary>
        /// Unlike the full-recording row above, which stays visible in director mode and during
        /// studio program recording, this row is collapsed in both cases and also whenever the mode
        /// is not SilentReplay.
        /// </summary>
        public Microsoft.UI.Xaml.Visibility IsSilentReplayMode =>
            ViewModel.IsDirectorMode || ViewModel.IsStudioProgramRecording ||
            ViewModel.RecordingMode != Models.RecordingMode.SilentReplay
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;

        public string ReplayButtonText
        {
            get
            {
                // Any duration value other than the three listed is shown as 30 seconds.
                int seconds = ViewModel.InstantReplay.Duration switch
                {
                    Services.ReplayDuration.Seconds15 => 15,
                    Services.ReplayDuration.Seconds30 => 30,
                    Services.ReplayDuration.Seconds60 => 60,
                    _ => 30,
                };
                // The localized template receives the seconds as its first format argument, so
                // Seconds15 fills in 15.
                return string.Format(L("toolbar/replay_save"), seconds);
            }
        }
    }
}
