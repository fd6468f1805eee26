/*
 * Keeps one credential and a logout tombstone in fields, so nothing outlives the instance. Save
 * replaces the credential and drops any pending logout. Clear removes only the credential and
 * leaves the tombstone in place.
 */
namespace SelvoNor.Entitlement;

public sealed class InMemoryTokenStore : ITokenStore
{
    private StoredAccountCredential? _stored;
    private StoredAccountCredential? _logoutPendingCredential;
    private bool _logoutPending;

    public void Save(string refreshToken, string accountId, AccountEndpoint endpoint)
    {
        _stored = new StoredAccountCredential(
            refreshToken,
            accountId,
            endpoint.Region,
            endpoint.ApiBaseUri.AbsoluteUri);
        _logoutPending = false;
        _logoutPendingCredential = null;
    }

    public StoredAccountCredential? Load()
    {
        return _stored;
    }

    public void Clear()
    {
        _stored = null;
    }

    public void WriteLogoutTombstone(StoredAccountCredential credential)
    {
        _logoutPending = true;
        _logoutPendingCredential = credential;
    }

    /// <summary>
    /// A tombstone with no credential, or a null argument, matches anything; otherwise the two are
    /// compared with ==.
    /// </summary>
    public bool IsLogoutPending(StoredAccountCredential credential)
    {
        return _logoutPending &&
               (_logoutPendingCredential is null ||
                credential is null ||
                _logoutPendingCredential == credential);
    }

    public void ClearLogoutTombstone(StoredAccountCredential credential)
    {
        // Clearing is stricter than matching. A tombstone with no credential is cleared only by a
        // null argument, and a specific one only by an equal non-null credential. Any other call
        // does nothing.
        if (!_logoutPending ||
            (_logoutPendingCredential is null
                ? credential is not null
                : credential is null || _logoutPendingCredential != credential))
        {
            return;
        }

        _logoutPending = false;
        _logoutPendingCredential = null;
    }
}
