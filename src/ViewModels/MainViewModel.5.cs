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

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        // 恢复 pending backstop：旧客户端在支付宝 deep-link 丢失后，会通过只读 intent
        // 状态查询下一张快照并尝试授权。绝不生成强再支付或退款 idempotency key。
        public async Task<bool> ReconcilePendingPurchaseAsync(CancellationToken cancellationToken = default)
        {
            // WaitAsync(0) takes the gate without waiting. If a reconciliation is already running,
            // this call returns false at once rather than queueing a second poll loop. The early
            // return sits outside the try, so the finally releases only a gate this call actually
            // acquired.
            if (!await _purchaseRecoveryGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }
            try
            {
            var flight = CurrentPurchaseFlight;
            // The captured login epoch pins the whole loop to one signed-in session. Every await
            // below is followed by a recheck, so a logout, account switch or replaced purchase
            // flight ends recovery without clearing anything.
            if (flight is null || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch))
            {
                return false;
            }
            // There are at most five status reads. The last attempt returns before sleeping, so
            // there are at most four delays.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) ||
                    CurrentPurchaseFlight?.IntentId != flight.IntentId)
                {
                    return false;
                }
                PurchaseIntentStatus status;
                try { status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken).ConfigureAwait(false); }
                catch (AccountException exception) when (exception.Kind is AccountExceptionKind.Authentication or AccountExceptionKind.Expired)
                {
                    return false;
                }
                catch (AccountException exception)
                {
                    Logger.Log("Account", $"Purchase recovery stopped: {exception.ErrorCode}");
                    return false;
                }
                if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || status.IntentId != flight.IntentId)
                {
                    return false;
                }
                // A terminal state that needs no entitlement refresh drops the stored flight and
                // the pending marker. A provisional expiry is left in place and polled again.
                if (status.IsTerminalWithoutEntitlementRefresh && !status.IsProvisionalExpiry)
                {
                    _purchaseFlightStore.Clear(status.IntentId);
                    App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                    return false;
                }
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
                    // Status is read again after the sync. Comparing the state before and after
                    // lets a reversal that landed during the refresh be caught instead of being
                    // reported as a purchase.
                    var beforeRefreshState = status.Status;
                    status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                    if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) ||
                        status.IntentId != flight.IntentId)
                    {
                        return false;
                    }
                    // An observed reversal always makes this call return false. The flight and
                    // pending marker are cleared only if the latest sync succeeded; otherwise they
                    // stay for a later reconciliation.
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
                    // Success needs both a successful sync and a confirmed outcome. Anything else
                    // falls through to another poll.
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
                // The server hint is clamped to 250–30000 ms, and with no hint the wait is 1500
                // ms. Five unhinted attempts therefore spend 4 × 1500 = 6000 ms waiting.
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
                _purchaseRecoveryGate.Release();
            }
        }
        private static string CreatePurchaseReturnNonce()
        {
            // 48 random bytes encode to exactly 64 Base64 characters with no padding. The
            // replacements turn that into the URL-safe base64url alphabet.
            return Convert.ToBase64String(
                    System.Security.Cryptography.RandomNumberGenerator.GetBytes(48))
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }
        private bool IsCurrentMembershipRequest(MembershipSummaryRequest request)
        {
            lock (_membershipRequestGate)
            {
                // A request stays current only while its token is uncancelled and its captured
                // identity still matches the live generation, access token, region and account id.
                return !request.CancellationToken.IsCancellationRequested &&
                    WindowsMembershipRequestPolicy.IsCurrent(
                        request.Identity,
                        _membershipRefreshGeneration,
                        _accessTokenProvider.AccessToken,
                        AccountEndpoint.Region,
                        AccountProfile.Profile?.AccountId);
            }
        }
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
                if (IsPhoneSourceActive)
                {
                    return PhoneSourceStatus.DeviceLabel ?? "Android";
                }
                return SelectedVideoDevice?.Name ?? "—";
            }
        }

        private void OnPhoneSourceStatusChanged(object? sender, SelvoNor.Services.AndroidPhoneSourceStatus status)
        {
            var dispatcher = _dispatcherQueue;
            // With no dispatcher, or when already on the UI thread, the status is applied
            // synchronously. Otherwise it is queued, and a failed enqueue is ignored.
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
            // A null device or an empty name counts as not capture audio. Chinese markers are
            // matched on the original name, and English ones on the lower-cased copy.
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
    }
}
