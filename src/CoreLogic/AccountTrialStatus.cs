/*
 * Decodes and validates the server's version-1 account trial payload into an AccountTrialStatus
 * record, and decides from that record plus a registration trial policy whether a trial can be
 * claimed. Decode throws JsonException for any shape or consistency violation instead of returning
 * a partial record. Only "active" and "expired" carry days and timestamps, and every other status
 * must send them as JSON null.
 */
using System.Globalization;
using System.Text.Json;
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>Server-owned account trial facts exposed through the gift API.</summary>
public sealed record AccountTrialStatus(
    bool Eligible,
    string Status,
    int? Days,
    DateTimeOffset? StartedAt,
    DateTimeOffset? ExpiresAt)
{
    /// <summary>
    /// Claiming requires an eligible record in the "available" state and an enabled policy whose
    /// start event is "explicit_claim"; a null status or null policy gives false rather than
    /// throwing.
    /// </summary>
    public static bool CanClaim(AccountTrialStatus? status, RegistrationTrialPolicy policy) =>
        status != null &&
        status.Eligible &&
        status.Status is "available" &&
        policy != null &&
        policy.Enabled &&
        policy.StartEvent is "explicit_claim";

    public static AccountTrialStatus Decode(JsonElement value)
    {
        JsonException Invalid() => new("Invalid account trial status");
        // All six keys must be present even when their values are null, and the version must be
        // exactly the integer 1, so a missing key, a fractional version or a non-boolean eligible
        // value fails here.
        if (value.ValueKind is not JsonValueKind.Object ||
            !value.TryGetProperty("version", out var version) ||
            version.ValueKind is not JsonValueKind.Number ||
            !version.TryGetInt32(out var apiVersion) ||
            apiVersion is not 1 ||
            !value.TryGetProperty("eligible", out var eligible) ||
            eligible.ValueKind is not (JsonValueKind.True or JsonValueKind.False) ||
            !value.TryGetProperty("status", out var statusElement) ||
            statusElement.ValueKind is not JsonValueKind.String ||
            !value.TryGetProperty("days", out var daysElement) ||
            !value.TryGetProperty("started_at", out var startedElement) ||
            !value.TryGetProperty("gift_expires_at", out var expiresElement))
            throw Invalid();

        var status = statusElement.GetString()!;
        // Unknown status words are rejected, and eligible must be true exactly when status is
        // "available", so eligible true with "pending", or false with "available", fails.
        if (status is not ("available" or "active" or "expired" or "used" or "pending" or "unavailable") ||
            eligible.GetBoolean() != (status is "available"))
            throw Invalid();

        if (status is "active" or "expired")
        {
            // Days must lie in 1..365 and match the timestamps: the span is rounded up to whole
            // days, so 6.5 days between start and expiry needs days = 7, and an expiry at or
            // before the start fails.
            if (daysElement.ValueKind is not JsonValueKind.Number ||
                !daysElement.TryGetInt32(out var days) ||
                days is < 1 or > 365 ||
                startedElement.ValueKind is not JsonValueKind.String ||
                expiresElement.ValueKind is not JsonValueKind.String ||
                !DateTimeOffset.TryParse(
                    startedElement.GetString(), CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var startedAt) ||
                !DateTimeOffset.TryParse(
                    expiresElement.GetString(), CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var expiresAt) ||
                expiresAt <= startedAt ||
                Math.Ceiling((expiresAt - startedAt).TotalDays) != days)
                throw Invalid();
            // Eligible is false here, which the earlier check already requires because these
            // statuses are not "available".
            return new AccountTrialStatus(false, status, days, startedAt, expiresAt);
        }

        // Non-trial states must send explicit JSON nulls, so any value, even 0 or a string, is
        // rejected.
        if (daysElement.ValueKind is not JsonValueKind.Null ||
            startedElement.ValueKind is not JsonValueKind.Null ||
            expiresElement.ValueKind is not JsonValueKind.Null)
            throw Invalid();
        return new AccountTrialStatus(eligible.GetBoolean(), status, null, null, null);
    }
}
