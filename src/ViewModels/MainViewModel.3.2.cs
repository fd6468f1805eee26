using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.CoreLogic;
using Concentus.Enums;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelvoNor.ViewModels;

/// <summary>
/// Main ViewModel for the capture studio.
/// Orchestrates device selection, video/audio routing and UI state.
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    private async Task<bool> ValidateAndPublishActiveCaptureDeviceAsync(
        CaptureDevice device,
        string context,
        long previousGeneration = 0,
        long? selectionIntent = null)
    {
        // A result already produced by planned inner validation is returned unchanged, so the same
        // session is never validated or published twice.
        if (TryConsumePlannedOuterValidationResult(device, previousGeneration, out var plannedResult))
            return plannedResult;

        return await ValidateAndPublishPlannedCaptureDeviceAsync(
            device,
            context,
            previousGeneration,
            selectionIntent);
    }

    private async Task<bool> ValidateAndPublishPlannedCaptureDeviceAsync(
        CaptureDevice device,
        string context,
        long previousGeneration = 0,
        long? selectionIntent = null)
    {
        // With no explicit intent, publication is tied to the generation current now, so a later
        // explicit selection makes this automatic publish stale.
        var publicationIntent = selectionIntent.HasValue
            ? CaptureSelectionPublicationIntent.Explicit(selectionIntent.Value)
            : CaptureSelectionPublicationIntent.Automatic(_captureSelectionIntentGate.CurrentGeneration);
        if (selectionIntent.HasValue &&
            !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent.Value))
        {
            PnpTrace.Event("VM", "capture-selection.superseded",
                $"name='{device.Name}' context='{context}' phase=pre-validation");
            return false;
        }

        if (!_captureService.IsCapturing || Volatile.Read(ref _disposeStarted) != 0)
        {
            PnpTrace.Event("VM", "capture-selection.failed",
                $"context='{context}' reason=not-capturing");
            return false;
        }

        var session = CaptureActiveSessionSnapshot();
        // The session must be strictly newer than previousGeneration. The default of 0 accepts any
        // generation above 0.
        if (session.Generation <= previousGeneration || !SessionTargetsDevice(session, device))
        {
            PnpTrace.Event("VM", "capture-selection.failed",
                $"context='{context}' reason=session-not-new-or-identity-mismatch " +
                $"previous={previousGeneration} current={session.Generation}");
            return false;
        }

        var audioBaseline = CaptureAudioReadinessBaseline();
        // Frames and audio are awaited together with separate 2-second timeouts, so the total wait
        // is about 2 seconds rather than 4. The audio baseline is captured first so readiness from
        // before this point does not count.
        var framesTask = DidVideoFramesFlowAsync(TimeSpan.FromSeconds(2));
        var audioTask = DidAudioPipelineBecomeReadyAsync(
            audioBaseline,
            context,
            TimeSpan.FromSeconds(2));
        await Task.WhenAll(framesTask, audioTask);

        // Intent and session identity are checked again after the await, because either may have
        // changed during the wait.
        if (!framesTask.Result ||
            !audioTask.Result ||
            (selectionIntent.HasValue &&
             !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent.Value)) ||
            !SessionTargetsDevice(session, device))
        {
            PnpTrace.Event("VM", "capture-selection.failed",
                $"context='{context}' frames={framesTask.Result} " +
                $"audio={audioTask.Result} sessionCurrent={SessionTargetsDevice(session, device)}");
            return false;
        }

        var published = await PublishValidatedCaptureSessionAsync(session, context, publicationIntent);
        PnpTrace.Event("VM", published ? "capture-selection.validated" : "capture-selection.failed",
            $"context='{context}' generation={session.Generation}");
        return published;
    }

    /// <summary>Raised when a new video frame is ready for display.</summary>
    public event EventHandler<CaptureFrameReadyEventArgs>? FrameReady;

    private Task ApplyResolvedAccountAuthority(AccountEndpoint endpoint)
    {
        // When there is no dispatcher, or we are already on the UI thread, the update is applied
        // inline.
        if (_dispatcherQueue?.HasThreadAccess != false)
        {
            ApplyResolvedAccountAuthorityOnUi(endpoint);
            return Task.CompletedTask;
        }
        // Continuations run asynchronously so an awaiter is not resumed inline on the UI thread
        // inside the dispatched callback.
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (_dispatcherQueue?.TryEnqueue(() =>
        {
            try
            {
                ApplyResolvedAccountAuthorityOnUi(endpoint);
                completion.TrySetResult(true);
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }) != true)
        {
            // If the enqueue is refused or there is no queue, the task faults instead of never
            // completing.
            completion.TrySetException(new InvalidOperationException("Account authority UI dispatch failed."));
        }
        return completion.Task;
    }

    private void OnAccessTokenChanged(object? sender, EventArgs e)
    {
        QueueUserDataBinding();
        InvalidateMembershipRequests();
        _entitlementStore.SetCurrentSessionAccountId(
            _accessTokenProvider.TryCaptureAuthenticatedSession(out var authenticatedSession)
                ? authenticatedSession.AccountId
                : null);
        var token = _accessTokenProvider.AccessToken;
        // The profile request generation is captured now, so the dispatched UI work is skipped if
        // a newer token change starts another request first.
        var (profileGeneration, profileCancellation) = BeginProfileRequest(System.Threading.CancellationToken.None);
        DispatchUserDataUi(() =>
        {
            if (!IsCurrentProfileRequest(profileGeneration, profileCancellation)) return;
            if (string.IsNullOrWhiteSpace(token))
            {
                AccountProfile.Clear();
                return;
            }
            RefreshAccountProfileAsync(token, profileGeneration, profileCancellation);
            ReconcilePendingPurchaseAsync();
        });
    }

    private void OnUserDataProfileChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AccountProfile.Profile)) QueueUserDataBinding();
    }

    private UserDataBinding? CurrentUserDataBinding()
    {
        var projection = Volatile.Read(ref _userDataSession);
        return projection != null &&
               IsCurrentUserDataSession(new UserDataReplicaContext(projection.Binding, projection.Epoch))
            ? projection.Binding
            : null;
    }

    /// <summary>
    /// A replica context is current only if the epoch and binding match, the login epoch is still
    /// live, and the profile account and home region both agree with the active endpoint region.
    /// </summary>
    private bool IsCurrentUserDataSession(UserDataReplicaContext context)
    {
        var projection = Volatile.Read(ref _userDataSession);
        var profile = AccountProfile.Profile;
        return !_userDataDisposed &&
               projection != null &&
               profile != null &&
               projection.Epoch == context.Epoch &&
               projection.Binding == context.Binding &&
               _accessTokenProvider.IsCurrentLoginEpoch(projection.Login) &&
               profile.AccountId == projection.Login.AccountId &&
               profile.HomeRegion == projection.Binding.HomeRegion &&
               (AccountEndpoint.Region == AccountRegion.Cn ? "cn" : "global") == projection.Binding.HomeRegion;
    }

    public void SetUserDataWindowActive(bool active)
    {
        _userDataWindowActive = active;
        if (!active) ObserveUserDataActivity(false);
    }
}
