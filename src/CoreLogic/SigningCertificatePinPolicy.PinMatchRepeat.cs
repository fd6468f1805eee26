/*
 * Compares a signer certificate SHA-256 hash against a required current pin and an optional next
 * pin. Each value is normalized first by removing separators and upper-casing it. An invalid
 * signer hash or current pin fails the match outright, while an invalid next pin only disables
 * that alternative.
 */
using System;
using System.Linq;

namespace SelvoNor.CoreLogic;

public static class SigningCertificatePinPolicy
{
    public static bool Matches(string? signerSha256, string? currentPin, string? nextPin)
    {
        if (!TryNormalize(signerSha256, out var signer)
            || !TryNormalize(currentPin, out var current))
        {
            return false;
        }

        return string.Equals(signer, current, StringComparison.Ordinal)
            || (TryNormalize(nextPin, out var next)
                && string.Equals(signer, next, StringComparison.Ordinal));
    }

    public static bool TryNormalize(string? value, out string normalized)
    {
        normalized = "";
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Whitespace, colons and hyphens are dropped, so 32 colon-separated hex pairs compact to
        // 64 characters. Upper-casing then makes them comparable with the uppercase output of
        // Convert.ToHexString.
        var compact = new string(value.Where(c => !char.IsWhiteSpace(c) && c != ':' && c != '-').ToArray());
        if (compact.Length != 64 || compact.Any(c => !Uri.IsHexDigit(c)))
        {
            return false;
        }

        normalized = compact.ToUpperInvariant();
        return true;
    }
}
