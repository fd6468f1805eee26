/*
 * Defines the account data shapes: a trial-claim outcome, and a profile whose JSON property names
 * are fixed by System.Text.Json attributes. Optional fields are nullable, and the three phone
 * fields default to null or false when absent. AccountProfile also derives two values for display.
 * DisplayName walks a fallback chain using AccountPresentationPolicy. AvatarUri returns the avatar
 * link only after it passes strict shape checks, and null otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>试用领取结果 —— <see cref="Claimed"/> 表示本次新领取，
/// <see cref="AlreadyClaimed"/> 表示此前已领过；<see cref="StartedAt"/> / <see cref="ExpiresAt"/>
/// 是试用时段。</summary>
public sealed record TrialClaimResult(bool Claimed, bool AlreadyClaimed, string? StartedAt, string? ExpiresAt);

/// <summary>账号资料 —— 账号与验证元数据。</summary>
public sealed record AccountProfile(
    [property: JsonPropertyName("account_id")] string? AccountId,
    [property: JsonPropertyName("member_code")] string MemberCode,
    [property: JsonPropertyName("home_region")] string? HomeRegion,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("email")] string? Email,
    [property: JsonPropertyName("first_name")] string? FirstName,
    [property: JsonPropertyName("last_name")] string? LastName,
    [property: JsonPropertyName("avatar_url")] string? AvatarUrl,
    [property: JsonPropertyName("identities")] IReadOnlyList<string>? Identities,
    [property: JsonPropertyName("registered")] string? Registered,
    [property: JsonPropertyName("phone_masked")] string? PhoneMasked = null,
    [property: JsonPropertyName("phone_bound")] bool PhoneBound = false,
    [property: JsonPropertyName("phone_verified")] bool PhoneVerified = false)
{
    /// <summary>账户页可直接展示的邮箱。</summary>
    public string? UserFacingEmail => SelvoNor.CoreLogic.AccountPresentationPolicy.VisibleEmail(Email);

    /// <summary>显示名优先级：姓名 > 掩码手机 > 可见邮箱 > 会员编码。</summary>
    public string DisplayName
    {
        get
        {
            // The chain stops at the first usable value, so a non-generic Name hides phone, email
            // and member code entirely.
            if (!SelvoNor.CoreLogic.AccountPresentationPolicy.IsGenericName(Name)) return Name;
            // The policy decides whether the masked phone may be shown; when it returns null, the
            // email is tried next.
            if (SelvoNor.CoreLogic.AccountPresentationPolicy.VisibleMaskedPhone(PhoneMasked) is { } phone) return phone;
            if (UserFacingEmail is { } email) return email;
            // Last resort: an empty or whitespace MemberCode gives a fixed literal label, so
            // DisplayName itself never returns null.
            return string.IsNullOrWhiteSpace(MemberCode) ? "Pririlia Account" : MemberCode;
        }
    }

    /// <summary>仅接受 http/https、带主机、不含 userinfo、长度不超过 2048 的绝对 URL；否则为 null。</summary>
    public Uri? AvatarUri => TryAvatarUri(AvatarUrl);

    /// <summary>
    /// Checks run left to right and stop at the first failure. A 2049-character string is rejected
    /// before parsing. An ftp or relative value fails the absolute or scheme test. A link
    /// containing "user:pw@" fails the UserInfo test. Uri.Scheme is lower-cased, so an upper-case
    /// HTTPS scheme still passes.
    /// </summary>
    public static Uri? TryAvatarUri(string? raw) =>
        raw is { Length: > 0 and <= 2048 } &&
        Uri.TryCreate(raw, UriKind.Absolute, out var uri) &&
        uri.Scheme is "https" or "http" &&
        uri.Host.Length > 0 &&
        uri.UserInfo.Length == 0
            ? uri : null;
}
