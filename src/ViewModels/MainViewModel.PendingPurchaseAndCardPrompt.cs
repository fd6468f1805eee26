/*
 * Reconciles a pending purchase by polling its intent status, tracks which membership and profile
 * requests are still current, forwards phone-source status changes to the UI, and decides when to
 * offer a newly attached capture card. Purchase recovery is bounded to five polls. It re-checks
 * the login epoch and the current intent after every await, and clears the stored flight only on a
 * terminal or confirmed outcome. Membership and profile requests each pair a generation counter
 * with a linked cancellation source: starting a request cancels the previous one, and replies are
 * applied only if their generation is still the latest. A hotplug prompt passes through a
 * generation-stamped settle delay, a candidate selection policy, a bounded wait for a DirectShow
 * device path and a second selection before the device-switch dialog is shown.
 */
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using SelvoNor.Entitlement;
using Windows.ApplicationModel.DataTransfer;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using CommunityToolkit.WinUI.Controls;
using Concentus;
using Concentus.Enums;
using Concentus.Structs;
using SelvoNor.ViewModels;
using QRCoder;
using NAudio.CoreAudioApi;
using NAudio.Wasapi.CoreAudioApi;
using Microsoft.UI.Text;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        // 恢复 pending backstop：旧客户端在支付宝 deep-link 丢失后，会通过只读 intent
        // 状态查询下一张快照并尝试授权。绝不生成强再支付或退款 idempotency key。
        public async Task<bool> ReconcilePendingPurchaseAsync(CancellationToken cancellationToken = default)
        {
            // The gate is tried with a zero timeout, so a second caller returns false at once
            // instead of queueing. The wait sits outside the try, so the finally releases the gate
            // only after it was actually acquired.
            if (!await _purchaseRecoveryGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }
            try
            {
            // The flight and the login epoch are captured once. Every later check compares against
            // them, so signing out, switching accounts or replacing the intent ends recovery with
            // false.
            var flight = CurrentPurchaseFlight;
            if (flight is null || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch))
            {
                return false;
            }
            // There are at most five polls. Attempt index 4 returns before sleeping, so at most
            // four delays are spent.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) ||
                    CurrentPurchaseFlight?.IntentId != flight.IntentId)
                {
                    return false;
                }
                PurchaseIntentStatus status;
                // A reauth requirement ends recovery quietly, and other account errors are logged
                // by code. Any other exception leaves the method, and the finally still releases
                // the gate.
                try { status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken).ConfigureAwait(false); }
                catch (AccountException exception) when (exception.Kind is AccountErrorKind.ReauthRequired)
                {
                    return false;
                }
                catch (AccountException exception)
                {
                    Logger.Log("Account", $"Purchase recovery stopped: {exception.ErrorCode}");
                    return false;
                }
                // This re-check runs after the await, so a status that belongs to another intent
                // or an older login is never acted on.
                if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || status.IntentId != flight.IntentId)
                {
                    return false;
                }
                // A terminal state that allows no entitlement refresh drops the stored flight and
                // the app-level reconciliation marker. A provisional expiry skips this branch and
                // keeps polling.
                if (status.IsTerminalWithoutEntitlementRefresh && !status.IsProvisionalExpiry)
                {
                    _purchaseFlightStore.Clear(status.IntentId);
                    App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                    return false;
                }
                // Entitlements are synced first, then the status is fetched again, so the result
                // reflects any server change caused by the refresh itself.
                if (status.AllowsSignedEntitlementRefresh)
                {
                    var synced = await SyncEntitlementsAsync(cancellationToken).ConfigureAwait(false);
                    // Profile 是独立展示；它失败（例如后端暂未部署）不能阻断子单恢复。
                    await RefreshAccountProfileAsync(cancellationToken).ConfigureAwait(false);
                    if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) ||
                        CurrentPurchaseFlight?.IntentId != flight.IntentId)
                    {
                        return false;
                    }
                    // The pre-refresh state is kept so the policy can compare it with the state
                    // fetched after the sync.
                    var beforeRefreshState = status.Status;
                    status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                    if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) ||
                        status.IntentId != flight.IntentId)
                    {
                        return false;
                    }
                    // When the policy sees a reversal, this branch always returns false. It may
                    // run one more sync, and it clears the flight only if the most recent sync
                    // reported success.
                    if (PurchaseIntentStatus.HasObservedReversal(beforeRefreshState, status.Status))
                    {
                        if (PurchaseIntentStatus.RequiresSecondEntitlementRefresh(
                            beforeRefreshState,
                            status.Status))
                        {
                            synced = await SyncEntitlementsAsync(cancellationToken).ConfigureAwait(false);
                            await RefreshAccountProfileAsync(cancellationToken).ConfigureAwait(false);
                            if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) ||
                                CurrentPurchaseFlight?.IntentId != flight.IntentId)
                            {
                                return false;
                            }
                        }
                        if (synced)
                        {
                            _purchaseFlightStore.Clear(status.IntentId);
                            App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                        }
                        return false;
                    }
                    // This is the only path that returns true: the sync succeeded and the status
                    // maps to a non-default confirmed outcome.
                    if (synced && ConfirmedPurchaseOutcome(status) != default)
                    {
                        _purchaseFlightStore.Clear(status.IntentId);
                        App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                        return true;
                    }
                }
                if (attempt == 4)
                {
                    return false;
                }
                // The server hint defaults to 1500 ms and is clamped, so 100 becomes 250 and 60000
                // becomes 30000. Cancelling during the wait throws out of the method.
                await Task.Delay(
                    Math.Clamp(
                        status.PollAfterMilliseconds ?? 1500,
                        250,
                        30000),
                    cancellationToken).ConfigureAwait(false);
            }
            return false;
            }
            finally
            {
                // Releasing here covers every return and any exception thrown after the gate was
                // taken.
                _purchaseRecoveryGate.Release();
            }
        }
        /// <summary>
        /// 48 random bytes encode to exactly 64 Base64 characters with no padding. The '+' and '/'
        /// replacements make the nonce URL-safe.
        /// </summary>
        private static string CreatePurchaseReturnNonce()
        {
            return Convert.ToBase64String(
                    System.Security.Cryptography.RandomNumberGenerator.GetBytes(48))
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }
        /// <summary>
        /// This check takes the same lock that BeginMembershipRequest and
        /// InvalidateMembershipRequests use to change state. A request is current only if its token
        /// is not cancelled and the policy matches its identity against the live generation, access
        /// token, region and account id.
        /// </summary>
        private bool IsCurrentMembershipRequest(MembershipSummaryRequest request)
        {
            lock (_membershipRequestGate)
            {
                return !request.CancellationToken.IsCancellationRequested &&
                    WindowsMembershipRequestPolicy.IsCurrent(
                        request.Identity,
                        _membershipRefreshGeneration,
                        _accessTokenProvider.AccessToken,
                        AccountEndpoint.Region,
                        AccountProfile.Profile?.AccountId);
            }
        }
        /// <summary>
        /// A profile reply counts only if its token is still live and no newer BeginProfileRequest
        /// has bumped the generation.
        /// </summary>
        private bool IsCurrentProfileRequest(int generation, CancellationToken cancellationToken)
        {
            return !cancellationToken.IsCancellationRequested &&
                generation == _profileRefreshGeneration;
        }

        // ====== Phone source (Android / iPhone — see Services/AndroidPhoneSourceService.cs) ======

        /// <summary>Snapshot of the currently-selected phone source. Used by ContentDialog to
        /// detect "Android selected but not yet streaming → inform the user they need to connect first".</summary>
        public SelvoNor.Services.AndroidPhoneSourceStatus PhoneSourceStatus
            => _captureService.PhoneSourceService.CurrentStatus;

        /// <summary>Returns whether the current source is the Android phone (ADB TCP path).</summary>
        public bool IsPhoneSourceActive => _captureService.IsPhoneSourceActive;

        /// <summary>Top status bar should only show "capture lost" when a real UVC device is selected and dead.
        /// When the phone source is the active path or a device restart is in progress, suppress the red light.</summary>
        public bool IsCaptureSourceDisconnected =>
            IsDeviceDisconnected && !IsPhoneSourceActive && !_isRestarting;

        /// <summary>Source device name for the status bar badge. Prefers the explicit model name
        /// reported by the phone; falls back to the "Android" placeholder.</summary>
        public string CurrentSourceDeviceName
        {
            get
            {
                // A phone label takes precedence, with "Android" used when none is reported. With
                // no phone and no selected device the badge shows "—".
                if (IsPhoneSourceActive)
                {
                    return PhoneSourceStatus.DeviceLabel ?? "Android";
                }
                return SelectedVideoDevice?.Name ?? "—";
            }
        }

        /// <summary>The phone source's status feeds the source badge, the disconnect light and the source-switch suggestion.</summary>
        private void ApplyPhoneSourceStatusChangedOnUi(SelvoNor.Services.AndroidPhoneSourceStatus status)
        {
            // These properties are computed, not stored, so each one is raised by hand before the
            // switch suggestion is re-evaluated against the new state.
            OnPropertyChanged(nameof(PhoneSourceStatus));
            OnPropertyChanged(nameof(IsPhoneSourceActive));
            OnPropertyChanged(nameof(IsCaptureSourceDisconnected));
            OnPropertyChanged(nameof(CurrentSourceDeviceName));
            EvaluateSourceSwitchSuggestion();
        }

        private void OnPhoneSourceStatusChanged(object? sender, SelvoNor.Services.AndroidPhoneSourceStatus status)
        {
            // Status events may arrive on any thread. The update runs inline when there is no
            // dispatcher or the caller is already on the UI thread; otherwise it is queued, and
            // the TryEnqueue result is discarded.
            var dispatcher = _dispatcherQueue;
            if (dispatcher == null || dispatcher.HasThreadAccess)
            {
                ApplyPhoneSourceStatusChangedOnUi(status);
                return;
            }
            _ = dispatcher.TryEnqueue(() => ApplyPhoneSourceStatusChangedOnUi(status));
        }

        /// <summary>
        /// Whether an audio endpoint name looks like a capture card's audio rather than
        /// a built-in microphone.
        /// </summary>
        private static bool IsLikelyCaptureCardAudio(SelvoNor.Models.CaptureDevice device)
        {
            // A null device or an empty name yields false. The checks run in order: opt-out, then
            // built-in markers, then capture markers. For example, "Realtek USB Audio" is false
            // because the built-in check runs first, while "USB Digital Audio" is true. The
            // Chinese markers are matched against the original name.
            var name = device?.Name;
            if (string.IsNullOrEmpty(name)) return false;
            var lower = name.ToLowerInvariant();
            // Explicit Windows user opt-out. Keep this before positive markers so a
            // leaked placeholder cannot enter routing by matching a vendor word.
            if (lower.Contains("not to use")) return false;
            // Built-in microphone markers.
            if (lower.Contains("realtek")
                || name.Contains("麦克风阵列")
                || lower.Contains("microphone array")
                || lower.Contains("internal microphone")
                || lower.Contains("internal mic")
                || lower.Contains("built-in")
                || lower.Contains("intel smart sound")
                || lower.Contains("amd high definition"))
            {
                return false;
            }
            return lower.Contains("digital audio") || name.Contains("数字音频")
                || lower.Contains("pririlia")
                || lower.Contains("usb") || lower.Contains("hdmi")
                || lower.Contains("capture");
        }


    /// <summary>
    /// Any pending prompt is cancelled before a new owner source and generation are installed. The
    /// async task is fire-and-forget, so its own catch blocks handle every failure, and a stale run
    /// detects itself by comparing generations after the settle delay.
    /// </summary>
    private void ScheduleStableCaptureCardPrompt(CaptureDevice candidate, int directShowRetry = 0)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        CancelStableCaptureCardPrompt("collection-changed");

        var owner = new CancellationTokenSource();
        _newCaptureCardPromptCts = owner;
        var generation = Interlocked.Increment(ref _newCaptureCardPromptGeneration);
        PnpTrace.Event("VM", "prompt.candidate.pending",
            $"generation={generation} name='{candidate.Name}' " +
            $"identity='{candidate.DevicePath ?? candidate.WinRTDeviceId ?? candidate.Id}' " +
            $"settleMs={(int)NewCaptureCardPromptStabilization.TotalMilliseconds} " +
            $"directShowRetry={directShowRetry}");
        _ = StabilizeAndShowCaptureCardPromptAsync(candidate.Name, generation, owner, directShowRetry);
    }


    /// <summary>
    /// Waits out the settle window, picks a candidate through the selection policy, waits for its
    /// DirectShow path, then re-runs the selection before showing the dialog. A check for
    /// cancellation, a newer generation or disposal after each long await stops superseded runs.
    /// </summary>
    private async Task StabilizeAndShowCaptureCardPromptAsync(
        string observedName,
        long generation,
        CancellationTokenSource owner,
        int directShowRetry)
    {
        try
        {
            // This delay observes the owner token, so a newer schedule or disposal cancels it
            // through the filtered catch below.
            await Task.Delay(NewCaptureCardPromptStabilization, owner.Token);
            if (owner.IsCancellationRequested ||
                generation != Volatile.Read(ref _newCaptureCardPromptGeneration) ||
                Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // The policy sees only capture cards, together with the selected, streaming and
            // declined identities built by SelectCaptureCardPromptCandidate.
            var before = VideoDevices.Where(device => device.IsCaptureCard).ToList();
            var initialSelection = SelectCaptureCardPromptCandidate(before);
            if (initialSelection.Kind == CaptureCardPromptSelectionKind.None)
            {
                PnpTrace.Event("VM", "prompt.candidate.cancelled-gone",
                    $"generation={generation} observed='{observedName}' " +
                    $"elapsedMs={(int)NewCaptureCardPromptStabilization.TotalMilliseconds}");
                return;
            }

            // A USB2-only deferral is only traced. Execution continues and uses the DeferredIndex
            // chosen by the policy.
            if (initialSelection.Kind == CaptureCardPromptSelectionKind.Usb2OnlyDeferred)
            {
                PnpTrace.Event("VM", "prompt.candidate.usb2-settled",
                    $"generation={generation}");
            }

            // SelectedIndex wins and DeferredIndex is the fallback. An ambiguous result, or
            // neither index, means no prompt.
            var preSelectedIndex = initialSelection.SelectedIndex ?? initialSelection.DeferredIndex;
            if (initialSelection.Kind == CaptureCardPromptSelectionKind.Ambiguous ||
                preSelectedIndex is null)
            {
                PnpTrace.Event("VM", "prompt.candidate.ambiguous",
                    $"generation={generation}");
                return;
            }

            var promptCandidate = before[preSelectedIndex.Value];
            // The DirectShow path is required so that the dialog's identity can be matched again
            // once it is filled in.
            var identity = await WaitForStableDirectShowCaptureCardAsync(
                promptCandidate, context: "new-card-prompt", requireDirectShow: true);
            if (identity is null)
            {
                PnpTrace.Event("VM", "prompt.candidate.directshow-deferred",
                    $"generation={generation} observed='{observedName}' " +
                    $"retry={directShowRetry}");
                // Only one retry is allowed. Retry 0 reschedules with 1, and a second failed path
                // lookup ends the prompt. The candidate must still be listed and the generation
                // unchanged.
                if (directShowRetry < 1 &&
                    !owner.IsCancellationRequested &&
                    generation == Volatile.Read(ref _newCaptureCardPromptGeneration) &&
                    VideoDevices.Contains(promptCandidate))
                {
                    ScheduleStableCaptureCardPrompt(promptCandidate, directShowRetry + 1);
                }
                return;
            }
            // The path wait can take several seconds, so staleness and disposal are checked again
            // before touching the device list.
            if (owner.IsCancellationRequested ||
                generation != Volatile.Read(ref _newCaptureCardPromptGeneration) ||
                Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // Apply the same pure selector after the DirectShow hydration delay.
            before = VideoDevices.Where(device => device.IsCaptureCard).ToList();
            // The device returned by the wait is replaced by a fresh selection, because hydrated
            // paths can change which card the policy picks.
            var finalSelection = SelectCaptureCardPromptCandidate(before);
            var finalSelectedIndex = finalSelection.SelectedIndex ?? finalSelection.DeferredIndex;
            if (finalSelectedIndex is null)
            {
                PnpTrace.Event("VM", "prompt.candidate.post-hydration-rejected",
                    $"generation={generation} observed='{observedName}' " +
                    $"kind={finalSelection.Kind} physicalCards={finalSelection.PhysicalCardCount}");
                return;
            }
            identity = before[finalSelectedIndex.Value];
            // Even the reselected device must carry a DirectShow path; otherwise the prompt is
            // dropped.
            if (string.IsNullOrEmpty(identity.DevicePath))
            {
                PnpTrace.Event("VM", "prompt.candidate.directshow-deferred",
                    $"generation={generation} observed='{observedName}' " +
                    "phase='post-hydration'");
                return;
            }
            // While a dialog, a device switch or a manual refresh is in progress, the prompt is
            // rescheduled with the same retry count. This starts a new settle window each time,
            // and it repeats as long as that activity continues.
            if (_isShowingDeviceDialog || _isDeviceSwitching ||
                Volatile.Read(ref _manualRefreshInProgress) != 0)
            {
                PnpTrace.Event("VM", "prompt.candidate.deferred",
                    $"generation={generation} name='{identity.Name}' " +
                    $"dialog={_isShowingDeviceDialog} switching={_isDeviceSwitching} " +
                    $"refresh={Volatile.Read(ref _manualRefreshInProgress) != 0}");
                ScheduleStableCaptureCardPrompt(identity, directShowRetry);
                return;
            }

            Logger.Log("VM", $"Stable capture card detected after prompt settle: {identity.Name}");
            PnpTrace.Event("VM", "prompt.candidate.settled",
                $"generation={generation} name='{identity.Name}' " +
                $"elapsedMs={(int)NewCaptureCardPromptStabilization.TotalMilliseconds}");
            await ShowDeviceSwitchDialogAsync(identity);
        }
        catch (OperationCanceledException) when (owner.IsCancellationRequested)
        {
            // A newer add/remove event or disposal superseded the pending prompt.
        }
        catch (ObjectDisposedException) when (owner.IsCancellationRequested)
        {
            // The ViewModel was disposed while the settle window was pending.
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "stable capture-card prompt");
            PnpTrace.Event("VM", "prompt.candidate.failed",
                $"generation={generation} ex={ex.GetType().Name}");
        }
        finally
        {
            // A newer schedule may already have replaced the field, so it is cleared only if it
            // still holds this owner. The owner itself is always disposed here.
            if (ReferenceEquals(_newCaptureCardPromptCts, owner))
                _newCaptureCardPromptCts = null;
            owner.Dispose();
        }
    }


    /// <summary>
    /// The streaming identity is built only while capturing with a non-blank identity and name, and
    /// it uses that identity as both the path and the fallback id. The declined device is always
    /// marked as a capture card.
    /// </summary>
    private CaptureCardPromptSelection SelectCaptureCardPromptCandidate(
        IReadOnlyList<CaptureDevice> devices)
    {
        var selected = SelectedVideoDevice is null
            ? (CaptureDeviceIdentity?)null
            : ToCaptureDeviceIdentity(SelectedVideoDevice);
        CaptureDeviceIdentity? streaming = null;
        if (_captureService.IsCapturing &&
            !string.IsNullOrWhiteSpace(_captureService.CurrentDeviceIdentity) &&
            !string.IsNullOrWhiteSpace(_captureService.CurrentDeviceName))
        {
            var identity = _captureService.CurrentDeviceIdentity!;
            streaming = new CaptureDeviceIdentity(
                _captureService.CurrentDeviceName!,
                _captureService.CurrentDeviceIsCaptureCard,
                identity, null, identity);
        }
        CaptureDeviceIdentity? declined = null;
        if (!string.IsNullOrWhiteSpace(_declinedDeviceName))
        {
            declined = new CaptureDeviceIdentity(
                _declinedDeviceName!, true, _declinedDevicePath, null,
                _declinedDevicePath);
        }
        return CaptureCardPromptSelectionPolicy.Select(
            devices.Select(ToCaptureDeviceIdentity).ToList(),
            selected, streaming, declined);
    }


    /// <summary>
    /// Hotplug capture-card identity is useful only after its DirectShow device
    /// path is stable. The card may be listed before its DirectShow path is
    /// known; keep that candidate while a bounded lookup hydrates the path.
    /// Re-enumerate by the existing stable matcher and require identity to
    /// survive a short settle delay. A device that disappears or changes
    /// identity meanwhile is rejected here.
    /// </summary>
    private async Task<CaptureDevice?> WaitForStableDirectShowCaptureCardAsync(
        CaptureDevice candidate, string context, bool requireDirectShow)
    {
        // Each attempt may spend up to one second on the path lookup plus 250 ms of waiting. Eight
        // attempts bound the wait to roughly ten seconds.
        const int maxAttempts = 8;
        var expectedName = candidate.Name;
        var expectedIsCaptureCard = candidate.IsCaptureCard;
        var expectedDevicePath = candidate.DevicePath;
        var expectedWinRtDeviceId = candidate.WinRTDeviceId;
        var expectedFallbackId = candidate.Id;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            // The expected fields come from the candidate as it was first seen, so each attempt
            // re-finds the same device in the live list by identity.
            var live = VideoDevices.FirstOrDefault(d =>
                CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                    expectedName, expectedIsCaptureCard, expectedDevicePath,
                    expectedWinRtDeviceId, expectedFallbackId,
                    d.Name, d.IsCaptureCard, d.DevicePath, d.WinRTDeviceId, d.Id));
            if (live is null)
            {
                PnpTrace.Event("VM", "DirectShowIdentity.gone",
                    $"context='{context}' name='{candidate.Name}' attempt={attempt}");
                return null;
            }

            // A lookup timeout abandons the whole wait, while other exceptions propagate to the
            // caller. A path that is found is written onto the shared list entry, so later lookups
            // see it.
            if (requireDirectShow && string.IsNullOrEmpty(live.DevicePath))
            {
                string? path;
                try
                {
                    path = await _deviceWatcher.FindDirectShowVideoPathAsync(
                        live, TimeSpan.FromSeconds(1), CancellationToken.None);
                }
                catch (TimeoutException)
                {
                    PnpTrace.Event("VM", "DirectShowIdentity.enumeration-timeout",
                        $"context='{context}' name='{live.Name}' attempt={attempt}");
                    return null;
                }
                if (!string.IsNullOrEmpty(path))
                {
                    live.DevicePath = path;
                    PnpTrace.Event("DeviceWatcher", "DirectShowIdentity.hydrated",
                        $"name='{live.Name}'");
                }
            }

            // The first attempt that has a path, or any attempt when no path is required, decides
            // the result. The device must still match after 500 ms, otherwise it is reported as
            // flapped and null is returned.
            if (!requireDirectShow || !string.IsNullOrEmpty(live.DevicePath))
            {
                await Task.Delay(500);

                var stable = VideoDevices.FirstOrDefault(d =>
                    CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                        live.Name, live.IsCaptureCard, live.DevicePath,
                        live.WinRTDeviceId, live.Id,
                        d.Name, d.IsCaptureCard, d.DevicePath, d.WinRTDeviceId, d.Id));
                if (stable is not null)
                {
                    PnpTrace.Event("VM", "CaptureIdentity.stable",
                        $"context='{context}' name='{stable.Name}' attempt={attempt} " +
                        $"directShow={!string.IsNullOrEmpty(stable.DevicePath)}");
                    return stable;
                }
                PnpTrace.Event("VM", "CaptureIdentity.flapped",
                    $"context='{context}' name='{candidate.Name}' attempt={attempt}");
                return null;
            }

            // The path is still missing, so the loop pauses briefly and queries the watcher again.
            await Task.Delay(250);
        }

        PnpTrace.Event("VM", "DirectShowIdentity.timeout",
            $"context='{context}' name='{candidate.Name}' attempts={maxAttempts}");
        return null;
    }



    /// <summary>
    /// The new linked source is swapped in under the lock and the old one is cancelled and
    /// disposed, so its in-flight reply fails IsCurrentMembershipRequest. The pre-incremented
    /// generation is captured into the request identity.
    /// </summary>
    private MembershipSummaryRequest BeginMembershipRequest(
        string accessToken,
        CancellationToken cancellationToken)
    {
        var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        CancellationTokenSource? replaced;
        lock (_membershipRequestGate)
        {
            replaced = _membershipRequestCts;
            _membershipRequestCts = linked;
            replaced?.Cancel();
            replaced?.Dispose();
            var identity = new WindowsMembershipRequestIdentity(
                ++_membershipRefreshGeneration, accessToken, AccountEndpoint.Region,
                AccountProfile.Profile?.AccountId);
            return new(identity, linked.Token);
        }
    }


    /// <summary>
    /// Bumping the generation makes every in-flight request stale even if it ignores cancellation.
    /// The cached badge state is cleared, and listeners are notified outside the lock.
    /// </summary>
    private void InvalidateMembershipRequests()
    {
        lock (_membershipRequestGate)
        {
            _membershipRefreshGeneration++;
            _badgeLoginEpoch = null;
            _badgePresentation = null;
            var replaced = _membershipRequestCts;
            _membershipRequestCts = null;
            replaced?.Cancel();
            replaced?.Dispose();
        }
        NotifyMembershipPresentation();
    }


    /// <summary>
    /// Carries no summary and all three flags false.
    /// </summary>
    private static MembershipSummaryRefreshResult StaleMembershipResult()
    {
        return new MembershipSummaryRefreshResult(null, false, false, false);
    }



    /// <summary>
    /// A blank access token returns false without any request. Only the latest request may update
    /// the profile or its error; non-account failures surface as "NETWORK". IsLoading is cleared
    /// only by the newest generation, so a superseded call cannot hide the newer request's loading
    /// state.
    /// </summary>
    public async Task<bool> SelectAccountAvatarPresetAsync(
        string presetId,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken))
            return false;
        var request = BeginProfileRequest(cancellationToken);
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.SelectAvatarPresetAsync(
                presetId,
                _accessTokenProvider,
                request.CancellationToken);
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception exception)
        {
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                AccountProfile.ErrorMessage = exception is AccountException accountException
                    ? accountException.ErrorCode
                    : "NETWORK";
            return false;
        }
        finally
        {
            if (request.Generation == _profileRefreshGeneration)
                AccountProfile.IsLoading = false;
        }
    }


    /// <summary>
    /// Interlocked.Exchange installs the new source without a lock. The previous source is
    /// cancelled and disposed, and the returned generation is the incremented value that
    /// IsCurrentProfileRequest compares against.
    /// </summary>
    private (int Generation, CancellationToken CancellationToken) BeginProfileRequest(
        CancellationToken cancellationToken)
    {
        var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var replaced = Interlocked.Exchange(ref _profileRequestCts, linked);
        replaced?.Cancel();
        replaced?.Dispose();
        return (Interlocked.Increment(ref _profileRefreshGeneration), linked.Token);
    }


    /// <summary>
    /// Logout completes before the region switch. A failed switch back to the login market is only
    /// logged and does not fail the logout.
    /// </summary>
    public async Task LogoutAccountAsync(CancellationToken cancellationToken = default)
    {
        await TrialFlow.LogoutAsync(cancellationToken);
        if (!SwitchAccountRegion(LoginMarketRegion))
            SelvoNor.Helpers.Logger.Log("Account", "Signed-out login entry could not return to the configured market");
    }

    }
}
