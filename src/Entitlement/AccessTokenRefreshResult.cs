using System;

namespace SelvoNor.Entitlement;

/// <summary>
/// Result of an access-token login/refresh: the token, its lifetime in seconds
/// and the account it belongs to, plus optional callbacks.
/// </summary>
/// <remarks>
///   - <see cref="CommitCredential"/> commits the credential; returns <c>true</c>
///     to continue, <c>false</c> otherwise.
///   - <see cref="OnCredentialCommitFailed"/> runs when a committed credential
///     has to be rolled back.
///   - <see cref="OnSessionCleared"/> runs when the session is cleared.
///
/// All three default to <c>null</c>.
/// </remarks>
public sealed record AccessTokenRefreshResult(
    string? AccessToken,
    int? ExpiresIn,
    string? AccountId,
    Func<bool>? CommitCredential = null,
    Action? OnCredentialCommitFailed = null,
    Action? OnSessionCleared = null);
