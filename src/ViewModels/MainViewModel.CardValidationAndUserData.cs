/*
 * Brings a capture card back after it reconnects, or switches to a newly chosen physical card, and
 * publishes the capture session only once frames and audio are confirmed to flow. It also binds
 * account-scoped user data (favorites, theme, language, preview activity) to the current login.
 * Recovery and switching both hold _captureTransitionGate and check generations from
 * _captureSelectionIntentGate before and after each await, so an explicit user selection made
 * meanwhile beats automatic recovery. Region and authority changes reconfigure the
 * endpoint-dependent account services in one fixed order. Token and profile changes rebuild the
 * user-data session projection, whose epoch every later user-data callback must match; UI work
 * goes through the dispatcher queue.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.Globalization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Concentus.Enums;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Returns true only if the soft reconnect succeeded, capture is still running, and the new
        /// session was published for the stable device. When ownerAlreadyClaimed is true, the
        /// caller already holds _recoveryReassignInProgress, so this method neither claims nor
        /// clears it.
        /// </summary>
        private async Task<bool> RecoverValidatedCardAsync(
            CaptureDevice candidate,
            string context,
            long physicalRecoveryEpoch,
            bool allowAudioRebootProcessRestart = false,
            bool ownerAlreadyClaimed = false)
        {
            // Non-card devices and a view model whose disposal has begun are rejected before any
            // gate or flag is touched.
            if (candidate == null ||
                !candidate.IsCaptureCard ||
                Volatile.Read(ref _disposeStarted) != 0)
            {
                return false;
            }
            // Taken before the first await. Each later CanAutomaticRecoveryPublish check compares
            // against this snapshot, so any user selection made during the waits makes recovery
            // back off.
            var observedSelectionIntent =
                _captureSelectionIntentGate.CurrentGeneration;
            if (_captureSelectionIntentGate.IsExplicitSelectionInProgress)
            {
                PnpTrace.Event(
                    "VM",
                    "recovery.validated-skip",
                    $"context='{context}' reason=explicit-selection-active");
                return false;
            }
            // These two flags let the finally block release only what this call actually acquired;
            // an early return before the claim or the gate leaves both false.
            var acquiredRecoverySlot = false;
            var acquiredTransition = false;
            try
            {
                // A null result means the device identity did not settle. Recovery returns false
                // here and does not retry on its own.
                var stable = await WaitForStableDirectShowCaptureCardAsync(
                    candidate,
                    "validated-recovery:" + context,
                    true);
                if (stable == null)
                {
                    PnpTrace.Event(
                        "VM",
                        "recovery.validated-deferred",
                        $"context='{context}' reason=identity-not-stable");
                    return false;
                }

                if (!_captureSelectionIntentGate
                        .CanAutomaticRecoveryPublish(observedSelectionIntent))
                {
                    PnpTrace.Event(
                        "VM",
                        "recovery.validated-skip",
                        $"context='{context}' reason=user-intent-superseded");
                    return false;
                }

                if (!ownerAlreadyClaimed)
                {
                    // Atomically claims the single recovery-owner slot (0 to 1). If another
                    // recovery already holds it, this call gives up instead of waiting.
                    if (Interlocked.CompareExchange(
                            ref _recoveryReassignInProgress,
                            1,
                            0) != 0)
                    {
                        PnpTrace.Event(
                            "VM",
                            "recovery.validated-skip",
                            $"context='{context}' reason=owner-active");
                        return false;
                    }
                    acquiredRecoverySlot = true;
                }

                // The intent is checked again right after this wait, because a user selection can
                // be accepted while recovery is queued behind the gate.
                await _captureTransitionGate.WaitAsync();
                acquiredTransition = true;
                if (!_captureSelectionIntentGate
                        .CanAutomaticRecoveryPublish(observedSelectionIntent))
                {
                    PnpTrace.Event(
                        "VM",
                        "recovery.validated-skip",
                        $"context='{context}' reason=user-intent-won-transition");
                    return false;
                }

                _disconnectDebounceCts?.Cancel();
                // Advance the physical-reattach generation after the debounce is
                // cancelled and the stability window has completed, immediately
                // before the stream-replacing reconnect.
                AdvanceManagedAudioRecoveryForPhysicalReattach(
                    stable, context, physicalRecoveryEpoch);
                // The stable instance returned by the wait is published, not the original
                // candidate.
                SetRecoverySelectedVideoDevice(stable, context);
                PnpTrace.Event(
                    "VM",
                    "recovery.validated-start",
                    $"context='{context}' name='{stable.Name}'");
                // This method already holds _captureTransitionGate, and the core reconnect does
                // not take it. A successful reconnect still fails recovery if disposal
                // began or capture stopped meanwhile.
                if (!await TrySoftReconnectCoreAsync(
                        stable,
                        true,
                        allowAudioRebootProcessRestart) ||
                    Volatile.Read(ref _disposeStarted) != 0 ||
                    !_captureService.IsCapturing)
                {
                    PnpTrace.Event(
                        "VM",
                        "recovery.validated-failed",
                        $"context='{context}' reason=inner-postcondition-failed");
                    return false;
                }
                // The snapshot is taken after the reconnect. A session aimed at another device is
                // handled like a failed publish: both set sessionStale and return false.
                var publishSession = CaptureActiveSessionSnapshot();
                var sessionStale = !SessionTargetsDevice(publishSession, stable);
                if (!sessionStale)
                {
                    sessionStale = !await PublishValidatedCaptureSessionAsync(
                        publishSession, context,
                        CaptureSelectionPublicationIntent.Automatic(
                            observedSelectionIntent));
                }
                if (sessionStale)
                {
                    PnpTrace.Event("VM", "recovery.validated-failed",
                        $"context='{context}' reason=stale-publish-session");
                    return false;
                }
                PnpTrace.Event(
                    "VM",
                    "recovery.validated-success",
                    $"context='{context}' name='{stable.Name}' " +
                    "frames=true audio=true");
                return true;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation and disposal are logged as ordinary messages, not errors, and still
                // yield false.
                Logger.Log(
                    "VM",
                    "Validated recovery cancelled context='" + context + "': " +
                    ex.Message);
                PnpTrace.Event(
                    "VM",
                    "recovery.validated-cancelled",
                    $"context='{context}' reason=operation-cancelled");
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Log(
                    "VM",
                    "Validated recovery disposed context='" + context + "': " +
                    ex.Message);
                PnpTrace.Event(
                    "VM",
                    "recovery.validated-cancelled",
                    $"context='{context}' reason=object-disposed");
                return false;
            }
            catch (Exception ex)
            {
                // While disposal is under way, unexpected errors are not logged; the method just
                // returns false.
                if (Volatile.Read(ref _disposeStarted) == 0)
                {
                    Logger.Error(
                        "VM",
                        ex,
                        "validated recovery failed context='" + context + "'");
                    PnpTrace.Event(
                        "VM",
                        "recovery.validated-failed",
                        $"context='{context}' ex={ex.GetType().Name}");
                }
                return false;
            }
            finally
            {
                // Releases the gate before clearing the owner flag, and only if this call set each
                // of them.
                if (acquiredTransition)
                    _captureTransitionGate.Release();
                if (acquiredRecoverySlot)
                    Volatile.Write(ref _recoveryReassignInProgress, 0);
            }
        }

        /// <summary>
        /// Switches to a card the user picked under explicit intent selectionIntent. Returns false
        /// if the studio camera can't be reserved, the intent was superseded, or validation fails.
        /// When the cold handoff applies, it returns true even if the handoff Failed; in that case
        /// only a toast is shown.
        /// </summary>
        private async Task<bool> SwitchToValidatedNewPhysicalDeviceAsync(
            CaptureDevice device,
            string context,
            long selectionIntent)
        {
            if (!device.IsCaptureCard || Volatile.Read(ref _disposeStarted) != 0)
                return false;
            // The reserved owner is disposed by the using declaration when the method exits, which
            // is after the finally block has released the transition gate.
            if (!TryReserveStudioRawCamera(
                    device, out var reservedStudioCameraOwner))
                return false;
            using var studioCameraOwner = reservedStudioCameraOwner;
            await _captureTransitionGate.WaitAsync();
            try
            {
                // Both conditions must hold: an explicit selection is still running, and it is
                // this very intent.
                if (!_captureSelectionIntentGate.IsExplicitSelectionInProgress ||
                    !_captureSelectionIntentGate.IsCurrentExplicitIntent(
                        selectionIntent))
                {
                    PnpTrace.Event(
                        "VM",
                        "physical-switch.superseded",
                        $"context='{context}' intent={selectionIntent}");
                    return false;
                }

                var sourceVidPid = ResolvePhysicalSwitchSourceVidPid(device);
                await PublishDisconnectSurfaceAsync(device.Name, context);
                // NotApplicable means the normal start path below runs. Any other result means the
                // handoff path owns the outcome and this method stops.
                var coldHandoff =
                    await TryPlanMs2130ToMs2130sColdHandoffAsync(
                        device, sourceVidPid, selectionIntent, context);
                if (coldHandoff != PhysicalDeviceColdHandoffResult.NotApplicable)
                {
                    if (coldHandoff == PhysicalDeviceColdHandoffResult.Failed)
                    {
                        try
                        {
                            // A failure to show the toast is logged, so it cannot turn the handoff
                            // result into an exception.
                            ShowToast(L10n.L("toast/no_frame_suggest_refresh"));
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(
                                "PlannedLaunch", ex,
                                "show MS2130-to-MS2130S cold handoff failure toast");
                        }
                    }
                    return true;
                }
                // The audio selection is cleared only when the card actually changes. The flag is
                // reset in finally, so it cannot stay set if the setter throws.
                var previousPublished = SelectedVideoDevice;
                if (previousPublished != null &&
                    !IsSameCaptureDevice(previousPublished, device))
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
                PnpTrace.Event(
                    "VM",
                    "physical-switch.initialize",
                    $"context='{context}' name='{device.Name}' " +
                    $"identity='{GetManagedAudioRecoveryDeviceIdentity(device)}'");
                // The generation before the start is kept, so validation later demands a strictly
                // newer session. The planned-outer fields expose it to the nested start path and
                // are reset in finally.
                var previousGeneration = _captureService.CaptureSessionGeneration;
                // Cleared before the start, so a result left over from an earlier switch is not
                // there to be consumed.
                _plannedOuterValidationResult = null;
                _plannedOuterPreviousGeneration = previousGeneration;
                // The start carries the explicit intent, so its publication is tied to this
                // selection and not to automatic recovery.
                var startPublication =
                    new CaptureStartPublicationOwner(
                        _captureSelectionIntentGate,
                        CaptureSelectionPublicationIntent.Explicit(
                            selectionIntent));
                try
                {
                    await OnDeviceSelectedCoreAsync(device, startPublication);
                }
                finally
                {
                    _plannedOuterPreviousGeneration = null;
                }
                // Checked again after the start; a newer selection made during
                // OnDeviceSelectedCoreAsync makes this switch return false without validating.
                if (!_captureSelectionIntentGate.IsCurrentExplicitIntent(
                        selectionIntent))
                {
                    return false;
                }
                return await ValidateAndPublishActiveCaptureDeviceAsync(
                    device, context, previousGeneration, selectionIntent);
            }
            finally
            {
                _captureTransitionGate.Release();
            }
        }

        /// <summary>
        /// Returns true at once if already in the region. Returns false while signed in (non-blank
        /// access token), during the browser, exchange, claim or sync trial phases, if the resolver
        /// throws, if stale state can't be removed, or if TrialFlow rejects the endpoint. The stale
        /// purge runs before TrialFlow.Reconfigure, so a rejection there still leaves it done.
        /// </summary>
        public bool SwitchAccountRegion(AccountRegion region)
        {
            if (region == AccountEndpoint.Region)
                return true;
            // Loaded once, so the stale policy, the tombstone cleanup and the background revoke
            // all work on the same snapshot.
            var stored = _accountTokenStore.Load();
            if (!string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken) ||
                TrialFlow.CurrentPhase is
                    TrialFlow.Phase.OpeningBrowser or
                    TrialFlow.Phase.Exchanging or
                    TrialFlow.Phase.Claiming or
                    TrialFlow.Phase.Syncing)
                return false;
            AccountEndpoint endpoint;
            try { endpoint = _accountEndpointResolver.Resolve(region); }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Account region switch rejected: {ex.GetType().Name}");
                return false;
            }
            // The policy gets whether a stored credential exists, whether a logout is pending for
            // it or for the null key, and two cleanup delegates. Each delegate returns false
            // instead of throwing. The tombstone delegate succeeds only if the null-keyed logout
            // is no longer pending.
            var staleResult = AccountRegionSwitchStalePolicy.Resolve(
                stored != null,
                _accountTokenStore.IsLogoutPending(stored) ||
                    _accountTokenStore.IsLogoutPending(null),
                () =>
                {
                    try
                    {
                        _accountTokenStore.Clear();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                },
                () =>
                {
                    try
                    {
                        _accountTokenStore.ClearLogoutTombstone(stored);
                        _accountTokenStore.ClearLogoutTombstone(null);
                        return !_accountTokenStore.IsLogoutPending(null);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
            if (staleResult == AccountRegionSwitchStaleResult.Blocked)
            {
                Logger.Log("Account", "Account region switch refused: stale credential/marker not deleted");
                return false;
            }
            // After a purge, the stored refresh token is revoked against the endpoint of the
            // token's own region, not the new one. Endpoint validation happens first; any failure,
            // including in the background revoke, is ignored and does not affect the switch.
            if (staleResult == AccountRegionSwitchStaleResult.Purged && stored != null)
            {
                Logger.Log("Account", "Account region switch purged stale signed-out state");
                try
                {
                    var endpointForStored = _accountEndpointResolver.Resolve(stored.Region);
                    AccountEndpointConfiguration.ValidateStoredEndpoint(
                        stored, endpointForStored);
                    var staleClient = new OAuthClient(
                        "http://127.0.0.1/callback",
                        "https://shop.example",
                        "YOUR_OAUTH_CLIENT_ID",
                        "windows",
                        null,
                        endpointForStored);
                    // The revoke runs in the background and is not awaited, so the region switch
                    // does not wait on the network.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await staleClient.RevokeAsync(
                                stored.RefreshToken, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch (Exception) { /* best-effort */ }
                    });
                }
                catch (Exception) { /* best-effort */ }
            }

            // TrialFlow must accept the endpoint before any account service is pointed at it.
            if (!TrialFlow.Reconfigure(endpoint))
                return false;
            // The same sequence as ApplyResolvedAccountAuthorityOnUi: invalidate requests, set the
            // endpoint, reconfigure entitlement and profile clients, drop the published policy,
            // bump _policyRequestGeneration, refresh the policy, clear the profile, notify.
            InvalidateMembershipRequests();
            AccountEndpoint = endpoint;
            _entitlementSync.Reconfigure(endpoint);
            _accountProfileClient.Reconfigure(
                endpoint.ApiBaseUri.GetLeftPart(UriPartial.Authority));
            _publishedMembershipPolicy = null;
            Interlocked.Increment(ref _policyRequestGeneration);
            RefreshMembershipPolicyAsync(CancellationToken.None);
            AccountProfile.Clear();
            OnPropertyChanged(nameof(AccountEndpoint));
            return true;
        }

        /// <summary>
        /// Runs the action inline when already on the UI thread, otherwise enqueues it. With no
        /// dispatcher queue, or if TryEnqueue refuses, the action is silently dropped.
        /// </summary>
        private void DispatchUserDataUi(Action action)
        {
            var dispatcher = _dispatcherQueue;
            if (dispatcher?.HasThreadAccess ?? false)
            {
                action();
                return;
            }
            dispatcher?.TryEnqueue(() => action());
        }

        /// <summary>
        /// Recomputes the user-data binding on the UI thread and hands it to the coordinator.
        /// </summary>
        private void QueueUserDataBinding()
        {
            if (!UserDataSyncFeature.ProductionEnabled || _userDataDisposed) return;
            DispatchUserDataUi(() =>
            {
                // Checked again because the queued callback can run after disposal has started.
                if (_userDataDisposed) return;
                UserDataBinding? binding = null;
                AccountLoginEpoch? login = null;
                var profile = AccountProfile.Profile;
                // A binding exists only if all of these hold: a login epoch is captured; the
                // profile account id equals the login's; the id parses as a non-empty "D" GUID and
                // round-trips exactly; the home region is cn or global and matches the endpoint
                // region. For example, an uppercase GUID parses but fails the round-trip, because
                // ToString("D") yields lowercase, so no binding is made.
                if (_accessTokenProvider.TryCaptureLoginEpoch(out var currentLogin) &&
                    profile?.AccountId == currentLogin.AccountId &&
                    Guid.TryParseExact(profile.AccountId, "D", out var accountId) &&
                    accountId != Guid.Empty && accountId.ToString("D") == profile.AccountId &&
                    (profile.HomeRegion is "cn" or "global") &&
                    (AccountEndpoint.Region == AccountRegion.Cn ? "cn" : "global")
                        == profile.HomeRegion)
                {
                    binding = new UserDataBinding(accountId, profile.HomeRegion);
                    login = currentLogin;
                }

                // The epoch rises only when the binding or the login differs from the stored
                // projection by their != operators. A null binding stores a null projection.
                var previous = Volatile.Read(ref _userDataSession);
                if (previous?.Binding != binding ||
                    previous?.Login != login)
                {
                    _userDataEpoch++;
                    Volatile.Write(
                        ref _userDataSession,
                        binding is null
                            ? null
                            : new UserDataSessionProjection(
                                binding, login!, _userDataEpoch));
                }
                // Called on every pass with the current epoch, even when nothing changed; the
                // returned task is not awaited.
                _userDataCoordinator.BindAsync(binding, _userDataEpoch);
            });
        }

        /// <summary>
        /// Applies a coordinator state only if it is still the coordinator's current state object
        /// and its context, when present, matches the live session. Stale notifications are
        /// dropped.
        /// </summary>
        private void OnUserDataStateChanged(UserDataUiState state)
        {
            if (_userDataDisposed ||
                !ReferenceEquals(_userDataCoordinator.State, state) ||
                (state.Context is { } stateContext &&
                    !IsCurrentUserDataSession(stateContext))) return;
            // The language is applied before the property notifications, so bound views see the
            // new picker index along with the rest of the state.
            _userDataState = state;
            ApplyUserDataLanguage();
            OnPropertyChanged(nameof(EffectiveUserDataAppearance));
            OnPropertyChanged(nameof(ReduceMotionPreference));
            OnPropertyChanged(nameof(EffectiveReduceMotion));
            OnPropertyChanged(nameof(UserDataTimeFormat));
            OnPropertyChanged(nameof(UserDataHudDensity));
            OnPropertyChanged(nameof(UserDataState));
        }

        public void RefreshUserData()
        {
            _userDataCoordinator.RequestSync();
        }

        /// <summary>
        /// Reports whether the preview counts as active. It is active only when the window is
        /// active, capture runs, the source is connected and awake, and frames are healthy for the
        /// current session.
        /// </summary>
        private void ObserveUserDataActivity(bool? eligible = null)
        {
            if (!UserDataSyncFeature.ProductionEnabled ||
                _userDataDisposed || _userDataActivityFinishing) return;
            var sessionGeneration = _captureService.CaptureSessionGeneration;
            var frameSequence = _captureService.DeliveredFrameSequence;
            // Monotonic seconds from Stopwatch ticks, unaffected by wall-clock changes; the UTC
            // time is passed alongside it.
            var elapsedSeconds =
                Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
            var frameHealthy = _userDataFrameHealth.Observe(
                sessionGeneration, frameSequence, elapsedSeconds);
            var preview = _userDataWindowActive && _captureService.IsCapturing &&
                !IsCaptureSourceDisconnected && !IsSignalSleeping && frameHealthy;
            // The ?? binds looser than &&, so this reads eligible ?? (preview && !finishing). An
            // explicit argument, such as false from SetUserDataWindowActive, overrides the
            // computed value.
            _userDataCoordinator.ObservePreviewActivity(
                eligible ?? preview && !_userDataActivityFinishing,
                DateTimeOffset.UtcNow,
                elapsedSeconds);
        }

        public UserDataActivityFinishIntent? CaptureUserDataActivityFinish()
        {
            return _userDataCoordinator.CapturePreviewActivityFinish();
        }

        /// <summary>
        /// Proceeds only if a fresh capture of the finish intent still equals the given one;
        /// otherwise another close has taken over and nothing happens.
        /// </summary>
        public async Task FinishUserDataActivityAsync(
            UserDataActivityFinishIntent intent)
        {
            if (!UserDataSyncFeature.ProductionEnabled ||
                _userDataDisposed ||
                _userDataCoordinator.CapturePreviewActivityFinish() != intent) return;
            // While set, ObserveUserDataActivity returns early, so no new activity is reported
            // during the finish.
            _userDataActivityFinishing = true;
            var saved = false;
            try
            {
                var elapsedSeconds =
                    Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
                var finish = _userDataCoordinator.FinishPreviewActivityAsync(
                    intent,
                    DateTimeOffset.UtcNow,
                    elapsedSeconds);
                // Waits at most 2 seconds. saved is true only if the finish task completes first
                // and returns true; on timeout the finish continues unawaited. Exceptions are
                // swallowed and count as not saved.
                saved = ReferenceEquals(
                    await Task.WhenAny(finish, Task.Delay(
                        TimeSpan.FromSeconds(2))),
                    finish) && await finish;
            }
            catch (Exception)
            {
            }
            finally
            {
                _userDataActivityFinishing = false;
            }
            if (!saved)
                Logger.Log(
                    "UserData",
                    "Activity close did not finish local persistence");
        }

        /// <summary>
        /// Skips the intent after disposal. Sync and cancellation exceptions are swallowed; any
        /// other exception faults the returned task.
        /// </summary>
        private async Task RunUserDataIntent(Func<Task> intent)
        {
            try
            {
                if (!_userDataDisposed)
                    await intent();
            }
            catch (UserDataSyncException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        public Task SetUserDataFavoriteAsync(
            UserDataReplicaContext context,
            string id,
            bool selected)
        {
            return RunUserDataIntent(
                () => _userDataCoordinator.SetFavoriteAsync(
                    context, id, selected));
        }

        public Task ToggleUserDataFavoriteAsync(
            UserDataReplicaContext context,
            string id)
        {
            return RunUserDataIntent(
                () => _userDataCoordinator.ToggleFavoriteAsync(
                    context, id));
        }

        /// <summary>
        /// Theme changes are routed through the account appearance intent rather than calling the
        /// coordinator directly.
        /// </summary>
        public Task SetUserDataThemeAsync(
            UserDataReplicaContext context,
            string theme)
        {
            return ChooseUserDataAppearanceAsync(
                new UserDataAppearanceIntent.Account(context, theme));
        }

        /// <summary>
        /// Ignored while loading or after disposal. Everything after that runs synchronously and
        /// returns a completed task, except the account-preference write.
        /// </summary>
        public Task ChooseUserDataLanguageAsync(
            UserDataLanguageIntent intent)
        {
            if (_isLoading || _userDataDisposed) return Task.CompletedTask;
            if (intent is UserDataLanguageIntent.Account accountIntent)
            {
                // An account language is written only once the account-scoped initial pull is done
                // and the intent's context is the current one.
                if (!_userDataState.AccountScoped ||
                    !_userDataState.InitialPullComplete ||
                    _userDataState.Context != accountIntent.Context) return Task.CompletedTask;
                return RunUserDataIntent(
                    () => _userDataCoordinator.SetPreferenceAsync(
                        accountIntent.Context, "language",
                        JsonSerializer.SerializeToElement(accountIntent.Value)));
            }
            // A device language applies only when user data is not account-scoped and the
            // preference helper accepts the value.
            if (intent is not UserDataLanguageIntent.Device deviceIntent ||
                _userDataState.AccountScoped ||
                UserDataLanguagePreference.Intent(
                    _userDataState, deviceIntent.Value) is null)
                return Task.CompletedTask;
            AppSettings.Instance.Set("AppLanguage", deviceIntent.Value);
            try
            {
                // A failure to set the override is logged and does not stop the remaining language
                // steps.
                ApplicationLanguages.PrimaryLanguageOverride =
                    LanguageResolver.StartupResourceOverride(
                        deviceIntent.Value,
                        CultureInfo.CurrentUICulture.Name);
            }
            catch (Exception ex)
            {
                Logger.Log("VM", $"PrimaryLanguageOverride failed (non-fatal): {ex.Message}");
            }
            ApplyUserDataLanguage();
            L10n.Refresh(LanguageResolver.Rendered(
                deviceIntent.Value,
                CultureInfo.CurrentUICulture.Name));
            SaveSettings();
            ShowToast(L10n.L("settings/language_switched"));
            return Task.CompletedTask;
        }

        private void ApplyUserDataLanguage()
        {
            // Defaults to "system" when no language was ever saved.
            var settings = AppSettings.Instance.Get<string>("AppLanguage", "system");
            var value = UserDataLanguagePreference.Displayed(
                _userDataState, settings);
            SelectedLanguageIndex = UserDataLanguagePreference.PickerIndex(value);
            L10n.ApplyAccountLanguage(
                UserDataLanguagePreference.AccountOverride(_userDataState));
        }

        public Task DecideUserDataFavoritesAsync(
            UserDataReplicaContext context,
            IReadOnlyCollection<string> ids,
            bool importFavorites)
        {
            return RunUserDataIntent(
                () => _userDataCoordinator.DecideLegacyFavoritesAsync(
                    context,
                    ids,
                    importFavorites));
        }

        public Task ResolveUserDataConflictsAsync(
            UserDataReplicaContext context,
            IReadOnlyList<UserDataConflict> conflicts,
            bool keepLocal)
        {
            return RunUserDataIntent(
                () => _userDataCoordinator.ResolveAsync(
                    context,
                    conflicts,
                    keepLocal));
        }


    /// <summary>
    /// If the nested start path recorded a result for this device and generation, that result is
    /// returned without validating a second time.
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


    /// <summary>
    /// Validates the newly started session: it must target the device, be newer than
    /// previousGeneration, and deliver both frames and audio within 2 seconds. Only then is it
    /// published.
    /// </summary>
    private async Task<bool> ValidateAndPublishPlannedCaptureDeviceAsync(
        CaptureDevice device,
        string context,
        long previousGeneration = 0,
        long? selectionIntent = null)
    {
        // With a selectionIntent the publication is explicit; without one it is automatic, tied to
        // the generation read here.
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
        // With the default previousGeneration of 0, any session generation above 0 passes the
        // newness check.
        if (session.Generation <= previousGeneration || !SessionTargetsDevice(session, device))
        {
            PnpTrace.Event("VM", "capture-selection.failed",
                $"context='{context}' reason=session-not-new-or-identity-mismatch " +
                $"previous={previousGeneration} current={session.Generation}");
            return false;
        }

        // The audio baseline is taken before the waits start, so readiness is judged only against
        // changes after this point.
        var audioBaseline = CaptureAudioReadinessBaseline();
        // The frame and audio checks run concurrently with 2-second limits each, so the whole wait
        // takes about 2 seconds, not 4.
        var framesTask = DidVideoFramesFlowAsync(TimeSpan.FromSeconds(2));
        var audioTask = DidAudioPipelineBecomeReadyAsync(
            audioBaseline,
            context,
            TimeSpan.FromSeconds(2));
        await Task.WhenAll(framesTask, audioTask);

        // The intent and the session target are checked again after the waits, because either can
        // change while they run.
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


    /// <summary>
    /// TrialFlow resolved another login authority: the account services follow it, as they do
    /// in SwitchAccountRegion once TrialFlow accepted the endpoint.
    /// </summary>
    private void ApplyResolvedAccountAuthorityOnUi(AccountEndpoint endpoint)
    {
        // The same steps as in SwitchAccountRegion after TrialFlow accepts an endpoint, here
        // without a TrialFlow check or stale-credential cleanup.
        InvalidateMembershipRequests();
        AccountEndpoint = endpoint;
        _entitlementSync.Reconfigure(endpoint);
        _accountProfileClient.Reconfigure(
            endpoint.ApiBaseUri.GetLeftPart(UriPartial.Authority));
        _publishedMembershipPolicy = null;
        Interlocked.Increment(ref _policyRequestGeneration);
        RefreshMembershipPolicyAsync(CancellationToken.None);
        AccountProfile.Clear();
        OnPropertyChanged(nameof(AccountEndpoint));
    }

    private Task ApplyResolvedAccountAuthority(AccountEndpoint endpoint)
    {
        // True on the UI thread and also when there is no dispatcher queue, since null != false.
        // In both cases the work runs inline.
        if (_dispatcherQueue?.HasThreadAccess != false)
        {
            ApplyResolvedAccountAuthorityOnUi(endpoint);
            return Task.CompletedTask;
        }
        // Continuations run asynchronously, so awaiting callers do not resume inside the
        // dispatcher callback.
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
            // If the enqueue is refused, or there is no queue, the task faults instead of staying
            // incomplete forever.
            completion.TrySetException(new InvalidOperationException("Account authority UI dispatch failed."));
        }
        return completion.Task;
    }


    /// <summary>
    /// Rebinds user data, invalidates membership requests and sets the entitlement account id. The
    /// account id is null when no authenticated session can be captured.
    /// </summary>
    private void OnAccessTokenChanged(object? sender, EventArgs e)
    {
        QueueUserDataBinding();
        InvalidateMembershipRequests();
        _entitlementStore.SetCurrentSessionAccountId(
            _accessTokenProvider.TryCaptureAuthenticatedSession(out var authenticatedSession)
                ? authenticatedSession.AccountId
                : null);
        // The token and the profile request generation are taken now, before dispatch, so the
        // callback acts on this change and not on a later one.
        var token = _accessTokenProvider.AccessToken;
        var (profileGeneration, profileCancellation) = BeginProfileRequest(System.Threading.CancellationToken.None);
        DispatchUserDataUi(() =>
        {
            // The callback is dropped if a newer profile request has begun. A blank token clears
            // the profile instead of refreshing it.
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
        // Only changes to Profile trigger a rebind; other property changes are ignored.
        if (e.PropertyName == nameof(AccountProfile.Profile)) QueueUserDataBinding();
    }


    /// <summary>
    /// Returns the binding only while its projection still passes IsCurrentUserDataSession with its
    /// own epoch; otherwise it returns null.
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
    /// True only if the view model is not disposed and the projection's epoch and binding match the
    /// context. The login epoch must still be current, and the profile account and home region must
    /// match the projection. The endpoint region must map to that same home region.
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
        // Deactivation reports the preview as not eligible at once; activation only sets the flag
        // and waits for the next observation.
        if (!active) ObserveUserDataActivity(false);
    }

    }
}
