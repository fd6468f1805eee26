/*
 * Connects the account screen and the purchase flow to the profile client, the entitlement store
 * and the purchase flight store. Profile calls each start a new generation with
 * BeginProfileRequest, and membership calls use BeginMembershipRequest. A result, error or loading
 * flag is written only while that request is still current, so a late reply cannot overwrite newer
 * state. A purchase runs in order: get a quote, create a checkout from a persisted attempt, save
 * the returned flight, poll the intent status, then confirm the signed receipt against verified
 * entitlements. The login epoch is captured first and rechecked after awaits, so an account switch
 * mid-call abandons the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Windows.Graphics.Capture;
using System.Security.Cryptography;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Without a token the profile is cleared and false is returned with no network call. Otherwise
    /// a new generation and its linked cancellation token are passed to the private overload.
    /// </summary>
    public async Task<bool> RefreshAccountProfileAsync(CancellationToken cancellationToken = default)
    {
        var token = _accessTokenProvider.AccessToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            AccountProfile.Clear();
            return false;
        }
        var (generation, linked) = BeginProfileRequest(cancellationToken);
        return await RefreshAccountProfileAsync(token!, generation, linked);
    }

    /// <summary>
    /// Returns true only when the fetched profile is still current and belongs to the session's
    /// account and region. Every failure, including the mismatch thrown below, ends in the catch
    /// and returns false.
    /// </summary>
    private async Task<bool> RefreshAccountProfileAsync(
        string token,
        int generation,
        CancellationToken cancellationToken = default)
    {
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.GetProfileAsync(_accessTokenProvider, cancellationToken);
            // A newer request or cancellation makes this reply stale, so it returns false without
            // touching AccountProfile and leaves the newer request's state intact.
            if (!IsCurrentProfileRequest(generation, cancellationToken)) return false;
            if (!AccountPresentationPolicy.MatchesSession(profile, CurrentAccountId, AccountEndpoint.Region))
            {
                // Throwing here sends a mismatched profile through the same catch as transport
                // errors, so ErrorMessage shows this error's code.
                throw new AccountException(
                    AccountErrorKind.ServerError,
                    "PROFILE_SESSION_MISMATCH",
                    "profile does not match the current account session");
            }
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception ex)
        {
            if (IsCurrentProfileRequest(generation, cancellationToken))
            {
                // AccountException surfaces its ErrorCode, and any other exception type is shown
                // as NETWORK.
                AccountProfile.ErrorMessage = ex is AccountException account ? account.ErrorCode : "NETWORK";
            }
            return false;
        }
        finally
        {
            // Only the latest generation clears IsLoading. For example, if request 3 finishes
            // after request 4 started, 3 != 4 leaves the spinner on for request 4.
            if (generation == _profileRefreshGeneration)
            {
                AccountProfile.IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Uses the same generation guard as the profile refresh, but the returned profile is not
    /// checked against the session before it is applied.
    /// </summary>
    public async Task<bool> UpdateAccountAvatarAsync(
        byte[] imageBytes,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken)) return false;
        var request = BeginProfileRequest(cancellationToken);
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.UpdateAvatarAsync(
                imageBytes, _accessTokenProvider, request.CancellationToken);
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken)) return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception ex)
        {
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
            {
                // AvatarValidationException shows its own message, other AccountExceptions show
                // their code, and anything else shows NETWORK.
                AccountProfile.ErrorMessage = ex is AvatarValidationException validation ? validation.Message
                    : ex is AccountException account ? account.ErrorCode : "NETWORK";
            }
            return false;
        }
        finally
        {
            if (request.Generation == _profileRefreshGeneration)
            {
                AccountProfile.IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Mirrors UpdateAccountAvatarAsync, but without image data or the validation-message case.
    /// </summary>
    public async Task<bool> ResetAccountAvatarAsync(CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_accessTokenProvider.AccessToken)) return false;
        var request = BeginProfileRequest(cancellationToken);
        AccountProfile.IsLoading = true;
        AccountProfile.ErrorMessage = null;
        try
        {
            var profile = await _accountProfileClient.ResetAvatarAsync(
                _accessTokenProvider, request.CancellationToken);
            if (!IsCurrentProfileRequest(request.Generation, request.CancellationToken)) return false;
            AccountProfile.Update(profile);
            return true;
        }
        catch (Exception ex)
        {
            if (IsCurrentProfileRequest(request.Generation, request.CancellationToken))
            {
                AccountProfile.ErrorMessage = ex is AccountException account ? account.ErrorCode : "NETWORK";
            }
            return false;
        }
        finally
        {
            if (request.Generation == _profileRefreshGeneration)
            {
                AccountProfile.IsLoading = false;
            }
        }
    }

    public Task<IReadOnlyList<AvatarPreset>> GetAccountAvatarPresetsAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetAvatarPresetsAsync(cancellationToken);

    /// <summary>
    /// Without a token, it returns a result with no summary and both backing flags false, without
    /// calling the server.
    /// </summary>
    public async Task<MembershipSummaryRefreshResult> GetMembershipSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        var token = _accessTokenProvider.AccessToken;
        if (string.IsNullOrWhiteSpace(token))
        {
            return new MembershipSummaryRefreshResult(null, false, false, true);
        }
        var request = BeginMembershipRequest(token!, cancellationToken);
        try
        {
            var summary = await _accountProfileClient.GetMembershipSummaryAsync(
                _accessTokenProvider, request.CancellationToken, true);
            if (!IsCurrentMembershipRequest(request)) return StaleMembershipResult();
            // The policy weighs the summary's entitlement revision against the store's snapshot
            // revision and verification state. When it asks for a refresh, entitlements are synced
            // before backing is judged, and staleness is rechecked after that await.
            var requiresSync = WindowsMembershipReconciliationPolicy.ShouldRefreshEntitlements(
                summary.EntitlementRevision,
                _entitlementStore.SnapshotRevision,
                _entitlementStore.Verified);
            if (requiresSync)
            {
                await SyncEntitlementsAsync(request.CancellationToken);
                if (!IsCurrentMembershipRequest(request)) return StaleMembershipResult();
            }
            // Backing is recomputed after the possible sync, because the sync may have moved the
            // store's snapshot revision.
            var backed = WindowsMembershipReconciliationPolicy.IsSummaryBackedBySnapshot(
                summary.EntitlementRevision,
                _entitlementStore.SnapshotRevision,
                _entitlementStore.Verified);
            // Presentation is updated with the request context so the update is tied to this
            // request.
            UpdateMembershipPresentation(summary, backed, request);
            // The third flag is true only when a sync was needed and the store still does not back
            // the summary afterwards, for example when the sync did not reach the summary's
            // revision.
            return new MembershipSummaryRefreshResult(
                summary,
                backed,
                requiresSync && !backed,
                true);
        }
        catch (OperationCanceledException) when (!IsCurrentMembershipRequest(request))
        {
            // Cancellation of a superseded request returns the stale result quietly. Cancellation
            // of the current request falls through to the general catch below.
            return StaleMembershipResult();
        }
        catch (Exception error)
        {
            // Only the exception type name is logged, so no message text from the server reaches
            // the log.
            if (!IsCurrentMembershipRequest(request)) return StaleMembershipResult();
            Logger.Log("Account", "Membership summary refresh failed: " + error.GetType().Name);
            return new MembershipSummaryRefreshResult(null, false, false, true);
        }
    }

    public Task<RegistrationTrialPolicy> GetTrialPolicyAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetTrialPolicyAsync(cancellationToken);

    public Task<AccountTrialStatus> GetTrialStatusAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetTrialStatusAsync(_accessTokenProvider, cancellationToken);

    public Task<RegistrationTrialPolicy> GetRegistrationTrialPolicyAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetTrialPolicyAsync(cancellationToken);

    /// <summary>
    /// Plans are requested for the endpoint's current region.
    /// </summary>
    public Task<IReadOnlyList<ProPlanOption>> GetMembershipPlansAsync(
        CancellationToken cancellationToken = default)
        => _accountProfileClient.GetMembershipPlansAsync(
            AccountEndpoint.Region, cancellationToken, true);

    /// <summary>
    /// Four preconditions come first: an authenticated session, a login epoch, no stored purchase
    /// record of any kind, and a quote valid for this account, plan, lease region, environment and
    /// time. A null quote gives null != true, so it is rejected as INVALID_PURCHASE_QUOTE.
    /// </summary>
    public async Task<PurchaseCheckout> CreatePurchaseCheckoutAsync(
        ProPlanOption plan,
        CancellationToken cancellationToken = default,
        MembershipPurchaseQuote quote = null)
    {
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)) {
            throw new AccountException(AccountErrorKind.ReauthRequired, "AUTH_REQUIRED", "sign in required");
        }
        if (!_accessTokenProvider.TryCaptureLoginEpoch(out var epoch)) {
            throw new AccountException(AccountErrorKind.ReauthRequired, "AUTH_REQUIRED", "sign in required");
        }
        var now = DateTimeOffset.UtcNow;
        // Any read other than Absent blocks a new order, including a pending creation or an
        // unreadable record.
        if (_purchaseFlightStore.ReadForCheckout() is not PurchaseFlightRead.Absent) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED", "review existing order first");
        }
        if (quote?.IsValid(session.AccountId, plan, AccountEndpoint.ExpectedLeaseRegion,
            CommerceEnvironment, now) != true) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_QUOTE", "current reviewed quote required");
        }
        // The attempt gets a fresh GUID idempotency key and a return nonce, stamped with the same
        // now used to check the quote. A resumed checkout reuses this stored attempt, so the
        // server sees the same idempotency key again.
        var attempt = new PurchaseCreationAttempt(
            Guid.NewGuid().ToString("D"), CreatePurchaseReturnNonce(),
            session.AccountId, plan.Id, AccountEndpoint.ApiBaseUri.AbsoluteUri,
            CommerceEnvironment, quote!, now);
        return await CreatePurchaseCheckoutFromAttemptAsync(
            attempt, session, epoch, cancellationToken).ConfigureAwait(false);
    }

    private async Task<PurchaseCheckout> CreatePurchaseCheckoutFromAttemptAsync(
                PurchaseCreationAttempt attempt,
                AuthenticatedAccountSession expectedSession,
                AccountLoginEpoch expectedEpoch,
        CancellationToken cancellationToken)
    {
            // Checked again here because a resumed attempt may come from storage written under
            // another account, endpoint or environment, or may have expired.
            if (!attempt.MatchesCurrentOwner(
                expectedSession.AccountId, AccountEndpoint,
                CommerceEnvironment, DateTimeOffset.UtcNow)) {
                throw new AccountException(AccountErrorKind.InvalidRequest,
                    "PURCHASE_PENDING_CONFIRMATION_REQUIRED",
                    "pending order belongs to another account or authority");
            }
        var requestContext = BeginMembershipRequest(
            expectedSession.AccessToken, cancellationToken);
        // The last argument is a callback that saves the attempt before the intent is recorded. It
        // throws SECURE_STORAGE_UNAVAILABLE when the attempt cannot be saved.
        var creation = await _accountProfileClient.CreatePurchaseIntentAsync(
                        attempt.PlanId,
            _accessTokenProvider,
                        attempt.ReturnNonce,
                        attempt.IdempotencyKey,
            "windows",
            requestContext.CancellationToken,
                attempt.Quote.QuoteId,
                () => {
                    if (!_purchaseFlightStore.SaveCreationAttempt(attempt)) {
                        throw new AccountException(AccountErrorKind.InvalidRequest,
                            "SECURE_STORAGE_UNAVAILABLE",
                            "purchase creation attempt could not be persisted");
                    }
                }).ConfigureAwait(false);
        // After the await, a superseded membership request or a changed login epoch aborts the
        // call. This stops a flight for the old session from being saved under a new one.
        if (requestContext.CancellationToken.IsCancellationRequested
            || !_accessTokenProvider.IsCurrentLoginEpoch(expectedEpoch))
        {
            throw new OperationCanceledException(
                "Account changed while creating purchase intent");
        }
        // The trimmed plan id goes into both the flight and the checkout URL. Later status checks
        // compare against this trimmed value ordinally.
        var planId = attempt.PlanId.Trim();
                var flight = new PurchaseFlight(creation.IntentId,
                    attempt.ReturnNonce, expectedSession.AccountId,
                    planId, AccountEndpoint.ApiBaseUri.AbsoluteUri,
                    CommerceEnvironment, creation.ExpiresAt);
        // Rejects an intent that does not bind to the current account, endpoint and environment,
        // or whose ExpiresAt is already past.
        if (!flight.MatchesCurrent(expectedSession.AccountId, AccountEndpoint,
            CommerceEnvironment, DateTimeOffset.UtcNow))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                                "INVALID_PURCHASE_INTENT", "purchase flight binding is invalid");
        }
        var checkoutUrl = MembershipPortalLinks.ForPurchase(
        creation.CheckoutUrl, planId, creation.IntentId,
            attempt.ReturnNonce, false, UsesStagingWebsite);
        // The flight is saved before the checkout is returned, so the caller never gets a checkout
        // URL for an order the store cannot track.
        if (!_purchaseFlightStore.Save(flight))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "SECURE_STORAGE_UNAVAILABLE", "purchase flight could not be persisted");
        }
        return new PurchaseCheckout(
                    flight,
                    checkoutUrl,
            creation.PollAfterMilliseconds);
    }

    /// <summary>
    /// Same session and no-pending-order gates as checkout creation. The quote is validated only
    /// after confirming the login epoch survived the await.
    /// </summary>
    public async Task<MembershipPurchaseQuote> GetMembershipPurchaseQuoteAsync(
        ProPlanOption plan, CancellationToken cancellationToken)
    {
        var planId = plan.Id;
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)
            || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch)) {
            throw new AccountException(AccountErrorKind.ReauthRequired, "AUTH_REQUIRED", "sign in required");
        }
        if (_purchaseFlightStore.ReadForCheckout() is not PurchaseFlightRead.Absent) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED", "review existing order first");
        }
        var quote = await _accountProfileClient.GetMembershipPurchaseQuoteAsync(
            planId, _accessTokenProvider, cancellationToken).ConfigureAwait(false);
        if (!_accessTokenProvider.IsCurrentLoginEpoch(epoch)) throw new OperationCanceledException();
        if (!quote.IsValid(session.AccountId, plan, AccountEndpoint.ExpectedLeaseRegion,
            CommerceEnvironment, DateTimeOffset.UtcNow)) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_QUOTE", "quote owner or expiry mismatch");
        }
        return quote;
    }

    /// <summary>
    /// Handles three stored cases. A pending creation replays creation with the stored attempt and
    /// its idempotency key. A present flight continues if its server status allows. Anything else
    /// is rejected.
    /// </summary>
    public async Task<PurchaseCheckout> ResumeCurrentPurchaseCheckoutAsync(
        CancellationToken cancellationToken)
    {
        var read = _purchaseFlightStore.ReadForCheckout();
        if (read is PurchaseFlightRead.CreationPending pending) {
            if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)
                || !_accessTokenProvider.TryCaptureLoginEpoch(out var epoch)) {
                throw new AccountException(AccountErrorKind.ReauthRequired,
                    "AUTH_REQUIRED", "sign in required");
            }
            return await CreatePurchaseCheckoutFromAttemptAsync(
                pending.Attempt, session, epoch, cancellationToken).ConfigureAwait(false);
        }
        if (read is not PurchaseFlightRead.Present presented) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_INTENT", "no readable current order");
        }
        var flight = presented.Flight;
        // The stored flight must belong to the current session's account, endpoint and
        // environment, and must not have expired.
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var currentSession)
            || !flight.MatchesCurrent(currentSession.AccountId, AccountEndpoint,
                CommerceEnvironment, DateTimeOffset.UtcNow)) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "PURCHASE_PENDING_CONFIRMATION_REQUIRED",
                "pending order belongs to another account or authority");
        }
        // Fetching the status may save a transaction-bound flight, so CurrentPurchaseFlight is
        // read again and its intent id is compared with the flight read earlier.
        var status = await GetPurchaseIntentStatusAsync(
            cancellationToken: cancellationToken).ConfigureAwait(false);
        var current = CurrentPurchaseFlight;
        // Only the woo_fixed_term provider in Created, Pending, Processing, Paid or Confirming can
        // be continued. Any other state, such as one not listed, is refused.
        if (current is null || current.IntentId != flight.IntentId
            || status.Provider != "woo_fixed_term"
            || (status.Status != PurchaseIntentStatus.State.Created
                && status.Status != PurchaseIntentStatus.State.Pending
                && status.Status != PurchaseIntentStatus.State.Processing
                && status.Status != PurchaseIntentStatus.State.Paid
                && status.Status != PurchaseIntentStatus.State.Confirming)) {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_INTENT", "order cannot be continued");
        }
        // The checkout URL is rebuilt from the region's membership route plus /checkout/. When the
        // status gives no poll delay, it defaults to 1500 ms.
        var routes = MembershipPortalLinks.ForRegion(
            AccountEndpoint.Region, UsesStagingWebsite);
        return new PurchaseCheckout(current,
            MembershipPortalLinks.ForPurchase(new Uri(routes.Membership, "/checkout/"),
                current.PlanId, current.IntentId, current.ReturnNonce,
                false, UsesStagingWebsite),
            status.PollAfterMilliseconds ?? 1500);
    }

    /// <summary>
    /// Returns Confirmed only when every step passes. The receipt and session must exist, and the
    /// status must match the current flight's intent, plan, environment and account. The store must
    /// also hold a verified lease for this account, and the receipt must verify with the default
    /// Ed25519 key at that lease's time.
    /// </summary>
    public PurchaseCompletionOutcome ConfirmedPurchaseOutcome(
        PurchaseIntentStatus status)
    {
        var receipt = status?.EntitlementReceipt;
        if (receipt == null || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)) {
            return PurchaseCompletionOutcome.Unconfirmed;
        }
        var flight = CurrentPurchaseFlight;
        if (flight == null || status.IntentId != flight.IntentId
            || status.PlanId != flight.PlanId || status.Environment != flight.Environment
            || status.AccountId != flight.AccountId
            || !_entitlementStore.HasCurrentVerifiedAccountLease(session.AccountId, out var now)) {
            return PurchaseCompletionOutcome.Unconfirmed;
        }
        try {
            // The signature check uses the lease time from the store rather than the wall clock,
            // so now here is the verified lease's notion of the current time.
            if (!receipt.Verify(status, session.AccountId,
                AccountEndpoint.ExpectedLeaseRegion, Ed25519LeaseVerifier.LoadDefault(), now))
                return PurchaseCompletionOutcome.Unconfirmed;
            // For membership v2, confirmation is decided by the receipt against the signed
            // sources. If the v2 data cannot be read, the result is Unconfirmed.
            if (_entitlementStore.UsesMembershipV2) {
                return _entitlementStore.TryGetMembershipV2(out var v2, out _)
                    ? receipt.ConfirmationAgainstSignedSources(v2.Sources, now)
                    : PurchaseCompletionOutcome.Unconfirmed;
            }
            // A receipt whose ValidFrom parses to a time after now is not yet in effect. If
            // ValidFrom does not parse, this check is skipped.
            if (CommercialMembershipV2.Time(receipt.ValidFrom, out var from) && from > now)
                return PurchaseCompletionOutcome.Unconfirmed;
            // On the older path, the receipt needs benefit code capture.pro, a ValidUntil that
            // parses, and a membership source with the same grant id, source and exact ValidUntil.
            return receipt.BenefitCode == "capture.pro"
                && CommercialMembershipV2.Time(
                    receipt.ValidUntil, out var until)
                && _entitlementStore.MembershipSources.Any(source =>
                    source.GrantId == receipt.GrantId && source.Source == receipt.Source
                    && source.ValidUntil == until)
                        ? PurchaseCompletionOutcome.Confirmed
                        : PurchaseCompletionOutcome.Unconfirmed;
        } catch (Exception error) when (error is IOException
            or UnauthorizedAccessException or ArgumentException or JsonException) {
            // Only IO, access, argument and JSON failures turn into Unconfirmed. Other exceptions
            // propagate to the caller.
            Logger.Log("Account", "Purchase receipt verification unavailable: " + error.GetType().Name);
            return PurchaseCompletionOutcome.Unconfirmed;
        }
    }

    /// <summary>
    /// A null callback skips the callback match and only needs a current flight. The returned
    /// status must repeat the flight's intent, account, plan and environment, plus this region and
    /// the windows platform, or it is rejected.
    /// </summary>
    public async Task<PurchaseIntentStatus> GetPurchaseIntentStatusAsync(
        PurchaseCompletionCallback callback = null,
        CancellationToken cancellationToken = default)
    {
        if (!_accessTokenProvider.TryCaptureAuthenticatedSession(out var expectedSession))
        {
            throw new AccountException(AccountErrorKind.ReauthRequired, "AUTH_REQUIRED", "sign in required");
        }
        if (!_accessTokenProvider.TryCaptureLoginEpoch(out var expectedEpoch))
        {
            throw new AccountException(AccountErrorKind.ReauthRequired, "AUTH_REQUIRED", "sign in required");
        }
        var flight = CurrentPurchaseFlight;
        if (flight == null ||
            (callback is not null && !flight.Matches(
                callback, expectedSession.AccountId, AccountEndpoint,
                CommerceEnvironment, DateTimeOffset.UtcNow)))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest, "INVALID_PURCHASE_CALLBACK", "purchase callback does not match the current account");
        }
        var status = await _accountProfileClient.GetPurchaseIntentStatusAsync(
            flight.IntentId, _accessTokenProvider, cancellationToken)
            .ConfigureAwait(false);
        // Intent and account ids use PurchaseFlight.ConstantTimeEquals, and the remaining fields
        // use ordinal comparison. An epoch change during the await is also reported as an unbound
        // status.
        if (!_accessTokenProvider.IsCurrentLoginEpoch(expectedEpoch)
            || !PurchaseFlight.ConstantTimeEquals(status.IntentId, flight.IntentId)
            || !PurchaseFlight.ConstantTimeEquals(status.AccountId, flight.AccountId)
            || !string.Equals(status.Region, AccountEndpoint.ExpectedLeaseRegion, StringComparison.Ordinal)
            || !string.Equals(status.PlanId, flight.PlanId, StringComparison.Ordinal)
            || !string.Equals(status.Platform, "windows", StringComparison.Ordinal)
            || !string.Equals(status.Environment, flight.Environment, StringComparison.Ordinal))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest,
                "INVALID_PURCHASE_CALLBACK",
                "purchase status is not bound to the current account");
        }
        // Once the server reports a transaction id, the flight is rebound to it and saved. If
        // binding or saving fails, the status is rejected instead of returned.
        if (status.TransactionId is not null)
        {
            var bound = flight.BoundTo(status.TransactionId);
            if (bound == null || !_purchaseFlightStore.Save(bound)) {
                throw new AccountException(AccountErrorKind.InvalidRequest,
                    "INVALID_PURCHASE_CALLBACK", "purchase transaction binding is invalid");
            }
        }
        return status;
    }

    public Task<PurchaseIntentStatus> GetCurrentPurchaseIntentStatusAsync(
        CancellationToken cancellationToken = default)
        => GetPurchaseIntentStatusAsync(cancellationToken: cancellationToken);

    /// <summary>
    /// Without an id, the stored flight is cleared outright. With an id, the id is passed to the
    /// store's intent-specific overload.
    /// </summary>
    public bool ClearPurchaseFlight(string intentId = null)
        => intentId is null
            ? _purchaseFlightStore.Clear()
            : _purchaseFlightStore.Clear(intentId);
}
