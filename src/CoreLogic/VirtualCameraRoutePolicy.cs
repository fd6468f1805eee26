/*
 * Compares the running virtual camera feed with the one the current mode expects, gates each feed
 * on unlock and entitlement flags, and picks the action for a switch into or out of director mode.
 * Each method takes plain flags and returns a value, with no shared state.
 */
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

public readonly record struct VirtualCameraRouteDecision(
    VirtualCameraFeed ActiveFeed,
    VirtualCameraFeed FeedForCurrentMode,
    bool IsOn,
    bool SidebarEnhancedOptionEnabled,
    bool FeedMismatchesMode);

public static class VirtualCameraRoutePolicy
{
    public const string KeyDirectorScope = "v21_hub/vcam/director_scope";
    public const string KeyStoppedNeedsProgramAccess = "v21_hub/vcam/switch_stopped_needs_access";
    public const string KeyHandoverFailed = "v21_hub/vcam/switch_handover_failed";

    public static VirtualCameraRouteDecision Resolve(
        bool directorMode,
        bool singleViewFeedActive,
        bool programFeedActive)
    {
        // The program feed takes precedence when both flags are set.
        var active = programFeedActive
            ? VirtualCameraFeed.Program
            : singleViewFeedActive ? VirtualCameraFeed.SingleView : VirtualCameraFeed.None;
        var forCurrentMode = directorMode ? VirtualCameraFeed.Program : VirtualCameraFeed.SingleView;
        var isOn = active != VirtualCameraFeed.None;
        // The sidebar enhanced option is enabled only outside director mode, and a mismatch counts
        // only while a feed is on; for example, director mode with only the single-view feed
        // active gives true.
        return new VirtualCameraRouteDecision(
            active,
            forCurrentMode,
            isOn,
            !directorMode,
            isOn && active != forCurrentMode);
    }

    /// <summary>
    /// SingleView needs either flag, Program needs the entitlement, and None or any other value is
    /// always allowed.
    /// </summary>
    public static bool CanUseFeed(VirtualCameraFeed feed, bool enhancementUnlocked, bool virtualCameraEntitled)
        => feed switch
        {
            VirtualCameraFeed.SingleView => enhancementUnlocked || virtualCameraEntitled,
            VirtualCameraFeed.Program => virtualCameraEntitled,
            _ => true,
        };

    public static VirtualCameraModeSwitchAction OnEnterDirector(
        bool singleViewFeedActive,
        bool programFeedEntitled)
    {
        // With a single-view feed running, entering director mode hands it over when the program
        // feed is entitled; otherwise it stops with a notice.
        if (!singleViewFeedActive)
            return VirtualCameraModeSwitchAction.Proceed;
        return programFeedEntitled
            ? VirtualCameraModeSwitchAction.Handover
            : VirtualCameraModeSwitchAction.StopWithNotice;
    }

    public static VirtualCameraModeSwitchAction OnLeaveDirector(
        bool programFeedActive,
        bool cameraIsOnlyOutputOwner)
    {
        // With the program feed running, leaving director mode hands over only when the camera is
        // the sole output owner; otherwise the switch is blocked.
        if (!programFeedActive)
            return VirtualCameraModeSwitchAction.Proceed;
        return cameraIsOnlyOutputOwner
            ? VirtualCameraModeSwitchAction.Handover
            : VirtualCameraModeSwitchAction.Block;
    }
}
