/*
 * Builds a WebView2 profile folder under a local data root that is separate for each region and
 * API endpoint, so browser state for different hosts or regions lands in different directories.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelvoNor.CoreLogic;

/// <summary>Derives the isolated account WebView profile path.</summary>
public static class AccountWebViewDataPath
{
    public static string Resolve(string localDataRoot, string region, Uri apiBaseUri)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(localDataRoot);
        ArgumentException.ThrowIfNullOrWhiteSpace(region);
        ArgumentNullException.ThrowIfNull(apiBaseUri);
        if (!apiBaseUri.IsAbsoluteUri ||
            (apiBaseUri.Scheme != Uri.UriSchemeHttps &&
             apiBaseUri.Scheme != Uri.UriSchemeHttp))
        {
            throw new ArgumentException(
                "Account API base URI must be absolute HTTP(S).", nameof(apiBaseUri));
        }

        // Only the authority part (scheme, host, port) feeds the hash, lowercased, so different
        // paths on one host share a folder while a different port gets another.
        var endpoint = apiBaseUri.GetLeftPart(UriPartial.Authority).TrimEnd('/')
            .ToLowerInvariant();
        // The first 16 hex characters of the SHA-256 digest keep the folder name short.
        var digest = Convert.ToHexString(
            SHA256.HashData(Encoding.UTF8.GetBytes(endpoint))).ToLowerInvariant()[..16];
        // The region is lowercased and reduced to ASCII letters, digits, '-' and '_', so "EU West"
        // becomes "euwest"; a region left empty after this is rejected.
        var normalizedRegion = new string(
            region.ToLowerInvariant()
                .Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_')
                .ToArray());
        if (normalizedRegion.Length is 0)
            throw new ArgumentException("Account region is invalid.", nameof(region));
        return Path.Combine(
            localDataRoot, "WebView2", "Account", $"{normalizedRegion}-{digest}");
    }
}
