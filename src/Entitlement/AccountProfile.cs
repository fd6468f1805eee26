/*
 * Maps the snake_case account profile JSON onto records and derives display values from it.
 * DisplayName uses Name unless AccountPresentationPolicy treats it as generic, then falls back to
 * a visible masked phone, the user-facing email, MemberCode, and finally a fixed label. AvatarUri
 * passes avatar_url through TryAvatarUri, so callers get either a parsed http/https Uri or null.
 * The avatar preset records only carry id/url pairs and an items list; their URLs are not checked
 * here.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

/// <summary>
/// 账号 Profile HTTP 返回体(snake_case 字段)。
/// </summary>
public sealed record AccountProfile(
    [property: JsonPropertyName("account_id")] string AccountId,
    [property: JsonPropertyName("member_code")] string MemberCode,
    [property: JsonPropertyName("home_region")] string HomeRegion,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("email")] string? Email,
    [property: JsonPropertyName("first_name")] string? FirstName,
    [property: JsonPropertyName("last_name")] string? LastName,
    [property: JsonPropertyName("avatar_url")] string? AvatarUrl,
    [property: JsonPropertyName("identities")] IReadOnlyList<string> Identities,
    [property: JsonPropertyName("registered")] string Registered,
    [property: JsonPropertyName("phone_masked")] string? PhoneMasked = null,
    [property: JsonPropertyName("phone_bound")] bool PhoneBound = false,
    [property: JsonPropertyName("phone_verified")] bool PhoneVerified = false)
{
    /// <summary>
    /// DisplayName uses this as its second fallback, after the masked phone.
    /// </summary>
    public string? UserFacingEmail => AccountPresentationPolicy.VisibleEmail(Email);

    /// <summary>
    /// UI 展示名:优先 name → phone_masked → email → member_code 兜底。
    /// </summary>
    public string DisplayName =>
        AccountPresentationPolicy.IsGenericName(Name) ? AccountPresentationPolicy.VisibleMaskedPhone(PhoneMasked) ?? UserFacingEmail ?? (string.IsNullOrWhiteSpace(MemberCode) ? "Pririlia Account" : MemberCode) : Name!;

    /// <summary>
    /// 头像 URI(安全构造):
    /// - 仅接受 http / https 绝对 URI
    /// - 拒绝超长 URL(>2KB)/ 空 host / 带用户信息的 URL
    /// - 失败返回 null
    /// </summary>
    public Uri? AvatarUri => TryAvatarUri(AvatarUrl);

    public static Uri? TryAvatarUri(string? raw)
    {
        // The pattern rejects null, empty, and over-long input, so a 2049-character string returns
        // null before any parsing.
        if (raw is not { Length: > 0 and <= 2048 }) return null;
        // UriKind.Absolute makes relative input such as "/img/a.png" fail here.
        if (!Uri.TryCreate(raw, UriKind.Absolute, out var uri)) return null;
        if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return null;
        if (uri.Host.Length == 0) return null;
        if (uri.UserInfo.Length > 0) return null;  // 禁止 user:pass@host
        // The Uri parsed above is returned as is.
        return uri;
    }
}

/// <summary>
/// 预设头像单条:短 ID + 图片 URL。
/// </summary>
public sealed record AvatarPreset(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("url")] string Url);

/// <summary>
/// 预设头像列表响应体。
/// </summary>
internal sealed record AvatarPresetResponse(
    [property: JsonPropertyName("items")] IReadOnlyList<AvatarPreset> Items);
