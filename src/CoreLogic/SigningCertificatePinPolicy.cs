/*
 * Compares a signer's SHA256 thumbprint against a required current pin and an optional next pin,
 * after normalizing each to the same uppercase hex form.
 */
using System;
using System.Linq;

namespace SelvoNor.CoreLogic;

public static class SigningCertificatePinPolicy
{
    public static bool Matches(string? signerSha256, string? currentPin, string? nextPin)
    {
        // A missing or malformed current pin fails the match even when the next pin would have
        // matched.
        if (!TryNormalize(signerSha256, out var normalizedSigner) ||
            !TryNormalize(currentPin, out var normalizedCurrentPin))
        {
            return false;
        }

        return string.Equals(normalizedSigner, normalizedCurrentPin, StringComparison.Ordinal) ||
               (TryNormalize(nextPin, out var normalizedNextPin) &&
                string.Equals(normalizedSigner, normalizedNextPin, StringComparison.Ordinal));
    }

    public static bool TryNormalize(string? value, out string normalized)
    {
        normalized = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Whitespace, colons and dashes are dropped, so "ab:cd:…" and "AB CD …" normalize alike;
        // the result must be exactly 64 hex digits, the length of a SHA256 hash.
        var hex = new string(value
            .Where(c => !char.IsWhiteSpace(c) && c is not ':' and not '-')
            .ToArray());
        if (hex.Length != 64 || hex.Any(c => !Uri.IsHexDigit(c)))
        {
            return false;
        }

        normalized = hex.ToUpperInvariant();
        return true;
    }
}
