/*
 * Gathers every known phone link into one hub snapshot for the sidebar. Saved endpoints are loaded
 * from the pairing credential store on a worker thread, and discovered beacons are read from the
 * phone service. Session projections come from the retained primary session, when policy allows
 * it, and from the director sessions, all keyed the same way. The directory policy merges saved,
 * beacon and session entries into rows, and each row is enriched with its projection or with
 * "discovered" defaults. An ADB row is put first when present, and the rows are then wrapped with
 * link ingress usage and allowance figures.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Text;
using System.ComponentModel;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using WinRT.Interop;
using Symbol = Microsoft.UI.Xaml.Controls.Symbol;
using System.Threading.Channels;
using System.Collections.Concurrent;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : Microsoft.UI.Xaml.Controls.UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Only the credential store load is pushed to the thread pool; everything after that await
    /// runs on the context that resumed, reading view model and phone service state directly.
    /// </summary>
    private async Task<PririliaLinkHubSnapshot> BuildPririliaLinkHubSnapshotAsync(MainViewModel viewModel)
    {
        // Durable receiver facts are user-controlled and may be slow to decrypt.
        var installSecret = await Task.Run(() => new AndroidPhonePairingCredentialStore(
            DistributionChannel.LocalDataRoot, null, null).Load());
        // A null credential result or null RecentEndpoints gives an empty saved list. Each
        // endpoint is keyed through LinkDirectoryKey, as beacons and sessions are, so the
        // directory policy can match the same phone across sources.
        var saved = (installSecret?.RecentEndpoints
            ?? System.Array.Empty<AndroidPhonePairingEndpoint>()).Select(endpoint =>
                new PririliaLinkDeviceDirectorySavedDevice(
                    LinkDirectoryKey(
                        endpoint.DeviceId,
                        endpoint.Host,
                        endpoint.Port),
                    endpoint.DeviceName,
                    endpoint.Host,
                    endpoint.Port)).ToArray();
        var phoneService = viewModel.CaptureService.PhoneSourceService;
        // ToArray copies the discovered devices as they are at this moment, so later changes to
        // the service's list do not affect this snapshot.
        var beacons = phoneService.DiscoveredPririliaLinkDevices.Select(device => new PririliaLinkDeviceDirectoryBeacon(
            LinkDirectoryKey(device.Id, device.Host, device.Port), device.Name, device.Host, device.Port)).ToArray();

        // Keys compare ordinally, so they are case-sensitive and exact. Rows look projections up
        // by entry.StableDeviceId, so a row gets projection data only when the policy's entry id
        // equals a key built here.
        var retained = new Dictionary<string, LinkHubSessionProjection>(StringComparer.Ordinal);

        // The indexer assignment overwrites instead of throwing. A director session with the same
        // key as the retained primary therefore replaces the primary's projection, because
        // director sessions are added later.
        void AddProjection(string key, LinkHubSessionProjection projection)
        {
            retained[key] = projection;
        }

        // The policy is given the running flag and the transport as a string, not the enum.
        if (PririliaLinkPrimaryHubPolicy.MayUseRetainedPrimary(
            phoneService.IsRunning,
            phoneService.CurrentStatus.Transport.ToString()))
        {
            var retainedPrimary = phoneService.RetainedPririliaLinkSession;
            if (retainedPrimary is not null)
            {
                var key = LinkDirectoryKey(
                    retainedPrimary.StableDeviceId,
                    retainedPrimary.Host,
                    retainedPrimary.Port);
                // When the service is stopped, a Stopped status with PririliaLink transport and
                // Unknown audio is built. The state switch, session state mapping and health
                // snapshot below then always have a status to read.
                var status = phoneService.IsRunning
                    ? phoneService.CurrentStatus
                    : new AndroidPhoneSourceStatus(
                        AndroidPhoneSourceState.Stopped,
                        retainedPrimary.DisplayName,
                        null,
                        AndroidPhoneSourceTransport.PririliaLink,
                        AndroidPhoneAudioState.Unknown,
                        false,
                        null);
                // The primary counts as active exactly when the phone service is running; the
                // device label from the status takes precedence over the retained display name.
                var primarySession = new PririliaLinkDeviceDirectorySession(
                    key,
                    status.DeviceLabel ?? retainedPrimary.DisplayName,
                    LinkDirectorySessionState(status),
                    phoneService.IsRunning,
                    retainedPrimary.ReconnectRequiresScan);
                // Only Streaming gets the "single" destination. Connecting and WaitingForVideo
                // share one text, and every other state falls to the last arm.
                var destination = status.State switch
                {
                    AndroidPhoneSourceState.Streaming => L10n.L("windows/link_hub/destination/single"),
                    AndroidPhoneSourceState.Connecting
                    or AndroidPhoneSourceState.WaitingForVideo => StudioText.Key("s_d9e57e4312"),
                    _ => StudioText.Key("s_628af876e6")
                };
                // The primary is marked as the single session and is never background, locatable
                // or addable to the draft. Control is configurable only while streaming and
                // control-eligible. It carries the retained generation and no director target
                // (default).
                AddProjection(key, new LinkHubSessionProjection(
                    primarySession,
                    destination,
                    false,
                    true,
                    false,
                    false,
                    status.State == AndroidPhoneSourceState.Streaming && retainedPrimary.ControlEligible,
                    PririliaLinkControlHealthSnapshot.Capture(
                        viewModel.CaptureService.PhoneAIControl),
                    retainedPrimary.Generation,
                    default,
                    status,
                    phoneService.IsRunning
                        ? phoneService.CurrentConnectionMetrics
                        : null));
            }
        }

        var directorSessions = StudioWindow.GetLinkDirectorySessions(viewModel);
        foreach (var session in directorSessions)
        {
            var key = LinkDirectoryKey(
                session.StableDeviceId,
                session.Host,
                session.Port);
            var state = session.Status.State;
            // A director session is active unless its state is Error or Stopped, so Connecting and
            // WaitingForVideo count as active.
            var entrySession = new PririliaLinkDeviceDirectorySession(
                key,
                session.DisplayName,
                LinkDirectorySessionState(session.Status),
                state != AndroidPhoneSourceState.Error && state != AndroidPhoneSourceState.Stopped,
                session.ReconnectRequiresScan);
            // The arms are checked in order. For a streaming session that can be added to the
            // draft, the label is "ready_single" outside director mode and "retained" inside it.
            // Streaming without CanAddToDraft names the director source. Connecting states append
            // a suffix to the director or retained label.
            var destination = session.Status.State switch
            {
                AndroidPhoneSourceState.Streaming when session.CanAddToDraft && !viewModel.IsDirectorMode
                    => L10n.L("windows/link_hub/destination/ready_single"),
                AndroidPhoneSourceState.Streaming when session.CanAddToDraft
                    => L10n.L("windows/link_hub/destination/retained"),
                AndroidPhoneSourceState.Streaming
                    => L10n.L("windows/link_hub/destination/director", session.Source),
                AndroidPhoneSourceState.Connecting
                or AndroidPhoneSourceState.WaitingForVideo
                    => (session.CanLocateInDraft
                        ? L10n.L("windows/link_hub/destination/director", session.Source)
                        : L10n.L("windows/link_hub/destination/retained")) + " · " + StudioText.Key("s_a3c721ecc2"),
                _ => session.CanLocateInDraft
                    ? L10n.L("windows/link_hub/destination/director_interrupted")
                    : L10n.L("windows/link_hub/destination/retained_interrupted")
            };
            // Example: a streaming session with CanAddToDraft true, CanLocateInDraft false and
            // director mode off becomes "ready_single · background" and is flagged as background.
            var isBackground = session.Status.State == AndroidPhoneSourceState.Streaming && !session.CanLocateInDraft;
            if (isBackground)
            {
                destination = destination + " · " + L10n.L("windows/link_hub/destination/background");
            }
            // Director projections carry generation 0 and a director target made from the
            // session's source and epoch.
            AddProjection(key, new LinkHubSessionProjection(
                entrySession,
                destination,
                isBackground,
                false,
                session.CanLocateInDraft,
                session.CanAddToDraft,
                session.CanConfigureControl,
                session.Control,
                0,
                new PririliaLinkDirectorTarget(
                    session.Source,
                    session.Epoch),
                session.Status,
                session.Metrics));
        }

        // Only the directory session part of each projection goes to the policy; the rest is
        // joined back by key below.
        var projectionEntries = retained.Values.Select(value => value.Session).ToArray();
        var rows = PririliaLinkDeviceDirectoryPolicy
            .Project(saved, beacons, projectionEntries)
            .Select(entry =>
            {
                // A missing key leaves projection null, and the row then falls back to defaults.
                // It gets the "discovered" destination, all flags false, control health captured
                // live, kind "discovered", generation 0, and no health or metrics.
                retained.TryGetValue(entry.StableDeviceId, out var projection);
                // The has-control flag is true whenever the projection carries a control snapshot.
                // In the health snapshot, picture is Streaming only for the Streaming state;
                // Connecting, Stopped and Error all show Interrupted.
                return new PririliaLinkHubRow(
                    entry,
                    projection?.Destination ?? L10n.L("windows/link_hub/destination/discovered"),
                    projection?.IsBackgroundDirectorSession ?? false,
                    projection?.IsSingleSession ?? false,
                    viewModel.IsDirectorMode,
                    projection?.CanLocateDirectorSource ?? false,
                    projection?.CanAddToDirectorSource ?? false,
                    projection?.Control is not null,
                    projection?.CanConfigureControl ?? false,
                    projection?.Control ?? PririliaLinkControlHealthSnapshot.Capture(
                        viewModel.CaptureService.PhoneAIControl),
                    projection is null ? "discovered" : "active",
                    projection?.SingleSessionGeneration ?? 0,
                    projection?.DirectorTarget,
                    projection is null ? null : new PririliaLinkHubHealthSnapshot(
                        PririliaLinkHubSecurityState.Hidden,
                        projection.Status.State == AndroidPhoneSourceState.Streaming
                            ? PririliaLinkHubPictureState.Streaming
                            : PririliaLinkHubPictureState.Interrupted,
                        LinkHubAudioSignal(projection.Status.AudioState)),
                    projection?.Metrics);
            })
            .ToList();
        // An ADB link is not part of the directory policy; it is added as a separate row.
        var adbProjection = phoneService.CurrentAdbHubProjection();
        if (adbProjection is not null)
        {
            // The key is the "adb:" prefix plus the serial rather than LinkDirectoryKey, so it is
            // formed differently from the keys of the other rows.
            var key = $"adb:{adbProjection.Target.Serial}";
            // The ADB session is Connected only when the projection state is Active, Connecting
            // otherwise, and is never marked active or scan-required.
            var session = new PririliaLinkDeviceDirectorySession(
                key,
                adbProjection.DisplayName,
                adbProjection.State == PririliaLinkDeviceDirectoryState.Active
                    ? PririliaLinkDeviceDirectorySessionState.Connected
                    : PririliaLinkDeviceDirectorySessionState.Connecting,
                false,
                false);
            // The entry has no host or port, since the ADB target is identified by serial.
            var entry = new PririliaLinkDeviceDirectoryEntry(
                key,
                adbProjection.DisplayName,
                null, null,
                session,
                adbProjection.State,
                false,
                false);
            // Inserting at index 0 puts the ADB row first. Control is reported present, but is
            // configurable only when Active. Audio comes from the phone service's current status,
            // and the ADB target is passed as the last argument.
            rows.Insert(0, new PririliaLinkHubRow(
                entry,
                L10n.L("windows/link_hub/destination/adb"),
                false,
                true,
                viewModel.IsDirectorMode,
                false,
                false,
                true,
                adbProjection.State == PririliaLinkDeviceDirectoryState.Active,
                PririliaLinkControlHealthSnapshot.Capture(viewModel.CaptureService.PhoneAIControl),
                "android",
                0,
                null,
                new PririliaLinkHubHealthSnapshot(
                    PririliaLinkHubSecurityState.Hidden,
                    adbProjection.Picture,
                    LinkHubAudioSignal(phoneService.CurrentStatus.AudioState)),
                null,
                adbProjection.Target));
        }
        var registry = viewModel.CaptureService.LinkIngressRegistry.Snapshot();
        // The tier limit is derived from the membership tier on its own, separate from the
        // allowance the view model currently holds; both are passed on.
        int tierLimit = WindowsCreationAllowance.LinkIngressLimit(viewModel.MembershipTier);
        // The snapshot also reports the registry's used count and poisoned flag, and whether any
        // director sessions exist. It also reports whether any surviving projection is a
        // background director session.
        return new PririliaLinkHubSnapshot(
            rows,
            registry.Used,
            viewModel.CreationAllowance.LinkIngressSources,
            tierLimit,
            PririliaLinkHubStatusPolicy.NeedsEntitlementRefresh(
                viewModel.MembershipTier,
                viewModel.CreationAllowance.LinkIngressSources),
            registry.IsPoisoned,
            directorSessions.Count > 0,
            retained.Values.Any(value => value.IsBackgroundDirectorSession));
    }
}
