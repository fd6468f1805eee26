/*
 * Holds the app's fixed table of commands. Each command pairs an AppCommandId with localization
 * keys for its label and description, a keyboard gesture and an icon glyph string. ShortcutCatalog
 * builds the rows once through the helper D and hands them out in declaration order through All.
 * It also indexes them by id in ById, which Get and ShortcutFor read. Everything is static and
 * built in the type initializer, so the table cannot change after first use.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Immutable row with value equality. LabelKey and DescriptionKey are lookup keys rather than
/// display text, and several rows use the same string for both.
/// </summary>
public sealed record CommandDescriptor(
    AppCommandId Id,
    string LabelKey,
    string DescriptionKey,
    ShortcutGesture Shortcut,
    string Glyph);

/// <summary>
/// Holds no mutable state; every member reads one of the two readonly fields, Items and ById.
/// </summary>
public static class ShortcutCatalog
{
    /// <summary>
    /// Returns the same array instance on every read, so the order callers see is exactly the order
    /// rows are written in Items.
    /// </summary>
    public static IReadOnlyList<CommandDescriptor> All => Items;

    /// <summary>
    /// Each AppCommandId may appear only once here, because ById's ToDictionary throws on a
    /// duplicate key and that failure would surface as a type initialization error on first use of
    /// the class. Gestures are not checked for uniqueness: Ctrl+B and Ctrl+Shift+B, for example,
    /// are separate bindings only because their modifiers differ. Rows pass string.Empty with
    /// ShortcutModifiers.None when a command has no key binding; among the rows from
    /// OpenOutputFolder onward, only OpenFeatureSearch binds a key (K with Control).
    /// </summary>
    private static readonly IReadOnlyList<CommandDescriptor> Items = new[]
    {
        D(AppCommandId.ToggleRecording, "Record", "RecordTooltip", "R", ShortcutModifiers.Control, "\uE7C8"),
        D(AppCommandId.TakeScreenshot, "Screenshot", "ScreenshotTooltip", "S", ShortcutModifiers.Control, "\uE722"),
        D(AppCommandId.ToggleFullscreen, "Fullscreen", "FullscreenTooltip", "G", ShortcutModifiers.Control, "\uE740"),
        D(AppCommandId.TogglePause, "Pause", "PauseTooltip", "P", ShortcutModifiers.Control, "\uE769"),
        D(AppCommandId.ToggleMute, "Mute", "MuteTooltip", "M", ShortcutModifiers.Control, "\uE74F"),
        D(AppCommandId.MarkHighlight, "MarkHighlight", "MarkHighlightTooltip", "H", ShortcutModifiers.Control, "\uE7C1"),
        D(AppCommandId.SaveReplay, "SaveReplay", "SaveReplayTooltip", "B", ShortcutModifiers.Control, "\uE74E"),
        D(AppCommandId.ToggleSidebar, "Sidebar", "SidebarTooltip", "B", ShortcutModifiers.Control | ShortcutModifiers.Shift, "\uE700"),
        D(AppCommandId.ToggleHud, "Hud", "HudTooltip", "H", ShortcutModifiers.Control | ShortcutModifiers.Shift, "\uE946"),
        D(AppCommandId.OpenAdjustment, "PictureAdjustment", "PictureAdjustmentTooltip", "J", ShortcutModifiers.Control, "\uE790"),
        D(AppCommandId.RefreshDevices, "RefreshDevices", "RefreshDevicesTooltip", "R", ShortcutModifiers.Control | ShortcutModifiers.Shift, "\uE72C"),
        D(AppCommandId.OpenSettings, "Settings", "SettingsTooltip", ",", ShortcutModifiers.Control, "\uE713"),
        D(AppCommandId.OpenLogs, "OpenLogs", "OpenLogsTooltip", "L", ShortcutModifiers.Control | ShortcutModifiers.Shift, "\uE8A5"),
        D(AppCommandId.ToggleCompactPreview, "CompactToolbar", "CompactToolbarTooltip", "T", ShortcutModifiers.Control | ShortcutModifiers.Shift, "\uE945"),
        D(AppCommandId.ToggleAlwaysOnTop, "AlwaysOnTop", "AlwaysOnTopTooltip", "P", ShortcutModifiers.Control | ShortcutModifiers.Alt, "\uE840"),
        D(AppCommandId.ShowShortcuts, "KeyboardShortcuts", "KeyboardShortcutsTooltip", "F1", ShortcutModifiers.None, "\uE897"),
        D(AppCommandId.OpenOutputFolder, "OpenOutputFolder", "OpenOutputFolderTooltip", string.Empty, ShortcutModifiers.None, "\uE838"),
        D(AppCommandId.CopyDiagnostics, "CopyDiagnostics", "CopyDiagnosticsTooltip", string.Empty, ShortcutModifiers.None, "\uE8C8"),
        D(AppCommandId.SelectDevice, "SelectDevice", "SelectDeviceTooltip", string.Empty, ShortcutModifiers.None, "\uE772"),
        D(AppCommandId.Restore1080, "Restore1080", "Restore1080Tooltip", string.Empty, ShortcutModifiers.None, "\uE777"),
        D(AppCommandId.Try4K30, "Try4K30", "Try4K30Tooltip", string.Empty, ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.Try4K60, "Try4K60", "Try4K60Tooltip", string.Empty, ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.ShowDiagnostics, "DeviceDiagnostics", "DeviceDiagnosticsTooltip", string.Empty, ShortcutModifiers.None, "\uE9D9"),
        D(AppCommandId.CheckUpdates, "CheckUpdates", "CheckUpdatesTooltip", string.Empty, ShortcutModifiers.None, "\uE895"),
        D(AppCommandId.ShowAbout, "About", "AboutTooltip", string.Empty, ShortcutModifiers.None, "\uE946"),
        D(AppCommandId.Exit, "Exit", "ExitTooltip", string.Empty, ShortcutModifiers.None, "\uE8BB"),
        D(AppCommandId.OpenAndroidPhoneSource, "android_source.link_label", "android_source.connection_mode", string.Empty, ShortcutModifiers.None, "\uE772"),
        D(AppCommandId.ShowTroubleshooting, "settings.troubleshooting", "settings.about.troubleshoot.desc", string.Empty, ShortcutModifiers.None, "\uE946"),
        D(AppCommandId.ShowFeedback, "feedback.title", "settings.about.feedback.desc", string.Empty, ShortcutModifiers.None, "\uE8BD"),
        D(AppCommandId.ShowAccount, "account/dialog_title", "account/dialog_title", string.Empty, ShortcutModifiers.None, "\uE77B"),
        D(AppCommandId.ShowPro, "menu/pro_plans", "menu/pro_plans", string.Empty, ShortcutModifiers.None, "\uE734"),
        D(AppCommandId.ShowSingleView, "menu/main_preview", "menu/main_preview", string.Empty, ShortcutModifiers.None, "\uE714"),
        D(AppCommandId.ShowDirector, "v2/guide/director/title", "v2/guide/director/title", string.Empty, ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.OpenLightStudio, "lut/entry_title", "lut/entry_title", string.Empty, ShortcutModifiers.None, "\uE790"),
        D(AppCommandId.ShowV2Guide, "v2/guide/title", "v2/guide/title", string.Empty, ShortcutModifiers.None, "\uE897"),
        D(AppCommandId.ReviewOnboarding, "settings/review_onboarding", "settings/review_onboarding", string.Empty, ShortcutModifiers.None, "\uE897"),
        D(AppCommandId.OpenComposition, "guides/title", "guides/title", string.Empty, ShortcutModifiers.None, "\uE80A"),
        D(AppCommandId.DirectorUndo, "windows/director/undo", "windows/director/undo", string.Empty, ShortcutModifiers.None, "\uE7A7"),
        D(AppCommandId.DirectorRedo, "windows/director/redo", "windows/director/redo", string.Empty, ShortcutModifiers.None, "\uE7A6"),
        D(AppCommandId.DirectorAddScene, "windows/director/add_scene", "windows/director/add_scene", string.Empty, ShortcutModifiers.None, "\uE710"),
        D(AppCommandId.DirectorRenameScene, "windows/director/rename_scene", "windows/director/rename_scene", string.Empty, ShortcutModifiers.None, "\uE8AC"),
        D(AppCommandId.DirectorAddSources, "windows/director/add_sources", "windows/director/add_sources", string.Empty, ShortcutModifiers.None, "\uE710"),
        D(AppCommandId.DirectorOutput, "windows/director/output", "windows/director/output", string.Empty, ShortcutModifiers.None, "\uE713"),
        D(AppCommandId.DirectorPromote, "windows/director/promote", "windows/director/promote", string.Empty, ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.DirectorInspect, "windows/director/inspect", "windows/director/inspect", string.Empty, ShortcutModifiers.None, "\uE946"),
        D(AppCommandId.TogglePreviewFit, "sidebar/scale_fit", "sidebar/scale_fill", string.Empty, ShortcutModifiers.None, "\uE73F"),
        D(AppCommandId.OpenFeatureSearch, "palette/title", "palette/placeholder", "K", ShortcutModifiers.Control, "\uE721"),
        D(AppCommandId.ToggleSimpleLayout, "main/layout/title", "main/layout/hint", string.Empty, ShortcutModifiers.None, "\uE8A9"),
        D(AppCommandId.OpenBeauty, "picture/menu/beauty", "picture/menu/beauty", string.Empty, ShortcutModifiers.None, "\uE790"),
        D(AppCommandId.ShowQuickStart, "firstrun/menu", "firstrun/menu", string.Empty, ShortcutModifiers.None, "\uE897"),
    };

    /// <summary>
    /// Uses the indexer, so an id missing from the table throws KeyNotFoundException; use
    /// ShortcutFor when an id may be absent.
    /// </summary>
    public static CommandDescriptor Get(AppCommandId id) => ById[id];

    /// <summary>
    /// Goes through TryGetValue, so a missing id yields ShortcutGesture.Empty instead of throwing,
    /// and callers can ask about any enum value.
    /// </summary>
    public static ShortcutGesture ShortcutFor(AppCommandId id) =>
        ById.TryGetValue(id, out var command) ? command.Shortcut : ShortcutGesture.Empty;

    /// <summary>
    /// Folds the key and modifiers into one ShortcutGesture, so each table row stays a single call
    /// with the gesture parts written inline.
    /// </summary>
    private static CommandDescriptor D(
        AppCommandId id,
        string labelKey,
        string descriptionKey,
        string key,
        ShortcutModifiers modifiers,
        string glyph) => new(id, labelKey, descriptionKey, new ShortcutGesture(key, modifiers), glyph);

    /// <summary>
    /// Must stay declared after Items. Static field initializers run in textual order, so if this
    /// one ran first, Items would still be null and ToDictionary would throw.
    /// </summary>
    private static readonly IReadOnlyDictionary<AppCommandId, CommandDescriptor> ById =
        Items.ToDictionary(item => item.Id);
}
