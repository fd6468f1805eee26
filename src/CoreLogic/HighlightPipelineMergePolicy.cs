namespace SelvoNor.CoreLogic;

/// <summary>
/// Where a live moment should go based on pipeline mode and whether a recording
/// session is in progress.
/// </summary>
public static class HighlightPipelineMergePolicy
{
    public const string DeferredTextKey = "highlight/inbox/deferred_to_inbox";

    /// <summary>
    /// Recording wins over replayOnly. When v21 is off, every moment saves now whatever the other
    /// flags are.
    /// </summary>
    public static HighlightLiveSaveRoute Route(bool v21Enabled, bool recording, bool replayOnly)
    {
        if (!v21Enabled)
        {
            return HighlightLiveSaveRoute.SaveNow;
        }

        if (recording)
        {
            return HighlightLiveSaveRoute.DeferToPostSession;
        }

        if (replayOnly)
        {
            return HighlightLiveSaveRoute.DeferToRolling;
        }

        // v21 on with neither recording nor replayOnly yields None, which is not deferred, so
        // live-save limits still apply.
        return HighlightLiveSaveRoute.None;
    }

    /// <summary>Inbox is retired — nothing registers there any more.</summary>
    public static bool RegistersInInbox(bool v21Enabled, bool recording, bool replayOnly) => false;

    /// <summary>
    /// Manual replay registration follows v21 and recording only; replayOnly plays no part.
    /// </summary>
    public static bool RegistersManualReplay(bool v21Enabled, bool recording) =>
        v21Enabled && !recording;

    public static bool IsDeferred(HighlightLiveSaveRoute route) =>
        route is HighlightLiveSaveRoute.DeferToPostSession or HighlightLiveSaveRoute.DeferToRolling;

    /// <summary>Deferred moments are not subject to the live-save limits.</summary>
    public static bool AppliesLiveSaveLimits(HighlightLiveSaveRoute route) =>
        !IsDeferred(route);
}
