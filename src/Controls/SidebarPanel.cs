/*
 * Builds the snapshot behind the link hub: saved pairings, nearby discovered devices and live
 * sessions are merged into display rows, and usage and limit figures are added. Saved endpoints
 * and nearby beacons are keyed the same way as sessions so that the directory policy can match
 * them. The retained primary session is projected first. Director sessions are projected after it,
 * and one with the same key replaces it. A row for an ADB connection, if one exists, is put in
 * front of all other rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Studio;
using SelvoNor.Views;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Reads only from the view model and its capture services, apart from loading the pairing
    /// store on a worker thread, and returns the finished hub snapshot.
    /// </summary>
    private async Task<PririliaLinkHubSnapshot> BuildPririliaLinkHubSnapshotAsync(MainViewModel viewModel)
    {
        // Loads the credential store on the thread pool. A null store result, or one with no
        // recent endpoints, becomes an empty saved list rather than failing.
        var saved = (await Task.Run(() =>
                new AndroidPhonePairingCredentialStore(DistributionChannel.LocalDataRoot).Load())
            ?.RecentEndpoints ?? Array.Empty<AndroidPhonePairingEndpoint>())
            .Select(static endpoint => new PririliaLinkDeviceDirectorySavedDevice(
                LinkDirectoryKey(endpoint.DeviceId, endpoint.Host, endpoint.Port),
                endpoint.DeviceName,
                endpoint.Host,
                endpoint.Port))
            .ToArray();
        var service = viewModel.CaptureService.PhoneSourceService;
        var nearby = service.DiscoveredPririliaLinkDevices.Select(static device => new PririliaLinkDeviceDirectoryBeacon(
            LinkDirectoryKey(device.Id, device.Host, device.Port),
            device.Name,
            device.Host,
            device.Port)).ToArray();
        // Ordinal comparison, so keys that differ only in case or culture stay as separate
        // devices.
        var projections = new Dictionary<string, LinkHubSessionProjection>(StringComparer.Ordinal);
        // The retained session is used only when the policy accepts the service's running flag and
        // transport name. Otherwise no retained projection is added at all.
        var retainedIsCurrent = PririliaLinkPrimaryHubPolicy.MayUseRetainedPrimary(
            service.IsRunning,
            service.CurrentStatus.Transport.ToString());
        var retained = retainedIsCurrent ? service.RetainedPririliaLinkSession : null;
        if (retained is not null)
        {
            var retainedKey = LinkDirectoryKey(retained.StableDeviceId, retained.Host, retained.Port);
            // When the service is stopped, a Stopped status is made from the retained display name
            // with the link transport and unknown audio, so the row can still render a state.
            var retainedStatus = service.IsRunning
                ? service.CurrentStatus
                : new AndroidPhoneSourceStatus(
                    AndroidPhoneSourceState.Stopped,
                    retained.DisplayName,
                    null,
                    AndroidPhoneSourceTransport.PririliaLink,
                    AndroidPhoneAudioState.Unknown,
                    false,
                    null,
                    null);
            var retainedSession = new PririliaLinkDeviceDirectorySession(
                retainedKey,
                retainedStatus.DeviceLabel ?? retained.DisplayName,
                LinkDirectorySessionState(retainedStatus),
                service.IsRunning,
                retained.ReconnectRequiresScan);
            // A status that is neither Streaming, Connecting nor WaitingForVideo falls to the last
            // arm, so Stopped and Error share one text.
            var retainedDestination = retainedStatus.State switch
            {
                AndroidPhoneSourceState.Streaming =>
                    L10n.L("windows/link_hub/destination/single"),
                AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.WaitingForVideo =>
                    StudioText.Key("s_d9e57e4312"),
                _ => StudioText.Key("s_628af876e6"),
            };
            // Control is offered only while streaming and when the retained session allows it.
            // Metrics are attached only while the service runs, since a stopped service has no
            // live connection.
            projections[retainedKey] = new LinkHubSessionProjection(
                retainedSession,
                retainedDestination,
                false,
                true,
                false,
                false,
                retainedStatus.State == AndroidPhoneSourceState.Streaming
                    && retained.ControlEligible,
                PririliaLinkControlHealthSnapshot.Capture(viewModel.CaptureService.PhoneAIControl),
                retained.Generation,
                null,
                retainedStatus,
                service.IsRunning ? service.CurrentConnectionMetrics : null);
        }
        // Any director session whose key matches the retained one overwrites its projection in the
        // dictionary below.
        var directorySessions = StudioWindow.GetLinkDirectorySessions(viewModel);
        foreach (var session in directorySessions)
        {
            var key = LinkDirectoryKey(session.StableDeviceId, session.Host, session.Port);
            // The session counts as active for every state except Error and Stopped.
            var model = new PririliaLinkDeviceDirectorySession(
                key,
                session.DisplayName,
                LinkDirectorySessionState(session.Status),
                session.Status.State is not (AndroidPhoneSourceState.Error or AndroidPhoneSourceState.Stopped),
                session.ReconnectRequiresScan);
            // Handing off to the draft is unavailable in director mode.
            var handoffAvailable = !viewModel.IsDirectorMode;
            // Arm order matters: a streaming session that can be added to the draft reads
            // "ready_single" outside director mode but "retained" inside it. Connecting or waiting
            // sessions join a director or retained label with a status text using " · ".
            var destination = session.Status.State switch
            {
                AndroidPhoneSourceState.Streaming when session.CanAddToDraft && handoffAvailable =>
                    L10n.L("windows/link_hub/destination/ready_single"),
                AndroidPhoneSourceState.Streaming when session.CanAddToDraft =>
                    L10n.L("windows/link_hub/destination/retained"),
                AndroidPhoneSourceState.Streaming =>
                    L10n.L("windows/link_hub/destination/director", session.Source),
                AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.WaitingForVideo => $"{(session.CanLocateInDraft
                        ? L10n.L("windows/link_hub/destination/director", session.Source)
                : L10n.L("windows/link_hub/destination/retained"))} · {StudioText.Key("s_a3c721ecc2")}",
                _ => session.CanLocateInDraft
                    ? L10n.L("windows/link_hub/destination/director_interrupted")
                : L10n.L("windows/link_hub/destination/retained_interrupted"),
            };
            // A streaming session that cannot be located in the draft is marked as running in the
            // background, and " · " plus the background label is appended to its text.
            var background = session.Status.State == AndroidPhoneSourceState.Streaming
                && !session.CanLocateInDraft;
            if (background) destination = $"{destination} · {L10n.L("windows/link_hub/destination/background")}";
            // Director projections carry generation 0 and a target made from the session's source
            // and epoch, which the retained projection leaves null.
            projections[key] = new LinkHubSessionProjection(
                model,
                destination,
                background,
                false,
                session.CanLocateInDraft,
                session.CanAddToDraft,
                session.CanConfigureControl,
                session.Control,
                0,
                new PririliaLinkDirectorTarget(session.Source, session.Epoch),
                session.Status,
                session.Metrics);
        }
        // Only the session models go to the policy, which matches them against saved and nearby
        // entries by key to yield the directory entries.
        var sessions = projections.Values.Select(static value => value.Session).ToArray();
        var projection = PririliaLinkDeviceDirectoryPolicy.Project(saved, nearby, sessions);
        var rows = projection.Select(entry => LinkHubRow(viewModel, entry)).ToList();
        // The ADB connection is kept outside the directory policy and added as its own row.
        var adbRow = service.CurrentAdbHubProjection();
        if (adbRow is not null)
        {
            // The "adb:" prefix with the device serial keys this row apart from the link directory
            // keys.
            var adbKey = $"adb:{adbRow.Target.Serial}";
            // An Active ADB row shows as Connected and any other state shows as Ready. The row is
            // never marked as active or reconnect-by-scan.
            var adbSession = new PririliaLinkDeviceDirectorySession(
                adbKey,
                adbRow.DisplayName,
                adbRow.State == PririliaLinkDeviceDirectoryState.Active
                    ? PririliaLinkDeviceDirectorySessionState.Connected
                    : PririliaLinkDeviceDirectorySessionState.Ready,
                false,
                false);
            var adbEntry = new PririliaLinkDeviceDirectoryEntry(
                adbKey,
                adbRow.DisplayName,
                null,
                null,
                adbSession,
                adbRow.State,
                false,
                false);
            // Inserted at index 0, so the ADB row always comes before the directory rows. Its
            // security state is hidden, and audio comes from the service's current status.
            rows.Insert(0, new PririliaLinkHubRow(
                adbEntry,
                L10n.L("windows/link_hub/destination/adb"),
                false,
                true,
                viewModel.IsDirectorMode,
                false,
                false,
                true,
                adbRow.State == PririliaLinkDeviceDirectoryState.Active,
                PririliaLinkControlHealthSnapshot.Capture(viewModel.CaptureService.PhoneAIControl),
                "android",
                0,
                null,
                new PririliaLinkHubHealthSnapshot(
                    PririliaLinkHubSecurityState.Hidden,
                    adbRow.Picture,
                    LinkHubAudioSignal(service.CurrentStatus.AudioState)),
                null,
                adbRow.Target));
        }
        var ingress = viewModel.CaptureService.LinkIngressRegistry.Snapshot();
        // The ingress limit depends only on the membership tier, while the used count comes from
        // the registry snapshot.
        var ingressLimit = WindowsCreationAllowance.LinkIngressLimit(viewModel.MembershipTier);
        // The last two flags report whether any director session exists and whether any projection
        // runs in the background.
        return new PririliaLinkHubSnapshot(
            rows,
            ingress.Used,
            viewModel.CreationAllowance.LinkIngressSources,
            ingressLimit,
            PririliaLinkHubStatusPolicy.NeedsEntitlementRefresh(
                viewModel.MembershipTier,
                viewModel.CreationAllowance.LinkIngressSources),
            ingress.IsPoisoned,
            directorySessions.Count > 0,
            projections.Values.Any(static value => value.IsBackgroundDirectorSession));
    }
}
