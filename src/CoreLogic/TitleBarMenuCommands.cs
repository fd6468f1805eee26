namespace SelvoNor.CoreLogic;

/// <summary>
/// The main window's title-bar menu items name their command by Tag (MainWindow.xaml). A Tag
/// that is an AppCommandId name is that command; the others are the short names below. The
/// enhancement hub's items (OnV21MenuCommandClick) name the page's V21 menu actions.
/// </summary>
public static class TitleBarMenuCommands
{
    private static readonly IReadOnlyDictionary<string, AppCommandId> ShortNames =
        new Dictionary<string, AppCommandId>(StringComparer.Ordinal)
        {
            ["About"] = AppCommandId.ShowAbout,
            ["Account"] = AppCommandId.ShowAccount,
            ["Adjustment"] = AppCommandId.OpenAdjustment,
            ["AndroidPhoneSource"] = AppCommandId.OpenAndroidPhoneSource,
            ["Composition"] = AppCommandId.OpenComposition,
            ["DirectorMode"] = AppCommandId.ShowDirector,
            ["FeatureSearch"] = AppCommandId.OpenFeatureSearch,
            ["Feedback"] = AppCommandId.ShowFeedback,
            ["Guide"] = AppCommandId.ShowV2Guide,
            ["HelpCenter"] = AppCommandId.ShowTroubleshooting,
            ["LightStudio"] = AppCommandId.OpenLightStudio,
            ["OpenOutput"] = AppCommandId.OpenOutputFolder,
            ["PreviewFit"] = AppCommandId.TogglePreviewFit,
            ["Pro"] = AppCommandId.ShowPro,
            ["QuickStart"] = AppCommandId.ShowQuickStart,
            ["Refresh"] = AppCommandId.RefreshDevices,
            ["Screenshot"] = AppCommandId.TakeScreenshot,
            ["Settings"] = AppCommandId.OpenSettings,
            ["Shortcuts"] = AppCommandId.ShowShortcuts,
            ["SingleViewMode"] = AppCommandId.ShowSingleView,
        };

    private static readonly IReadOnlyDictionary<string, string> V21Actions =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["PictureTab"] = "OpenPictureTab",
            ["HighlightTab"] = "OpenHighlightTab",
            ["Inbox"] = "OpenInbox",
            ["VirtualCamera"] = "ToggleVirtualCamera",
        };

    public static bool TryResolve(string tag, out AppCommandId command)
    {
        if (ShortNames.TryGetValue(tag, out command)) return true;
        if (!Enum.IsDefined(typeof(AppCommandId), tag)) return false;
        command = Enum.Parse<AppCommandId>(tag);
        return true;
    }

    /// <summary>The page's V21 menu action a hub item's Tag names (the Tag itself when it is one).</summary>
    public static string V21Action(string tag) => V21Actions.GetValueOrDefault(tag, tag);
}
