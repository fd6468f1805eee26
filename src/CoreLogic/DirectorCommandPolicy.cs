/*
 * Sets the rules for director mode: which commands belong to it, which are blocked while it is on,
 * and whether it takes over the source already running.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Decides which commands are legal in director mode and in raw mode.
/// </summary>
public static class DirectorCommandPolicy
{
    /// <summary>
    /// Director commands are identified by their numeric AppCommandId values falling in this
    /// inclusive range, so renumbering the enum changes which commands qualify.
    /// </summary>
    private const int FirstDirectorCommand = 37;
    private const int LastDirectorCommand = 44;

    public static bool IsDirectorCommand(AppCommandId command)
    {
        return (int)command is >= FirstDirectorCommand and <= LastDirectorCommand;
    }

    public static bool IsRawOnly(AppCommandId command)
    {
        return command switch
        {
            AppCommandId.TakeScreenshot or
            AppCommandId.TogglePause or
            AppCommandId.RefreshDevices or
            AppCommandId.OpenLightStudio or
            AppCommandId.OpenComposition or
            AppCommandId.TogglePreviewFit => true,
            _ => false
        };
    }

    public static bool CanExecute(AppCommandId command, bool directorMode)
    {
        if (!IsDirectorCommand(command))
        {
            // Outside director mode every non-director command runs; inside it, raw-only commands
            // such as TakeScreenshot are blocked.
            return !directorMode || !IsRawOnly(command);
        }

        // Director commands run only in director mode.
        return directorMode;
    }
}

/// <summary>
/// Decides whether director mode adopts the currently running source.
/// </summary>
public static class DirectorPrimaryPolicy
{
    public static bool ShouldAdoptCurrent(bool savedSourceAvailable, bool currentSourceHealthy, bool outputOwnsSource)
    {
        // Adopts the current source only when there is no saved source, the current one is
        // healthy, and the output does not own it.
        return !savedSourceAvailable && currentSourceHealthy && !outputOwnsSource;
    }
}
