/*
 * Recovers or switches a capture card, validates the new capture session, and wires the account
 * region and user-data sync into UI state. Recovery and explicit switching both hold
 * _captureTransitionGate while they run. They re-check the selection-intent generation after every
 * await, so a newer user choice wins. They then reconnect or select the device and publish only a
 * session whose generation and device identity still match. On the account side, token and profile
 * changes queue a user-data binding on the UI dispatcher and bump an epoch when it changes. Later
 * coordinator states and intents are accepted only if they match that epoch, login and region.
 */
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
    /// <summary>
    /// Returns true only when all of these hold: the soft reconnect succeeded, capture is running,
    /// the session snapshot targets the stable device, and publication was accepted. When
    /// ownerAlreadyClaimed is true, the caller already holds _recoveryReassignInProgress, so this
    /// method neither takes nor clears it.
    /// </summary>
    private async Task<bool> RecoverValidatedCardAsync(
        CaptureDevice candidate,
        string context,
        long physicalRecoveryEpoch,
        bool allowAudioRebootProcessRestart = false,
        bool ownerAlreadyClaimed = false)
    {
        if (candidate == null || !candidate.IsCaptureCard || Volatile.Read(ref _disposeStarted) != 0)
            return false;

        // The generation is read before any await so the later CanAutomaticRecoveryPublish checks
        // can detect an explicit selection that began during the waits.
        long observedSelectionIntent = _captureSelectionIntentGate.CurrentGeneration;
        if (_captureSelectionIntentGate.IsExplicitSelectionInProgress)
        {
            PnpTrace.Event("VM", "recovery.validated-skip",
                $"context='{context}' reason=explicit-selection-active");
            return false;
        }

        bool acquiredRecoverySlot = false;
        bool acquiredTransition = false;
        try
        {
            // The stable instance returned here, not candidate, is used for every later step,
            // including reconnect, selection and session matching.
            var stable = await WaitForStableDirectShowCaptureCardAsync(
                candidate,
                "validated-recovery:" + context);
            if (stable == null)
            {
                PnpTrace.Event("VM", "recovery.validated-deferred",
                    $"context='{context}' reason=identity-not-stable");
                return false;
            }
            // Checked again after the stability wait, because the user may have chosen a device
            // while it ran.
            if (!_captureSelectionIntentGate.CanAutomaticRecoveryPublish(observedSelectionIntent))
            {
                PnpTrace.Event("VM", "recovery.validated-skip",
                    $"context='{context}' reason=user-intent-superseded");
                return false;
            }

            if (!ownerAlreadyClaimed)
            {
                // CompareExchange gives the slot to a single caller; a concurrent recovery returns
                // false instead of queueing. acquiredRecoverySlot makes sure finally clears only a
                // slot this call set.
                if (Interlocked.CompareExchange(ref _recoveryReassignInProgress, 1, 0) != 0)
                {
                    PnpTrace.Event("VM", "recovery.validated-skip",
                        $"context='{context}' reason=owner-active");
                    return false;
                }
                acquiredRecoverySlot = true;
            }

            // The gate serializes recovery with explicit switching. acquiredTransition is set only
            // after the await, so a failed wait never releases a gate that was not taken.
            await _captureTransitionGate.WaitAsync();
            acquiredTransition = true;
            // This is a third intent check, because an explicit selection queued on the gate may
            // have run before this call got it.
            if (!_captureSelectionIntentGate.CanAutomaticRecoveryPublish(observedSelectionIntent))
            {
                PnpTrace.Event("VM", "recovery.validated-skip",
                    $"context='{context}' reason=user-intent-won-transition");
                return false;
            }
            // Cancels any pending disconnect debounce so it cannot act on the device that is now
            // being recovered.
            _disconnectDebounceCts?.Cancel();

            AdvanceManagedAudioRecoveryForPhysicalReattach(stable, context, physicalRecoveryEpoch);
            SetRecoverySelectedVideoDevice(stable, context);
            PnpTrace.Event("VM", "recovery.validated-start", $"context='{context}' name='{stable.Name}'");

            // A true result from the reconnect still counts as failure if disposal started
            // meanwhile or capture is no longer running.
            if (!await TrySoftReconnectCoreAsync(
                    stable,
                    rerouteExclusiveRecoveryByPc: true,
                    allowAudioRebootProcessRestart: allowAudioRebootProcessRestart,
                    skipInitialAudioSettle: true)
                || Volatile.Read(ref _disposeStarted) != 0
                || !_captureService.IsCapturing)
            {
                PnpTrace.Event("VM", "recovery.validated-failed",
                    $"context='{context}' reason=inner-postcondition-failed");
                return false;
            }

            // One snapshot is both checked against stable and handed to publication, so the
            // published session is exactly the one that was verified.
            var capturedSession = CaptureActiveSessionSnapshot();
            if (!SessionTargetsDevice(capturedSession, stable) ||
                !await PublishValidatedCaptureSessionAsync(
                    capturedSession,
                    context,
                    CaptureSelectionPublicationIntent.Automatic(observedSelectionIntent)))
            {
                PnpTrace.Event("VM", "recovery.validated-failed",
                    $"context='{context}' reason=stale-publish-session");
                return false;
            }

            PnpTrace.Event("VM", "recovery.validated-success",
                $"context='{context}' name='{stable.Name}' frames=true audio=true");
            return true;
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation and disposal are traced as cancelled, not as failures.
            Logger.Log("VM", $"Validated recovery cancelled context='{context}': {ex.Message}");
            PnpTrace.Event("VM", "recovery.validated-cancelled", $"context='{context}' reason=operation-cancelled");
            return false;
        }
        catch (ObjectDisposedException ex)
        {
            Logger.Log("VM", $"Validated recovery disposed context='{context}': {ex.Message}");
            PnpTrace.Event("VM", "recovery.validated-cancelled", $"context='{context}' reason=object-disposed");
            return false;
        }
        catch (Exception ex)
        {
            // Once disposal has begun, unexpected exceptions are still converted to false but are
            // no longer logged as errors.
            if (Volatile.Read(ref _disposeStarted) == 0)
            {
                Logger.Error("VM", ex, $"validated recovery failed context='{context}'");
                PnpTrace.Event("VM", "recovery.validated-failed", $"context='{context}' ex={ex.GetType().Name}");
            }
            return false;
        }
        finally
        {
            // The transition gate is released before the recovery slot is cleared.
            if (acquiredTransition)
            {
                _captureTransitionGate.Release();
            }

            if (acquiredRecoverySlot)
            {
                Volatile.Write(ref _recoveryReassignInProgress, 0);
            }
        }
    }

    /// <summary>
    /// Handles an explicit user switch to a capture card. The studio raw camera is reserved first
    /// and released in the outer finally, after the transition gate. Returns true whenever a cold
    /// handoff was planned, even a failed one; otherwise the result comes from selecting the device
    /// and validating it.
    /// </summary>
    private async Task<bool> SwitchToValidatedNewPhysicalDeviceAsync(
        CaptureDevice device,
        string context,
        long selectionIntent)
    {
        if (!device.IsCaptureCard || Volatile.Read(ref _disposeStarted) != 0)
            return false;

        IDisposable studioCameraOwner;
        if (!TryReserveStudioRawCamera(device, out studioCameraOwner))
            return false;

        try
        {
        await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
        try
        {
            // The switch proceeds only while an explicit selection is in progress and
            // selectionIntent is still the current one; any newer selection supersedes it.
            if (!_captureSelectionIntentGate.IsExplicitSelectionInProgress ||
                !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent))
            {
                PnpTrace.Event("VM", "physical-switch.superseded",
                    $"context='{context}' intent={selectionIntent}");
                return false;
            }

            // The source VID/PID is resolved before the disconnect surface is shown and is passed
            // to the handoff planner.
            var sourceVidPid = ResolvePhysicalSwitchSourceVidPid(device);

            await PublishDisconnectSurfaceAsync(device.Name, context).ConfigureAwait(true);
            var coldHandoffResult = await TryPlanMs2130ToMs2130sColdHandoffAsync(
                device,
                sourceVidPid,
                selectionIntent,
                context);
            // Any result other than NotPlanned ends the switch here and skips the normal selection
            // path. Failed also shows a refresh-suggestion toast; an error while showing the toast
            // is logged and not rethrown.
            if (coldHandoffResult != PhysicalDeviceColdHandoffResult.NotPlanned)
            {
                if (coldHandoffResult == PhysicalDeviceColdHandoffResult.Failed)
                {
                    try
                    {
                        ShowToast(L10n.L("toast/no_frame_suggest_refresh"));
                    }
                    catch (Exception toastEx)
                    {
                        Logger.Error("PlannedLaunch", toastEx,
                            "show MS2130-to-MS2130S cold handoff failure toast");
                    }
                }
                return true;
            }

            var previousSelectedVideo = SelectedVideoDevice;
            // Audio is cleared only when moving to a different device. _isUpdatingAudioUI wraps
            // the assignment, and the finally resets it even if the setter throws.
            if (previousSelectedVideo != null && !IsSameCaptureDevice(previousSelectedVideo, device))
            {
                _isUpdatingAudioUI = true;
                try
                {
                    SelectedAudioDevice = null;
                }
                finally
                {
                    _isUpdatingAudioUI = false;
                }
            }

            SetRecoverySelectedVideoDevice(device, context);
            PnpTrace.Event("VM", "physical-switch.initialize",
                $"context='{context}' name='{device.Name}' " +
                $"identity='{GetManagedAudioRecoveryDeviceIdentity(device)}'");

            // previousGeneration lets validation demand a session strictly newer than this one.
            // The two _plannedOuter fields are armed only while OnDeviceSelectedCoreAsync runs, so
            // a result left during selection can be consumed by
            // ValidateAndPublishActiveCaptureDeviceAsync.
            long previousGeneration = _captureService.CaptureSessionGeneration;
            _plannedOuterValidationResult = null;
            _plannedOuterPreviousGeneration = previousGeneration;
            var publicationOwner = new CaptureStartPublicationOwner(
                _captureSelectionIntentGate,
                CaptureSelectionPublicationIntent.Explicit(selectionIntent));
            try
            {
                await OnDeviceSelectedCoreAsync(device, publicationOwner);
            }
            finally
            {
                _plannedOuterPreviousGeneration = null;
            }
            // Selection can take a while, so the intent is checked again before validation starts.
            if (!_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent))
                return false;

            return await ValidateAndPublishActiveCaptureDeviceAsync(
                device,
                context,
                previousGeneration,
                selectionIntent);
        }
        finally
        {
            _captureTransitionGate.Release();
        }
        }
        finally
        {
            studioCameraOwner?.Dispose();
        }
    }

    /// <summary>
    /// A result already recorded during selection for this device and generation is returned as-is.
    /// Otherwise the full frame and audio validation runs. With the default previousGeneration of
    /// 0, any session with generation 1 or higher is new enough.
    /// </summary>
    private async Task<bool> ValidateAndPublishActiveCaptureDeviceAsync(
        CaptureDevice device,
        string context,
        long previousGeneration = 0,
        long? selectionIntent = null)
    {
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
        // An explicit selectionIntent publishes as an explicit intent. Without one, publication is
        // automatic and tagged with the gate's generation at this moment.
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
        // Example: with previousGeneration 7, a session still at generation 7 is rejected because
        // no new session started. Generation 8 targeting the same device passes.
        if (session.Generation <= previousGeneration || !SessionTargetsDevice(session, device))
        {
            PnpTrace.Event("VM", "capture-selection.failed",
                $"context='{context}' reason=session-not-new-or-identity-mismatch " +
                $"previous={previousGeneration} current={session.Generation}");
            return false;
        }

        // The audio baseline is captured before either wait starts, so readiness is judged against
        // the state at this point. Both 2-second waits run concurrently, so the total wait is
        // about 2 seconds, not 4.
        var audioBaseline = CaptureAudioReadinessBaseline();
        var framesTask = DidVideoFramesFlowAsync(TimeSpan.FromSeconds(2));
        var audioTask = DidAudioPipelineBecomeReadyAsync(
            audioBaseline,
            context,
            TimeSpan.FromSeconds(2));
        await Task.WhenAll(framesTask, audioTask);

        // Both tasks have finished, so reading Result does not block. Intent and session targeting
        // are checked again because either may have changed during the 2-second wait.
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
        // The trace event name is chosen by whether publication succeeded.
        PnpTrace.Event("VM", published ? "capture-selection.validated" : "capture-selection.failed",
            $"context='{context}' generation={session.Generation}");
        return published;
    }

    /// <summary>Raised when a new video frame is ready for display.</summary>
    public event EventHandler<CaptureFrameReadyEventArgs>? FrameReady;

    /// <summary>
    /// Runs inline when already on the UI thread or when there is no dispatcher, because a null
    /// dispatcher makes the != false test true. Otherwise the work is queued, and the returned task
    /// completes or faults with it. RunContinuationsAsynchronously keeps awaiters from running
    /// inside the dispatcher callback.
    /// </summary>
    private Task ApplyResolvedAccountAuthority(AccountEndpoint endpoint)
    {
        if (_dispatcherQueue?.HasThreadAccess != false)
        {
            ApplyResolvedAccountAuthorityOnUi(endpoint);
            return Task.CompletedTask;
        }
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
            // A rejected enqueue faults the task instead of leaving it pending forever.
            completion.TrySetException(new InvalidOperationException("Account authority UI dispatch failed."));
        }
        return completion.Task;
    }

    /// <summary>
    /// Returns true at once for the current region. Returns false if a token exists or a sign-in
    /// phase is active, if the resolver throws, if stale state cannot be removed, or if TrialFlow
    /// refuses to reconfigure. In those cases the endpoint is not changed.
    /// </summary>
    public bool SwitchAccountRegion(AccountRegion region)
    {
        if (region == AccountEndpoint.Region) return true;
        var stored = _accountTokenStore.Load();
        // A non-empty access token or any of the SigningIn, SignedIn, LogoutPending or Refreshing
        // phases counts as an active transaction.
        bool transactionActive = !string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken) ||
            TrialFlow.CurrentPhase is TrialFlow.Phase.SigningIn or TrialFlow.Phase.SignedIn or
            TrialFlow.Phase.LogoutPending or TrialFlow.Phase.Refreshing;
        if (transactionActive) return false;
        AccountEndpoint endpoint;
        try
        {
            endpoint = _accountEndpointResolver.Resolve(region);
        }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Account region switch rejected: {ex.GetType().Name}");
            return false;
        }

        // The policy is told whether a stored credential exists and whether a logout marker is
        // pending for that credential or for no account. It is given two cleanup delegates. The
        // second delegate succeeds only if no unscoped logout marker remains afterwards. Both
        // delegates turn exceptions into false.
        var stale = AccountRegionSwitchStalePolicy.Resolve(
            stored != null,
            _accountTokenStore.IsLogoutPending(stored) || _accountTokenStore.IsLogoutPending(null),
            () => { try { _accountTokenStore.Clear(); return true; } catch (Exception) { return false; } },
            () => { try { _accountTokenStore.ClearLogoutTombstone(stored); _accountTokenStore.ClearLogoutTombstone(null); return !_accountTokenStore.IsLogoutPending(null); } catch (Exception) { return false; } });
        if (stale == AccountRegionSwitchStaleResult.Blocked)
        {
            Logger.Log("Account", "Account region switch refused: stale credential/marker not deleted");
            return false;
        }
        // After a purge, revoking the old refresh token is attempted against the stored region's
        // endpoint as a fire-and-forget task. If endpoint validation or the revoke throws, the
        // exception is ignored and the switch continues.
        if (stale == AccountRegionSwitchStaleResult.Purged && stored != null)
        {
            Logger.Log("Account", "Account region switch purged stale signed-out state");
            try
            {
                var staleEndpoint = _accountEndpointResolver.Resolve(stored.Region);
                AccountEndpointConfiguration.ValidateStoredEndpoint(stored, staleEndpoint);
                var staleClient = new OAuthClient("http://127.0.0.1/callback", "https://store.example", "YOUR_CLIENT_ID", endpoint: staleEndpoint);
                _ = Task.Run(async () =>
                {
                    try { await staleClient.RevokeAsync(stored.RefreshToken, CancellationToken.None).ConfigureAwait(false); }
                    catch (Exception) { }
                });
            }
            catch (Exception) { }
        }
        if (!TrialFlow.Reconfigure(endpoint)) return false;
        InvalidateMembershipRequests();
        AccountEndpoint = endpoint;
        _entitlementSync.Reconfigure(endpoint);
        _accountProfileClient.Reconfigure(endpoint.ApiBaseUri.GetLeftPart(UriPartial.Authority));
        _publishedMembershipPolicy = null;
        Interlocked.Increment(ref _policyRequestGeneration);
        RefreshMembershipPolicyAsync();
        AccountProfile.Clear();
        OnPropertyChanged(nameof(AccountEndpoint));
        return true;
    }

    /// <summary>
    /// The entitlement store gets the authenticated account id, or null when no authenticated
    /// session can be captured. The token and the profile request generation are captured here, so
    /// a later token change invalidates this UI callback before it refreshes or clears the profile.
    /// </summary>
    private void OnAccessTokenChanged(object? sender, EventArgs e)
    {
        QueueUserDataBinding();
        InvalidateMembershipRequests();
        _entitlementStore.SetCurrentSessionAccountId(
            _accessTokenProvider.TryCaptureAuthenticatedSession(out var authenticatedSession)
                ? authenticatedSession.AccountId
                : null);
        var token = _accessTokenProvider.AccessToken;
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

    /// <summary>
    /// Runs the action inline on the UI thread, otherwise queues it. With no dispatcher the action
    /// is dropped, and a failed enqueue is ignored.
    /// </summary>
    private void DispatchUserDataUi(Action action)
    {
        if (_dispatcherQueue?.HasThreadAccess == true) action();
        else _dispatcherQueue?.TryEnqueue(() => action());
    }

    private void OnUserDataProfileChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AccountProfile.Profile)) QueueUserDataBinding();
    }

    /// <summary>
    /// Returns the stored binding only while IsCurrentUserDataSession still accepts the session's
    /// own epoch and binding; otherwise it returns null.
    /// </summary>
    private UserDataBinding? CurrentUserDataBinding()
    {
        var projection = Volatile.Read(ref _userDataSession);
        return projection != null &&
               IsCurrentUserDataSession(new UserDataReplicaContext(projection.Binding, projection.Epoch))
            ? projection.Binding
            : null;
    }

    /// <summary>
    /// Every link must agree: not disposed, matching epoch and binding, a current login epoch,
    /// profile account equal to the login account, and profile region equal to the binding region.
    /// The endpoint region must also match: Cn maps to "cn" and everything else to "global". For
    /// example, a Cn endpoint with a "global" binding returns false.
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

    /// <summary>
    /// A binding is formed only for a canonical, non-empty, lower-case D-format account GUID. An
    /// upper-case id parses, but ToString("D") yields lower case, so the comparison fails and no
    /// binding is made. The profile region must also be "cn" or "global" and match the endpoint
    /// region.
    /// </summary>
    private void QueueUserDataBinding()
    {
        if (!UserDataSyncFeature.ProductionEnabled || _userDataDisposed) return;
        DispatchUserDataUi(() =>
        {
            if (_userDataDisposed) return;
            UserDataBinding? binding = null;
            AccountLoginEpoch? login = null;
            var profile = AccountProfile.Profile;
            if (_accessTokenProvider.TryCaptureLoginEpoch(out var epoch) &&
                profile?.AccountId == epoch.AccountId &&
                Guid.TryParseExact(profile.AccountId, "D", out var accountId) &&
                accountId != Guid.Empty &&
                accountId.ToString("D") == profile.AccountId &&
                profile.HomeRegion is "cn" or "global" &&
                (AccountEndpoint.Region == AccountRegion.Cn ? "cn" : "global") == profile.HomeRegion)
            {
                binding = new UserDataBinding(accountId, profile.HomeRegion);
                login = epoch;
            }
            var current = Volatile.Read(ref _userDataSession);
            // The epoch is bumped only when the binding or login changes, and a null binding
            // stores no session. BindAsync is still called on every pass with the current epoch,
            // and it is not awaited.
            if (current?.Binding != binding || current?.Login != login)
            {
                _userDataEpoch++;
                Volatile.Write(
                    ref _userDataSession,
                    binding == null
                        ? null
                        : new UserDataSessionProjection(binding, login!, _userDataEpoch));
            }
            _userDataCoordinator.BindAsync(binding, _userDataEpoch);
        });
    }

    /// <summary>
    /// A state is ignored unless it is the coordinator's current instance. A state with a context
    /// must also match the current session; a state with a null context passes.
    /// </summary>
    private void OnUserDataStateChanged(UserDataUiState state)
    {
        if (_userDataDisposed || !ReferenceEquals(_userDataCoordinator.State, state) ||
            (state.Context != null && !IsCurrentUserDataSession(state.Context)))
            return;
        _userDataState = state;
        ApplyUserDataLanguage();
        OnPropertyChanged(nameof(EffectiveUserDataAppearance));
        OnPropertyChanged(nameof(ReduceMotionPreference));
        OnPropertyChanged(nameof(EffectiveReduceMotion));
        OnPropertyChanged(nameof(UserDataTimeFormat));
        OnPropertyChanged(nameof(UserDataHudDensity));
        OnPropertyChanged(nameof(UserDataState));
    }

    public void RefreshUserData() => _userDataCoordinator.RequestSync();

    /// <summary>
    /// Deactivation reports ineligible activity immediately, while activation only sets the flag
    /// and waits for the next observation.
    /// </summary>
    public void SetUserDataWindowActive(bool active)
    {
        _userDataWindowActive = active;
        if (!active) ObserveUserDataActivity(false);
    }

    /// <summary>
    /// When eligible is supplied it overrides the derived value, but frame health is still observed
    /// on every call. Monotonic seconds come from Stopwatch ticks; for example, timestamp
    /// 30,000,000 at frequency 10,000,000 gives 3.0 seconds.
    /// </summary>
    private void ObserveUserDataActivity(bool? eligible = null)
    {
        if (!UserDataSyncFeature.ProductionEnabled || _userDataDisposed || _userDataActivityFinishing) return;
        var generation = _captureService.CaptureSessionGeneration;
        var frame = _captureService.DeliveredFrameSequence;
        var monotonicSeconds = (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;
        var healthy = _userDataFrameHealth.Observe(generation, frame, monotonicSeconds);
        _userDataCoordinator.ObservePreviewActivity(
            eligible ?? (_userDataWindowActive && _captureService.IsCapturing &&
                         !IsCaptureSourceDisconnected && !IsSignalSleeping && healthy) &&
            !_userDataActivityFinishing,
            DateTimeOffset.UtcNow,
            monotonicSeconds);
    }

    public UserDataActivityFinishIntent CaptureUserDataActivityFinish()
        => _userDataCoordinator.CapturePreviewActivityFinish();

    /// <summary>
    /// Runs only if intent still equals the coordinator's current finish intent.
    /// _userDataActivityFinishing blocks new activity observations while this is pending.
    /// </summary>
    public async Task FinishUserDataActivityAsync(UserDataActivityFinishIntent intent)
    {
        if (!UserDataSyncFeature.ProductionEnabled || _userDataDisposed ||
            _userDataCoordinator.CapturePreviewActivityFinish() != intent) return;
        _userDataActivityFinishing = true;
        bool saved = false;
        try
        {
            var monotonicSeconds = (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;
            var finish = _userDataCoordinator.FinishPreviewActivityAsync(
                intent, DateTimeOffset.UtcNow, monotonicSeconds);
            // saved is true only if the finish completes within 2 seconds and returns true. A
            // timeout or an exception leaves it false, and the outcome is logged below.
            saved = await Task.WhenAny(finish, Task.Delay(TimeSpan.FromSeconds(2))) == finish && await finish;
        }
        catch (Exception) { }
        finally { _userDataActivityFinishing = false; }
        if (!saved) Logger.Log("UserData", "Activity close did not finish local persistence");
    }

    /// <summary>
    /// Nothing runs after disposal. Sync and cancellation exceptions are swallowed, while any other
    /// exception still reaches the caller's task.
    /// </summary>
    private async Task RunUserDataIntent(Func<Task> intent)
    {
        try { if (!_userDataDisposed) await intent(); }
        catch (UserDataSyncException) { }
        catch (OperationCanceledException) { }
    }

    public Task SetUserDataFavoriteAsync(UserDataReplicaContext context, string id, bool selected)
        => RunUserDataIntent(() => _userDataCoordinator.SetFavoriteAsync(context, id, selected));

    public Task ToggleUserDataFavoriteAsync(UserDataReplicaContext context, string id)
        => RunUserDataIntent(() => _userDataCoordinator.ToggleFavoriteAsync(context, id));

    /// <summary>
    /// Theme changes are routed through the appearance chooser as an account-scoped intent.
    /// </summary>
    public Task SetUserDataThemeAsync(UserDataReplicaContext context, string theme)
        => ChooseUserDataAppearanceAsync(new UserDataAppearanceIntent.Account(context, theme));

    /// <summary>
    /// Everything is ignored while settings are loading. An account intent needs account-scoped
    /// state, a completed initial pull and a matching context, and it is stored as the JSON
    /// "language" preference. A device intent applies only outside account scope and only when
    /// Intent accepts the value. It then persists AppLanguage, sets the resource override (a
    /// failure there is non-fatal), refreshes localization, saves and shows a toast.
    /// </summary>
    public Task ChooseUserDataLanguageAsync(UserDataLanguageIntent intent)
    {
        if (_isLoading || _userDataDisposed) return Task.CompletedTask;
        if (intent is UserDataLanguageIntent.Account account)
        {
            if (!_userDataState.AccountScoped || !_userDataState.InitialPullComplete ||
                _userDataState.Context != account.Context) return Task.CompletedTask;
            return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                account.Context, "language", JsonSerializer.SerializeToElement(account.Value)));
        }
        if (intent is UserDataLanguageIntent.Device device)
        {
            if (_userDataState.AccountScoped ||
                UserDataLanguagePreference.Intent(_userDataState, device.Value) == null) return Task.CompletedTask;
            AppSettings.Instance.Set("AppLanguage", device.Value);
            try
            {
                Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride =
                    LanguageResolver.StartupResourceOverride(device.Value, CultureInfo.CurrentUICulture.Name);
            }
            catch (Exception ex) { Logger.Log("VM", "PrimaryLanguageOverride failed (non-fatal): " + ex.Message); }
            ApplyUserDataLanguage();
            L10n.Refresh(LanguageResolver.Rendered(device.Value, CultureInfo.CurrentUICulture.Name));
            SaveSettings();
            ShowToast(L10n.L("settings/language_switched"));
        }
        return Task.CompletedTask;
    }

    private void ApplyUserDataLanguage()
    {
        // The displayed language comes from user-data state, falling back to the stored device
        // setting, which defaults to "zh-Hans". That language drives the picker index, and any
        // account override is applied to localization.
        var language = UserDataLanguagePreference.Displayed(_userDataState, AppSettings.Instance.Get("AppLanguage", "zh-Hans"));
        SelectedLanguageIndex = UserDataLanguagePreference.PickerIndex(language);
        L10n.ApplyAccountLanguage(UserDataLanguagePreference.AccountOverride(_userDataState));
    }

    /// <summary>
    /// This and ResolveUserDataConflictsAsync are thin wrappers, so coordinator sync and
    /// cancellation failures are swallowed by RunUserDataIntent.
    /// </summary>
    public Task DecideUserDataFavoritesAsync(UserDataReplicaContext context, IReadOnlyCollection<string> ids, bool importFavorites)
        => RunUserDataIntent(() => _userDataCoordinator.DecideLegacyFavoritesAsync(context, ids, importFavorites));

    public Task ResolveUserDataConflictsAsync(UserDataReplicaContext context, IReadOnlyList<UserDataConflict> conflicts, bool keepLocal)
        => RunUserDataIntent(() => _userDataCoordinator.ResolveAsync(context, conflicts, keepLocal));
}
