/*
 * Moves captured frames to the preview panel, and supplies the localized text, menu handlers and
 * visibility flags that the page's bindings read for the toolbar, desktop menu, feature search and
 * V2.1 hub. OnFrameReady runs off the UI thread and keeps at most one pending frame under
 * _pendingBitmapLock; DrainPendingFrameAsync runs on the dispatcher and renders whichever frame is
 * newest, so frames that arrive during a render are dropped, not queued. The toolbar flyout
 * handlers write choices to AppSettings or the view model, then call Bindings.Update so the bound
 * tag texts re-read them. Layout and feature-search methods change the visible controls or
 * dispatch the chosen entry through ExecuteAppCommandAsync.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.Windows.ApplicationModel.Resources;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Storage;
using L = SelvoNor.Helpers.L10n;

namespace SelvoNor.Views;

public sealed partial class MainPage
{
    /// <summary>
    /// Frame hand-off from the capture side. Every bitmap ends up either disposed here, replaced
    /// and disposed by a later frame, or disposed by the drain loop after rendering.
    /// </summary>
    private void OnFrameReady(object? sender, CaptureFrameReadyEventArgs frame)
    {
        var shouldStartDrain = false;
        // When TryPublish returns false, this frame's bitmap is disposed and nothing is scheduled
        // for it.
        if (!frame.TryPublish(() =>
        {
            lock (_pendingBitmapLock)
            {
                // A drain is already running, so the newest frame replaces the unread one. For
                // example, if frames B and C arrive while A is rendering, C replaces B and B is
                // disposed; after A the loop draws C.
                if (_frameUpdateInProgress)
                {
                    _pendingFrame?.Bitmap.Dispose();
                    _pendingFrame = frame;
                }
                else
                {
                    // No drain is running: store the frame and claim the in-progress flag while
                    // still holding the lock, so exactly one caller starts the drain.
                    _pendingFrame = frame;
                    _frameUpdateInProgress = true;
                    shouldStartDrain = true;
                }
            }
        }))
        {
            frame.Bitmap.Dispose();
            return;
        }

        if (!shouldStartDrain)
        {
            return;
        }

        // If the dispatcher refuses the work, clear the flag and release the pending bitmap;
        // otherwise the flag would stay set and no later frame could ever start a drain.
        if (!DispatcherQueue.TryEnqueue(async () => await DrainPendingFrameAsync()))
        {
            lock (_pendingBitmapLock)
            {
                _frameUpdateInProgress = false;
                _pendingFrame?.Bitmap.Dispose();
                _pendingFrame = null;
            }
        }
    }

    /// <summary>
    /// Dispatcher-side loop that keeps rendering the newest pending frame until the slot is empty.
    /// </summary>
    private async Task DrainPendingFrameAsync()
    {
        while (true)
        {
            CaptureFrameReadyEventArgs? frame;
            // Taking the frame and clearing the flag under one lock keeps a concurrent
            // OnFrameReady consistent. It either sees the flag still set, and this loop picks its
            // frame up on the next pass, or it sees the flag cleared and starts a new drain.
            lock (_pendingBitmapLock)
            {
                frame = _pendingFrame;
                _pendingFrame = null;
                if (frame == null)
                {
                    _frameUpdateInProgress = false;
                    break;
                }
            }

            try
            {
                // frame.TryPublish is passed along, so the panel can use the same publish check as
                // the producer.
                await PreviewPanel.UpdateFrameAsync(frame.Bitmap, frame.TryPublish);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Exceptions are swallowed and the bitmap is disposed in finally, so one failed
                // render neither leaks the bitmap nor ends the loop with the flag still set.
                frame.Bitmap.Dispose();
            }
        }
    }

    // --- Toolbar control labels ---
    public string DevicePlaceholder => L.L("toolbar/select_device");
    /// <summary>
    /// Director mode swaps in its own text explaining that screenshots are unavailable.
    /// </summary>
    public string ScreenshotTooltip => L.L(ViewModel.IsDirectorMode ? "windows/director/screenshot_unavailable" : "toolbar/screenshot_tooltip");
    public string ScreenshotLabel => L.L("toolbar/screenshot");

    /// <summary>
    /// Reads the stored source choice (default 2). Only an Original choice shows the original text;
    /// every other parsed value shows the enhanced text.
    /// </summary>
    public string ToolbarRecordSourceTagText =>
        RecordingSourcePolicy.Parse(AppSettings.Instance.Get<int>("recording.source.v1", 2)) == RecordingSourceChoice.Original
        ? L.L("enh_panel/win/source2/original")
        : L.L("enh_panel/win/source2/toolbar_enhanced");

    public string ToolbarScreenshotSourceTagText
    {
        get
        {
            // Any format other than JPEG is shown as PNG, so the tag reads e.g. "<source tag> ·
            // PNG".
            var fmt = ViewModel.Settings.ScreenshotFormat == ScreenshotFileFormat.JPEG ? "JPEG" : "PNG";
            return $"{ToolbarRecordSourceTagText} · {fmt}";
        }
    }

    /// <summary>
    /// The texts are filled in each time the flyout opens, so they follow the current language. The
    /// match item is checked for every choice except Original.
    /// </summary>
    private void OnToolbarRecordSourceMenuOpening(object sender, object e)
    {
        ToolbarRecSourceMatchItem.Text = L.L("enh_panel/win/source2/enhanced");
        ToolbarRecSourceOriginalItem.Text = L.L("enh_panel/win/source2/original");
        var cur = RecordingSourcePolicy.Parse(AppSettings.Instance.Get<int>("recording.source.v1", 2));
        ToolbarRecSourceMatchItem.IsChecked = cur != RecordingSourceChoice.Original;
        ToolbarRecSourceOriginalItem.IsChecked = cur == RecordingSourceChoice.Original;
        // The source choice is locked while recording.
        var recording = ViewModel.IsRecording;
        ToolbarRecSourceMatchItem.IsEnabled = !recording;
        ToolbarRecSourceOriginalItem.IsEnabled = !recording;
    }

    private void OnToolbarRecordSourceItemClick(object sender, RoutedEventArgs e)
    {
        // Rejects changes while recording, matching the items disabled when the menu opened.
        if (ViewModel.IsRecording)
        {
            return;
        }

        // The menu item's Tag holds the numeric choice; a missing or non-numeric tag does nothing.
        if (sender is MenuFlyoutItem item
            && item.Tag is string tag
            && int.TryParse(tag, out var choice))
        {
            // The setting is stored before Apply, the view-model notification and Bindings.Update,
            // because the source tag getters read it back from AppSettings.
            AppSettings.Instance.Set<int>("recording.source.v1", choice);
            RecordingSourceSync.Apply(false);
            ViewModel.NotifySettingsDerivedPropertiesChanged();
            Bindings.Update();
            RecordingSourceSync.NotifyChoiceChanged();
        }
    }

    private void OnToolbarScreenshotSourceMenuOpening(object sender, object e)
    {
        ToolbarShotSizeEnhancedItem.Text = L.L("enh_panel/output/screenshot_size/enhanced");
        ToolbarShotSizeSourceItem.Text = L.L("enh_panel/output/screenshot_size/source");
        // Default 1. The stored int is read back through ScreenshotSizePolicy.Parse, so each item
        // is checked only for its exact parsed choice.
        var selsz = ScreenshotSizePolicy.Parse(AppSettings.Instance.Get<int>("screenshot.size_choice.v1", 1));
        ToolbarShotSizeEnhancedItem.IsChecked = selsz == ScreenshotSizeChoice.Enhanced;
        ToolbarShotSizeSourceItem.IsChecked = selsz == ScreenshotSizeChoice.Source;
        ToolbarShotFmtPngItem.IsChecked = ViewModel.Settings.ScreenshotFormat == ScreenshotFileFormat.PNG;
        ToolbarShotFmtJpgItem.IsChecked = ViewModel.Settings.ScreenshotFormat == ScreenshotFileFormat.JPEG;
    }

    private void OnToolbarScreenshotSizeItemClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem item && item.Tag is string tag
            && int.TryParse(tag, out var choice))
        {
            // The raw tag number is stored as-is; Bindings.Update refreshes the toolbar tag texts.
            AppSettings.Instance.Set<int>("screenshot.size_choice.v1", choice);
            Bindings.Update();
        }
    }

    private void OnToolbarScreenshotFormatItemClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem item && item.Tag is string tag
            && int.TryParse(tag, out var fmt))
        {
            // The parsed number goes to the view-model command; Bindings.Update then refreshes
            // ToolbarScreenshotSourceTagText, which shows the format.
            ViewModel.UpdateScreenshotFormatCommand.Execute(fmt);
            Bindings.Update();
        }
    }
    public string GifTooltip => L.L(ViewModel.IsDirectorMode ? "windows/director/single_view_only" : "toolbar/gif_tooltip");
    /// <summary>
    /// ?? binds tighter than ?:, so a null ViewModel counts as not unlocked and picks the second
    /// glyph.
    /// </summary>
    public string GifButtonIcon => ViewModel?.IsGifExportUnlocked ?? false ? "\uE8B2" : "\uE72E";
    /// <summary>
    /// The director-specific text shows only when not recording; while recording, director mode
    /// also uses the normal record tooltip.
    /// </summary>
    public string RecordTooltip => ViewModel.IsDirectorMode && !ViewModel.IsRecording
        ? StudioText.Key("s_fbbe4e8c52")
        : L.L("toolbar/record_tooltip");
    public string PauseTooltip => L.L(ViewModel.IsDirectorMode ? "windows/director/single_view_only" : "toolbar/pause_tooltip");
    public string ReplayTooltip => L.L(ViewModel.IsDirectorMode ? "windows/director/single_view_only" : "toolbar/replay_tooltip");
    public string HighlightTooltip => L.L(ViewModel.IsDirectorMode ? "windows/director/single_view_only" : "toolbar/highlight_tooltip");
    public string MuteTooltip => L.L(ViewModel.IsDirectorMode ? "windows/director/monitor_scope" : "toolbar/mute_tooltip");
    public string RefreshTooltip => L.L("toolbar/refresh_tooltip");
    public string RefreshLabel => L.L("toolbar/refresh");

    // --- Game mode & Compact preview labels ---
    public string GameModeTooltip => L.L("toolbar/game_mode_tooltip");
    /// <summary>
    /// Only the Wide toolbar layout adds the " F11" hint, presumably because narrower layouts have
    /// less room.
    /// </summary>
    public string GameModeLabel => _toolbarLayoutMode == ToolbarLayoutMode.Wide
        ? L.L("toolbar/game_mode") + " F11"
        : L.L("toolbar/game_mode");
    public string AlwaysOnTopTooltip => L.L("toolbar/always_on_top");
    public string SidebarTooltip => L.L("toolbar/sidebar");
    public string CompactPreviewEnterTooltip =>
        L.L("compact_preview/enter") + " · " + ShortcutText(AppCommandId.ToggleCompactPreview);
    /// <summary>
    /// A null MainWindow, or an unpinned preview, shows the pin text.
    /// </summary>
    public string CompactPreviewPinTooltip => App.MainWindow?.IsCompactPreviewPinned == true
        ? L.L("compact_preview/unpin")
        : L.L("compact_preview/pin");
    public string CompactPreviewRestoreTooltip => L.L("compact_preview/restore");

    // --- Picture menu labels ---
    public string PictureMenuLabel => L.L("picture/menu/title");
    public string PictureMenuStyleLabel => L.L("picture/menu/style");
    public string PictureMenuGuidesLabel => L.L("picture/menu/guides");
    public string PictureMenuAdjustLabel => L.L("picture/menu/adjust");
    public string PictureMenuBeautyLabel => L.L("picture/menu/beauty");
    public string PictureSectionColorLabel => L.L("picture/menu/section_color");
    public string PictureSectionFramingLabel => L.L("picture/menu/section_framing");
    public string PictureSectionPortraitLabel => L.L("picture/menu/section_portrait");

    // --- More / Feature search menu labels + layout switch ---
    public string MoreMenuLabel => L.L("main/layout/more");
    public string SwitchToClassicLabel => L.L("main/layout/switch_to_classic");
    public string SimpleLayoutMenuLabel => L.L("main/layout/simple");
    public string FeatureSearchLabel => L.L("palette/title");

    public string QuickStartLabel => L.L("firstrun/menu");

    /// <summary>
    /// Defaults to classic (false) when the setting has never been stored.
    /// </summary>
    public bool IsSimpleLayout => AppSettings.Instance.Get(SimpleLayoutSettingKey, false);

    /// <summary>
    /// Persists the choice first, because ApplyMainLayout reads it back through IsSimpleLayout.
    /// </summary>
    public void SetSimpleLayout(bool simple)
    {
        AppSettings.Instance.Set(SimpleLayoutSettingKey, simple);
        Logger.Log("Layout", "simple_layout=" + simple);
        ApplyMainLayout();
    }

    /// <summary>Simple ↔ classic: which children the toolbar shows.</summary>
    private void ApplyMainLayout()
    {
        // Simple layout hides the always-on-top toggle and the compact-preview entry button, and
        // shows the More button; classic does the reverse.
        var simple = IsSimpleLayout;
        ToolbarAlwaysOnTopToggle.Visibility = simple ? Visibility.Collapsed : Visibility.Visible;
        CompactPreviewEntryButton.Visibility = simple ? Visibility.Collapsed : Visibility.Visible;
        ToolbarMoreButton.Visibility = simple ? Visibility.Visible : Visibility.Collapsed;
        // Refreshes bound texts such as GameModeLabel, which depends on the toolbar layout.
        Bindings.Update();
    }

    private void OnMoreGifClick(object sender, RoutedEventArgs e)
        => ViewModel.ShowGifMakerCommand.Execute(null);

    /// <summary>Feature search over the app's commands and the GIF maker.</summary>
    private async Task ShowFeatureSearchAsync()
    {
        // Does nothing without a XamlRoot or while another dialog is open.
        if (XamlRoot == null || DialogHelper.IsDialogOpen)
        {
            return;
        }

        // Each entry pairs a label and an AppCommandId with extra search words. The layout entry's
        // label names whichever layout is not currently active.
        var entries = new List<FeatureSearchDialog.Entry>
        {
            CaptureStudioEntry(MenuRecordLabel, AppCommandId.ToggleRecording, "record rec"),
            CaptureStudioEntry(ScreenshotLabel, AppCommandId.TakeScreenshot, "screenshot snapshot"),
            CaptureStudioEntry(MenuMuteLabel, AppCommandId.ToggleMute, "mute audio sound"),
            CaptureStudioEntry(L.L("desktop_menu/save_replay"), AppCommandId.SaveReplay, "replay"),
            CaptureStudioEntry(L.L("shortcuts/mark_highlight"), AppCommandId.MarkHighlight, "highlight"),
            CaptureStudioEntry(PictureMenuStyleLabel, AppCommandId.OpenLightStudio, "lut style look"),
            CaptureStudioEntry(PictureMenuGuidesLabel, AppCommandId.OpenComposition, "guides grid composition"),
            CaptureStudioEntry(PictureMenuAdjustLabel, AppCommandId.OpenAdjustment, "adjust brightness contrast"),
            CaptureStudioEntry(PictureMenuBeautyLabel, AppCommandId.OpenBeauty, "beauty skin portrait"),
            CaptureStudioEntry(MenuAndroidPhoneSourceLabel, AppCommandId.OpenAndroidPhoneSource, "link pririlia phone"),
            CaptureStudioEntry(SingleViewModeLabel, AppCommandId.ShowSingleView, "single"),
            CaptureStudioEntry(DirectorModeLabel, AppCommandId.ShowDirector, "director studio"),
            CaptureStudioEntry(MenuPreviewFitLabel, AppCommandId.TogglePreviewFit, "fit fill"),
            CaptureStudioEntry(MenuFullscreenLabel, AppCommandId.ToggleFullscreen, "fullscreen game"),
            CaptureStudioEntry(MenuCompactPreviewLabel, AppCommandId.ToggleCompactPreview, "mini compact"),
            CaptureStudioEntry(MenuAlwaysOnTopLabel, AppCommandId.ToggleAlwaysOnTop, "pin top"),
            CaptureStudioEntry(MenuSidebarLabel, AppCommandId.ToggleSidebar, "sidebar"),
            CaptureStudioEntry(RefreshLabel, AppCommandId.RefreshDevices, "refresh reconnect"),
            CaptureStudioEntry(MenuSelectDeviceLabel, AppCommandId.SelectDevice, "device source"),
            CaptureStudioEntry(MenuOpenOutputLabel, AppCommandId.OpenOutputFolder, "folder output"),
            CaptureStudioEntry(MenuSettingsLabel, AppCommandId.OpenSettings, "settings"),
            CaptureStudioEntry(MenuAccountLabel, AppCommandId.ShowAccount, "account login"),
            CaptureStudioEntry(MenuProLabel, AppCommandId.ShowPro, "pro ultra membership"),
            CaptureStudioEntry(IsSimpleLayout ? SwitchToClassicLabel : L.L("main/layout/switch_to_simple"),
                AppCommandId.ToggleSimpleLayout, "layout simple classic"),
            CaptureStudioEntry(QuickStartLabel, AppCommandId.ShowQuickStart, "guide new"),
            CaptureStudioEntry(MenuGuideLabel, AppCommandId.ShowV2Guide, "guide help"),
            CaptureStudioEntry(MenuShortcutsLabel, AppCommandId.ShowShortcuts, "shortcuts keys"),
            CaptureStudioEntry(MenuTroubleshootingLabel, AppCommandId.ShowTroubleshooting, "help problem"),
            CaptureStudioEntry(MenuFeedbackLabel, AppCommandId.ShowFeedback, "feedback"),
            CaptureStudioEntry(MenuCheckUpdatesLabel, AppCommandId.CheckUpdates, "update"),
        };

        // Index 5 places GIF after the first five capture entries (record through highlight) and
        // before the picture entries. Its null command marks it as the non-AppCommand entry.
        entries.Insert(5, new FeatureSearchDialog.Entry("GIF", string.Empty, null, "gif"));
        var picked = await FeatureSearchDialog.PickAsync(XamlRoot, entries);
        // A null result means the dialog was dismissed without a pick.
        if (picked == null)
        {
            return;
        }

        if (picked.Command is { } command)
        {
            await ExecuteAppCommandAsync(command);
            return;
        }

        // The one non-AppCommand entry: GIF export (ShowGifMakerCommand binding).
        ViewModel.ShowGifMakerCommand.Execute(null);
    }

    // --- Desktop menu labels ---
    public string MenuFileLabel => L.L("desktop_menu/file");
    public string MenuEditLabel => L.L("desktop_menu/edit");
    public string MenuViewLabel => L.L("desktop_menu/view");
    public string MenuCaptureLabel => L.L("desktop_menu/capture");
    public string MenuToolsLabel => L.L("desktop_menu/tools");
    public string MenuHelpLabel => L.L("desktop_menu/help");
    public string MenuRecordLabel => L.L("menu/start_stop_recording");
    public string MenuOpenOutputLabel => L.L("desktop_menu/open_output");
    public string MenuExitLabel => L.L("toolbar/exit");
    public string MenuCopyDiagnosticsLabel => L.L("desktop_menu/copy_diagnostics");
    public string MenuSettingsLabel => L.L("settings/title");
    public string MenuAccountLabel => L.L("account/dialog_title");
    public string MenuWorkspaceLabel => L.L("menu/workspace");
    public string MenuAccountProLabel => L.L("menu/account_pro");
    public string MenuProLabel => L.L("menu/pro_plans");
    public string MenuGuideLabel => L.L("v2/guide/title");
    public string MenuOnboardingLabel => L.L("settings/review_onboarding");
    public string MenuLightStudioLabel => L.L("lut/entry_title");
    public string MenuCompositionLabel => L.L("guides/title");
    public string MenuFullscreenLabel => L.L("toolbar/game_mode");
    public string MenuSidebarLabel => L.L("toolbar/sidebar");
    public string MenuHudLabel => L.L("desktop_menu/hud");
    public string MenuAlwaysOnTopLabel => L.L("toolbar/always_on_top");
    public string MenuCompactPreviewLabel => L.L("compact_preview/menu");
    public string MenuSelectDeviceLabel => L.L("toolbar/select_device");
    /// <summary>
    /// Director mode relabels mute as monitor mute.
    /// </summary>
    public string MenuMuteLabel => L.L(ViewModel.IsDirectorMode ? "windows/director/monitor_mute" : "toolbar/mute");
    /// <summary>
    /// Reuses FitFillLabel, so the menu and the fit/fill control show the same text.
    /// </summary>
    public string MenuPreviewFitLabel => FitFillLabel;
    public string MenuDirectorUndoLabel => L.L("windows/director/undo");
    public string MenuDirectorRedoLabel => L.L("windows/director/redo");
    public string MenuDirectorAddSceneLabel => L.L("windows/director/add_scene");
    public string MenuDirectorRenameSceneLabel => L.L("windows/director/rename_scene");
    public string MenuDirectorAddSourcesLabel => L.L("windows/director/add_sources");
    public string MenuDirectorOutputLabel => L.L("windows/director/output");
    public string MenuDirectorPromoteLabel => L.L("windows/director/promote");
    public string MenuDirectorInspectLabel => L.L("windows/director/inspect");
    /// <summary>
    /// Director menu commands need director mode and the view model reporting its commands ready.
    /// Undo and redo further require their own availability flags.
    /// </summary>
    public bool CanUseDirectorCommands =>
        ViewModel.IsDirectorMode && ViewModel.DirectorCommandsReady;
    public bool CanUndoDirector => CanUseDirectorCommands && ViewModel.DirectorCanUndo;
    public bool CanRedoDirector => CanUseDirectorCommands && ViewModel.DirectorCanRedo;
    public string MenuAdjustmentLabel => L.L("toolbar/adjustment");
    public string MenuAndroidPhoneSourceLabel => L.L("android_source/entry");
    public string MenuHelpCenterLabel => L.L("help/center");
    public string DirectorFeatureGuideName => TopLevelFeatureGuideName(V2GuideFeature.director);
    public string LightStudioFeatureGuideName => TopLevelFeatureGuideName(V2GuideFeature.lightStudio);
    public string LinkFeatureGuideName => TopLevelFeatureGuideName(V2GuideFeature.link);

    /// <summary>
    /// Builds e.g. "&lt;feature title&gt; · &lt;guide title&gt; (F1)" from the guide dialog's text
    /// lookups.
    /// </summary>
    private static string TopLevelFeatureGuideName(V2GuideFeature feature)
        => V2FeatureGuideDialog.FeatureText(feature, "title") + " · " + V2FeatureGuideDialog.Text("guide.title") + " (F1)";
    public string MenuTroubleshootingLabel => L.L("settings/troubleshooting");
    public string MenuFeedbackLabel => L.L("diagnose/entry/label");
    public string MenuOpenLogsLabel => L.L("sidebar/open_log_dir");
    public string MenuShortcutsLabel => L.L("menu/shortcuts");
    public string MenuCheckUpdatesLabel => L.L("settings/check_for_updates");
    public string MenuAboutLabel => L.L("menu/about");

    // --- V2.1 hub visibility and menu labels ---
    public bool IsV21SingleHubActive => V21HubCoordinator.IsV21LabHubActive && !ViewModel.IsDirectorMode;

    /// <summary>
    /// Also hidden in game mode, even when the hub is active.
    /// </summary>
    public Visibility V21HubVisibility => !IsV21SingleHubActive || ViewModel.IsGameMode
        ? Visibility.Collapsed
        : Visibility.Visible;

    public Visibility V21LabMenuVisibility => V21HubCoordinator.IsV21LabHubActive
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// The picture tab shows only for tab index 0, and the highlight tab below only for index 1.
    /// </summary>
    public Visibility V21PictureTabVisibility => IsV21SingleHubActive && V21HubCoordinator.SelectedTabIndex == 0
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility V21HighlightTabVisibility => IsV21SingleHubActive && V21HubCoordinator.SelectedTabIndex == 1
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility V21CaptureSystemTabVisibility => IsV21SingleHubActive && V21HubCoordinator.SelectedTabIndex != 2
        ? Visibility.Collapsed
        : Visibility.Visible;

    public string MenuV21HubTitle => L.L("v21_hub/menu_title");
    /// <summary>
    /// A check mark prefix shows when the enhancement config's Enabled field is non-zero.
    /// </summary>
    public string MenuV21ToggleLabel => PreviewVideoEnhancement.CurrentConfig.Enabled != 0
        ? "✓ " + L.L("video_enhancement/title")
        : L.L("video_enhancement/title");
    public string MenuV21CompareLabel => L.L("v21_hub/top_compare_ab");
    public string MenuV21Scenario1Label => L.L("v21_hub/scenario/handheld_title");
    public string MenuV21Scenario2Label => L.L("v21_hub/scenario/smooth60_title");
    public string MenuV21Scenario3Label => L.L("v21_hub/scenario/minimap_title");
    public string MenuV21Scenario4Label => L.L("v21_hub/scenario/dark_hdr_title");
}
