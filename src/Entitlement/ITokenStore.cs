using System.Runtime.Versioning;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

namespace SelvoNor.Entitlement;

/// <summary>
/// Stores the refresh credential and a logout tombstone that marks a logout still pending for that
/// credential.
/// </summary>
public interface ITokenStore
{
    void Save(string refreshToken, string accountId, AccountEndpoint endpoint);
    StoredAccountCredential Load();
    void Clear();
    void WriteLogoutTombstone(StoredAccountCredential credential);
    bool IsLogoutPending(StoredAccountCredential credential);
    void ClearLogoutTombstone(StoredAccountCredential credential);

    /// <summary>
    /// Runs <paramref name="commit"/> only while <paramref name="expected"/> is still the stored
    /// credential, serialised against other commits on this store.
    /// </summary>
    bool TryCommitIfCurrent(StoredAccountCredential expected, Func<bool> commit)
    {
        lock (this)
        {
            return Load() == expected && commit();
        }
    }
}
