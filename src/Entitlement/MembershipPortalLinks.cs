/*
 * Builds and checks the web links the app opens for membership: per-region route sets, website
 * destinations, checkout and trial handoffs, invite pages, and management links supplied by a
 * server. Every builder looks up routes through TryForRegion, and most return null when a region,
 * environment or plan has no route; the non-Try wrappers turn that null into an exception. A
 * purchase handoff checks the server's checkout page against plan-specific hosts and paths,
 * rewrites its query in a fixed form and carries the return nonce in the fragment. Server
 * management links are kept only when they use https, carry no user info and sit on an allowed
 * host; otherwise the caller's fallback is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

public static class MembershipPortalLinks
{
    private static readonly MembershipPortalRouteSet Global = new(
        new Uri("https://store.studio-global.example/en/store/my-account/membership"),
        new Uri("https://capture.studio-global.example/en/pro"),
        new Uri("https://capture.studio-global.example/en/activate"));

    private static readonly MembershipPortalRouteSet Cn = new(
        new Uri("https://store.studio-cn.example/zh/store/my-account/membership"),
        new Uri("https://capture.studio-cn.example/zh/pro"),
        new Uri("https://capture.studio-cn.example/zh/activate"));

    private static readonly MembershipPortalRouteSet StagingGlobal = new(
        new Uri("https://staging-store.studio-staging.example/en/store/my-account/membership"),
        new Uri("https://staging-capture.studio-staging.example/en/dev-v2/pro"),
        new Uri("https://staging-capture.studio-staging.example/en/activate"));

    /// <summary>
    /// Outside billing portals accepted as management hosts in every region and environment,
    /// matched case-insensitively.
    /// </summary>
    private static readonly HashSet<string> ExternalManagementHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "customer-portal.paddle.com", "apps.apple.com", "play.google.com"
    };

    /// <summary>
    /// Staging has only a global route set, so Cn under staging gives null, as does any region
    /// other than Global or Cn.
    /// </summary>
    public static MembershipPortalRouteSet? TryForRegion(AccountRegion region, bool useStaging = false)
        => useStaging ? (region == AccountRegion.Global ? StagingGlobal : null) :
           (region == AccountRegion.Global ? Global : region == AccountRegion.Cn ? Cn : null);

    /// <summary>
    /// An undefined enum value throws ArgumentOutOfRangeException; a defined region without routes,
    /// such as Cn under staging, throws InvalidOperationException instead.
    /// </summary>
    public static MembershipPortalRouteSet ForRegion(AccountRegion region, bool useStaging = false)
    {
        if (!Enum.IsDefined(region))
        {
            throw new ArgumentOutOfRangeException(nameof(region), region, "Unsupported account region");
        }
        return TryForRegion(region, useStaging) ??
               throw new InvalidOperationException("No account portal is configured for this region and environment");
    }

    public static Uri? FixedTermCheckout(AccountRegion region, string planId, bool useStaging = false)
    {
        // Returning here keeps the ForRegion call below from throwing for the one region that has
        // no staging routes.
        if (region == AccountRegion.Cn && useStaging)
        {
            return null;
        }
        var area = region == AccountRegion.Cn ? "cn" : "global";
        // Only pro v1 ids of the caller's own region match; for Global, "pro.annual.global.v1"
        // gives period "annual", while "pro.annual.cn.v1" gives null.
        var period = new[] { "monthly", "quarterly", "annual" }
            .FirstOrDefault(value => planId == $"pro.{value}.{area}.v1");
        // The relative part begins with "/", so it replaces the whole path of the membership URI
        // and keeps only its scheme and host.
        return period is null
            ? null
            : new Uri(ForRegion(region, useStaging).Membership, "/checkout/?pririlia_pro=" + period);
    }

    public static Uri? TryAccountDetails(AccountRegion region, bool useStaging = false)
    {
        var routes = TryForRegion(region, useStaging);
        // With no trailing slash on the base, "details" replaces the last path segment, so a base
        // ending in /membership resolves to a sibling /details.
        return routes is null ? null : new Uri(routes.Membership, "details");
    }
    public static Uri? WebsiteDestination(
        AccountRegion region,
        MembershipWebsiteDestination destination,
        string? planId = null,
        bool useStaging = false,
        bool membershipV2 = false,
        MembershipClientContext? clientContext = null,
        string? locale = null)
    {
        var routes = TryForRegion(region, useStaging);
        if (routes is null)
        {
            return null;
        }
        // With membershipV2, compare-plans and checkout are built as a query on the Pro route;
        // other destinations fall through to the switch below.
        if (membershipV2 && (destination == MembershipWebsiteDestination.ComparePlans
                             || destination == MembershipWebsiteDestination.Checkout))
        {
            var query = new List<string>();
            var context = clientContext ?? MembershipClientContext.Configured();
            // Checkout needs a context whose Channel is "direct"; a null context also fails,
            // because the null-conditional yields null, which differs from "direct".
            if (destination == MembershipWebsiteDestination.Checkout && context?.Channel != "direct")
            {
                return null;
            }

            if (context is not null)
            {
                query.Add(context.PublicQuery);
            }

            query.Add("locale=" + Uri.EscapeDataString(WebLocale(locale)));
            if (destination == MembershipWebsiteDestination.Checkout)
            {
                var area = region == AccountRegion.Cn ? "cn" : "global";
                // The region fixes the area, so for Cn "ultra.quarterly.cn.v2" passes but
                // "ultra.quarterly.global.v2" and any v1 id return null.
                if (planId is null || !Regex.IsMatch(
                        planId,
                        @"\A(pro|ultra)\.(monthly|quarterly|annual)\." + area + @"\.v2\z"))
                {
                    return null;
                }
                query.Add("plan=" + Uri.EscapeDataString(planId));
                // The second dot-separated part is the period, e.g. "quarterly" for
                // "ultra.quarterly.cn.v2".
                query.Add("period=" + planId.Split('.')[1]);
            }

            // Setting Query replaces any query already on the Pro route; the parts are joined with
            // "&" in the order added.
            return new UriBuilder(routes.Pro) { Query = string.Join("&", query) }.Uri;
        }

        // For Checkout a null plan id becomes "", which matches no period in FixedTermCheckout and
        // so yields null.
        return destination switch
        {
            MembershipWebsiteDestination.ComparePlans => routes.Pro,
            MembershipWebsiteDestination.Membership => routes.Membership,
            MembershipWebsiteDestination.Orders => new Uri(routes.Membership, "orders"),
            MembershipWebsiteDestination.Account => TryAccountDetails(region, useStaging),
            MembershipWebsiteDestination.Checkout => FixedTermCheckout(region, planId ?? "", useStaging),
            MembershipWebsiteDestination.Invite => TryInvite(region, locale, useStaging),
            _ => null,
        };
    }

    /// <summary>
    /// The staging host is the same for every region; callers such as TryInvite check first that
    /// the region has staging routes.
    /// </summary>
    public static string CaptureHost(AccountRegion region, bool useStaging = false)
        => useStaging ? "staging-capture.studio-staging.example"
           : region == AccountRegion.Cn ? "capture.studio-cn.example" : "capture.studio-global.example";

    public static string InviteWebLocale(string? locale)
        => WebLocale(locale);

    /// <summary>
    /// Values LanguageResolver does not accept as account values fall back to "en"; resolved names
    /// are then shortened for the website, e.g. "zh-Hans" becomes "zh" and "pt-BR" becomes "pt".
    /// </summary>
    private static string WebLocale(string? locale)
    {
        var normalized = LanguageResolver.IsAccountValue(locale)
            ? LanguageResolver.ResolveAccount(locale, System.Globalization.CultureInfo.CurrentUICulture.Name)
            : "en";
        return normalized switch
        {
            "zh-Hans" => "zh",
            "pt-BR" => "pt",
            "system" => "en",
            _ => normalized
        };
    }

    public static Uri? TryInvite(AccountRegion region, string? locale, bool useStaging = false)
    {
        // Checked so Cn under staging returns null even though CaptureHost would give a staging
        // host.
        if (TryForRegion(region, useStaging) is null)
        {
            return null;
        }
        var webLocale = WebLocale(locale);
        // Invite pages exist only for these four locales; anything else, e.g. "pt", is sent to
        // "en".
        if (webLocale is not ("en" or "zh" or "zh-Hant" or "ja"))
        {
            webLocale = "en";
        }
        return new Uri($"https://{CaptureHost(region, useStaging)}/{webLocale}/account/invite");
    }

    /// <summary>
    /// Throws ArgumentException wherever TryForPurchase would return null.
    /// </summary>
    public static Uri ForPurchase(
        Uri checkoutPage,
        string planId,
        string intentId,
        string returnNonce,
        bool startTrial = false,
        bool? useStaging = null)
        => TryForPurchase(checkoutPage, planId, intentId, returnNonce, startTrial, useStaging) ??
           throw new ArgumentException(
               "The server checkout URL or commerce handoff is invalid");

    public static Uri? TryForPurchase(
        Uri checkoutPage,
        string planId,
        string intentId,
        string returnNonce,
        bool startTrial = false,
        bool? useStaging = null)
    {
        // Any invalid id or nonce, or a page outside the allowed routes for this plan and
        // environment, yields null rather than a partial link.
        if (checkoutPage is null
            || !PurchaseFlight.IsValidPlanId(planId)
            || !PurchaseCompletionActivation.IsValidIntentId(intentId)
            || !PurchaseCompletionActivation.IsValidReturnNonce(returnNonce)
            || !IsAllowedCheckoutRoute(checkoutPage, planId, useStaging))
        {
            return null;
        }

        var expectedPlanId = planId;
        var resolvedIntentId = intentId;
        var builder = new UriBuilder(checkoutPage);
        // ParseQuery returns null on a malformed part, an unknown key or a repeated key.
        var existing = ParseQuery(checkoutPage.Query);
        // A page without a query gets the commerce query built from scratch.
        if (string.IsNullOrEmpty(checkoutPage.Query))
        {
            builder.Query = BuildCommerceQuery(expectedPlanId, resolvedIntentId);
        }
        else if (existing is null
                 || existing.Count != 4
                 || !existing.TryGetValue("plan", out var routedPlanId)
                 || !existing.TryGetValue("flow", out var routedFlow)
                 || !existing.TryGetValue("intent_id", out var routedIntentId)
                 || !existing.TryGetValue("app_return", out var routedAppReturn)
                 || routedPlanId != expectedPlanId
                 || routedIntentId != resolvedIntentId
                 || routedFlow != "purchase"
                 || routedAppReturn != "1")
        {
            return null;
        }
        else
        {
            // The existing query held exactly the four expected keys with matching values; it is
            // rebuilt so order and encoding are fixed, e.g.
            // "flow=purchase&plan=X&intent_id=Y&app_return=1" becomes
            // "plan=X&flow=purchase&intent_id=Y&app_return=1".
            builder.Query = BuildCommerceQuery(expectedPlanId, resolvedIntentId);
        }
        // IsAllowedCheckoutRoute rejects pages that already have a fragment, so the nonce is the
        // fragment's only content.
        builder.Fragment = "return_nonce=" + Uri.EscapeDataString(returnNonce);
        return builder.Uri;
    }
    public static Uri ForTrial(AccountRegion region, string planId, bool useStaging = false)
        => TryForTrial(region, planId, useStaging) ??
           throw new ArgumentException("The website trial route is not configured for this region or plan");

    /// <summary>
    /// Trials exist only for global pro v1 plans in production; every other case returns null.
    /// </summary>
    public static Uri? TryForTrial(AccountRegion region, string planId, bool useStaging = false)
    {
        if (region != AccountRegion.Global || string.IsNullOrWhiteSpace(planId))
        {
            return null;
        }
        // Surrounding whitespace is removed before matching and encoding, so "
        // pro.monthly.global.v1 " is accepted and sent trimmed.
        var normalizedPlanId = planId.Trim();
        if (!Regex.IsMatch(
            normalizedPlanId,
            @"^pro\.(monthly|quarterly|annual)\.global\.v1$",
            RegexOptions.CultureInvariant))
        {
            return null;
        }
        if (useStaging)
        {
            return null;
        }
        var routes = TryForRegion(region, useStaging);
        if (routes is null)
        {
            return null;
        }
        return new UriBuilder(routes.Pro)
        {
            Query = "plan=" + Uri.EscapeDataString(normalizedPlanId) + "&flow=trial",
        }.Uri;
    }

    /// <summary>
    /// This overload has no return nonce and so always throws.
    /// </summary>
    public static Uri ForPurchase(
        Uri checkoutPage,
        string planId,
        string legacyIntent,
        bool startTrial = false)
        => throw new ArgumentException("A canonical return nonce is required for purchase handoff");

    /// <summary>
    /// Keys always come in this order and the two fixed values are constants, matching what
    /// TryForPurchase expects from an existing query.
    /// </summary>
    private static string BuildCommerceQuery(string planId, string intentId)
    {
        return "plan=" + Uri.EscapeDataString(planId) +
            "&flow=purchase&intent_id=" + Uri.EscapeDataString(intentId) + "&app_return=1";
    }

    private static bool IsAllowedCheckoutRoute(
        Uri candidate,
        string planId,
        bool? useStaging)
    {
        // A page that already carries a fragment is refused, since the handoff writes its own.
        if (!PurchaseFlight.IsValidCheckoutUrl(candidate) || !string.IsNullOrEmpty(candidate.Fragment))
        {
            return false;
        }
        var host = candidate.Host;
        // v2 plans (pro or ultra) may only use /checkout/ on the store host of the plan's own
        // area, and never when useStaging is true; null or false both pass.
        if (Regex.IsMatch(
            planId,
            @"\A(pro|ultra)\.(monthly|quarterly|annual)\.(global|cn)\.v2\z"))
        {
            // The area is read from the plan id, not passed in, so a cn plan must point to the cn
            // store.
            var isCnPlan = planId.Contains(".cn.", StringComparison.Ordinal);
            if (candidate.AbsolutePath != "/checkout/")
            {
                return false;
            }

            return useStaging != true &&
                   host.Equals(
                       isCnPlan ? "store.studio-cn.example" : "store.studio-global.example",
                       StringComparison.OrdinalIgnoreCase);
        }
        if (!Regex.IsMatch(
            planId,
            @"\Apro\.(monthly|quarterly|annual)\.(global|cn)\.v1\z"))
        {
            return false;
        }
        // v1 handoffs are also production-only; useStaging null counts as production.
        if (useStaging == true)
        {
            return false;
        }
        var isCn = planId.EndsWith(".cn.v1", StringComparison.Ordinal);
        var expectedCapture = isCn ? "capture.studio-cn.example" : "capture.studio-global.example";
        var expectedStore = isCn ? "store.studio-cn.example" : "store.studio-global.example";
        var expectedPages = isCn ? new[] { "/zh/pro", "/zh/pro-v2" } : new[] { "/en/pro", "/en/pro-v2" };
        // && binds tighter than ||, so this accepts either the capture host with one of the two
        // pro pages or the store host with /checkout/.
        return host.Equals(expectedCapture, StringComparison.OrdinalIgnoreCase)
            && expectedPages.Contains(candidate.AbsolutePath)
            || host.Equals(expectedStore, StringComparison.OrdinalIgnoreCase)
            && candidate.AbsolutePath == "/checkout/";
    }

    /// <summary>
    /// Returns an empty dictionary for an empty query, and null when a part lacks a name or value,
    /// repeats a key, uses a key outside the four purchase keys or fails to unescape; e.g.
    /// "plan=a&amp;plan=b" and "plan=" both give null.
    /// </summary>
    private static Dictionary<string, string>? ParseQuery(string query)
    {
        var raw = query.StartsWith("?", StringComparison.Ordinal) ? query[1..] : query;
        if (string.IsNullOrEmpty(raw))
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var part in raw.Split('&'))
        {
            var separator = part.IndexOf('=');
            if (separator <= 0 || separator == part.Length - 1)
            {
                return null;
            }
            try
            {
                var name = Uri.UnescapeDataString(part[..separator]);
                var value = Uri.UnescapeDataString(part[(separator + 1)..]);
                if ((name != "plan" && name != "flow" && name != "intent_id"
                     && name != "app_return") || !values.TryAdd(name, value))
                {
                    return null;
                }
            }
            catch (UriFormatException)
            {
                return null;
            }
        }
        return values;
    }

    public static Uri ResolveManagementUri(
        string? serviceUrl,
        AccountRegion region,
        Uri fallback,
        bool useStaging = false)
    {
        ArgumentNullException.ThrowIfNull(fallback);
        // Uri.TryCreate returns false for a null string, so a missing server URL falls back too.
        if (!Uri.TryCreate(serviceUrl, UriKind.Absolute, out var candidate)
            || candidate.Scheme != Uri.UriSchemeHttps
            || !string.IsNullOrEmpty(candidate.UserInfo)
            || !IsAllowedManagementHost(candidate.Host, region, useStaging))
        {
            return fallback;
        }
        return candidate;
    }

    private static bool IsAllowedManagementHost(
        string host,
        AccountRegion region,
        bool useStaging)
    {
        if (ExternalManagementHosts.Contains(host))
        {
            return true;
        }
        // Apart from the outside portals, staging accepts only the staging store host, whatever
        // the region.
        if (useStaging)
        {
            return string.Equals(
                host,
                "staging-store.studio-staging.example",
                StringComparison.OrdinalIgnoreCase);
        }
        var suffix = region == AccountRegion.Cn ? ".studio-cn.example" : ".studio-global.example";
        // Accepts the bare domain or any subdomain; the suffix keeps its leading dot, so for Cn
        // "store.studio-cn.example" passes but "notstudio-cn.example" fails.
        return string.Equals(host, suffix[1..], StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
    }
}
