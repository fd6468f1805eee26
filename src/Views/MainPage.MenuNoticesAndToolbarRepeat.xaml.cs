/*
 * Supplies the main page's bound display values and click handlers: localized menu labels,
 * shortcut hints, the feature-search dialog, the account chip, the conflict and 4K banners, and
 * the toolbar and view-switcher icons and visibilities. Almost every getter is recomputed on each
 * read from ViewModel state, L10n, StudioText or the shortcut catalog, so a binding shows new
 * values only when it re-reads. Banner handlers write visibility flags back to ViewModel or call
 * its methods, and the async handlers disable their button until a finally block re-enables it.
 * The avatar getter caches its image in the _accountAvatarIdentity and _accountAvatarSource fields
 * so repeated binding reads don't reload it.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SelvoNor.Helpers;
using SelvoNor.Hotkeys;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.Updates;
using SelvoNor.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using System.ComponentModel;
using Windows.Graphics;
using Windows.Storage.Pickers;
using WinRT.Interop;
using AppWindow = Microsoft.UI.Windowing.AppWindow;
using AppWindowTitleBarButtonState = Microsoft.UI.Windowing.AppWindowTitleBarButtonState;
using AppWindowTitleBar = Microsoft.UI.Windowing.AppWindowTitleBar;
using DisplayArea = Microsoft.UI.Windowing.DisplayArea;
using SelvoNor.Overlay;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Builds the searchable command list, shows the search dialog, and dispatches the picked
    /// entry. Labels are read from this page's properties at call time, so the mute and layout
    /// entries match the current mode.
    /// </summary>
    async Task ShowFeatureSearchAsync()
    {
        // Returns without showing anything when the page isn't attached to a XamlRoot or another
        // dialog is already open, so the search dialog is never stacked on top of one.
        if (XamlRoot is null || DialogHelper.IsDialogOpen) return;
        // Each entry holds a display label, the command to run, and a space-separated string of
        // extra search words. The layout entry's label names the layout the user would switch to,
        // picked from IsSimpleLayout.
        var entries = new List<FeatureSearchDialog.Entry>
        {
            new(MenuRecordLabel, CoreLogic.AppCommandId.ToggleRecording, "record rec"),
            new(ScreenshotLabel, CoreLogic.AppCommandId.TakeScreenshot, "screenshot snapshot"),
            new(MenuMuteLabel, CoreLogic.AppCommandId.ToggleMute, "mute audio sound"),
            new(L10n.L("desktop_menu/save_replay"), CoreLogic.AppCommandId.SaveReplay, "replay"),
            new(L10n.L("shortcuts/mark_highlight"), CoreLogic.AppCommandId.MarkHighlight, "highlight"),
            new(PictureMenuStyleLabel, CoreLogic.AppCommandId.OpenLightStudio, "lut style look"),
            new(PictureMenuGuidesLabel, CoreLogic.AppCommandId.OpenComposition, "guides grid composition"),
            new(PictureMenuAdjustLabel, CoreLogic.AppCommandId.OpenAdjustment, "adjust brightness contrast"),
            new(PictureMenuBeautyLabel, CoreLogic.AppCommandId.OpenBeauty, "beauty skin portrait"),
            new(MenuAndroidPhoneSourceLabel, CoreLogic.AppCommandId.OpenAndroidPhoneSource, "link pririlia phone"),
            new(SingleViewModeLabel, CoreLogic.AppCommandId.ShowSingleView, "single"),
            new(DirectorModeLabel, CoreLogic.AppCommandId.ShowDirector, "director studio"),
            new(MenuPreviewFitLabel, CoreLogic.AppCommandId.TogglePreviewFit, "fit fill"),
            new(MenuFullscreenLabel, CoreLogic.AppCommandId.ToggleFullscreen, "fullscreen game"),
            new(MenuCompactPreviewLabel, CoreLogic.AppCommandId.ToggleCompactPreview, "mini compact"),
            new(MenuAlwaysOnTopLabel, CoreLogic.AppCommandId.ToggleAlwaysOnTop, "pin top"),
            new(MenuSidebarLabel, CoreLogic.AppCommandId.ToggleSidebar, "sidebar"),
            new(RefreshLabel, CoreLogic.AppCommandId.RefreshDevices, "refresh reconnect"),
            new(MenuSelectDeviceLabel, CoreLogic.AppCommandId.SelectDevice, "device source"),
            new(MenuOpenOutputLabel, CoreLogic.AppCommandId.OpenOutputFolder, "folder output"),
            new(MenuSettingsLabel, CoreLogic.AppCommandId.OpenSettings, "settings"),
            new(MenuAccountLabel, CoreLogic.AppCommandId.ShowAccount, "account login"),
            new(MenuProLabel, CoreLogic.AppCommandId.ShowPro, "pro ultra membership"),
            new(IsSimpleLayout ? SwitchToClassicLabel : L10n.L("main/layout/switch_to_simple"), CoreLogic.AppCommandId.ToggleSimpleLayout, "layout simple classic"),
            new(QuickStartLabel, CoreLogic.AppCommandId.ShowQuickStart, "guide new"),
            new(MenuGuideLabel, CoreLogic.AppCommandId.ShowV2Guide, "guide help"),
            new(MenuShortcutsLabel, CoreLogic.AppCommandId.ShowShortcuts, "shortcuts keys"),
            new(MenuTroubleshootingLabel, CoreLogic.AppCommandId.ShowTroubleshooting, "help problem"),
            new(MenuFeedbackLabel, CoreLogic.AppCommandId.ShowFeedback, "feedback"),
            new(MenuCheckUpdatesLabel, CoreLogic.AppCommandId.CheckUpdates, "update"),
        };
        // The GIF entry is inserted at index 5, right after the five capture commands (record,
        // screenshot, mute, save replay, mark highlight) and before the style entry. It uses the
        // four-argument form with a null command, which is how the dispatch below recognises it.
        entries.Insert(5, new FeatureSearchDialog.Entry("GIF", string.Empty, null, "gif"));
        // A null result is treated as the dialog being closed without a choice.
        var picked = await FeatureSearchDialog.PickAsync(XamlRoot, entries);
        if (picked is null) return;
        // Entries that carry a command go through the shared app-command dispatcher. In this list
        // only the GIF entry lacks a command, so the else branch opens the GIF maker through its
        // view-model command.
        if (picked.Command is { } command)
            await ExecuteAppCommandAsync(command);
        else
            ViewModel.ShowGifMakerCommand.Execute(null);
    }

    // Localized bindings for the traditional menu bar (desktop_menu/* in string catalog)
    public string MenuFileLabel => L10n.L("desktop_menu/file");
    public string MenuEditLabel => L10n.L("desktop_menu/edit");
    public string MenuViewLabel => L10n.L("desktop_menu/view");
    public string MenuCaptureLabel => L10n.L("desktop_menu/capture");
    public string MenuToolsLabel => L10n.L("desktop_menu/tools");
    public string MenuHelpLabel => L10n.L("desktop_menu/help");
    public string MenuRecordLabel => L10n.L("menu/start_stop_recording");
    public string MenuOpenOutputLabel => L10n.L("desktop_menu/open_output");
    public string MenuExitLabel => L10n.L("toolbar/exit");
    public string MenuCopyDiagnosticsLabel => L10n.L("desktop_menu/copy_diagnostics");
    public string MenuSettingsLabel => L10n.L("settings/title");
    public string MenuAccountLabel => L10n.L("account/dialog_title");
    public string MenuWorkspaceLabel => L10n.L("menu/workspace");
    public string MenuAccountProLabel => L10n.L("menu/account_pro");
    public string MenuProLabel => L10n.L("menu/pro_plans");
    public string MenuGuideLabel => L10n.L("v2/guide/title");
    public string MenuOnboardingLabel => L10n.L("settings/review_onboarding");
    public string MenuLightStudioLabel => L10n.L("lut/entry_title");
    public string MenuCompositionLabel => L10n.L("guides/title");
    public string MenuFullscreenLabel => L10n.L("toolbar/game_mode");
    public string MenuSidebarLabel => L10n.L("toolbar/sidebar");
    public string MenuHudLabel => L10n.L("desktop_menu/hud");
    public string MenuAlwaysOnTopLabel => L10n.L("toolbar/always_on_top");
    public string MenuCompactPreviewLabel => L10n.L("compact_preview/menu");
    public string MenuSelectDeviceLabel => L10n.L("toolbar/select_device");
    /// <summary>
    /// The label key depends on IsDirectorMode, so the menu and the search entry name the director
    /// monitor mute while director mode is active and the plain mute otherwise.
    /// </summary>
    public string MenuMuteLabel => ViewModel.IsDirectorMode ? L10n.L("windows/director/monitor_mute") : L10n.L("toolbar/mute");
    /// <summary>
    /// Reuses FitFillLabel, so the menu item follows the current scale mode and is shortened in the
    /// compact toolbar layout.
    /// </summary>
    public string MenuPreviewFitLabel => FitFillLabel;
    public string MenuDirectorUndoLabel => L10n.L("windows/director/undo");
    public string MenuDirectorRedoLabel => L10n.L("windows/director/redo");
    public string MenuDirectorAddSceneLabel => L10n.L("windows/director/add_scene");
    public string MenuDirectorRenameSceneLabel => L10n.L("windows/director/rename_scene");
    public string MenuDirectorAddSourcesLabel => L10n.L("windows/director/add_sources");
    public string MenuDirectorOutputLabel => L10n.L("windows/director/output");
    public string MenuDirectorPromoteLabel => L10n.L("windows/director/promote");
    public string MenuDirectorInspectLabel => L10n.L("windows/director/inspect");
    /// <summary>
    /// Director menu commands are enabled only when director mode is on and the view model reports
    /// the commands as ready. Undo and redo also require their own availability flags.
    /// </summary>
    public bool CanUseDirectorCommands => ViewModel.IsDirectorMode && ViewModel.DirectorCommandsReady;
    public bool CanUndoDirector => CanUseDirectorCommands && ViewModel.DirectorCanUndo;
    public bool CanRedoDirector => CanUseDirectorCommands && ViewModel.DirectorCanRedo;
    public string MenuAdjustmentLabel => L10n.L("toolbar/adjustment");
    public string MenuAndroidPhoneSourceLabel => L10n.L("android_source/entry");
    public string MenuHelpCenterLabel => L10n.L("help/center");
    /// <summary>
    /// These three names share the TopLevelFeatureGuideName format and differ only in the feature
    /// passed in.
    /// </summary>
    public string DirectorFeatureGuideName => TopLevelFeatureGuideName(CoreLogic.V2GuideFeature.director);
    public string LightStudioFeatureGuideName => TopLevelFeatureGuideName(CoreLogic.V2GuideFeature.lightStudio);
    public string LinkFeatureGuideName => TopLevelFeatureGuideName(CoreLogic.V2GuideFeature.link);

    /// <summary>
    /// Joins the feature's guide title and the generic guide title with a middle dot, then appends
    /// a fixed "(F1)" hint that is not read from the shortcut catalog.
    /// </summary>
    private static string TopLevelFeatureGuideName(CoreLogic.V2GuideFeature feature)
    {
        return $"{V2FeatureGuideDialog.FeatureText(feature, "title")} · {V2FeatureGuideDialog.Text("guide.title")} (F1)";
    }
    public string MenuTroubleshootingLabel => L10n.L("settings/troubleshooting");
    public string MenuFeedbackLabel => L10n.L("diagnose/entry/label");
    public string MenuOpenLogsLabel => L10n.L("sidebar/open_log_dir");
    public string MenuShortcutsLabel => L10n.L("menu/shortcuts");
    public string MenuCheckUpdatesLabel => L10n.L("settings/check_for_updates");
    public string MenuAboutLabel => L10n.L("menu/about");

    // Right-side title-menu account chip: Signed-out shows "账户",
    // Signed-in shows the account's display name.
    public string AccountEntryLabel =>
        ViewModel.AccountProfile.IsSignedIn
            ? ViewModel.AccountProfile.DisplayName
            : L10n.L("account/dialog_title");

    /// <summary>
    /// Returns the signed-in account's avatar as a BitmapImage, or null when signed out or when the
    /// profile has no avatar URI.
    /// </summary>
    public BitmapImage? AccountAvatarSource
    {
        get
        {
            // A signed-out state is handled as having no profile, so the identity becomes null and
            // the cached image is cleared.
            var profile = ViewModel.AccountProfile.IsSignedIn ? ViewModel.AccountProfile.Profile : null;
            var avatar = profile?.AvatarUri;
            // The identity is the account id and the absolute URI joined with "|". An account
            // change and a URI change both alter it: accounts "A" and "B" with the same URI "u"
            // give "A|u" and "B|u", which forces a rebuild.
            var avatarIdentity = avatar is null ? null : profile!.AccountId + "|" + avatar.AbsoluteUri;
            // A matching identity returns the cached image, including null matching null while
            // signed out, so repeated binding reads neither allocate nor reload.
            if (avatarIdentity == _accountAvatarIdentity)
                return _accountAvatarSource;

            _accountAvatarIdentity = avatarIdentity;
            // A new BitmapImage is created only when the identity changes. The new identity is
            // stored before the image is built.
            _accountAvatarSource = avatar is null ? null : new BitmapImage(avatar);
            return _accountAvatarSource;
        }
    }

    // Menu item shortcut hints from the shortcut catalog — the menu mirrors
    // the resolved shortcuts (defaults or the player's rebinds).
    public string RecordShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleRecording);
    /// <summary>
    /// Each hint is resolved from the shortcut catalog on every read, so a rebind shows up the next
    /// time the binding re-reads.
    /// </summary>
    public string ScreenshotShortcutText => ShortcutText(CoreLogic.AppCommandId.TakeScreenshot);
    public string FullscreenShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleFullscreen);
    public string SidebarShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleSidebar);
    public string HudShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleHud);
    public string AlwaysOnTopShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleAlwaysOnTop);
    public string CompactPreviewShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleCompactPreview);
    public string RefreshShortcutText => ShortcutText(CoreLogic.AppCommandId.RefreshDevices);
    public string MuteShortcutText => ShortcutText(CoreLogic.AppCommandId.ToggleMute);
    public string AdjustmentShortcutText => ShortcutText(CoreLogic.AppCommandId.OpenAdjustment);
    /// <summary>
    /// Not a shortcut hint: it uses the same string key as MenuCompositionLabel.
    /// </summary>
    public string MonitoringToolsText => L10n.L("guides/title");
    public string SettingsShortcutText => ShortcutText(CoreLogic.AppCommandId.OpenSettings);
    public string LogsShortcutText => ShortcutText(CoreLogic.AppCommandId.OpenLogs);
    public string ShortcutsShortcutText => ShortcutText(CoreLogic.AppCommandId.ShowShortcuts);

    /// <summary>
    /// Returns the catalog's display text for the command's currently resolved shortcut.
    /// </summary>
    static string ShortcutText(CoreLogic.AppCommandId id)
        => CoreLogic.ShortcutCatalog.ShortcutFor(id).DisplayText;

    // OBS conflict warning — localized text + visibility binding for the
    // banner shown when a target device is held by OBS. Banner state lives in
    // MainViewModel.IsObsConflictWarningVisible; user-dismiss just hides it.
    public string ObsConflictTitle => L10n.L("infobar/obs_conflict/title");
    public string PreemptObsLabel => L10n.L("infobar/obs_conflict/preempt_button");
    public string DismissTooltip => L10n.L("infobar/obs_conflict/dismiss_tooltip");
    /// <summary>
    /// Reads the view-model flag directly. Both banner handlers below clear that flag, which hides
    /// the banner.
    /// </summary>
    public Visibility ObsConflictBannerVisibility
        => ViewModel.IsObsConflictWarningVisible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// User clicked the × on the OBS-conflict banner — hide it.
    /// </summary>
    private void OnObsConflictDismissClick(object sender, RoutedEventArgs e)
    {
        // Only hides the banner and logs. The device stays held until the user chooses to close
        // the conflicting processes.
        ViewModel.IsObsConflictWarningVisible = false;
        Logger.Log("MainPage", "OBS conflict banner dismissed by user (× button)");
    }

    /// <summary>
    /// "Preempt-OBS" banner button — close all running OBS processes and let the
    /// device watcher pick up the released device. A toast reports whether any
    /// OBS process was closed.
    /// </summary>
    private async void OnPreemptObsClick(object sender, RoutedEventArgs e)
    {
        // Disable the button during the operation so a double-click doesn't fire
        // a second close-OBS round.
        if (sender is Button btn) btn.IsEnabled = false;
        // The banner is hidden and an in-progress toast is shown before the blocking close begins.
        // The close call runs on a worker thread with a 4000 ms timeout for each process, and it
        // returns how many processes it closed.
        try
        {
            ViewModel.IsObsConflictWarningVisible = false;
            ViewModel.ShowToast(L10n.L("infobar/obs_conflict/preempt_in_progress"));

            // Close-OBS off the UI thread — closing each process may block
            // and the desktop UI (sidebar + preview) shouldn't freeze for that.
            int closed = await System.Threading.Tasks.Task.Run(() =>
                SelvoNor.Helpers.ObsConflictDetector.CloseRunningObs(timeoutMsEach: 4000));

            // The page doesn't reselect the device itself, because the log records that device
            // re-detection is left to DeviceWatcher.
            Logger.Log("MainPage", $"User clicked Preempt-OBS — CloseRunningObs returned closed={closed} processes; " +
                                   $"DeviceWatcher will pick up the released device automatically");

            // Toast tells the user the action is in flight.
            ViewModel.ShowToast(closed > 0
                ? L10n.L("infobar/obs_conflict/preempt_succeeded")
                : L10n.L("infobar/obs_conflict/preempt_no_target"));
        }
        catch (Exception ex)
        {
            // A failure is logged and reported by toast. The banner stays hidden because it was
            // cleared before the close began.
            Logger.Error("MainPage", ex, "OnPreemptObsClick failed");
            ViewModel.ShowToast(L10n.L("infobar/obs_conflict/preempt_failed"));
        }
        finally
        {
            // Re-enables the button on success, on failure and on an early exception alike, so the
            // button never stays disabled.
            if (sender is Button btnFinal) btnFinal.IsEnabled = true;
        }
    }

    // ──────────────────────────────────────────────────────────────────
    // 4K USB 3.0 GUIDANCE BANNER BINDINGS + HANDLERS
    // ──────────────────────────────────────────────────────────────────
    public Visibility FourKUsb3GuidanceVisibility =>
        ViewModel.IsFourKUsb3GuidanceVisible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Builds the banner text as the unsupported-4K status followed by the first stuttering
    /// troubleshooting step, joined with a middle dot.
    /// </summary>
    public string FourKUsb3GuidanceBody
    {
        get
        {
            // Removes a leading "1." numbering prefix so the step reads as a standalone sentence,
            // e.g. "1. Step text" becomes "Step text". The ordinal check matches only that exact
            // prefix, so other numbering styles are left unchanged.
            var action = L10n.L("troubleshoot/stuttering_step1").Trim();
            if (action.StartsWith("1.", StringComparison.Ordinal))
                action = action[2..].TrimStart();
            return $"{L10n.L("res4k/status/unsupported")} · {action}";
        }
    }

    /// <summary>
    /// Calls the view model's dismiss method instead of clearing a flag here, so any extra dismiss
    /// handling stays in the view model.
    /// </summary>
    private void OnDismissFourKUsb3GuidanceClick(object sender, RoutedEventArgs e)
    {
        ViewModel.DismissFourKUsb3Guidance();
    }

    // ──────────────────────────────────────────────────────────────────
    // 4K RECOMMEND BANNER BINDINGS + HANDLERS
    // Recommends 4K; user can switch, dismiss for session, or suppress
    // per-device.
    // ──────────────────────────────────────────────────────────────────
    public Visibility Recommend4kBannerVisibility =>
        ViewModel.IsRecommend4kBannerVisible ? Visibility.Visible : Visibility.Collapsed;

    public string Recommend4kTitle => L10n.L("infobar/recommend_4k/title");

    /// <summary>
    /// The detected signal width and height are formatted into the localized body string as its two
    /// arguments.
    /// </summary>
    public string Recommend4kBody =>
        L10n.L("infobar/recommend_4k/body",
            ViewModel.Recommend4kSignalWidth,
            ViewModel.Recommend4kSignalHeight);

    public string SwitchTo4kLabel => L10n.L("infobar/recommend_4k/switch_button");
    public string DontShowAgain4kLabel => L10n.L("infobar/recommend_4k/dont_show_again_button");
    public string Recommend4kDismissTooltip => L10n.L("infobar/recommend_4k/dismiss_tooltip");

    private async void OnSwitchTo4kClick(object sender, RoutedEventArgs e)
    {
        // Disable button while executing so the user can't mash it.
        if (sender is Button btn) btn.IsEnabled = false;
        // The button stays disabled for the whole switch, including the awaited rebuild, and the
        // finally block below re-enables it.
        try
        {
            var device = ViewModel.Recommend4kTargetDevice;
            // A missing target device means the banner outlived its device, so the banner is
            // hidden and no switch is attempted.
            if (device is null)
            {
                Logger.Log("MainPage", "OnSwitchTo4kClick: no target device — banner state stale, dismissing");
                ViewModel.IsRecommend4kBannerVisible = false;
                return;
            }
            Logger.Log("MainPage", $"User clicked Switch-to-4K — device='{device.Name}'");
            // The device and the literal arguments false and 30 are passed through unchanged. The
            // log message on the catch below states that rollback after a failed rebuild runs
            // inside this call.
            await ViewModel.SwitchTo4kAsync(device, false, 30);
        }
        catch (Exception ex)
        {
            // SwitchTo4kAsync handles its own rollback on rebuild failure;
            // any exception here is unexpected — log only.
            Logger.Error("MainPage", ex, "OnSwitchTo4kClick failed (rollback should have run inside SwitchTo4kAsync)");
        }
        finally
        {
            // Re-enables the button whether the switch completed, returned early or threw.
            if (sender is Button btnFinal) btnFinal.IsEnabled = true;
        }
    }

    /// <summary>
    /// Permanently suppresses the recommendation for the banner's target device.
    /// </summary>
    private void OnDontShowAgain4kClick(object sender, RoutedEventArgs e)
    {
        var device = ViewModel.Recommend4kTargetDevice;
        // With no target device there is nothing to persist, so the banner is only hidden.
        if (device is null)
        {
            ViewModel.IsRecommend4kBannerVisible = false;
            return;
        }
        Logger.Log("MainPage", $"User clicked Don't-Show-Again — persisting for device='{device.Name}'");
        // Persisting and hiding are left to DismissRecommend4kForever. This handler does not clear
        // the visibility flag itself.
        ViewModel.DismissRecommend4kForever(device);
    }

    /// <summary>
    /// Hides the banner for this session only. Nothing is persisted, so the banner can appear again
    /// later.
    /// </summary>
    private void OnDismissRecommend4kClick(object sender, RoutedEventArgs e)
    {
        Logger.Log("MainPage", "User dismissed recommend-4K banner (session only — banner may re-fire on next device select)");
        ViewModel.IsRecommend4kBannerVisible = false;
    }

    // Dynamic FIT/FILL tooltip — names the current scale mode.
    public string FitFillTooltip =>
        ViewModel.PreviewScaleMode == 0  // currently FIT
            ? L10n.L("sidebar/scale_fit")
            : L10n.L("sidebar/scale_fill");

    // Dynamic FIT/FILL LABEL — compact layout drops the parenthetical explanation.
    public string FitFillLabel
    {
        get
        {
            // PreviewScaleMode 0 selects the fit text. Any other value, not just 1, selects the
            // fill text.
            var verbose = ViewModel.PreviewScaleMode == 0
                ? L10n.L("sidebar/scale_fit")
                : L10n.L("sidebar/scale_fill");
            // Only the compact toolbar layout shortens the label. Every other layout gets the full
            // localized text.
            if (_toolbarLayoutMode != CoreLogic.ToolbarLayoutMode.Compact) return verbose;
            // "完整 (不裁剪)" → "完整"; "填充 (铺满)" → "填充"
            int paren = verbose.IndexOf(" (", StringComparison.Ordinal);
            // Cuts at the first " (", e.g. "Fit (no crop)" becomes "Fit". When " (" is missing, or
            // at index 0 so the result would be empty, the full text is returned.
            return paren > 0 ? verbose.Substring(0, paren) : verbose;
        }
    }

    // Dynamic FIT/FILL icon — toggle visual feedback.
    public string FitFillIcon => ViewModel.PreviewScaleMode == 0
        ? "\uE73F"  // Aspect ratio icon for FIT
        : "\uE9A6"; // Fullscreen icon for FILL

    /// <summary>
    /// The toolbar is hidden in game mode and in compact preview mode.
    /// </summary>
    public Visibility ToolbarVisibility =>
        (ViewModel.IsGameMode || _isCompactPreviewMode) ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// The sidebar follows the same two rules and is also hidden when the user has toggled it off
    /// through _sidebarVisible.
    /// </summary>
    public Visibility SidebarVisibility =>
        (ViewModel.IsGameMode || _isCompactPreviewMode || !_sidebarVisible) ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// The dot colour is mapped from the signal health state by CaptureSignalHealthPresentation.
    /// </summary>
    public SolidColorBrush SignalDotColor => CaptureSignalHealthPresentation.Brush(ViewModel.SignalHealthState);
    /// <summary>
    /// The accessible name is a fixed studio string, then ": ", then the current signal status
    /// text.
    /// </summary>
    public string CaptureStatusAutomationName =>
        StudioText.Key("s_eb59661ad0") + ": " + ViewModel.CaptureSignalStatusText;
    /// <summary>
    /// The stop glyph shows while either the normal recording or the studio program recording is
    /// running. The camera glyph shows only when neither is running.
    /// </summary>
    public string RecordIcon => (!ViewModel.IsRecording && !ViewModel.IsStudioProgramRecording)
        ? "\uE7C8"   // Video Camera
        : "\uE71A";  // Stop
    /// <summary>
    /// Three cases: normal recording shows "stop"; a studio program recording alone shows a studio
    /// string; neither shows the full-recording label. So a studio program recording shows the stop
    /// glyph beside the studio text.
    /// </summary>
    public string RecordButtonText => !ViewModel.IsRecording
        ? (ViewModel.IsStudioProgramRecording ? StudioText.Key("s_3637c2c9cc") : L10n.L("toolbar/full_recording"))
        : L10n.L("toolbar/stop");

    // ─── View switcher ───
    // Director is mutually exclusive with Single: entering Director hides
    // Single's preview / recording elements and reveals the Director view.
    public bool IsSingleViewMode => !ViewModel.IsDirectorMode;
    public Visibility SingleViewVisibility =>
        IsSingleViewMode ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ToolbarPririliaLinkVisibility =>
        IsSingleViewMode ? Visibility.Visible : Visibility.Collapsed;
    public Visibility AudioToolbarVisibility =>
        IsSimpleLayout ? Visibility.Collapsed : Visibility.Visible;
    /// <summary>
    /// The GIF button needs single view and the classic layout. Simple layout hides it even in
    /// single view.
    /// </summary>
    public Visibility ToolbarGifVisibility =>
        IsSingleViewMode && !IsSimpleLayout ? Visibility.Visible : Visibility.Collapsed;
    public Visibility DirectorViewVisibility =>
        ViewModel.IsDirectorMode ? Visibility.Visible : Visibility.Collapsed;

    public string SingleViewModeLabel => StudioText.Key("s_0fed71b7dd");
    public string DirectorModeLabel => StudioText.Key("s_546af6d77e");
    public string DirectorProgramToolsLabel => StudioText.Key("s_1cb43237b3");
    public string DirectorProgramToolsTooltip => StudioText.Key("s_f525831b4b");
    /// <summary>
    /// The glyph and the text both switch on IsRecordingPaused.
    /// </summary>
    public string PauseIcon => ViewModel.IsRecordingPaused ? "\uE768" : "\uE769";
    public string PauseButtonText => ViewModel.IsRecordingPaused
        ? L10n.L("toolbar/resume")
        : L10n.L("toolbar/pause");

    /// <summary>
    /// The extra recording controls show only in single view during a normal recording. A studio
    /// program recording alone does not show them.
    /// </summary>
    public Visibility RecordingButtonVisibility =>
        IsSingleViewMode && ViewModel.IsRecording
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Highlight button icon — three states encoded in icon alone.
    /// - Disabled: Ban glyph + muted color
    /// - Armed (not recording): Flag glyph + soft gold
    /// - Recording OR InstantReplay buffering: Bullseye glyph + bright gold
    /// </summary>
    public string HighlightIcon
    {
        // The checks run in order, so disabled detection outranks live capture. The capture glyph
        // is used for both formal recording and instant-replay buffering.
        get
        {
            if (!ViewModel.IsHighlightDetectionEnabled) return "\uE734"; // Ban (disabled)
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning) return "\uE735"; // Bullseye (live capture — IR or formal)
            return "\uE7C6"; // Flag (armed)
        }
    }
    public SolidColorBrush HighlightIconColor
    {
        get
        {
            // The same precedence as HighlightIcon. A new brush is created on every read.
            if (!ViewModel.IsHighlightDetectionEnabled)
                return new SolidColorBrush(Color.FromArgb(255, 142, 142, 147)); // Gray
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return new SolidColorBrush(Color.FromArgb(255, 255, 204, 0)); // BrightGold (live capture)
            return new SolidColorBrush(Color.FromArgb(255, 255, 214, 102)); // SoftGold (armed)
        }
    }
    /// <summary>
    /// Driven only by the view model's ShowHighlightGuide flag.
    /// </summary>
    public Visibility HighlightGuideVisibility =>
        ViewModel.ShowHighlightGuide ? Visibility.Visible : Visibility.Collapsed;
}
