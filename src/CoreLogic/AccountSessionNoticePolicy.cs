namespace SelvoNor.CoreLogic;

/// <summary>
/// Which failure of a cold-start session restore means the stored credential itself was refused
/// (the user must sign in again), as against a network or service fault that a later try may clear.
/// </summary>
public static class AccountSessionNoticePolicy
{
    /// <summary>
    /// True for the codes the account service and the restore give a refused session: a refresh that
    /// needs a new sign-in, a reused (revoked) refresh token, a missing session, or a refresh answer
    /// for another or an invalid account. Null and every other code are false.
    /// </summary>
    public static bool IsSessionRejected(string? failureCode) => failureCode is
        "AUTH_REAUTH_REQUIRED" or "TOKEN_REUSED" or "AUTH_REQUIRED"
        or "AUTH_ACCOUNT_MISMATCH" or "INVALID_ACCOUNT_ID";
}
