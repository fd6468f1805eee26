/*
 * Fills a help dialog with keyboard shortcut rows. Each row pairs the current gesture text from
 * ShortcutCatalog with a localized label, and Esc is the only row whose gesture is a fixed
 * literal.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using static SelvoNor.Helpers.L10n;

namespace SelvoNor.Views;

public sealed record ShortcutHelpRow(string Gesture, string Label);

public sealed partial class ShortcutsHelpDialog : ContentDialog
{
  public IReadOnlyList<ShortcutHelpRow> Items { get; } = new[]
  {
    Row(AppCommandId.ToggleRecording, "shortcuts/start_stop_recording"),
    Row(AppCommandId.TakeScreenshot, "shortcuts/screenshot"),
    Row(AppCommandId.TogglePause, "shortcuts/pause_resume"),
    Row(AppCommandId.ToggleMute, "shortcuts/toggle_mute"),
    Row(AppCommandId.MarkHighlight, "shortcuts/mark_highlight"),
    Row(AppCommandId.SaveReplay, "desktop_menu/save_replay"),
    Row(AppCommandId.ToggleFullscreen, "shortcuts/toggle_game_mode", " / F11"),
    new ShortcutHelpRow("Esc", L("shortcuts/exit_game_mode")),
    Row(AppCommandId.ToggleSidebar, "toolbar/sidebar"),
    Row(AppCommandId.ToggleHud, "desktop_menu/hud"),
    Row(AppCommandId.OpenAdjustment, "toolbar/adjustment"),
    Row(AppCommandId.RefreshDevices, "toolbar/refresh"),
    Row(AppCommandId.OpenSettings, "settings/title"),
    Row(AppCommandId.OpenLogs, "sidebar/open_log_dir"),
    Row(AppCommandId.ShowShortcuts, "menu/shortcuts")
  };
  public ShortcutsHelpDialog()
  {
    InitializeComponent();
    Title = L("dialog/shortcuts_title");
    CloseButtonText = L("common/close");
  }

  /// <summary>
  /// The suffix is appended to the catalog's display text. The default empty suffix leaves that
  /// text unchanged.
  /// </summary>
  private static ShortcutHelpRow Row(AppCommandId command, string labelKey, string gestureSuffix = "")
    => new(ShortcutCatalog.Get(command).Shortcut.DisplayText + gestureSuffix, L(labelKey));
}
