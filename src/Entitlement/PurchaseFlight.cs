/*
 * Supplies the random and encoding pieces of a PKCE exchange and the timing constants of a
 * purchase checkout: SecureRandomSource draws characters from a cryptographic generator, PkcePair
 * hashes the resulting verifier, and Base64Url encodes the digest.
 */
namespace SelvoNor.Entitlement;

using System.Security.Cryptography;
using System.Text;

internal static class Base64Url
{
    public static string Encode(byte[] data)
    {
        // Standard Base64 with padding removed and '+' and '/' swapped for '-' and '_'; a 32-byte
        // SHA-256 digest becomes 43 characters.
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

internal static class SecureRandomSource
{
    private const string DefaultAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

    public static string Token(int length = 43, string? alphabet = null)
    {
        var chars = alphabet ?? DefaultAlphabet;
        var buffer = new byte[length];
        RandomNumberGenerator.Fill(buffer);
        var result = new StringBuilder(length);
        foreach (var b in buffer)
        {
            // Each random byte picks one character by its value modulo the alphabet size, so the
            // token has exactly length characters.
            result.Append(chars[b % chars.Length]);
        }

        return result.ToString();
    }
}

public sealed record PkcePair(string Verifier, string Challenge)
{
    public static PkcePair Generate()
    {
        var verifier = SecureRandomSource.Token(64);
        return new PkcePair(verifier, ComputeChallenge(verifier));
    }

    public static string ComputeChallenge(string verifier)
    {
        if (string.IsNullOrEmpty(verifier))
        {
            throw new ArgumentException("verifier required", nameof(verifier));
        }

        var hash = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(verifier));
        return Base64Url.Encode(hash);
    }
}

public static class PurchaseFlightPolicy
{
    public static readonly TimeSpan CheckoutTtl = TimeSpan.FromMinutes(15);
    public static TimeSpan CheckoutTTL => CheckoutTtl;
    public static readonly TimeSpan ServerRetention = TimeSpan.FromHours(24);
    /// <summary>
    /// Twenty-four hours minus fifteen minutes, giving 23 hours 45 minutes.
    /// </summary>
    public static readonly TimeSpan StatusRecoveryWindow = ServerRetention - CheckoutTtl;
}
