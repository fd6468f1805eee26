/*
 * Holds small value records and pure yes/no rules for a studio workspace that drives phone
 * sources. Snapshot records capture control and session state at one moment, so callers compare
 * fixed values instead of live objects. StudioWorkspacePolicy turns activity flags into
 * permissions, and its results have no side effects. A checkpoint is captured before an apply step
 * and queried afterward to find newly active sources and a primary change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal readonly record struct PririliaLinkDirectorTarget(
    int Source,
    ulong Epoch)
{
    /// <summary>
    /// Source must be 1 through 7 and Epoch nonzero, so Source 8 or Epoch 0 makes the target
    /// invalid.
    /// </summary>
    internal bool IsValid => Source is > 0 and < 8 && Epoch != 0;
}

internal sealed record PririliaLinkControlHealthSnapshot(
    PhoneControlOwner Owner,
    bool Prepared,
    bool ManualAvailable,
    bool AIEnabled,
    bool AIAvailable,
    string StatusKey)
{
    /// <summary>
    /// Reads six properties of the control service at call time and stores them in one record.
    /// </summary>
    internal static PririliaLinkControlHealthSnapshot Capture(
        PhoneAIControlService control)
    {
        return new PririliaLinkControlHealthSnapshot(
            control.ControlOwner,
            control.DevicePrepared,
            control.ManualControlAvailable,
            control.Enabled,
            control.AIControlAvailable,
            control.StatusKey);
    }
}

internal sealed record PririliaLinkStudioDirectorySession(
    int Source,
    ulong Epoch,
    string StableDeviceId,
    string DisplayName,
    string Host,
    int Port,
    AndroidPhoneSourceStatus Status,
    bool CanLocateInDraft,
    bool CanAddToDraft,
    bool CanConfigureControl,
    PririliaLinkControlHealthSnapshot Control,
    bool ReconnectRequiresScan,
    PririliaLinkConnectionSnapshot Metrics);

internal static class StudioWorkspacePolicy
{
    internal static bool CanSynchronizeIdle(
        bool recording,
        bool live,
        bool finalizing,
        bool preparing,
        bool gesture,
        bool busy)
    {
        // Every activity flag must be false, so any single true flag blocks idle synchronization.
        return !recording
            && !live
            && !finalizing
            && !preparing
            && !gesture
            && !busy;
    }

    internal static bool CanOfferOutputStart(
        bool started,
        bool closed,
        bool busy,
        bool hasDirectorChanges,
        bool hasOutputActivity,
        bool canSynchronizeIdle,
        bool encoderRecoveryRequired)
    {
        // Pending director changes only block the offer when there is neither output activity nor
        // a chance to synchronize idle, e.g. changes true, activity false, idle false gives false.
        return started
            && !closed
            && !busy
            && !encoderRecoveryRequired
            && (!hasDirectorChanges
                || hasOutputActivity
                || canSynchronizeIdle);
    }

    internal static bool CanDeleteAuxiliary(
        int source,
        bool busy,
        bool gesture,
        bool editorFocused,
        bool textInputFocused,
        bool dialogOpen)
    {
        // Uses the same 1 to 7 source range as the director target, and also requires editor focus
        // while text input and dialogs are not focused.
        return source is > 0 and < 8
            && !busy
            && !gesture
            && editorFocused
            && !textInputFocused
            && !dialogOpen;
    }

    internal static bool CanChangeQuality(
        bool encoderOwner,
        bool finalizing,
        bool preparing,
        bool busy)
    {
        return !encoderOwner
            && !finalizing
            && !preparing
            && !busy;
    }

    internal static bool CanRequestLiveStop(
        string state,
        bool pending,
        bool draining,
        bool closing)
    {
        // The state match is exact and case-sensitive, so "Live" or "stopped" returns false.
        return !pending
            && !draining
            && !closing
            && state is "connecting" or "starting"
                or "reconnecting" or "live" or "failed";
    }
}

internal sealed record StudioApplySideEffectCheckpoint(
    string PrimaryIdentity,
    string PrimaryName,
    int[] ActiveSources)
{
    /// <summary>
    /// Removes duplicates and sorts, so sources 3, 1, 3 are stored as 1, 3.
    /// </summary>
    internal static StudioApplySideEffectCheckpoint Capture(
        (string Identity, string Name) primary,
        IEnumerable<int> activeSources)
        => new(
            primary.Identity,
            primary.Name,
            activeSources.Distinct()
                .OrderBy(static source => source)
                .ToArray());

    internal int[] NewlyActivatedSources(IEnumerable<int> activeSources)
    {
        // With stored 1, 3 and current 3, 4, 2, 4, the result is 2, 4.
        var retained = ActiveSources.ToHashSet();
        return activeSources
            .Where(source => !retained.Contains(source))
            .Distinct()
            .OrderBy(static source => source)
            .ToArray();
    }

    /// <summary>
    /// Returns true when the identities differ under ordinal, case-sensitive comparison.
    /// </summary>
    internal bool PrimaryChanged(string identity)
        => !string.Equals(
            PrimaryIdentity,
            identity,
            StringComparison.Ordinal);
}
