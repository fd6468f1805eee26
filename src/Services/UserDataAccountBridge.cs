/*
 * Builds a sync credential that stays usable only while the login session and account binding stay
 * the same. PrepareAsync checks the captured login epoch against the binding's account and the
 * current binding, then fetches a token. It gives the credential a staleness check and a refresh
 * callback that repeat those checks. Any failed check throws UserDataSyncException with
 * "STALE_SESSION".
 */
using System;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;

namespace SelvoNor.Services;

public static class UserDataAccountBridge
{
    public static async Task<UserDataCredential> PrepareAsync(
        SessionAccessTokenProvider provider,
        UserDataBinding binding,
        Func<UserDataBinding> currentBinding,
        System.Threading.CancellationToken ct)
    {
        binding.Validate();
        if (!provider.TryCaptureLoginEpoch(out var epoch) ||
            epoch.AccountId != binding.AccountId.ToString("D") ||
            currentBinding() != binding) throw new UserDataSyncException("STALE_SESSION");
        var token = await provider.GetAccessTokenAsync(ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(token) || !Snapshot()) throw new UserDataSyncException("STALE_SESSION");
        return new UserDataCredential(token, Snapshot, async (rejected, cancellation) =>
        {
            if (!Snapshot()) throw new UserDataSyncException("STALE_SESSION");
            var refreshed = await provider.RefreshAfterUnauthorizedAsync(rejected, cancellation).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(refreshed) || !Snapshot()) throw new UserDataSyncException("STALE_SESSION");
            return refreshed;
        });
        // This local function captures epoch and calls currentBinding on every use, so the
        // credential can detect a logout or a binding switch made after preparation.
        bool Snapshot() => provider.IsCurrentLoginEpoch(epoch) && currentBinding() == binding;
    }
}
