/*
 * Runs the account side of the main view model: loading and editing the signed-in profile,
 * refreshing the membership summary against the local entitlement store, and the purchase flow
 * from quote to checkout, status polling and confirmation. Profile calls share one generation
 * counter through BeginProfileRequest, and only the current request may write results or errors
 * into AccountProfile. The purchase flow goes quote, then creation attempt, then a PurchaseFlight
 * saved in _purchaseFlightStore, then status polls that may bind a transaction, then a check of
 * the signed receipt. Most purchase steps capture the login epoch before awaiting and recheck it
 * afterwards, so a sign-out or account switch mid-call discards the result.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Interop;
using Microsoft.Win32;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// With no access token the profile model is cleared and false is returned without a network
    /// call. Otherwise a new profile request is started, and its generation and cancellation token
    /// go to the private overload so a later request can mark this one stale.
    /// </summary>
    public async Task<bool> RefreshAccountProfileAsync(CancellationToken cancellationToken = default)
    {
        var token = _accessTokenProvider.AccessToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            AccountProfile.Clear();
            return false;
        }
        var request = BeginProfileRequest(cancellationToken);
        return await RefreshAccountProfileAsync(token, request.Generation, request.CancellationToken);
    }

    /// <summary>
    /// Returns true only when a fetched profile is still current and matches the live session and
    /// has been applied. Every failure path returns false, and ErrorMessage gets either the
    /// AccountException's ErrorCode or "NETWORK" for any other exception.
    /// </summary>
    private async Task<bool> RefreshAccountProfileAsync(string token, int generation, CancellationToken cancellationToken = default)
    {
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.GetProfileAsync(_accessTokenProvider, cancellationToken);
            // A newer profile request may have started during the await, or this one may have been
            // cancelled; returning here leaves the newer request's state untouched.
            if (!IsCurrentProfileRequest(generation, cancellationToken))
                return false;
            // A profile for a different account id or region than the current session is turned
            // into an exception, so it goes through the catch below and shows
            // PROFILE_SESSION_MISMATCH instead of replacing the displayed profile.
            if (!SelvoNor.CoreLogic.AccountPresentationPolicy.MatchesSession(profile, CurrentAccountId, AccountEndpoint.Region))
            {
                throw new SelvoNor.Entitlement.AccountException(
                    SelvoNor.Entitlement.AccountErrorKind.ServerError,
                    "PROFILE_SESSION_MISMATCH",
                    "profile does not match the current account session");
            }
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception ex)
        {
            // A stale request's failure is swallowed so it cannot overwrite the result or error of
            // the request that superseded it.
            if (IsCurrentProfileRequest(generation, cancellationToken))
            {
                AccountProfile.ErrorMessage = ex is SelvoNor.Entitlement.AccountException account
                    ? account.ErrorCode
                    : "NETWORK";
            }
            return false;
        }
        finally
        {
            // IsLoading is cleared only if no newer profile request began meanwhile. E.g. requests
            // 3 then 4 start: when 3 finishes, _profileRefreshGeneration is 4, so the flag stays
            // true until 4 clears it.
            if (generation == _profileRefreshGeneration)
                AccountProfile.IsLoading = false;
        }
    }

    /// <summary>
    /// Uploads new avatar bytes and applies the profile the server returns. It takes a profile
    /// generation like the refresh does, so starting an upload makes an in-flight refresh stale and
    /// vice versa. When signed out it returns false without touching any state.
    /// </summary>
    public async Task<bool> UpdateAccountAvatarAsync(
        byte[] imageBytes,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken))
            return false;
        var request = BeginProfileRequest(cancellationToken);
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.UpdateAvatarAsync(
                imageBytes,
                _accessTokenProvider,
                request.CancellationToken);
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception ex)
        {
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
            {
                // Avatar validation failures show their Message text. Account errors show their
                // ErrorCode, and anything else shows "NETWORK".
                AccountProfile.ErrorMessage = ex switch
                {
                    SelvoNor.Entitlement.AvatarValidationException avatar
                        => avatar.Message,
                    SelvoNor.Entitlement.AccountException account
                        => account.ErrorCode,
                    _ => "NETWORK"
                };
            }
            return false;
        }
        finally
        {
            if (request.Generation == _profileRefreshGeneration)
                AccountProfile.IsLoading = false;
        }
    }

    /// <summary>
    /// Follows the same generation and loading rules as the avatar upload, but asks the server to
    /// reset the avatar. There is no validation branch, so the error is an AccountException code or
    /// "NETWORK".
    /// </summary>
    public async Task<bool> ResetAccountAvatarAsync(
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken))
            return false;
        var request = BeginProfileRequest(cancellationToken);
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.ResetAvatarAsync(
                _accessTokenProvider,
                request.CancellationToken);
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken))
                return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception ex)
        {
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
            {
                AccountProfile.ErrorMessage = ex is SelvoNor.Entitlement.AccountException account
                    ? account.ErrorCode
                    : "NETWORK";
            }
            return false;
        }
        finally
        {
            if (request.Generation == _profileRefreshGeneration)
                AccountProfile.IsLoading = false;
        }
    }

    /// <summary>
    /// Forwards to the client without the token provider.
    /// </summary>
    public Task<IReadOnlyList<SelvoNor.Entitlement.AvatarPreset>> GetAccountAvatarPresetsAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetAvatarPresetsAsync(cancellationToken);

    /// <summary>
    /// Fetches the summary, syncs entitlements first when the policy says the local snapshot is
    /// behind, and then updates the presentation. A signed-out session and a failed current request
    /// both return a result with no summary and the last flag true. A superseded request returns
    /// StaleMembershipResult instead.
    /// </summary>
    public async Task<MembershipSummaryRefreshResult> GetMembershipSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        var token = _accessTokenProvider.AccessToken;
        if (string.IsNullOrWhiteSpace(token))
            return new MembershipSummaryRefreshResult(null, false, false, true);
        var request = BeginMembershipRequest(token, cancellationToken);
        try
        {
            var summary = await _accountProfileClient.GetMembershipSummaryAsync(
                _accessTokenProvider,
                request.CancellationToken,
                verifiedLease: true);
            if (!IsCurrentMembershipRequest(request))
                return StaleMembershipResult();

            // The decision is made from the summary's entitlement revision together with the
            // store's snapshot revision and Verified state.
            bool requiresSync = WindowsMembershipReconciliationPolicy.ShouldRefreshEntitlements(
                summary.EntitlementRevision,
                _entitlementStore.SnapshotRevision,
                _entitlementStore.Verified);
            if (requiresSync)
            {
                await SyncEntitlementsAsync(request.CancellationToken);
                // The sync is another await, so currency is checked again before anything is
                // presented.
                if (!IsCurrentMembershipRequest(request))
                    return StaleMembershipResult();
            }

            // This is evaluated after any sync because the sync may have moved the store's
            // snapshot revision.
            bool backedBySnapshot = WindowsMembershipReconciliationPolicy.IsSummaryBackedBySnapshot(
                summary.EntitlementRevision,
                _entitlementStore.SnapshotRevision,
                _entitlementStore.Verified);
            UpdateMembershipPresentation(summary, backedBySnapshot, request);
            // The third flag is true only when a sync was required yet the snapshot still does not
            // back the summary, e.g. the sync ran but the store's revision is still behind.
            return new MembershipSummaryRefreshResult(
                summary,
                backedBySnapshot,
                requiresSync && !backedBySnapshot,
                true);
        }
        catch (OperationCanceledException)
            when (!IsCurrentMembershipRequest(request))
        {
            // Cancellation of a superseded request is reported as stale. Cancellation of a current
            // request falls to the general catch below and is logged as a failure.
            return StaleMembershipResult();
        }
        catch (Exception ex)
        {
            if (!IsCurrentMembershipRequest(request))
                return StaleMembershipResult();
            // Only the exception type name is logged.
            Logger.Log("Account", "Membership summary refresh failed: " + ex.GetType().Name);
            return new MembershipSummaryRefreshResult(null, false, false, true);
        }
    }

    /// <summary>
    /// Gets the trial policy from the client without the token provider.
    /// </summary>
    public Task<SelvoNor.Entitlement.RegistrationTrialPolicy> GetTrialPolicyAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetTrialPolicyAsync(cancellationToken);

    /// <summary>
    /// Unlike the policy calls, trial status is fetched with the token provider.
    /// </summary>
    public Task<SelvoNor.CoreLogic.AccountTrialStatus> GetTrialStatusAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetTrialStatusAsync(_accessTokenProvider, cancellationToken);

    /// <summary>
    /// Forwards to the same client call as GetTrialPolicyAsync.
    /// </summary>
    public Task<SelvoNor.Entitlement.RegistrationTrialPolicy> GetRegistrationTrialPolicyAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetTrialPolicyAsync(cancellationToken);

    /// <summary>
    /// Plans are requested for the endpoint's region.
    /// </summary>
    public Task<IReadOnlyList<SelvoNor.Entitlement.ProPlanOption>> GetMembershipPlansAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetMembershipPlansAsync(AccountEndpoint.Region, cancellationToken, true);

    /// <summary>
    /// The checks run in this order: an authenticated session and login epoch, then no stored order
    /// record of any kind, then a reviewed quote still valid for this account, plan, lease region,
    /// commerce environment and the current time. Only then is a creation attempt built and sent.
    /// </summary>
    public async Task<SelvoNor.Entitlement.PurchaseCheckout> CreatePurchaseCheckoutAsync(
        SelvoNor.Entitlement.ProPlanOption plan,
        CancellationToken cancellationToken = default,
        SelvoNor.Entitlement.MembershipPurchaseQuote? quote = null)
    {
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var session) ||
            !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.ReauthRequired,
                "AUTH_REQUIRED",
                "sign in required");
        }
        var now = DateTimeOffset.UtcNow;
        if (_purchaseFlightStore.ReadForCheckout()
            is not SelvoNor.Entitlement.PurchaseFlightRead.Absent)
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED",
                "review existing order first");
        }
        // The null-conditional call yields null for a missing quote, and null is not equal to
        // true, so a missing quote is rejected with the same code as an invalid one.
        if (quote?.IsValid(session.AccountId, plan, AccountEndpoint.ExpectedLeaseRegion,
                CommerceEnvironment, now) != true)
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_QUOTE",
                "current reviewed quote required");
        }
        // Each new attempt gets a fresh GUID as its idempotency key and a new return nonce, and it
        // carries the quote and the time it was created. ResumeCurrentPurchaseCheckoutAsync can
        // rerun a pending attempt with the same key.
        var attempt = new SelvoNor.Entitlement.PurchaseCreationAttempt(
            Guid.NewGuid().ToString("D"),
            CreatePurchaseReturnNonce(),
            session.AccountId,
            plan.Id,
            AccountEndpoint.ApiBaseUri.AbsoluteUri,
            CommerceEnvironment,
            quote,
            now);
        return await CreatePurchaseCheckoutFromAttemptAsync(
            attempt,
            session,
            epoch,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared by new checkouts and by resuming a pending creation. It checks the attempt's owner,
    /// creates the intent, rechecks the session, then builds, validates and persists the flight
    /// before returning a checkout link.
    /// </summary>
    private async Task<SelvoNor.Entitlement.PurchaseCheckout>
        CreatePurchaseCheckoutFromAttemptAsync(
        SelvoNor.Entitlement.PurchaseCreationAttempt attempt,
        SelvoNor.Entitlement.AuthenticatedAccountSession expectedSession,
        SelvoNor.Entitlement.AccountLoginEpoch expectedEpoch,
        CancellationToken cancellationToken)
    {
        // The attempt must belong to the session's account, the current endpoint and commerce
        // environment, and must still pass at the current time.
        if (!attempt.MatchesCurrentOwner(
                expectedSession.AccountId,
                AccountEndpoint,
                CommerceEnvironment,
                DateTimeOffset.UtcNow))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED",
                "pending order belongs to another account or authority");
        }
        // The intent call uses the membership request's cancellation token, which is checked again
        // after the await.
        var request = BeginMembershipRequest(expectedSession.AccessToken, cancellationToken);
        var result = await _accountProfileClient.CreatePurchaseIntentAsync(
            attempt.PlanId,
            _accessTokenProvider,
            attempt.ReturnNonce,
            attempt.IdempotencyKey,
            "windows",
            request.CancellationToken,
            attempt.Quote.QuoteId,
            reservationSave: () =>
            {
                // This runs as the client's reservationSave callback. A failed save throws from
                // inside CreatePurchaseIntentAsync with SECURE_STORAGE_UNAVAILABLE.
                if (!_purchaseFlightStore.SaveCreationAttempt(attempt))
                {
                    throw new SelvoNor.Entitlement.AccountException(
                        SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                        "SECURE_STORAGE_UNAVAILABLE",
                        "purchase creation attempt could not be persisted");
                }
            }).ConfigureAwait(false);
        // If the request was cancelled or the login changed while waiting, the returned intent is
        // not bound to a flight. Nothing here clears the saved attempt.
        if (request.CancellationToken.IsCancellationRequested
            || !_accessTokenProvider.IsCurrentLoginEpoch(expectedEpoch))
        {
            throw new OperationCanceledException(
                "Account changed while creating purchase intent");
        }
        // The trimmed plan id is used for both the flight and the checkout link so that they
        // agree.
        var normalizedPlanId = attempt.PlanId.Trim();
        var flight = new SelvoNor.Entitlement.PurchaseFlight(
            result.IntentId,
            attempt.ReturnNonce,
            expectedSession.AccountId,
            normalizedPlanId,
            AccountEndpoint.ApiBaseUri.AbsoluteUri,
            CommerceEnvironment,
            result.ExpiresAt);
        // The flight carries the server's ExpiresAt, so this check against the current time also
        // rejects an intent that has already expired.
        if (!flight.MatchesCurrent(
                expectedSession.AccountId,
                AccountEndpoint,
                CommerceEnvironment,
                DateTimeOffset.UtcNow))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_INTENT",
                "purchase flight binding is invalid");
        }
        // The link is built before the flight is saved, but it is returned only after a successful
        // save.
        var checkoutUri = SelvoNor.Entitlement.MembershipPortalLinks.ForPurchase(
            result.CheckoutUrl,
            normalizedPlanId,
            result.IntentId,
            attempt.ReturnNonce,
            useStaging: UsesStagingWebsite);
        // If the flight cannot be stored, the caller gets no checkout, so no checkout is handed
        // out for an order that is not stored.
        if (!_purchaseFlightStore.Save(flight))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "SECURE_STORAGE_UNAVAILABLE",
                "purchase flight could not be persisted");
        }
        return new SelvoNor.Entitlement.PurchaseCheckout(
            flight,
            checkoutUri,
            result.PollAfterMilliseconds);
    }

    /// <summary>
    /// Has the same sign-in and no-stored-order preconditions as checkout creation. The returned
    /// quote is checked against the account, plan, lease region, environment and current time
    /// before it is handed back for review.
    /// </summary>
    public async Task<SelvoNor.Entitlement.MembershipPurchaseQuote>
        GetMembershipPurchaseQuoteAsync(
        SelvoNor.Entitlement.ProPlanOption plan,
        CancellationToken cancellationToken)
    {
        var requestedPlanId = plan.Id;
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(
                out var session)
            || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.ReauthRequired,
                "AUTH_REQUIRED",
                "sign in required");
        }
        if (_purchaseFlightStore.ReadForCheckout()
            is not SelvoNor.Entitlement.PurchaseFlightRead.Absent)
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED",
                "review existing order first");
        }
        var quote = await _accountProfileClient.GetMembershipPurchaseQuoteAsync(
            requestedPlanId,
            _accessTokenProvider,
            cancellationToken).ConfigureAwait(false);
        // A sign-out or account switch during the request is surfaced as cancellation, not as an
        // account error code.
        if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch))
            throw new OperationCanceledException();
        if (!quote.IsValid(
                session.AccountId,
                plan,
                AccountEndpoint.ExpectedLeaseRegion,
                CommerceEnvironment,
                DateTimeOffset.UtcNow))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_QUOTE",
                "quote owner or expiry mismatch");
        }
        return quote;
    }

    /// <summary>
    /// Continues whatever order record the store holds. A pending creation reruns creation with its
    /// saved attempt and idempotency key. A present flight is checked against the current owner and
    /// then polled. Anything else is rejected.
    /// </summary>
    public async Task<SelvoNor.Entitlement.PurchaseCheckout>
        ResumeCurrentPurchaseCheckoutAsync(CancellationToken cancellationToken)
    {
        var read = _purchaseFlightStore.ReadForCheckout();
        if (read is SelvoNor.Entitlement.PurchaseFlightRead.CreationPending pendingCreation)
        {
            if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)
                || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch))
            {
                throw new SelvoNor.Entitlement.AccountException(
                    SelvoNor.Entitlement.AccountErrorKind.ReauthRequired,
                    "AUTH_REQUIRED",
                    "sign in required");
            }
            return await CreatePurchaseCheckoutFromAttemptAsync(
                pendingCreation.Attempt,
                session,
                epoch,
                cancellationToken).ConfigureAwait(false);
        }
        if (read is not SelvoNor.Entitlement.PurchaseFlightRead.Present present)
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_INTENT",
                "no readable current order");
        }
        var flight = present.Flight;
        // A missing session and an owner mismatch both produce
        // PURCHASE_PENDING_CONFIRMATION_REQUIRED.
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var currentSession)
            || !flight.MatchesCurrent(
                currentSession.AccountId,
                AccountEndpoint,
                CommerceEnvironment,
                DateTimeOffset.UtcNow))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED",
                "pending order belongs to another account or authority");
        }
        // This call validates the status against CurrentPurchaseFlight and may save a
        // transaction-bound flight, so CurrentPurchaseFlight is read after it.
        var status = await GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        var displayed = CurrentPurchaseFlight;
        // Continuing requires that the displayed flight is the same intent as the stored one, that
        // the provider is "woo_fixed_term", and that the state is one of the five listed.
        if (displayed == null
            || displayed.IntentId != flight.IntentId
            || status.Provider != "woo_fixed_term"
            || status.Status is not (SelvoNor.Entitlement.PurchaseIntentStatus.State.ProviderPending
                or SelvoNor.Entitlement.PurchaseIntentStatus.State.Paid
                or SelvoNor.Entitlement.PurchaseIntentStatus.State.Failed
                or SelvoNor.Entitlement.PurchaseIntentStatus.State.Refunded
                or SelvoNor.Entitlement.PurchaseIntentStatus.State.Expired))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_INTENT",
                "order cannot be continued");
        }
        var routes = SelvoNor.Entitlement.MembershipPortalLinks.ForRegion(
            AccountEndpoint.Region,
            useStaging: UsesStagingWebsite);
        var checkoutUri = SelvoNor.Entitlement.MembershipPortalLinks.ForPurchase(
            new Uri(routes.Membership, "/checkout/"),
            displayed.PlanId,
            displayed.IntentId,
            displayed.ReturnNonce,
            useStaging: UsesStagingWebsite);
        // When the status gives no poll delay, 1500 milliseconds is used.
        return new SelvoNor.Entitlement.PurchaseCheckout(
            displayed,
            checkoutUri,
            status.PollAfterMilliseconds ?? 1500);
    }

    /// <summary>
    /// Returns Active or a receipt-derived outcome only when all of these hold: a receipt is
    /// present, a session exists, the current flight matches the status on intent, plan,
    /// environment and account, and the store holds a verified lease for the session account. In
    /// every other case it returns Unconfirmed. The lease expiry serves as the clock for all later
    /// comparisons.
    /// </summary>
    public SelvoNor.Entitlement.PurchaseCompletionOutcome ConfirmedPurchaseOutcome(
        SelvoNor.Entitlement.PurchaseIntentStatus? status)
    {
        var receipt = status?.EntitlementReceipt;
        if (receipt == null
            || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)
            || CurrentPurchaseFlight is not { } flight
            || status!.IntentId != flight.IntentId
            || status.PlanId != flight.PlanId
            || status.Environment != flight.Environment
            || status.AccountId != flight.AccountId
            || !_entitlementStore.HasCurrentVerifiedAccountLease(
                session.AccountId,
                out var leaseExpiresAt))
        {
            return SelvoNor.Entitlement.PurchaseCompletionOutcome.Unconfirmed;
        }
        // IO, access, argument and JSON exceptions from loading the verifier or checking the
        // receipt are logged by type name and become Unconfirmed. Other exception types propagate.
        try
        {
            // Use the signed lease verifier clock, never the app-controlled
            // wall clock, for product-change comparisons.
            if (!receipt.Verify(
                    status,
                    session.AccountId,
                    AccountEndpoint.ExpectedLeaseRegion,
                    SelvoNor.Entitlement.Ed25519LeaseVerifier.LoadDefault(),
                    leaseExpiresAt))
            {
                // A receipt whose signature or binding does not verify is never treated as active.
                return SelvoNor.Entitlement.PurchaseCompletionOutcome.Unconfirmed;
            }
            // With membership V2, the outcome comes from comparing the receipt against the signed
            // membership sources, and an unreadable V2 membership gives Unconfirmed.
            if (_entitlementStore.UsesMembershipV2)
            {
                return _entitlementStore.TryGetMembershipV2(
                    out var membership,
                    out _)
                    ? receipt.ConfirmationAgainstSignedSources(
                        membership.Sources,
                        leaseExpiresAt)
                    : SelvoNor.Entitlement.PurchaseCompletionOutcome.Unconfirmed;
            }
            // On the older path, a receipt whose start parses to later than the lease expiry is
            // not yet covered by the lease. A ValidFrom that does not parse skips this check.
            if (SelvoNor.Entitlement.CommercialMembershipV2.Time(
                    receipt.ValidFrom,
                    out var receiptStarts)
                && receiptStarts > leaseExpiresAt)
                return SelvoNor.Entitlement.PurchaseCompletionOutcome.Unconfirmed;
            // Active requires the "capture.pro" benefit, a ValidUntil that parses, and a stored
            // source with the same grant id and source and exactly the same expiry. E.g. a receipt
            // until T with a source until T gives Active, while a source one second off gives
            // Unconfirmed.
            return receipt.BenefitCode == "capture.pro"
                && SelvoNor.Entitlement.CommercialMembershipV2.Time(
                    receipt.ValidUntil,
                    out var receiptExpiresAt)
                && _entitlementStore.MembershipSources.Any(source =>
                    source.GrantId == receipt.GrantId
                    && source.Source == receipt.Source
                    && source.ValidUntil == receiptExpiresAt)
                    ? SelvoNor.Entitlement.PurchaseCompletionOutcome.Active
                    : SelvoNor.Entitlement.PurchaseCompletionOutcome.Unconfirmed;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or ArgumentException or JsonException)
        {
            Logger.Log("Account", "Purchase receipt verification unavailable: "
                + ex.GetType().Name);
            return SelvoNor.Entitlement.PurchaseCompletionOutcome.Unconfirmed;
        }
    }

    /// <summary>
    /// Polls status for the current flight. A callback, when supplied, must match the flight for
    /// this account, endpoint, environment and time. The response must then match the epoch,
    /// intent, account, region, plan, the "windows" platform and the environment, or it is
    /// rejected.
    /// </summary>
    public async Task<SelvoNor.Entitlement.PurchaseIntentStatus> GetPurchaseIntentStatusAsync(
        SelvoNor.CoreLogic.PurchaseCompletionCallback? callback = null,
        CancellationToken cancellationToken = default)
    {
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var session))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.ReauthRequired,
                "AUTH_REQUIRED",
                "sign in required");
        }
        if (!_accessTokenProvider.TryCaptureLoginEpoch(out var expectedEpoch))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.ReauthRequired,
                "AUTH_REQUIRED",
                "sign in required");
        }
        var flight = CurrentPurchaseFlight;
        if (flight == null
            || (callback != null && !flight.Matches(
                callback,
                session.AccountId,
                AccountEndpoint,
                CommerceEnvironment,
                DateTimeOffset.UtcNow)))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_CALLBACK",
                "purchase callback does not match the current account");
        }
        var status = await _accountProfileClient.GetPurchaseIntentStatusAsync(
            flight.IntentId,
            _accessTokenProvider,
            cancellationToken).ConfigureAwait(false);
        // All string comparisons here are ordinal, so a difference in case in region, plan,
        // platform or environment fails the check.
        if (!_accessTokenProvider.IsCurrentLoginEpoch(expectedEpoch)
            || !SelvoNor.Entitlement.PurchaseFlight.ConstantTimeEquals(status.IntentId, flight.IntentId)
            || !SelvoNor.Entitlement.PurchaseFlight.ConstantTimeEquals(status.AccountId, flight.AccountId)
            || !string.Equals(status.Region, AccountEndpoint.ExpectedLeaseRegion, StringComparison.Ordinal)
            || !string.Equals(status.PlanId, flight.PlanId, StringComparison.Ordinal)
            || !string.Equals(status.Platform, "windows", StringComparison.Ordinal)
            || !string.Equals(status.Environment, flight.Environment, StringComparison.Ordinal))
        {
            throw new SelvoNor.Entitlement.AccountException(
                SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_CALLBACK",
                "purchase status is not bound to the current account");
        }
        // When a transaction id arrives, the flight is replaced by one bound to it. If BoundTo
        // returns null or the save fails, an error is thrown and the status is not returned.
        if (status.TransactionId != null)
        {
            var bound = flight.BoundTo(status.TransactionId);
            if (bound == null || !_purchaseFlightStore.Save(bound))
            {
                throw new SelvoNor.Entitlement.AccountException(
                    SelvoNor.Entitlement.AccountErrorKind.InvalidRequest,
                    "INVALID_PURCHASE_CALLBACK",
                    "purchase transaction binding is invalid");
            }
        }
        return status;
    }

    /// <summary>
    /// The same as GetPurchaseIntentStatusAsync with no callback.
    /// </summary>
    public Task<SelvoNor.Entitlement.PurchaseIntentStatus>
        GetCurrentPurchaseIntentStatusAsync(CancellationToken cancellationToken = default)
        => GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken);

    /// <summary>
    /// With no intent id the store's parameterless Clear is called; with one, the id-specific
    /// overload is called. The store's result is returned.
    /// </summary>
    public bool ClearPurchaseFlight(string? intentId = null)
        => intentId == null
            ? _purchaseFlightStore.Clear()
            : _purchaseFlightStore.Clear(intentId);
}
