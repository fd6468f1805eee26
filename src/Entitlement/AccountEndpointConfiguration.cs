/*
 * Builds an account region and endpoint resolver from the assembly's metadata attributes, and
 * checks a saved credential against the endpoint it resolves to. FromAssembly reads the metadata
 * keys, checks the staging flag and the optional base URLs, picks a region through
 * ResolveConfiguredRegion, and passes the URLs to AccountEndpointResolver. ResolveStoredEndpoint
 * resolves by the saved credential's region or a default, then ValidateStoredEndpoint throws
 * RegionMismatch when the region or saved authority disagrees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SelvoNor.Entitlement;

public static class AccountEndpointConfiguration
{
    public static (AccountRegion Region, AccountEndpointResolver Resolver) FromAssembly(Assembly assembly, string? preferredLanguage = null)
    {
        // ToDictionary throws ArgumentException if two metadata attributes share a key.
        var metadata = assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .ToDictionary(item => item.Key, item => item.Value, StringComparer.Ordinal);
        // A missing region key behaves as "auto".
        var configuredRegion = metadata.GetValueOrDefault("PririliaAccountRegion") ?? "auto";
        // A missing flag counts as false, while any other text that bool.TryParse rejects stops
        // startup.
        if (!bool.TryParse(metadata.GetValueOrDefault("PririliaArtifactBoundLeaseStaging") ?? "false", out var artifactBoundStaging))
        {
            throw new InvalidOperationException("PririliaArtifactBoundLeaseStaging is invalid");
        }
        // Staging builds must name "global" explicitly, so automatic detection can never route
        // them to Cn.
        if (artifactBoundStaging && !string.Equals(configuredRegion, "global", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Artifact-bound staging builds must pin the Global region");
        }
        string? countryCode = null;
        // CurrentRegion can throw ArgumentException, so countryCode stays null and automatic
        // detection falls through to Global unless a language is given.
        try { countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName; } catch (ArgumentException) { }
        var region = ResolveConfiguredRegion(configuredRegion, countryCode, preferredLanguage);
        Uri? globalBaseUri = null;
        // A missing or blank URL leaves the Uri null; only non-blank text that is not an absolute
        // URI throws.
        if (metadata.TryGetValue("PririliaGlobalAccountAPIBaseURL", out var globalUrl) &&
            !string.IsNullOrWhiteSpace(globalUrl) &&
            !Uri.TryCreate(globalUrl, UriKind.Absolute, out globalBaseUri))
        {
            throw new InvalidOperationException("PririliaGlobalAccountAPIBaseURL is invalid");
        }
        Uri? cnBaseUri = null;
        if (metadata.TryGetValue("PririliaCNAccountAPIBaseURL", out var cnUrl) &&
            !string.IsNullOrWhiteSpace(cnUrl) &&
            !Uri.TryCreate(cnUrl, UriKind.Absolute, out cnBaseUri))
        {
            throw new InvalidOperationException("PririliaCNAccountAPIBaseURL is invalid");
        }
        return (region, new AccountEndpointResolver(globalBaseUri, cnBaseUri, allowInsecureUrls: false, artifactBoundStaging));
    }

    public static AccountRegion ResolveConfiguredRegion(string? rawRegion, string? countryCode, string? preferredLanguage = null)
    {
        // Explicit values win over country and language. With "auto", "zh-Hans" gives Cn and "en"
        // gives Global even when countryCode is "CN". With no language, countryCode "cn" gives Cn.
        if (string.Equals(rawRegion, "cn", StringComparison.OrdinalIgnoreCase)) return AccountRegion.Cn;
        if (string.Equals(rawRegion, "global", StringComparison.OrdinalIgnoreCase)) return AccountRegion.Global;
        if (string.IsNullOrWhiteSpace(rawRegion) || string.Equals(rawRegion, "auto", StringComparison.OrdinalIgnoreCase))
        {
            if (!string.IsNullOrWhiteSpace(preferredLanguage) &&
                !string.Equals(preferredLanguage, "auto", StringComparison.OrdinalIgnoreCase))
            {
                return preferredLanguage.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
                    ? AccountRegion.Cn
                    : AccountRegion.Global;
            }
            return string.Equals(countryCode, "CN", StringComparison.OrdinalIgnoreCase) ? AccountRegion.Cn : AccountRegion.Global;
        }
        // Any other value, such as "eu", throws.
        throw new InvalidOperationException("PririliaAccountRegion must be auto, global or cn");
    }

    public static void ValidateStoredEndpoint(StoredAccountCredential stored, AccountEndpoint endpoint)
    {
        // The region must match. A saved authority must equal the endpoint's AbsoluteUri, ignoring
        // case and trailing slashes. An empty authority skips the URL check.
        if (stored.Region != endpoint.Region ||
            (!string.IsNullOrEmpty(stored.EndpointAuthority) &&
             !string.Equals(
                 stored.EndpointAuthority.TrimEnd('/'),
                 endpoint.ApiBaseUri.AbsoluteUri.TrimEnd('/'),
                 StringComparison.OrdinalIgnoreCase)))
        {
            throw new AccountException(
                AccountErrorKind.RegionMismatch,
                "AUTH_REGION_MISMATCH",
                "stored account route does not match configured endpoint");
        }
    }

    public static AccountEndpoint ResolveStoredEndpoint(
        ITokenStore store,
        AccountEndpointResolver resolver,
        AccountRegion defaultRegion = AccountRegion.Global)
    {
        return ResolveStoredEndpoint(store.Load(), resolver, defaultRegion);
    }

    public static AccountEndpoint ResolveStoredEndpoint(
        StoredAccountCredential? stored,
        AccountEndpointResolver resolver,
        AccountRegion defaultRegion = AccountRegion.Global)
    {
        // With no saved credential, the default region is resolved and nothing is validated.
        var endpoint = resolver.Resolve(stored?.Region ?? defaultRegion);
        if (stored is not null) ValidateStoredEndpoint(stored, endpoint);
        return endpoint;
    }
}
