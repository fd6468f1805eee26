/*
 * Fixes which failure codes IsSessionRejected treats as a rejected session: the three credential
 * refusals count, while network errors, HTTP status text and null do not.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class AccountSessionNoticePolicyTests
{
    [Theory]
    [InlineData("AUTH_REAUTH_REQUIRED", true)]
    [InlineData("TOKEN_REUSED", true)]
    [InlineData("AUTH_ACCOUNT_MISMATCH", true)]
    [InlineData("NETWORK", false)]
    [InlineData("HTTP 503", false)]
    [InlineData(null, false)]
    public void OnlyARefusedCredentialCountsAsARejectedSession(string? code, bool rejected) =>
        Assert.Equal(rejected, AccountSessionNoticePolicy.IsSessionRejected(code));
}
