/*
 * Immutable records hold a hub view's state: one row per device directory entry with its control,
 * health and connection snapshots, and a snapshot that groups the rows with usage counts and
 * session flags. Each row works out whether control setup is still owed and whether control
 * actions may run.
 */
using System;
using System.Collections.Generic;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;

namespace SelvoNor.Views;

internal sealed record PririliaLinkHubRow(
    PririliaLinkDeviceDirectoryEntry Entry,
    string Destination,
    bool IsBackgroundDirectorSession,
    bool IsSingleSession,
    bool IsDirectorWorkspaceActive,
    bool CanLocateDirectorSource,
    bool CanAddToDirectorSource,
    bool ShowsControlConfiguration,
    bool CanConfigureControl,
    PririliaLinkControlHealthSnapshot Control,
    string PeerPlatform,
    long SingleSessionGeneration,
    PririliaLinkDirectorTarget? DirectorTarget,
    PririliaLinkHubHealthSnapshot Health,
    PririliaLinkConnectionSnapshot Metrics,
    PririliaLinkAdbHubTarget? AdbTarget = null)
{
    /// <summary>
    /// Only rows without an ADB target count. The peer platform is trimmed and compared ignoring
    /// case, so " Android " matches, and a null platform gives false.
    /// </summary>
    internal bool IsAndroidPririliaLink => AdbTarget is null &&
        string.Equals(PeerPlatform?.Trim(), "android", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Control setup is owed only once the approved device is active; a null control snapshot counts
    /// as not prepared.
    /// </summary>
    internal bool NeedsAdbControlSetup =>
        IsAndroidPririliaLink &&
        Entry.State == PririliaLinkDeviceDirectoryState.Active &&
        Control?.Prepared != true;

    /// <summary>
    /// Non-Android rows need only CanConfigureControl. Android rows also need a prepared control
    /// snapshot, and a null snapshot blocks them.
    /// </summary>
    internal bool CanUseControlActions =>
        CanConfigureControl && (!IsAndroidPririliaLink || Control?.Prepared == true);
}

internal sealed record PririliaLinkHubSnapshot(
    IReadOnlyList<PririliaLinkHubRow> Rows,
    int Used,
    int Limit,
    int ExpectedTierLimit,
    bool EntitlementRefreshNeeded,
    bool AdmissionPoisoned,
    bool HasDirectorSessions,
    bool HasBackgroundDirectorSessions);
