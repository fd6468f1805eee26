/*
 * Recovers a pending purchase by polling its intent status and syncing entitlements. It also
 * tracks membership and profile requests by generation so that late responses are discarded,
 * selects an avatar preset, handles logout, and exposes the Android phone-source state.
 * ReconcilePendingPurchaseAsync compares the captured login epoch and purchase intent after every
 * await, so a sign-out or a newer flight ends the loop with false. The membership and profile
 * helpers each keep one live linked cancellation source and a generation counter. The caller
 * checks the Begin* result with the matching IsCurrent* method before it applies a response. A
 * name heuristic at the end classifies audio endpoints as capture-card inputs.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI.Controls;
using Concentus;
using Concentus.Enums;
using Concentus.Structs;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Configuration;
using SelvoNor.Models;
using ElreRio.InputCapture;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using SelvoNor.Entitlement.Commercial;
using SelvoNor.RemoteInput;
using QRCoder;
using NAudio.CoreAudioApi;
using NAudio.Wasapi.CoreAudioApi;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.UI.WindowsAndMessaging;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Returns true only when an entitlement sync succeeded and the re-read intent status yields a
    /// confirmed outcome. Every other path returns false, and any exception other than
    /// AccountException propagates to the caller.
    /// </summary>
    public async Task<bool> ReconcilePendingPurchaseAsync(CancellationToken cancellationToken = default)
    {
        // A zero timeout makes a concurrent call return false at once instead of queueing. Because
        // this return comes before the try, the finally block releases only a gate this call
        // acquired.
        if (!await _purchaseRecoveryGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
            return false;
        try
        {
        var flight = CurrentPurchaseFlight;
        // The captured epoch lets later checks detect a logout or account switch that happens
        // while awaits or delays are pending.
        if (flight is null || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch))
            return false;
        // Allows at most five polling rounds with at most four delays between them. A round that
        // refreshes entitlements reads the status twice.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Checked again each round because the previous delay may have spanned a logout or the
            // replacement of the stored flight by a different intent.
            if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || CurrentPurchaseFlight?.IntentId != flight.IntentId)
                return false;
            PurchaseIntentStatus status;
            try
            {
                status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (AccountException exception) when (exception.Kind is AccountFailureKind.Unauthenticated or AccountFailureKind.Forbidden)
            {
                // Authentication failures end recovery without logging. Other account errors are
                // logged with their code below.
                return false;
            }
            catch (AccountException exception)
            {
                Logger.Log("Account", $"Purchase recovery stopped: {exception.ErrorCode}");
                return false;
            }
            // Drops a response that belongs to a different intent than the one captured at the
            // start.
            if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || status.IntentId != flight.IntentId)
                return false;
            // Terminal states that need no entitlement refresh clear both the stored flight and
            // the app's pending marker. A provisional expiry skips this branch, so polling
            // continues.
            if (status.IsTerminalWithoutEntitlementRefresh && !status.IsProvisionalExpiry)
            {
                _purchaseFlightStore.Clear(status.IntentId);
                App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                return false;
            }
            if (status.AllowsSignedEntitlementRefresh)
            {
                // The sync result decides later whether the flight may be cleared. The profile
                // refresh result is not used.
                var synced = await SyncEntitlementsAsync(cancellationToken).ConfigureAwait(false);
                await RefreshAccountProfileAsync(cancellationToken).ConfigureAwait(false);
                if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || CurrentPurchaseFlight?.IntentId != flight.IntentId)
                    return false;

                // The status is read again after the refresh so that a reversal between the two
                // reads is caught before success is reported.
                var beforeRefreshState = status.Status;
                status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || status.IntentId != flight.IntentId)
                    return false;
                if (PurchaseIntentStatus.HasObservedReversal(beforeRefreshState, status.Status))
                {
                    // When the policy asks for it, a second sync runs and its result replaces the
                    // first one.
                    if (PurchaseIntentStatus.RequiresSecondEntitlementRefresh(beforeRefreshState, status.Status))
                    {
                        synced = await SyncEntitlementsAsync(cancellationToken).ConfigureAwait(false);
                        await RefreshAccountProfileAsync(cancellationToken).ConfigureAwait(false);
                        if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch) || CurrentPurchaseFlight?.IntentId != flight.IntentId)
                            return false;
                    }
                    // After a reversal the flight is cleared only if the latest sync succeeded.
                    // The method still returns false because no purchase is confirmed.
                    if (synced)
                    {
                        _purchaseFlightStore.Clear(status.IntentId);
                        App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                    }
                    return false;
                }
                if (synced && ConfirmedPurchaseOutcome(status) != PurchaseFlightOutcome.None)
                {
                    _purchaseFlightStore.Clear(status.IntentId);
                    App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                    return true;
                }
            }
            // The last round returns without waiting.
            if (attempt == 4)
                return false;
            // Uses the server's poll hint clamped to 250–30000 ms, or 1500 ms when there is none.
            // For example, 100 becomes 250 and 60000 becomes 30000.
            await Task.Delay(
                Math.Clamp(status.PollAfterMilliseconds ?? 1500, 250, 30000),
                cancellationToken).ConfigureAwait(false);
        }
        return false;
        }
        finally
        {
            _purchaseRecoveryGate.Release();
        }
    }

    /// <summary>
    /// 48 random bytes encode to exactly 64 Base64 characters with no padding. The two replacements
    /// switch to the URL-safe alphabet so the nonce can travel in a URL.
    /// </summary>
    private static string CreatePurchaseReturnNonce()
    {
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(48))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    /// <summary>
    /// Pairs the identity captured at request start with the linked token that a newer request or
    /// an invalidation cancels.
    /// </summary>
    private readonly record struct MembershipSummaryRequest(
        WindowsMembershipRequestIdentity Identity,
        CancellationToken CancellationToken);

    /// <summary>
    /// Swaps in a new linked source under the lock, then cancels and disposes the previous one, so
    /// at most one membership request stays uncancelled. The identity records the new generation,
    /// token, region and account id for a later comparison.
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
    /// Current only while the token is not cancelled and the policy still matches the captured
    /// identity against the live generation, token, region and account id.
    /// </summary>
    private bool IsCurrentMembershipRequest(MembershipSummaryRequest request)
    {
        lock (_membershipRequestGate)
        {
            return !request.CancellationToken.IsCancellationRequested &&
                WindowsMembershipRequestPolicy.IsCurrent(
                    request.Identity, _membershipRefreshGeneration, _accessTokenProvider.AccessToken,
                    AccountEndpoint.Region, AccountProfile.Profile?.AccountId);
        }
    }

    /// <summary>
    /// Raising the generation makes every outstanding identity stale, even one whose token was
    /// already replaced. Cached badge state is dropped in the same locked step.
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
        // Notifies after the lock is released, so presentation handlers do not run while the gate
        // is held.
        NotifyMembershipPresentation();
    }

    /// <summary>
    /// Builds a result with a null first value and all three flags false.
    /// </summary>
    private static MembershipSummaryRefreshResult StaleMembershipResult()
    {
        return new MembershipSummaryRefreshResult(null, false, false, false);
    }


    public async Task<bool> SelectAccountAvatarPresetAsync(
        string presetId,
        CancellationToken cancellationToken = default)
    {
        // Without an access token the call returns false before starting a request, so any
        // in-flight profile request is not cancelled.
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
            // A newer profile request or a cancellation makes this response stale. It is discarded
            // and the method returns false.
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception exception)
        {
            // Shows an error only for the current request. Anything that is not an
            // AccountException, including a cancellation, is reported as "NETWORK".
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                AccountProfile.ErrorMessage = exception is AccountException accountException
                    ? accountException.ErrorCode
                    : "NETWORK";
            return false;
        }
        finally
        {
            // Only the latest generation clears the loading flag, so a superseded call cannot hide
            // the loading state of a newer one.
            if (request.Generation == _profileRefreshGeneration)
                AccountProfile.IsLoading = false;
        }
    }

    /// <summary>
    /// Lock-free counterpart of BeginMembershipRequest. If the generation was 3, this returns 4,
    /// and an in-flight call holding 3 then fails IsCurrentProfileRequest.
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

    private bool IsCurrentProfileRequest(int generation, CancellationToken cancellationToken) =>
        !cancellationToken.IsCancellationRequested &&
        generation == _profileRefreshGeneration;

    public async Task LogoutAccountAsync(CancellationToken cancellationToken = default)
    {
        await TrialFlow.LogoutAsync(cancellationToken);
        // A failed region switch is only logged. Logout itself has already completed.
        if (!SwitchAccountRegion(LoginMarketRegion))
            SelvoNor.Helpers.Logger.Log("Account", "Signed-out login entry could not return to the configured market");
    }
    public AndroidPhoneSourceStatus PhoneSourceStatus => _captureService.PhoneSourceService.CurrentStatus;

    public bool IsPhoneSourceActive => _captureService.IsPhoneSourceActive;

    /// <summary>
    /// A disconnected capture device does not count as disconnected while the phone source is
    /// active or a restart is in progress.
    /// </summary>
    public bool IsCaptureSourceDisconnected => IsDeviceDisconnected &&
        !IsPhoneSourceActive && !_isRestarting;

    /// <summary>
    /// The phone label falls back to "Android". Without a phone source, the selected video device
    /// name is used, or "—" when there is none.
    /// </summary>
    public string CurrentSourceDeviceName =>
        IsPhoneSourceActive ? PhoneSourceStatus.DeviceLabel ?? "Android" : SelectedVideoDevice?.Name ?? "—";
    private void OnPhoneSourceStatusChanged(
        object? sender,
        AndroidPhoneSourceStatus status)
    {
        // With no dispatcher queue the update runs inline. Otherwise it is marshalled to the
        // queue's thread when called from another thread.
        if (_dispatcherQueue?.HasThreadAccess ?? true)
            UpdatePhoneSourcePresentation(status);
        else
            _dispatcherQueue.TryEnqueue(() => UpdatePhoneSourcePresentation(status));
    }

    /// <summary>
    /// A keyword heuristic on the device name. Null or empty names are rejected.
    /// </summary>
    private static bool IsLikelyCaptureCardAudio(CaptureDevice? device)
    {
        var name = device?.Name;
        if (string.IsNullOrEmpty(name)) return false;
        var lower = name.ToLowerInvariant();

        // An explicit exclusion marker in the name overrides every rule below.
        if (lower.Contains("not to use")) return false;

        // Reject internal/thin-client microphones and arrays. Capture-card boxes are
        // exposed as USB/HDMI/Digital Audio-style capture endpoints, not laptop mics.
        if (lower.Contains("realtek") ||
            name.Contains("麦克风阵列") ||
            lower.Contains("microphone array") ||
            lower.Contains("internal microphone") ||
            lower.Contains("internal mic") ||
            lower.Contains("built-in") ||
            lower.Contains("intel smart sound") ||
            lower.Contains("amd high definition"))
        {
            return false;
        }

        // Reached only after the rejections above, so "Realtek USB Audio" is still rejected, while
        // "USB Digital Audio" passes. Non-Latin keywords are matched against the original name
        // rather than the lowercased copy.
        return lower.Contains("digital audio") ||
               name.Contains("数字音频") ||
               lower.Contains("pririlia") ||
               lower.Contains("usb") ||
               lower.Contains("hdmi") ||
               lower.Contains("capture");
    }
}
