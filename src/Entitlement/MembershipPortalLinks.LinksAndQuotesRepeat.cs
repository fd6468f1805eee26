/*
 * Builds and checks the web addresses the app opens for membership pages, checkout, trials and
 * subscription management, choosing between the Global and Cn route sets and an optional staging
 * set. Checkout links handed over by a server are accepted only when the host, path and query
 * match the plan id, and are then rebuilt with a canonical query and a return nonce fragment. Most
 * Try methods return null when a region, plan or environment has no route, and the matching
 * non-Try methods turn that null into an exception. A small JSON record at the end carries quote
 * figures for a grant.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

public static class MembershipPortalLinks
{
    /// <summary>
    /// Hosts accepted by IsAllowedManagementHost before any region or staging check, so they pass
    /// in every environment; comparison ignores case.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> ExternalManagementHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "customer-portal.paddle.com",
        "apps.apple.com",
        "play.google.com"
    };

    private static readonly MembershipPortalRouteSet Global = new(
        new Uri("https://store.studio-global.example/en/store/my-account/membership"),
        new Uri("https://capture.studio-global.example/en/pro"),
        new Uri("https://capture.studio-global.example/en/activate"));

    private static readonly MembershipPortalRouteSet Cn = new(
        new Uri("https://store.studio-cn.example/zh/store/my-account/membership"),
        new Uri("https://capture.studio-cn.example/zh/pro"),
        new Uri("https://capture.studio-cn.example/zh/activate"));

    /// <summary>
    /// Staging has only a Global set, so a staged Cn lookup finds no routes.
    /// </summary>
    private static readonly MembershipPortalRouteSet StagingGlobal = new(
        new Uri("https://staging-store.studio-test.example/en/store/my-account/membership"),
        new Uri("https://staging-capture.studio-test.example/en/dev-v2/pro"),
        new Uri("https://staging-capture.studio-test.example/en/activate"));

    /// <summary>
    /// Returns null instead of throwing: for any region other than Global or Cn, and for Cn
    /// whenever useStaging is true.
    /// </summary>
    public static MembershipPortalRouteSet TryForRegion(AccountRegion region, bool useStaging = false)
    {
        if (useStaging) return region == AccountRegion.Global ? StagingGlobal : null;
        return region switch
        {
            AccountRegion.Global => Global,
            AccountRegion.Cn => Cn,
            _ => null
        };
    }

    public static MembershipPortalRouteSet ForRegion(AccountRegion region, bool useStaging = false)
    {
        // An undefined enum value gets its own exception type, so callers can tell a bad argument
        // from a defined region that simply has no portal in this environment.
        if (!Enum.IsDefined(region)) throw new ArgumentOutOfRangeException(nameof(region), region, "Unsupported account region");
        return TryForRegion(region, useStaging)
            ?? throw new InvalidOperationException("No account portal is configured for this region and environment");
    }

    public static Uri FixedTermCheckout(AccountRegion region, string planId, bool useStaging = false)
    {
        if (region == AccountRegion.Cn && useStaging) return null;
        var area = region == AccountRegion.Cn ? "cn" : "global";
        // The plan must match one of the three periods exactly and case-sensitively; a v2 or ultra
        // id yields null.
        var period = new[] { "monthly", "quarterly", "annual" }.FirstOrDefault(value => planId == $"pro.{value}.{area}.v1");
        return period is null ? null : new Uri(ForRegion(region, useStaging).Membership, "/checkout/?pririlia_pro=" + period);
    }

    public static Uri TryAccountDetails(AccountRegion region, bool useStaging = false)
    {
        var routes = TryForRegion(region, useStaging);
        // Membership has no trailing slash, so "details" replaces its last segment, giving
        // .../my-account/details rather than .../membership/details.
        return routes is null ? null : new Uri(routes.Membership, "details");
    }

    public static Uri WebsiteDestination(
        AccountRegion region,
        MembershipWebsiteDestination destination,
        string planId = null,
        bool useStaging = false,
        bool membershipV2 = false,
        MembershipClientContext clientContext = null,
        string locale = null)
    {
        var routes = TryForRegion(region, useStaging);
        if (routes is null) return null;
        // With membershipV2 set, ComparePlans and Checkout both open the Pro page with a built
        // query; other destinations fall through to the switch below.
        if (membershipV2 && destination is MembershipWebsiteDestination.ComparePlans or MembershipWebsiteDestination.Checkout)
        {
            var query = new System.Collections.Generic.List<string>();
            var context = clientContext ?? MembershipClientContext.Configured();
            // Checkout needs a client context whose Channel is exactly "direct"; a null context
            // also fails this test.
            if (destination == MembershipWebsiteDestination.Checkout && context is not { Channel: "direct" }) return null;
            if (context is not null) query.Add(context.PublicQuery);
            var accountLocale = LanguageResolver.IsAccountValue(locale) ? LanguageResolver.ResolveAccount(locale, System.Globalization.CultureInfo.CurrentUICulture.Name) : "en";
            // Maps resolved account locales to page locales, such as zh-Hans to zh, pt-BR to pt
            // and system to en; any other value passes through unchanged, and a locale that
            // IsAccountValue rejects becomes en.
            var pageLocale = accountLocale == "zh-Hans" ? "zh" : accountLocale == "pt-BR" ? "pt" : accountLocale == "system" ? "en" : accountLocale;
            query.Add("locale=" + Uri.EscapeDataString(pageLocale));
            if (destination == MembershipWebsiteDestination.Checkout)
            {
                var area = region == AccountRegion.Cn ? "cn" : "global";
                // Only a v2 id for the region's own area is allowed, so for Cn
                // "pro.annual.global.v2" gives null; for "ultra.quarterly.global.v2" the period
                // added next is "quarterly".
                if (planId is null || !Regex.IsMatch(planId, $@"\A(pro|ultra)\.(monthly|quarterly|annual)\.{area}\.v2\z")) return null;
                query.Add("plan=" + Uri.EscapeDataString(planId));
                query.Add("period=" + planId.Split('.')[1]);
            }
            // Setting Query replaces any query on the Pro route; pieces are joined in order:
            // context query, locale, then plan and period.
            return new UriBuilder(routes.Pro) { Query = string.Join("&", query) }.Uri;
        }
        // Without membershipV2 the Checkout case gets "" for a null planId, which matches no
        // period in FixedTermCheckout and so yields null.
        Uri candidate = destination switch
        {
            MembershipWebsiteDestination.ComparePlans => routes.Pro,
            MembershipWebsiteDestination.Membership => routes.Membership,
            MembershipWebsiteDestination.Orders => new Uri(routes.Membership, "orders"),
            MembershipWebsiteDestination.Account => TryAccountDetails(region, useStaging),
            MembershipWebsiteDestination.Checkout => FixedTermCheckout(region, planId ?? "", useStaging),
            _ => null
        };
        return candidate;
    }

    public static Uri ForPurchase(
        Uri checkoutPage,
        string planId,
        string intentId,
        string returnNonce,
        bool startTrial = false,
        bool? useStaging = null)
        => TryForPurchase(checkoutPage, planId, intentId, returnNonce, startTrial, useStaging)
           ?? throw new ArgumentException("The server checkout URL or commerce handoff is invalid");

    /// <summary>
    /// Gives the server's checkout page with a canonical purchase query and the return nonce as
    /// fragment, or null when any id or the route itself fails validation.
    /// </summary>
    public static Uri TryForPurchase(
        Uri checkoutPage,
        string planId,
        string intentId,
        string returnNonce,
        bool startTrial = false,
        bool? useStaging = null)
    {
        if (checkoutPage is null ||
            !PurchaseFlight.IsValidPlanId(planId) ||
            !PurchaseCompletionActivation.IsValidIntentId(intentId) ||
            !PurchaseCompletionActivation.IsValidReturnNonce(returnNonce) ||
            !IsAllowedCheckoutRoute(checkoutPage, planId, useStaging))
        {
            return null;
        }

        var plan = planId;
        var intent = intentId;
        var builder = new UriBuilder(checkoutPage);
        // For an empty query ParseQuery returns an empty dictionary, which the first branch
        // ignores.
        var query = ParseQuery(checkoutPage.Query);

        // Backend may provide a minimal checkout URL without query parameters.
        if (string.IsNullOrEmpty(checkoutPage.Query))
        {
            builder.Query = BuildCommerceQuery(plan, intent);
        }
        else if (query is null ||
                 query.Count != 4 ||
                 !query.TryGetValue("plan", out var queuedPlan) ||
                 !query.TryGetValue("flow", out var flow) ||
                 !query.TryGetValue("intent_id", out var queuedIntent) ||
                 !query.TryGetValue("app_return", out var appReturn) ||
                 queuedPlan != plan ||
                 queuedIntent != intent ||
                 flow != "purchase" ||
                 appReturn != "1")
        {
            // A non-empty query must hold exactly plan, flow, intent_id and app_return, agree with
            // the given plan and intent, and say purchase and 1; anything else is refused rather
            // than merged.
            return null;
        }
        else
        {
            // Even a matching query is rewritten, so the key order and escaping always come from
            // BuildCommerceQuery.
            builder.Query = BuildCommerceQuery(plan, intent);
        }
        // IsAllowedCheckoutRoute refuses pages that already carry a fragment, so this is the only
        // fragment on the result.
        builder.Fragment = "return_nonce=" + Uri.EscapeDataString(returnNonce);
        return builder.Uri;
    }

    public static Uri ForTrial(
        AccountRegion region,
        string planId,
        bool useStaging = false)
        => TryForTrial(region, planId, useStaging)
           ?? throw new ArgumentException("The website trial route is not configured for this region or plan");

    public static Uri TryForTrial(
        AccountRegion region,
        string planId,
        bool useStaging = false)
    {
        // Trials exist only for Global v1 pro plans; the id is trimmed before the match, so "
        // pro.monthly.global.v1 " is accepted.
        if (region != AccountRegion.Global || string.IsNullOrWhiteSpace(planId)) return null;

        var plan = planId.Trim();
        if (!Regex.IsMatch(plan, @"^pro\.(monthly|quarterly|annual)\.global\.v1$", RegexOptions.CultureInvariant))
        {
            return null;
        }

        // Checked after the plan test, so staging still returns null for a valid plan id.
        if (useStaging) return null;

        var routes = TryForRegion(region, useStaging);
        return routes is null
            ? null
            : new UriBuilder(routes.Pro) { Query = "plan=" + Uri.EscapeDataString(plan) + "&flow=trial" }.Uri;
    }

    /// <summary>
    /// Every call throws, so this overload, which has no return nonce, never yields a link.
    /// </summary>
    public static Uri ForPurchase(Uri checkoutPage, string planId, string legacyIntent, bool startTrial = false)
        => throw new ArgumentException("A canonical return nonce is required for purchase handoff");

    /// <summary>
    /// Key order is fixed: plan, flow=purchase, intent_id, app_return=1.
    /// </summary>
    private static string BuildCommerceQuery(string planId, string intentId) =>
        $"plan={Uri.EscapeDataString(planId)}&flow=purchase&intent_id={Uri.EscapeDataString(intentId)}&app_return=1";

    /// <summary>
    /// The allowed host comes from the plan id's area, not from a region argument; a null
    /// useStaging counts as false.
    /// </summary>
    private static bool IsAllowedCheckoutRoute(Uri candidate, string planId, bool? useStaging)
    {
        if (!PurchaseFlight.IsValidCheckoutUrl(candidate) || !string.IsNullOrEmpty(candidate.Fragment)) return false;
        if (Regex.IsMatch(planId, @"\A(pro|ultra)\.(monthly|quarterly|annual)\.(global|cn)\.v2\z"))
        {
            // v2 plans may only use the store's /checkout/ path, compared exactly and
            // case-sensitively.
            if (candidate.AbsolutePath != "/checkout/") return false;
            var cn = planId.Contains(".cn.", StringComparison.Ordinal);
            return !useStaging.GetValueOrDefault() && candidate.Host.Equals(cn ? "store.studio-cn.example" : "store.studio-global.example", StringComparison.OrdinalIgnoreCase);
        }
        else if (!Regex.IsMatch(planId, @"\Apro\.(monthly|quarterly|annual)\.(global|cn)\.v1\z"))
        {
            return false;
        }
        if (useStaging.GetValueOrDefault()) return false;

        // v1 plans may use either the capture pro pages for their area or the store checkout path,
        // such as capture.studio-cn.example/zh/pro-v2 for "pro.annual.cn.v1".
        var cnLegacyHost = planId.EndsWith(".cn.v1", StringComparison.Ordinal);
        var captureHost = cnLegacyHost ? "capture.studio-cn.example" : "capture.studio-global.example";
        var storeHost = cnLegacyHost ? "store.studio-cn.example" : "store.studio-global.example";
        var capturePages = cnLegacyHost ? new[] { "/zh/pro", "/zh/pro-v2" } : new[] { "/en/pro", "/en/pro-v2" };
        return (candidate.Host.Equals(captureHost, StringComparison.OrdinalIgnoreCase) &&
                capturePages.Contains(candidate.AbsolutePath)) ||
               (candidate.Host.Equals(storeHost, StringComparison.OrdinalIgnoreCase) &&
                candidate.AbsolutePath == "/checkout/");
    }

    /// <summary>
    /// Returns null for any malformed pair, and for unknown or repeated keys, so callers see either
    /// only the four purchase keys or nothing.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, string> ParseQuery(string query)
    {
        var value = query.StartsWith("?", StringComparison.Ordinal) ? query[1..] : query;
        if (string.IsNullOrEmpty(value)) return new(StringComparer.Ordinal);
        var parsed = new System.Collections.Generic.Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in value.Split('&'))
        {
            var index = pair.IndexOf('=');
            // An empty key or an empty value both reject the query, so "plan=" or "=x" gives null.
            if (index <= 0 || index == pair.Length - 1) return null;
            try
            {
                var key = Uri.UnescapeDataString(pair[..index]);
                var decoded = Uri.UnescapeDataString(pair[(index + 1)..]);
                // Keys and values are compared after unescaping; a plus sign stays a plus, not a
                // space.
                if (key is not ("plan" or "flow" or "intent_id" or "app_return") || !parsed.TryAdd(key, decoded)) return null;
            }
            catch (UriFormatException) { return null; }
        }
        return parsed;
    }

    /// <summary>
    /// Uses serviceUrl only when it is an absolute https address without user info on an allowed
    /// host; otherwise returns fallback, which must not be null.
    /// </summary>
    public static Uri ResolveManagementUri(string serviceUrl, AccountRegion region, Uri fallback, bool useStaging = false)
    {
        ArgumentNullException.ThrowIfNull(fallback);
        if (!Uri.TryCreate(serviceUrl, UriKind.Absolute, out var candidate) ||
            candidate.Scheme != Uri.UriSchemeHttps ||
            !string.IsNullOrEmpty(candidate.UserInfo) ||
            !IsAllowedManagementHost(candidate.Host, region, useStaging))
        {
            return fallback;
        }

        return candidate;
    }

    private static bool IsAllowedManagementHost(string host, AccountRegion region, bool useStaging)
    {
        // The listed hosts are accepted even when useStaging is true.
        if (ExternalManagementHosts.Contains(host)) return true;
        if (useStaging) return string.Equals(host, "staging-store.studio-test.example", StringComparison.OrdinalIgnoreCase);
        // The suffix keeps its leading dot, so for Cn store.studio-cn.example passes while
        // xstudio-cn.example does not; the bare domain is matched separately. Any region other
        // than Cn uses the global suffix.
        var suffix = region == AccountRegion.Cn ? ".studio-cn.example" : ".studio-global.example";
        var bareHost = suffix[1..];
        return string.Equals(host, bareHost, StringComparison.OrdinalIgnoreCase) ||
               host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// Every property is JsonRequired, so deserializing JSON that lacks any of the six names fails
/// instead of leaving the defaults; the validity bounds stay strings and are not parsed here.
/// </summary>
public sealed record MembershipQuoteSource
{
    [System.Text.Json.Serialization.JsonRequired, System.Text.Json.Serialization.JsonPropertyName("grant_id")]
    public string GrantId { get; init; } = "";

    [System.Text.Json.Serialization.JsonRequired, System.Text.Json.Serialization.JsonPropertyName("net_paid_minor")]
    public int NetPaidMinor { get; init; }

    [System.Text.Json.Serialization.JsonRequired, System.Text.Json.Serialization.JsonPropertyName("available_minor")]
    public int AvailableMinor { get; init; }

    [System.Text.Json.Serialization.JsonRequired, System.Text.Json.Serialization.JsonPropertyName("credited_minor")]
    public int CreditedMinor { get; init; }

    [System.Text.Json.Serialization.JsonRequired, System.Text.Json.Serialization.JsonPropertyName("valid_from")]
    public string ValidFrom { get; init; } = "";

    [System.Text.Json.Serialization.JsonRequired, System.Text.Json.Serialization.JsonPropertyName("valid_until")]
    public string ValidUntil { get; init; } = "";
}
