/*
 * Runs a credential-using operation once, and on a TOKEN_ROTATED failure polls reload up to 5
 * times, 200 ms apart, for a fresh refresh token. The account id, region and endpoint must stay
 * unchanged, otherwise it throws Cancelled. A changed token gets exactly one retry, and that
 * retry's failures propagate. If the token never changes, the original rotation error is rethrown
 * after roughly one second of waiting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Entitlement;

/// <summary>refresh_token 已被轮换（TOKEN_ROTATED）时，重新读取存储的凭据并用新
/// refresh_token 重试；账号、区域或端点变化则取消。</summary>
internal static class RefreshRotationRetry
{
    internal const int ReloadAttempts = 5;

    internal static readonly TimeSpan ReloadInterval = TimeSpan.FromMilliseconds(200);

    internal static bool IsRotated(Exception error) =>
        error is AccountException accountError && accountError.ErrorCode == "TOKEN_ROTATED";

    /// <summary>
    /// Returns the credential that actually succeeded, so callers can persist the reloaded one.
    /// </summary>
    internal static async Task<(StoredAccountCredential, T)> RunAsync<T>(
        StoredAccountCredential stored,
        Func<StoredAccountCredential?> reload,
        Func<StoredAccountCredential, Task<T>> attempt,
        Func<TimeSpan, CancellationToken, Task>? pause = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await attempt(stored).ConfigureAwait(false);
            return (stored, result);
        }
        catch (AccountException ex) when (IsRotated(ex))
        {
            for (var i = 0; i < ReloadAttempts; i++)
            {
                // A null reload, meaning no stored credential, counts as a session change and
                // cancels.
                var current = reload();
                if (current is null
                    || !string.Equals(current.AccountId, stored.AccountId, StringComparison.Ordinal)
                    || current.Region != stored.Region
                    || !string.Equals(current.EndpointAuthority, stored.EndpointAuthority, StringComparison.Ordinal))
                {
                    throw new AccountException(AccountErrorKind.Cancelled, "CANCELLED", "account session changed during refresh");
                }
                if (!string.Equals(current.RefreshToken, stored.RefreshToken, StringComparison.Ordinal))
                {
                    var result = await attempt(current).ConfigureAwait(false);
                    return (current, result);
                }
                // The pause is injectable, and the delay still runs after the last poll before
                // rethrowing.
                Func<TimeSpan, CancellationToken, Task> delay = pause ?? Task.Delay;
                await delay(ReloadInterval, cancellationToken).ConfigureAwait(false);
            }
            // The bare throw rethrows the original TOKEN_ROTATED exception with its stack.
            throw;
        }
    }
}
