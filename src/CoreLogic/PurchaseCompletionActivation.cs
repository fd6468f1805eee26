/*
 * Validates the deep link received after a browser purchase and extracts its intent id and return
 * nonce. Every entry point funnels into TryParseCallback(Uri), which checks the exact scheme, host
 * and path and then requires a query of exactly two named parameters, each matched by an anchored
 * regex. FromArguments and FromArgumentsCallback scan process or activation arguments and return
 * the first match. A separate string marker of account plus UTC receive time records a purchase
 * pending reconciliation, and it is accepted only for a matching or wildcard account inside a time
 * window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Deep-link callback received after a purchase completes in the system browser.
/// Route-only shape: `jemdocapture://commerce/complete?intent_id=...&amp;return_nonce=...`
/// </summary>
public sealed record PurchaseCompletionCallback(
    string IntentId,
    string ReturnNonce);

/// <summary>
/// Desktop purchase completion callback.
///
/// Only the route-only `/complete?intent_id=...&amp;return_nonce=...` shape is accepted.
/// Both fields are validated with strict regex patterns and no other
/// query parameters are allowed.
/// </summary>
public static class PurchaseCompletionActivation
{
    public const string Scheme = "jemdocapture";
    public const string Host = "commerce";
    public const string CompletionPath = "/complete";
    public const string PendingReconciliationSettingKey =
        "ccdp.purchase.pending_reconciliation.v1";

    /// <summary>
    /// A marker older than 72 hours no longer counts as pending, while one up to 5 minutes in the
    /// future is tolerated for clock differences.
    /// </summary>
    private static readonly TimeSpan PendingReconciliationLifetime = TimeSpan.FromHours(72);
    private static readonly TimeSpan ClockSkewTolerance = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Intent ids are "pi_" followed by exactly 32 lowercase hex digits, anchored at both ends with
    /// \A and \z; NonBacktracking keeps matching linear in input length.
    /// </summary>
    private static readonly Regex IntentIdPattern = new(
        @"\Api_[a-f0-9]{32}\z",
        RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);

    /// <summary>
    /// Nonces are 43 to 128 characters drawn from letters, digits, '_' and '-', so 42 or 129
    /// characters fail.
    /// </summary>
    private static readonly Regex ReturnNoncePattern = new(
        @"\A[A-Za-z0-9_-]{43,128}\z",
        RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);

    /// <summary>True for a well-formed intent identifier.</summary>
    public static bool IsValidIntentId(string? value) =>
        value is not null && IntentIdPattern.IsMatch(value);

    public static bool IsValidReturnNonce(string? value) =>
        value is not null && ReturnNoncePattern.IsMatch(value);

    /// <summary>
    /// Parse a Purchase Completion callback from a raw activation string.
    /// </summary>
    public static bool TryParse(string? raw, out Uri? activationUri)
    {
        activationUri = null;
        // Null, relative or malformed strings fail here.
        if (!Uri.TryCreate(raw, UriKind.Absolute, out var uri)) return false;

        if (!IsCanonicalRoute(uri)) return false;
        // The parsed fields are discarded here; only the validated Uri is handed back.
        if (!TryParseCallback(uri, out _)) return false;

        activationUri = uri;
        return true;
    }

    /// <summary>Parse from an already-constructed Uri. Convenience overload
    /// so callers holding an activation Uri don't need to re-stringify.</summary>
    public static bool TryParse(Uri? candidate, out PurchaseCompletionCallback? callback)
    {
        callback = null;
        // A null Uri returns false rather than throwing.
        return candidate is not null && TryParseCallback(candidate, out callback);
    }

    /// <summary>Parse callback fields from a raw URI string for tests and non-UI callers.</summary>
    public static bool TryParseCallback(string? raw, out PurchaseCompletionCallback? callback)
    {
        callback = null;
        return Uri.TryCreate(raw, UriKind.Absolute, out var uri)
               && TryParseCallback(uri, out callback);
    }

    public static bool TryParseCallback(Uri? candidate, out PurchaseCompletionCallback? callback)
    {
        callback = null;

        if (candidate is null || !IsCanonicalRoute(candidate)) return false;

        if (!TryParseStrictQuery(candidate.Query, out var values)) return false;
        // Both fields must be present and pass their patterns; Count != 2 is checked alongside
        // TryParseStrictQuery, which already rejects unknown or repeated names.
        if (!values.TryGetValue("intent_id", out var intentId)
            || !values.TryGetValue("return_nonce", out var returnNonce)
            || values.Count != 2
            || !IsValidIntentId(intentId)
            || !IsValidReturnNonce(returnNonce))
        {
            return false;
        }

        callback = new PurchaseCompletionCallback(intentId, returnNonce);
        return true;
    }

    /// <summary>
    /// Find the FIRST valid Purchase Completion URL in a set of process
    /// arguments or activation arguments. Null when none.
    /// </summary>
    public static Uri? FromArguments(IEnumerable<string> arguments) =>
        arguments
            .Select(a => TryParse(a, out var uri) ? uri : null)
            .FirstOrDefault(uri => uri is not null);

    /// <summary>
    /// Same first-match scan as FromArguments but yields the parsed fields; Select is lazy, so
    /// arguments after the first match are never parsed.
    /// </summary>
    public static PurchaseCompletionCallback? FromArgumentsCallback(IEnumerable<string> arguments) =>
        arguments
            .Select(a => TryParseCallback(a, out var callback) ? callback : null)
            .FirstOrDefault(callback => callback is not null);

    /// <summary>
    /// Build the pending reconciliation marker: account (or "*") and the UTC receive time.
    /// </summary>
    public static string CreatePendingReconciliationMarker(string? accountId, DateTimeOffset receivedAtUtc)
    {
        // A blank or null account becomes the wildcard "*"; the time is converted to UTC and
        // written in round-trip "O" format, e.g. account "a1" gives "a1|" plus the ISO 8601
        // timestamp.
        var account = string.IsNullOrWhiteSpace(accountId) ? "*" : accountId.Trim();
        return account + "|" + receivedAtUtc.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
    }

    public static bool IsPendingReconciliationForAccount(
        string? marker,
        string? accountId,
        DateTimeOffset nowUtc)
    {
        if (string.IsNullOrWhiteSpace(marker) || string.IsNullOrWhiteSpace(accountId)) return false;
        // Splitting at the last '|' lets an account containing '|' still parse, since the
        // timestamp has none; an empty account or empty timestamp is rejected.
        var separator = marker.LastIndexOf('|');
        if (separator <= 0 || separator == marker.Length - 1) return false;

        var markerAccount = marker[..separator];
        // Accounts match ordinally and case-sensitively, and a wildcard marker matches any
        // non-blank account.
        if (markerAccount != "*" && !string.Equals(markerAccount, accountId, StringComparison.Ordinal)) return false;
        if (!DateTimeOffset.TryParse(
                marker[(separator + 1)..],
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out var receivedAtUtc))
        {
            return false;
        }

        var age = nowUtc.ToUniversalTime() - receivedAtUtc.ToUniversalTime();
        // The age window is [-5 min, 72 h]: a marker received 71 h ago passes, while one from 73 h
        // ago or 10 minutes ahead fails.
        return age >= -ClockSkewTolerance && age <= PendingReconciliationLifetime;
    }

    /// <summary>
    /// Scheme and host compare case-insensitively and the path compares exactly; any user info,
    /// non-default port or fragment fails.
    /// </summary>
    private static bool IsCanonicalRoute(Uri candidate) =>
        string.Equals(candidate.Scheme, Scheme, StringComparison.OrdinalIgnoreCase)
        && string.Equals(candidate.Host, Host, StringComparison.OrdinalIgnoreCase)
        && string.Equals(candidate.AbsolutePath, CompletionPath, StringComparison.Ordinal)
        && string.IsNullOrEmpty(candidate.UserInfo)
        && candidate.IsDefaultPort
        && string.IsNullOrEmpty(candidate.Fragment);

    private static bool TryParseStrictQuery(
        string? query,
        out Dictionary<string, string> values)
    {
        values = new Dictionary<string, string>(StringComparer.Ordinal);
        // Strips the leading '?' that Uri.Query carries; an empty or absent query fails.
        var raw = query?.StartsWith("?", StringComparison.Ordinal) == true
            ? query[1..]
            : query;
        if (string.IsNullOrEmpty(raw)) return false;

        foreach (var pair in raw.Split('&'))
        {
            var separator = pair.IndexOf('=');
            // Each pair needs a non-empty name and value, so a trailing '&' or a doubled "&&"
            // makes an empty pair and fails.
            if (separator <= 0 || separator == pair.Length - 1) return false;
            string name;
            string value;
            try
            {
                // Names and values are percent-decoded before checking, so a percent-encoded
                // parameter name still matches.
                name = Uri.UnescapeDataString(pair[..separator]);
                value = Uri.UnescapeDataString(pair[(separator + 1)..]);
            }
            catch (UriFormatException)
            {
                return false;
            }
            // Only the two known names are allowed, values must be non-empty after decoding, and
            // TryAdd rejects a repeated name.
            if (name is not "intent_id" and not "return_nonce" || string.IsNullOrEmpty(value)
                || !values.TryAdd(name, value))
            {
                return false;
            }
        }

        return true;
    }
}
