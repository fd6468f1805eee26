/*
 * Holds a fixed table of command descriptors, built once when the type is first used. Each
 * descriptor pairs a command id with label and description resource keys, an optional keyboard
 * gesture and a glyph string. Items keeps the entries in declaration order, and ById indexes the
 * same objects by id, so All, Get and ShortcutFor all read one shared set that is never modified.
 * Callers either enumerate everything through All or look up one command. Get requires the id to
 * be present, while ShortcutFor accepts ids that have no entry.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Holds no mutable state: both collections are assigned once by field initializers and only read
/// afterward.
/// </summary>
public static class ShortcutCatalog
{
    /// <summary>
    /// Returns Items itself, so enumeration follows the array below, from ToggleRecording first to
    /// ShowQuickStart last, and anything listing commands from it inherits that order.
    /// </summary>
    public static IReadOnlyList<CommandDescriptor> All => Items;

    /// <summary>
    /// Indexes the dictionary directly, so an id absent from Items throws KeyNotFoundException
    /// rather than returning a default. Use ShortcutFor or enumerate All when presence is
    /// uncertain.
    /// </summary>
    public static CommandDescriptor Get(AppCommandId id) => ById[id];

    /// <summary>
    /// Falls back to ShortcutGesture.Empty only for ids missing from the catalog. Listed ids with
    /// an empty key string, such as Exit, return their own gesture built from "" and
    /// ShortcutModifiers.None.
    /// </summary>
    public static ShortcutGesture ShortcutFor(AppCommandId id) => ById.TryGetValue(id, out var item)
        ? item.Shortcut
        : ShortcutGesture.Empty;

    /// <summary>
    /// Keeps each table row on one line by folding key and modifiers into a ShortcutGesture and
    /// passing the other arguments unchanged, in the same order, to the CommandDescriptor
    /// constructor.
    /// </summary>
    private static CommandDescriptor D(
        AppCommandId id,
        string labelKey,
        string descriptionKey,
        string key,
        ShortcutModifiers modifiers,
        string glyph)
        => new(id, labelKey, descriptionKey, new ShortcutGesture(key, modifiers), glyph);

    /// <summary>
    /// A key may repeat when the modifiers differ. For example, "R" with Control toggles recording,
    /// while "R" with Control|Shift refreshes devices. "B" with Control saves a replay, while
    /// Control|Shift toggles the sidebar. Rows with key "" and ShortcutModifiers.None carry no
    /// keyboard gesture. Each AppCommandId may appear only once, because ById is built from this
    /// array.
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
        D(AppCommandId.OpenOutputFolder, "OpenOutputFolder", "OpenOutputFolderTooltip", "", ShortcutModifiers.None, "\uE838"),
        D(AppCommandId.CopyDiagnostics, "CopyDiagnostics", "CopyDiagnosticsTooltip", "", ShortcutModifiers.None, "\uE8C8"),
        D(AppCommandId.SelectDevice, "SelectDevice", "SelectDeviceTooltip", "", ShortcutModifiers.None, "\uE772"),
        D(AppCommandId.Restore1080, "Restore1080", "Restore1080Tooltip", "", ShortcutModifiers.None, "\uE777"),
        D(AppCommandId.Try4K30, "Try4K30", "Try4K30Tooltip", "", ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.Try4K60, "Try4K60", "Try4K60Tooltip", "", ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.ShowDiagnostics, "DeviceDiagnostics", "DeviceDiagnosticsTooltip", "", ShortcutModifiers.None, "\uE9D9"),
        D(AppCommandId.CheckUpdates, "CheckUpdates", "CheckUpdatesTooltip", "", ShortcutModifiers.None, "\uE895"),
        D(AppCommandId.ShowAbout, "About", "AboutTooltip", "", ShortcutModifiers.None, "\uE946"),
        D(AppCommandId.Exit, "Exit", "ExitTooltip", "", ShortcutModifiers.None, "\uE8BB"),
        D(AppCommandId.OpenAndroidPhoneSource, "android_source.link_label", "android_source.connection_mode", "", ShortcutModifiers.None, "\uE772"),
        D(AppCommandId.ShowTroubleshooting, "settings.troubleshooting", "settings.about.troubleshoot.desc", "", ShortcutModifiers.None, "\uE946"),
        D(AppCommandId.ShowFeedback, "feedback.title", "settings.about.feedback.desc", "", ShortcutModifiers.None, "\uE8BD"),
        D(AppCommandId.ShowAccount, "account/dialog_title", "account/dialog_title", "", ShortcutModifiers.None, "\uE77B"),
        D(AppCommandId.ShowPro, "menu/pro_plans", "menu/pro_plans", "", ShortcutModifiers.None, "\uE734"),
        D(AppCommandId.ShowSingleView, "menu/main_preview", "menu/main_preview", "", ShortcutModifiers.None, "\uE714"),
        D(AppCommandId.ShowDirector, "v2/guide/director/title", "v2/guide/director/title", "", ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.OpenLightStudio, "lut/entry_title", "lut/entry_title", "", ShortcutModifiers.None, "\uE790"),
        D(AppCommandId.ShowV2Guide, "v2/guide/title", "v2/guide/title", "", ShortcutModifiers.None, "\uE897"),
        D(AppCommandId.ReviewOnboarding, "settings/review_onboarding", "settings/review_onboarding", "", ShortcutModifiers.None, "\uE897"),
        D(AppCommandId.OpenComposition, "guides/title", "guides/title", "", ShortcutModifiers.None, "\uE80A"),
        D(AppCommandId.DirectorUndo, "windows/director/undo", "windows/director/undo", "", ShortcutModifiers.None, "\uE7A7"),
        D(AppCommandId.DirectorRedo, "windows/director/redo", "windows/director/redo", "", ShortcutModifiers.None, "\uE7A6"),
        D(AppCommandId.DirectorAddScene, "windows/director/add_scene", "windows/director/add_scene", "", ShortcutModifiers.None, "\uE710"),
        D(AppCommandId.DirectorRenameScene, "windows/director/rename_scene", "windows/director/rename_scene", "", ShortcutModifiers.None, "\uE8AC"),
        D(AppCommandId.DirectorAddSources, "windows/director/add_sources", "windows/director/add_sources", "", ShortcutModifiers.None, "\uE710"),
        D(AppCommandId.DirectorOutput, "windows/director/output", "windows/director/output", "", ShortcutModifiers.None, "\uE713"),
        D(AppCommandId.DirectorPromote, "windows/director/promote", "windows/director/promote", "", ShortcutModifiers.None, "\uE7F4"),
        D(AppCommandId.DirectorInspect, "windows/director/inspect", "windows/director/inspect", "", ShortcutModifiers.None, "\uE946"),
        D(AppCommandId.TogglePreviewFit, "sidebar/scale_fit", "sidebar/scale_fill", "", ShortcutModifiers.None, "\uE73F"),
        D(AppCommandId.OpenFeatureSearch, "palette/title", "palette/placeholder", "K", ShortcutModifiers.Control, "\uE721"),
        D(AppCommandId.ToggleSimpleLayout, "main/layout/title", "main/layout/hint", "", ShortcutModifiers.None, "\uE8A9"),
        D(AppCommandId.OpenBeauty, "picture/menu/beauty", "picture/menu/beauty", "", ShortcutModifiers.None, "\uE790"),
        D(AppCommandId.ShowQuickStart, "firstrun/menu", "firstrun/menu", "", ShortcutModifiers.None, "\uE897"),
    };

    /// <summary>
    /// Must stay below Items, because static field initializers run in textual order; placed above,
    /// ToDictionary would receive a null Items. A repeated Id makes ToDictionary throw, and that
    /// surfaces as a TypeInitializationException the first time the class is used.
    /// </summary>
    private static readonly IReadOnlyDictionary<AppCommandId, CommandDescriptor> ById = Items.ToDictionary(item => item.Id);
}
