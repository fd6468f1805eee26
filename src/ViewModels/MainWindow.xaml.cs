/*
 * Adds to MainViewModel the check that runs after a planned capture launch, plus several smaller
 * Studio and source features. VerifyPlannedCaptureLaunchAsync gates a claimed launch on
 * first-frame, frame-rate and validation checks. It then either completes the request or hands it
 * to FailClaimedPlannedCaptureLaunchAsync, which may stage a tier-0 rollback and restart. Either
 * way it stores a result that TryConsumePlannedOuterValidationResult can read once for the same
 * device path and generation. The rest tracks when to suggest returning to a camera after a phone
 * link ends, builds director admission closures and command state, and moves the primary source
 * between Single View and Production.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Native.PririliaMediaDirector;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Verifies the launch only if the active planned context belongs to this exact device
        /// instance and request id. For tier 0 it skips frame checks and goes straight to
        /// validation. Every exit goes through the finally block, so an outer validation result for
        /// this device and previous generation is always stored.
        /// </summary>
        private async Task VerifyPlannedCaptureLaunchAsync(
            CaptureDevice device,
            PlannedCaptureLaunchClaim claim,
            Guid watchdogAttemptId,
            long previousGeneration)
        {
            var context = _activePlannedCaptureLaunch;
            // Device is compared by reference, so a different CaptureDevice object with the same
            // path still counts as a mismatch.
            if (context == null
                || !ReferenceEquals(context.Device, device)
                || !string.Equals(context.Claim.RequestId, claim.RequestId, StringComparison.Ordinal))
            {
                Logger.Log("PlannedLaunch",
                    "claimed context missing request=" + claim.RequestId +
                    "; refusing capture start");
                // There is no matching context to pass to FailClaimedPlannedCaptureLaunchAsync.
                // This path closes the request itself and stores a failed result directly.
                CancelPlannedStartupExpiryFallback("claimed-context-missing");
                _plannedCaptureLaunchStore.Complete(claim.RequestId);
                _plannedOuterValidationResult = new PlannedOuterValidationResult(
                    device.DevicePath ?? string.Empty,
                    previousGeneration,
                    false);
                return;
            }
            // Read in the finally block. It becomes true only after every check, the store
            // completion and the marking have all succeeded.
            bool succeeded = false;
            try
            {
                if (claim.TargetTier > 0)
                {
                    var result = await _captureService
                        .Watch4kFirstFrameAsync(watchdogAttemptId)
                        .ConfigureAwait(true);
                    // Any watchdog result other than Delivered fails the launch. ActualNot4k gets
                    // a classifier reason built from the last frame size; other results become
                    // "first_frame_" plus the lowercased enum name.
                    if (result.Result != CaptureService.FirstFrameWatchdogResult.Delivered)
                    {
                        string reason = result.Result == CaptureService.FirstFrameWatchdogResult.ActualNot4k
                            ? FourKDeliveredFrameClassifier.ActualNotFourKReason(
                                result.LastFrameWidth,
                                result.LastFrameHeight)
                            : "first_frame_" + result.Result.ToString().ToLowerInvariant();
                        await FailClaimedPlannedCaptureLaunchAsync(context, reason)
                            .ConfigureAwait(true);
                        return;
                    }
                    if (!_captureService.IsNativeCoreActive)
                    {
                        await FailClaimedPlannedCaptureLaunchAsync(context, "backend_not_native")
                            .ConfigureAwait(true);
                        return;
                    }

                    // Waits 2 s, then takes eight samples 500 ms apart. The measurement adds
                    // roughly 6 s after the first frame.
                    await System.Threading.Tasks.Task.Delay(2000).ConfigureAwait(true);
                    System.Collections.Generic.List<double> samples = new System.Collections.Generic.List<double>(8);
                    for (int i = 0; i < 8; i++)
                    {
                        // Re-checked before every sample. A change of selection, a stop of capture
                        // or a different device path (case-insensitive) fails with the sample
                        // index, e.g. "session_changed_at_sample_3".
                        if (!IsSameSelectedVideoDevice(device)
                            || !_captureService.IsCapturing
                            || !string.Equals(_captureService.CurrentDeviceIdentity, device.DevicePath, StringComparison.OrdinalIgnoreCase))
                        {
                            await FailClaimedPlannedCaptureLaunchAsync(
                                    context,
                                    $"session_changed_at_sample_{i}")
                                .ConfigureAwait(true);
                            return;
                        }
                        samples.Add(_captureService.MeasuredFps);
                        await System.Threading.Tasks.Task.Delay(500).ConfigureAwait(true);
                    }

                    // Each sample is judged against the resolution reported at this moment, not at
                    // the time it was taken.
                    int passes = samples.Count(sample => FourKDeliveryPolicy.IsHealthy(
                        _captureService.CurrentWidth,
                        _captureService.CurrentHeight,
                        sample,
                        claim.TargetTier));
                    // Zero and negative samples are left out of the average; if every sample is
                    // zero, DefaultIfEmpty makes the average 0. For example, [60, 59, 0, 58, 60,
                    // 60, 0, 59] averages 356 / 6 ≈ 59.3.
                    double average = samples.Where(sample => sample > 0).DefaultIfEmpty(0).Average();
                    // All three must hold: at least 6 of 8 samples pass, the average passes, and
                    // the native core is still active after sampling.
                    bool healthy = passes >= 6
                                   && FourKDeliveryPolicy.IsHealthy(
                                       _captureService.CurrentWidth,
                                       _captureService.CurrentHeight,
                                       average,
                                       claim.TargetTier)
                                   && _captureService.IsNativeCoreActive;
                    Logger.Log("PlannedLaunch",
                        $"verify delivery request={claim.RequestId} tier={claim.TargetTier} " +
                        $"ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight} " +
                        $"avg={average:F1} pass={passes}/8 native={_captureService.IsNativeCoreActive} " +
                        $"healthy={healthy}");
                    // The reason text names 52 fps for tier 60 and above, otherwise 27. For
                    // example, tier 60 with average 48.3 gives "delivery_below_52fps:48.3".
                    if (!healthy)
                    {
                        await FailClaimedPlannedCaptureLaunchAsync(
                                context,
                                $"delivery_below_{(claim.TargetTier >= 60 ? 52 : 27)}fps:{average:F1}")
                            .ConfigureAwait(true);
                        return;
                    }
                }

                // Gives source labels such as "planned-cold-start-0" for the 1080 restore and
                // "planned-cold-start-60" for tier 60.
                string source = "planned-cold-start-" + claim.TargetTier;
                if (!await ValidateAndPublishPlannedCaptureDeviceAsync(device, source, previousGeneration).ConfigureAwait(true))
                {
                    await FailClaimedPlannedCaptureLaunchAsync(context, "fresh_av_validation_failed")
                        .ConfigureAwait(true);
                    return;
                }
                // Called for every tier, not only tier 0. The out reason becomes the failure
                // reason unchanged.
                if (!IsPlannedTierZeroDeliveryHealthy(device, claim, out string plannedReason))
                {
                    await FailClaimedPlannedCaptureLaunchAsync(context, plannedReason)
                        .ConfigureAwait(true);
                    return;
                }

                // The request must be closed in the store before any verified state is marked. A
                // failed close is treated like any other verification failure.
                if (!_plannedCaptureLaunchStore.Complete(claim.RequestId))
                {
                    await FailClaimedPlannedCaptureLaunchAsync(context, "intent_complete_failed")
                        .ConfigureAwait(true);
                    return;
                }
                if (claim.TargetTier > 0)
                {
                    MarkVerifiedFourK(
                        device,
                        claim.Format,
                        claim.TargetTier,
                        _captureService.MeasuredFps,
                        0,
                        0,
                        false);
                }
                else
                {
                    // Tier 0 means this launch was a return to 1080, so it is marked as restored
                    // rather than verified 4K.
                    MarkPlanned1080Restored(claim.Format);
                }
                succeeded = true;
                Logger.Log("PlannedLaunch",
                    $"verify complete request={claim.RequestId} tier={claim.TargetTier} " +
                    $"generation={_captureService.CaptureSessionGeneration}");
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown during the awaits above, fails the claim
                // with a reason such as "exception:TimeoutException".
                Logger.Error("PlannedLaunch", ex,
                    $"claimed start failed request={claim.RequestId} tier={claim.TargetTier}");
                await FailClaimedPlannedCaptureLaunchAsync(context, "exception:" + ex.GetType().Name)
                    .ConfigureAwait(true);
            }
            finally
            {
                // Stored on success and on failure alike, keyed by device path and the generation
                // before the launch. TryConsumePlannedOuterValidationResult returns it once to the
                // caller.
                _plannedOuterValidationResult = new PlannedOuterValidationResult(
                    device.DevicePath ?? string.Empty,
                    previousGeneration,
                    succeeded);
                // Only success clears launch state here. On failure,
                // FailClaimedPlannedCaptureLaunchAsync clears it, unless it handed off to a
                // restart.
                if (succeeded)
                {
                    CancelPlannedStartupExpiryFallback("verified");
                    _activePlannedCaptureLaunch = null;
                    _plannedStartupRequest = null;
                    SetSwitchingTo4k(false);
                }
            }
        }

        /// <summary>
        /// Records the failure reason and closes the failed request. A first-hop UHD failure tries
        /// a staged tier-0 rollback plus an application restart; if that is handed off, it returns
        /// and leaves state for the restarted process. Every other case clears launch state and
        /// puts the UI into manual-recovery mode.
        /// </summary>
        private async Task FailClaimedPlannedCaptureLaunchAsync(
            PlannedCaptureLaunchContext context,
            string reason)
        {
            Logger.Log("PlannedLaunch",
                $"verify failed request={context.Claim.RequestId} tier={context.Claim.TargetTier} " +
                $"hop={context.Request.HopCount} reason='{reason}'");
            FourKFallbackReason = reason;
            // The result of this close is only logged as "durable"; the flow goes on either way.
            bool headClosed = _plannedCaptureLaunchStore.Complete(context.Claim.RequestId);
            Logger.Log("PlannedLaunch",
                $"failed intent complete request={context.Claim.RequestId} durable={headClosed}");

            // Only a UHD claim whose request has a hop count of 0 tries a rollback. Tier-0 claims
            // and later hops go straight to manual recovery.
            if (context.Claim.TargetTier > 0 && context.Request.HopCount == 0)
            {
                var fallbackFormats = FourKDeliveryFormats(context.Device);
                var fallback = PickLegacyFallback(fallbackFormats, 0, 0);
                var rollbackRequestId = Guid.NewGuid().ToString("N");
                // Staging returns false when the rollback cannot be recorded. In that case no
                // restart is requested and the manual-recovery path below runs.
                if (_plannedCaptureLaunchStore.Stage(
                        rollbackRequestId,
                        ToCaptureDeviceIdentity(context.Device),
                        Ms2130sVidPid,
                        0,
                        Environment.ProcessId,
                        1,
                        fallbackFormats,
                        ChipFamily.MS2130S,
                        fallback))
                {
                    FourKVerificationSummary = L10n.L("res4k/status/probing");
                    Logger.Log("PlannedLaunch",
                        $"rollback staged failedRequest={context.Claim.RequestId} " +
                        $"rollbackRequest={rollbackRequestId} reason='{reason}'");
                    ApplicationRestartCoordinator.Request(
                        "planned-uhd-failed-rollback-1080",
                        out ApplicationRestartRequestResult handoffResult);
                    // Accepted or AlreadyRequested both mean a restart will take over. The active
                    // launch, planned request and switching flag are left as they are.
                    if (handoffResult is ApplicationRestartRequestResult.Accepted or ApplicationRestartRequestResult.AlreadyRequested)
                    {
                        return;
                    }
                    // The restart was not accepted, so the just-staged rollback request is closed
                    // to keep it from being claimed later.
                    _plannedCaptureLaunchStore.Complete(rollbackRequestId);
                    Logger.Log("PlannedLaunch",
                        "rollback restart handoff failed request=" + rollbackRequestId);
                }
            }

            _plannedCaptureLaunchStore.Complete(context.Claim.RequestId);
            CancelPlannedStartupExpiryFallback("planned-launch-failed");
            _activePlannedCaptureLaunch = null;
            _plannedStartupRequest = null;
            VerifiedFourKFpsTier = 0;
            // Tier 0, a "need unplug" summary and a disconnected flag carrying this device's name
            // tell the user to recover by hand.
            FourKVerificationSummary = L10n.L("res4k/status/failed_needunplug");
            SetSwitchingTo4k(false);
            DisconnectedDeviceName = context.Device.Name;
            IsDeviceDisconnected = true;
            // A failing toast is only logged, so the state changes above still stand.
            try
            {
                ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"));
            }
            catch (Exception ex)
            {
                Logger.Error("PlannedLaunch", ex, "show manual recovery toast");
            }
            await System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Resets the 4K state after a successful tier-0 launch and pins the claimed format as the
        /// selection. The toast repeats the rolled-back summary, and a toast failure is only
        /// logged.
        /// </summary>
        private void MarkPlanned1080Restored(MediaFormat format)
        {
            VerifiedFourKFpsTier = 0;
            FourKFallbackReason = "—";
            FourKVerificationSummary = L10n.L("res4k/status/rolledback");
            PinVerifiedFormatSelection(format);
            try
            {
                ShowToast(FourKVerificationSummary);
            }
            catch (Exception ex)
            {
                Logger.Error("PlannedLaunch", ex, "show 1080 restore toast");
            }
        }

        /// <summary>
        /// Returns true only when the stored result has the same previous generation and a matching
        /// non-blank device path (case-insensitive). It then clears the result, so each result is
        /// used once. For example, a result stored for generation 7 is returned on the first call
        /// with generation 7, and a second call returns false.
        /// </summary>
        private bool TryConsumePlannedOuterValidationResult(
            CaptureDevice device,
            long previousGeneration,
            out bool succeeded)
        {
            succeeded = false;
            var result = _plannedOuterValidationResult;
            if (result == null
                || result.PreviousGeneration != previousGeneration
                || string.IsNullOrWhiteSpace(device.DevicePath)
                || !string.Equals(result.DevicePath, device.DevicePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            _plannedOuterValidationResult = null;
            succeeded = result.Succeeded;
            Logger.Log("PlannedLaunch",
                $"outer validation reused generation>{previousGeneration} succeeded={succeeded}");
            return true;
        }

        // ---- “该换回摄像头了？” suggestion ----
        private bool _sourceSwitchLost;          // sticky since the last phone link ended
        /// <summary>
        /// Phone-source state from the previous evaluation, used to spot the change from phone to
        /// non-phone.
        /// </summary>
        private bool _sourceSwitchWasPhone;
        /// <summary>
        /// Keeps the CollectionChanged handler from being attached more than once.
        /// </summary>
        private bool _sourceSwitchWatchingDevices;

        /// <summary>
        /// Sets the sticky lost flag on a phone-to-camera change and clears it while a phone source
        /// is active. Sequence phone → not phone sets it; a later phone → phone clears it. It then
        /// recomputes the suggestion.
        /// </summary>
        internal void EvaluateSourceSwitchSuggestion()
        {
            bool phone = IsPhoneSourceActive;
            if (_sourceSwitchWasPhone && !phone) _sourceSwitchLost = true;
            if (phone) _sourceSwitchLost = false;
            _sourceSwitchWasPhone = phone;

            if (!_sourceSwitchWatchingDevices)
            {
                _sourceSwitchWatchingDevices = true;
                // Attached on the first call so that later plug and unplug changes in VideoDevices
                // also refresh the suggestion.
                VideoDevices.CollectionChanged += OnSourceSwitchDevicesChanged;
            }
            RefreshSourceSwitchSuggestion();
        }

        private void OnSourceSwitchDevicesChanged(
            object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            => RefreshSourceSwitchSuggestion();

        /// <summary>
        /// Snapshots VideoDevices into a list so the index returned by the policy points into the
        /// same list that was passed to it. A negative index means no suggestion.
        /// </summary>
        private void RefreshSourceSwitchSuggestion()
        {
            var videos = VideoDevices.ToList();
            int index = SourceSwitchSuggestionPolicy.CandidateIndex(
                _sourceSwitchLost,
                _captureService.IsCapturing || IsPhoneSourceActive,
                videos.Select(device => (device.Id, device.IsBuiltInCamera)).ToList(),
                _captureService.CurrentDevice?.Id);
            SourceSwitchSuggestion = index >= 0 ? videos[index] : null;
        }

        internal void AcceptSourceSwitchSuggestion()
        {
            // Capture the target first: SelectedVideoDevice = null below stops the active feed
            // and triggers auto-reselection, which would otherwise consume the suggestion.
            var target = SourceSwitchSuggestion;
            DismissSourceSwitchSuggestion();
            if (target == null)
                return;
            // Clearing the selection first makes the next assignment a real change even when the
            // target is already selected.
            if (IsSameSelectedVideoDevice(target))
                SelectedVideoDevice = null;
            SelectedVideoDevice = target;
        }

        /// <summary>
        /// Clearing the lost flag means RefreshSourceSwitchSuggestion offers nothing until another
        /// phone link ends.
        /// </summary>
        internal void DismissSourceSwitchSuggestion()
        {
            _sourceSwitchLost = false;
            SourceSwitchSuggestion = null;
        }

        /// <summary>
        /// Captures the login epoch and region now and returns a check for later. It passes only
        /// while disposal has not started, the region is unchanged and the same login is current.
        /// If nobody was logged in at capture time, it passes only while nobody is logged in.
        /// </summary>
        internal Func<bool> CaptureDirectorOwnerAdmission()
        {
            var owner = _accessTokenProvider.TryCaptureLoginEpoch(out var captured) ? captured : null;
            var region = AccountEndpoint.Region;
            return () => Volatile.Read(ref _disposeStarted) == 0 && AccountEndpoint.Region == region &&
                (owner == null ? !_accessTokenProvider.TryCaptureLoginEpoch(out _) :
                    _accessTokenProvider.IsCurrentLoginEpoch(owner));
        }

        /// <summary>
        /// Adds a picture-colour policy check on top of the owner check. The check uses the recipe
        /// returned by scene.Copy() at call time, together with the current unlock states.
        /// </summary>
        internal Func<bool> CaptureDirectorColorAdmission(StudioScene scene)
        {
            var owner = CaptureDirectorOwnerAdmission(); var recipe = scene.Copy();
            return () => owner() && StudioPictureColorPolicy.Allows(recipe, IsImageAdjustmentUnlocked,
                CanUseDirectorLook, IsBeautyUnlocked);
        }

        /// <summary>
        /// Looks in StudioLookStore need the custom LUT unlock; any other id goes through the
        /// built-in look check.
        /// </summary>
        internal bool CanUseDirectorLook(string id) =>
            !StudioLookStore.IsStored(id) ? CanUseBuiltinLook(id) : IsCustomLutUnlocked;

        public bool DirectorCommandsReady => _directorCommandsReady;
        public bool DirectorCanUndo => _directorCanUndo;
        public bool DirectorCanRedo => _directorCanRedo;
        /// <summary>
        /// SetProperty raises a change notification only for values that actually change.
        /// </summary>
        internal void SetDirectorCommandState(bool ready, bool undo, bool redo)
        {
            SetProperty(ref _directorCommandsReady, ready, nameof(DirectorCommandsReady));
            SetProperty(ref _directorCanUndo, undo, nameof(DirectorCanUndo));
            SetProperty(ref _directorCanRedo, redo, nameof(DirectorCanRedo));
        }
        /// <summary>
        /// Outside Director mode the capture picture is always editable; inside it, only while
        /// source 0 is selected.
        /// </summary>
        public bool CanEditCapturePicture => !IsDirectorMode || _directorSelectedSource == 0;
        public string PictureControlScope => IsDirectorMode
            ? (CanEditCapturePicture
                ? StudioText.Key("s_8576d0ea9a")
                : L10n.L("windows/studio/picture_scope_other_source", _directorSelectedName))
            : "";
        /// <summary>
        /// Returns early when nothing changed; otherwise it notifies both properties that depend on
        /// the selection.
        /// </summary>
        internal void SetDirectorSelection(int source, string name)
        {
            if (_directorSelectedSource == source && _directorSelectedName == name) return;
            _directorSelectedSource = source; _directorSelectedName = name;
            OnPropertyChanged(nameof(CanEditCapturePicture));
            OnPropertyChanged(nameof(PictureControlScope));
        }
        /// <summary>
        /// In Director mode the phone scope is tied to the current primary-link revision; Single
        /// View uses -1.
        /// </summary>
        internal void SetDirectorPhoneControlScope(string scope)
        {
            if (IsDirectorMode)
                _captureService.PhoneAIControl.SetWorkspaceScope(scope, _studioPrimaryLinkRevision);
        }

        internal void SetSingleViewPhoneControlScope(string scope)
        {
            if (!IsDirectorMode) _captureService.PhoneAIControl.SetWorkspaceScope(scope, -1);
        }

        // Each is independently dismissible; once seen, never shown again
        public double DirectorNewOpacity =>
            AppSettings.Instance.Get("DirectorFeatureSeenV2", false) ? 0 : 1;
        /// <summary>
        /// Opacity 1 shows the "new" badge until the stored seen flag is set; then 0 hides it.
        /// </summary>
        public double PririliaLinkNewOpacity =>
            AppSettings.Instance.Get("PririliaLinkFeatureSeenV2", false) ? 0 : 1;

        /// <summary>
        /// The seen flag is written once; later calls return early with no write and no
        /// notification.
        /// </summary>
        public void MarkDirectorSeen()
        {
            if (DirectorNewOpacity == 0) return;
            AppSettings.Instance.Set("DirectorFeatureSeenV2", true);
            OnPropertyChanged(nameof(DirectorNewOpacity));
        }

        public void MarkPririliaLinkSeen()
        {
            if (PririliaLinkNewOpacity == 0) return;
            AppSettings.Instance.Set("PririliaLinkFeatureSeenV2", true);
            OnPropertyChanged(nameof(PririliaLinkNewOpacity));
        }

        // ---- Single View ↔ Production ----
        internal bool StudioPrimaryMirror => _captureService.IsMirrored;

        // The source is visibly healthy either through standard foreground feed ownership
        // or an online PririliaLink phone source.
        internal bool StudioPrimaryOwnerHealthy => StudioHasConnectedPrimaryLink || (!_captureService.IsPhoneSourceActive
                                                       && _captureService.IsCapturing
                                                       && _captureService.CurrentDevice != null
                                                       && !IsCaptureSourceDisconnected);
        /// <summary>
        /// True while the phone transport is running, whatever its stream state.
        /// StudioHasConnectedPrimaryLink also requires Streaming.
        /// </summary>
        internal bool StudioRetainsPrimaryLinkTransport => _captureService.IsPhoneSourceActive
                                                               && _captureService.PhoneSourceService.IsRunning;
        internal bool StudioHasConnectedPrimaryLink => StudioRetainsPrimaryLinkTransport
            && _captureService.PhoneSourceService.CurrentStatus.State == AndroidPhoneSourceState.Streaming;

        /// <summary>
        /// Keeps a link descriptor only when the transport is retained and the recorded revision
        /// matches the service's. The identity must also carry the link prefix and equal the stored
        /// primary identity exactly.
        /// </summary>
        internal bool RetainsStudioPrimaryLinkDescriptor(string identity)
            => StudioRetainsPrimaryLinkTransport
               && _studioPrimaryLinkRevision == _captureService.PhoneSourceService.AIControlRevision
               && identity.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal)
               && string.Equals(identity, _studioPrimaryLinkIdentity, StringComparison.Ordinal);

        /// <summary>
        /// Order sets identity preference: WinRT id, then device path, then Id.
        /// </summary>
        private static string[] StudioCameraIdentities(CaptureDevice device)
            => new[] { device.WinRTDeviceId, device.DevicePath, device.Id };

        /// <summary>
        /// Uses the first non-blank identifier, falling back to Id.
        /// </summary>
        private static string StudioDeviceIdentity(CaptureDevice device)
            => StudioCameraIdentities(device).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))
               ?? device.Id;

        /// <summary>
        /// Matches the identity against any of a device's three identifiers (case-insensitive)
        /// first, then falls back to a name match. A blank identity and a blank name return null.
        /// </summary>
        private CaptureDevice? FindStudioDevice(string? identity, string? name = null)
            => VideoDevices.FirstOrDefault(device => !string.IsNullOrWhiteSpace(identity)
                && StudioCameraIdentities(device).Any(value =>
                    string.Equals(value, identity, StringComparison.OrdinalIgnoreCase)))
            ?? VideoDevices.FirstOrDefault(device => !string.IsNullOrWhiteSpace(name)
                && string.Equals(device.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns whether the Studio primary ends up on the target. Link identities pass only if
        /// the phone transport already serves that descriptor; no selection is made for them.
        /// Camera identities either reuse the live owner, are refused while Studio owns output, or
        /// go through a switch operation that must finish within 12 s with the target capturing.
        /// </summary>
        private async Task<bool> SelectStudioWorkspaceDeviceAsync(
            string? identity,
            string? name,
            string reason)
        {
            // Phone sources are not device selector items; the descriptor is kept as it is.
            if (identity?.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal) == true)
                return _captureService.IsPhoneSourceActive &&
                    _captureService.PhoneSourceService.IsRunning &&
                    CurrentStudioPrimaryDescriptor().PrimaryIdentity == identity;
            // While a phone source is active, camera descriptors cannot be applied.
            if (_captureService.IsPhoneSourceActive) return false;
            var target = FindStudioDevice(identity, name);
            if (target == null)
            {
                Logger.Log("Studio",
                    $"Primary restore skipped code=source_unavailable reason={reason} " +
                    $"hasIdentity={!string.IsNullOrWhiteSpace(identity)} hasName={!string.IsNullOrWhiteSpace(name)}");
                // A saved descriptor may be skipped when its camera is unplugged. Do not let a
                // completely empty descriptor clear a still valid live return-view target.
                return string.IsNullOrWhiteSpace(identity) && string.IsNullOrWhiteSpace(name);
            }

            var currentOperation = Volatile.Read(ref _currentDeviceSwitchOperation);
            var decision = StudioPrimarySelectionPolicy.Decide(
                currentOperation == null || currentOperation.Completion.IsCompleted,
                _captureService.IsCapturing,
                IsSameCaptureDevice(_captureService.CurrentDevice, target),
                StudioSession.HasOutputOwnership);
            if (decision == StudioPrimarySelectionDecision.ReuseLiveOwner)
            {
                if (!IsSameCaptureDevice(SelectedVideoDevice, target))
                {
                    // The previous flag value is restored, so a caller that already suppressed
                    // selection starts keeps its setting.
                    bool previous = _suppressDeviceSelectionStart;
                    _suppressDeviceSelectionStart = true;
                    try { SelectedVideoDevice = target; }
                    finally { _suppressDeviceSelectionStart = previous; }
                    Logger.Log("Studio", "Primary selector realigned to live owner reason=" + reason);
                }
                return true;
            }
            if (decision == StudioPrimarySelectionDecision.RejectOutputOwner)
            {
                Logger.Log("Studio", "Primary restore blocked code=output_owner reason=" + reason);
                return false;
            }
            // Mutes audio for 450 ms just before the device switch is requested.
            _audioService.Mute(TimeSpan.FromMilliseconds(450));
            var operation = RequestStudioDeviceSwitchOperation(target);
            if (operation == null)
            {
                Logger.Log("Studio", "Primary restore rejected code=admission_rejected reason=" + reason);
                return false;
            }
            try
            {
                // After 12 s, WaitAsync throws TimeoutException. Success also needs the operation
                // to still own publication and the live device to be the target.
                return await operation.Completion.WaitAsync(TimeSpan.FromSeconds(12)) &&
                       operation.PublicationOwner.IsCurrent &&
                       _captureService.IsCapturing &&
                       IsSameCaptureDevice(_captureService.CurrentDevice, target);
            }
            catch (TimeoutException)
            {
                InvalidateStudioDeviceSwitchOperation(operation, reason + "-timeout");
                Logger.Log("Studio", $"Primary restore timed out reason={reason} epoch={operation.SwitchEpoch}");
                return false;
            }
            catch (OperationCanceledException)
            {
                InvalidateStudioDeviceSwitchOperation(operation, reason + "-cancelled");
                return false;
            }
        }

        /// <summary>
        /// Records the current Single View source for RestoreSingleViewPrimaryAsync, then sets the
        /// Production primary. An active phone source is kept as is. Otherwise the policy may adopt
        /// the current camera and save it as primary, or the saved primary is selected.
        /// </summary>
        internal async Task<bool> PrepareDirectorPrimaryAsync()
        {
            if (_captureService.IsPhoneSourceActive &&
                _captureService.PhoneSourceService.IsRunning)
            {
                var liveIdentity = CurrentStudioPrimaryDescriptor();
                _singleViewVideoIdentity = liveIdentity.PrimaryIdentity;
                _singleViewVideoName = liveIdentity.PrimaryName;
                return true;
            }

            var current = _captureService.CurrentDevice ?? SelectedVideoDevice;
            if (current != null)
            {
                _singleViewVideoIdentity = StudioDeviceIdentity(current);
                _singleViewVideoName = current.Name;
            }
            var settings = AppSettings.Instance;
            string? savedIdentity = settings.Get<string>(DirectorPrimaryIdentityKey, null!);
            string? savedName = settings.Get<string>(DirectorPrimaryNameKey, null!);
            var configured = FindStudioDevice(savedIdentity, savedName);
            bool serving = current != null && _captureService.IsCapturing && !IsCaptureSourceDisconnected;
            if (DirectorPrimaryPolicy.ShouldAdoptCurrent(
                configured != null, serving, StudioSession.HasOutputOwnership))
            {
                // Preserve a true live Single View instead of implicitly rebinding the
                // configured Production primary under it.
                var adopted = current!;
                settings.Set(DirectorPrimaryIdentityKey, StudioDeviceIdentity(adopted));
                settings.Set(DirectorPrimaryNameKey, adopted.Name);
                Logger.Log("Studio", "Saved Production primary unavailable; adopted current single-view source");
                return true;
            }
            return await SelectStudioWorkspaceDeviceAsync(
                savedIdentity,
                savedName,
                "enter-director");
        }

        /// <summary>
        /// An active phone source or a saved link identity returns true with no change. Otherwise
        /// the current camera is saved as the next Production primary, and then the recorded Single
        /// View source is selected again.
        /// </summary>
        internal async Task<bool> RestoreSingleViewPrimaryAsync()
        {
            if (_singleViewVideoIdentity?.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal) == true)
                return true;
            // Leaving Director does not disconnect or restart a
            // phone streaming surface.
            if (_captureService.IsPhoneSourceActive) return true;
            var current = _captureService.CurrentDevice ?? SelectedVideoDevice;
            if (current != null)
            {
                // Leaving Director must retain the operator's Single View selection
                // as the primary source for the next Production session.
                var settings = AppSettings.Instance;
                settings.Set(DirectorPrimaryIdentityKey, StudioDeviceIdentity(current));
                settings.Set(DirectorPrimaryNameKey, current.Name);
            }
            return await SelectStudioWorkspaceDeviceAsync(
                _singleViewVideoIdentity,
                _singleViewVideoName,
                "return-single-view");
        }
    }
}
