/*
 * Decides which login methods and entry regions a market offers, builds the browser login entry
 * URI and turns raw account data into display text. ForMarket feeds DefaultCredential, and both
 * EntryRegion and Allows key off exact provider name strings. Helpers normalize and mask mainland
 * phone numbers, offer email domain completions and hide synthetic local addresses. Region-switch
 * cleanup runs caller-supplied callbacks in a fixed, short-circuiting order.
 */
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>当前市场可用的登录方式。</summary>
public readonly record struct AccountLoginMethods(bool Phone, bool Email, bool WeChat, bool Google, bool Web);

/// <summary>海外为手机/邮箱/Google，中国大陆为手机/邮箱/微信扫码；浏览器 provider 只决定入口区域。</summary>
public static class AccountLoginPresentationPolicy
{
    /// <summary>
    /// Cn gets WeChat and no Google; every other region value gets Google and no WeChat. Phone,
    /// email and web are on in both.
    /// </summary>
    public static AccountLoginMethods ForMarket(AccountRegion market) => market == AccountRegion.Cn
        ? new AccountLoginMethods(true, true, true, false, true) : new AccountLoginMethods(true, true, false, true, true);

    /// <summary>
    /// Email is preferred over phone, so with ForMarket's output this always picks email. It throws
    /// only when both flags are false.
    /// </summary>
    public static AccountCredentialMethod DefaultCredential(AccountLoginMethods methods) =>
        methods.Email ? AccountCredentialMethod.Email
        : methods.Phone ? AccountCredentialMethod.Phone
        : throw new InvalidOperationException("No credential login method is available.");

    /// <summary>按 provider 名决定入口区域，其余沿用当前市场。</summary>
    public static AccountRegion EntryRegion(AccountRegion market, string? provider = null) => provider switch
    {
        "wechat" or "phone" => AccountRegion.Cn,
        "google" => AccountRegion.Global,
        _ => market,
    };

    /// <summary>以常见域名补全邮箱输入；输入先转小写，含空白或多个 @ 时不补全。</summary>
    public static IReadOnlyList<string> EmailCompletions(string? raw, int limit = 6)
    {
        string value = (raw ?? string.Empty).Trim().ToLowerInvariant();
        // A zero or negative limit returns no suggestions, as does any input containing inner
        // whitespace after trimming.
        if (value.Length == 0 || value.Any(char.IsWhiteSpace) || limit <= 0) return Array.Empty<string>();
        int at = value.IndexOf('@');
        // Rejects a leading @ and any second @; && binds tighter than ||, so the second search
        // runs only when an @ exists.
        if (at == 0 || at >= 0 && value.IndexOf('@', at + 1) >= 0) return Array.Empty<string>();
        string local = at < 0 ? value : value[..at];
        string prefix = at < 0 ? string.Empty : value[(at + 1)..];
        if (local.Length == 0) return Array.Empty<string>();
        return CommonEmailDomains.Where(domain => domain.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .Select(domain => local + "@" + domain).Where(candidate => !candidate.Equals(value, StringComparison.OrdinalIgnoreCase))
            .Take(limit).ToArray();
    }

    /// <summary>
    /// Array order is the suggestion order.
    /// </summary>
    private static readonly string[] CommonEmailDomains =
    [
        "gmail.com", "qq.com", "163.com", "126.com", "outlook.com", "hotmail.com",
        "icloud.com", "yahoo.com", "foxmail.com", "live.com",
    ];

    /// <summary>规范化为 11 位中国大陆手机号；可去掉 86/0086 前缀，格式不符返回 null。</summary>
    public static string? NormalizeMainlandPhone(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        // Every non-digit is stripped, so "+86 139 1234 5678" becomes "8613912345678", 13 digits,
        // and then loses the 86 to give "13912345678".
        string digits = new(raw.Where(character => character is >= '0' and <= '9').ToArray());
        if (digits.Length == 15 && digits.StartsWith("0086", StringComparison.Ordinal)) digits = digits[4..];
        else if (digits.Length == 13 && digits.StartsWith("86", StringComparison.Ordinal)) digits = digits[2..];
        // Prefixes are stripped only at exactly 15 or 13 digits; a 12-digit value starting with 86
        // stays 12 and is rejected. The second digit must be 3–9.
        return digits.Length == 11 && digits[0] == '1' && digits[1] is >= '3' and <= '9' ? digits : null;
    }
}

/// <summary>把账号信息转为界面展示文本。</summary>
public static class AccountPresentationPolicy
{
    /// <summary>把大陆手机号脱敏为前三后四；格式不符返回 null。</summary>
    public static string? MaskPhone(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        // Only spaces and hyphens are removed here, unlike NormalizeMainlandPhone. Any other
        // separator fails the digit check below.
        string value = raw.Trim().Replace(" ", "", StringComparison.Ordinal).Replace("-", "", StringComparison.Ordinal);
        if (value.StartsWith("+86", StringComparison.Ordinal)) value = value[3..];
        else if (value.StartsWith("0086", StringComparison.Ordinal)) value = value[4..];
        bool accountSourceMask = value.Length == 11 && value[0] == '1'
            && value[1] is >= '3' and <= '9';
        // "13912345678" becomes "139****5678": the first three and last four digits stay, and the
        // middle four are replaced.
        return accountSourceMask && value.All(c => c is >= '0' and <= '9')
            ? value[..3] + "****" + value[7..] : null;
    }

    public static string? VisibleEmail(string? raw)
    {
        string? trimmed = raw?.Trim();
        // Addresses on the two synthetic domains are hidden, compared case-insensitively; any
        // other address is returned trimmed.
        return string.IsNullOrEmpty(trimmed) || trimmed.EndsWith("@wechat.local", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith("@phone.local", StringComparison.OrdinalIgnoreCase) ? null : trimmed;
    }

    /// <summary>资料须属于同一账号，且归属区域与当前市场一致。</summary>
    public static bool MatchesSession(AccountProfile? profile, string? accountId, AccountRegion region) =>
        profile is not null && CanonicalAccountId.IsValid(accountId) && profile.AccountId == accountId
            && profile.HomeRegion == (region == AccountRegion.Cn ? "cn" : "global");

    /// <summary>只接受已脱敏的大陆手机号（可带 +86），中间四位须为 ****，其余须为数字。</summary>
    public static string? VisibleMaskedPhone(string? raw)
    {
        // Removes spaces but not hyphens and strips only "+86", not "0086". MaskPhone's output,
        // such as "139****5678", passes unchanged.
        string? value = raw?.Trim().Replace(" ", "", StringComparison.Ordinal);
        if (value?.StartsWith("+86", StringComparison.Ordinal) == true) value = value[3..];
        return value is { Length: 11 } && value[0] == '1' && value[1] is >= '3' and <= '9'
            && value.AsSpan(3, 4).SequenceEqual("****") && $"{value[..3]}{value[7..]}".All(c => c is >= '0' and <= '9')
            ? value : null;
    }

    /// <summary>空白或通用占位显示名视为没有可展示的名称。</summary>
    public static bool IsGenericName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return true;
        string trimmed = name.Trim();
        // Exact, case-sensitive match after trimming against the fixed placeholder names.
        return trimmed == "Pririlia User" || trimmed == "Pririlia Account" || trimmed == "Pririlia 账号";
    }
}

/// <summary>按区域允许的登录 provider。</summary>
public static class AccountLoginProviderPolicy
{
    /// <summary>
    /// Provider names must match exactly. Phone and wechat are allowed only in Cn and google only
    /// in Global; any other region allows nothing.
    /// </summary>
    public static bool Allows(AccountRegion region, string provider) => region switch
    {
        AccountRegion.Global => provider is "email" or "google" or "web",
        AccountRegion.Cn => provider is "email" or "phone" or "wechat" or "web",
        _ => false,
    };

    /// <summary>校验授权地址属于当前账号端点后，生成商店登录页入口。</summary>
    public static Uri BrowserEntry(AccountEndpoint endpoint, Uri authorizeUri)
    {
        // The URI must use https, have no user info, and have a scheme, host and path equal to the
        // API base URI, with trailing slashes trimmed, plus "/oauth/authorize". The query is not
        // part of GetLeftPart(Path), so any query passes.
        if (authorizeUri.Scheme != "https" || authorizeUri.UserInfo.Length != 0
            || authorizeUri.GetLeftPart(UriPartial.Path) != endpoint.ApiBaseUri.AbsoluteUri.TrimEnd('/') + "/oauth/authorize")
            throw new ArgumentException("Authorization route does not match the account endpoint", nameof(authorizeUri));
        string host = endpoint.Region == AccountRegion.Cn ? "https://store-cn.example/zh" : "https://store-global.example/en";
        // The whole authorize URI, query included, is escaped so it stays a single redirect_to
        // value. auth_region comes from ExpectedLeaseRegion, not from Region.
        string portal = $"{host}/store/login?auth_region={endpoint.ExpectedLeaseRegion}&redirect_to={Uri.EscapeDataString(authorizeUri.AbsoluteUri)}";
        return new Uri(portal);
    }
}

/// <summary>
/// Decides the region-switch outcome from which leftover sign-in state exists, using
/// caller-supplied cleanup callbacks.
/// </summary>
public static class AccountRegionSwitchStalePolicy
{
    /// <summary>清理残留凭证与登出标记；任一清理失败即阻止。</summary>
    public static AccountRegionSwitchStaleResult Resolve(bool hasCredential, bool hasLogoutMarker,
        Func<bool> clearCredential, Func<bool> clearLogoutMarker)
    {
        // With nothing left over, neither callback is called.
        if (!hasCredential && !hasLogoutMarker) return AccountRegionSwitchStaleResult.Clean;
        // clearCredential runs whenever anything is stale, even if only the marker exists. The
        // marker callback runs only when a marker exists and the credential clear returned true,
        // so a failed credential clear gives Blocked and leaves the marker untouched.
        return clearCredential() && (!hasLogoutMarker || clearLogoutMarker())
            ? AccountRegionSwitchStaleResult.Purged : AccountRegionSwitchStaleResult.Blocked;
    }
}
