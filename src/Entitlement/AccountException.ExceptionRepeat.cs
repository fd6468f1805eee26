/*
 * Turns failed account-session API responses into typed exceptions that the UI can act on.
 * FromResponse reads a "code" property from the JSON body and passes it to FromCode. FromCode maps
 * each known code to its AccountErrorKind. Any other code becomes ServerError, or Network with
 * code "NETWORK" when no HTTP status is known. Callers branch on Kind, while ErrorCode keeps
 * either the server's raw code or a made-up "HTTP nnn" label.
 */
using System;
using System.Text.Json;

namespace SelvoNor.Entitlement;

/// <summary>会话 API 失败 —— <see cref="Kind"/> 是 UI 该怎么应对的种类（服务端没给已知 code 时退化成
/// Network / ServerError）；<see cref="ErrorCode"/> 是服务端的 code。</summary>
public sealed class AccountException : Exception
{
    public AccountErrorKind Kind { get; }
    public string ErrorCode { get; }

    /// <summary>
    /// The message becomes Exception.Message; kind and code are stored exactly as given, without
    /// any checks.
    /// </summary>
    public AccountException(AccountErrorKind kind, string errorCode, string message)
        : base(message)
    {
        Kind = kind;
        ErrorCode = errorCode;
    }

    /// <summary>按 error.code 翻译；未知 code → ServerError，没有 HTTP 状态 → Network。</summary>
    public static AccountException FromCode(string code, int? status) => code switch
    {
        "AUTH_REGION_MISMATCH" => new(AccountErrorKind.RegionMismatch, code, $"{code} (HTTP {status})"),
        "AUTH_REAUTH_REQUIRED" => new(AccountErrorKind.ReauthRequired, code, $"{code} (HTTP {status})"),
        "INVALID_CLIENT" => new(AccountErrorKind.InvalidClient, code, $"{code} (HTTP {status})"),
        "INVALID_REQUEST" => new(AccountErrorKind.InvalidRequest, code, $"{code} (HTTP {status})"),
        "TRIAL_NOT_ELIGIBLE" => new(AccountErrorKind.TrialNotEligible, code, $"{code} (HTTP {status})"),
        "TRIAL_ALREADY_CLAIMED" => new(AccountErrorKind.TrialAlreadyClaimed, code, $"{code} (HTTP {status})"),
        "TOKEN_REUSED" => new(AccountErrorKind.TokenReused, code, $"{code} (HTTP {status})"),
        _ => status is null
            ? new(AccountErrorKind.Network, "NETWORK", "network unreachable")
            : new(AccountErrorKind.ServerError, code, $"{code} (HTTP {status})"),
    };

    /// <summary>从响应正文的 code 字段翻译；正文为空、不是 JSON 或没有 code 时按 HTTP 状态报 ServerError。</summary>
    public static AccountException FromResponse(string? body, int status)
    {
        // Example: body {"code":"TOKEN_REUSED"} with status 409 gives Kind TokenReused, ErrorCode
        // "TOKEN_REUSED" and message "TOKEN_REUSED (HTTP 409)". Status is a plain int here, so an
        // unknown code reaching FromCode through this path becomes ServerError, never Network.
        if (!string.IsNullOrEmpty(body))
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                // A code property holding an empty string is handled like a missing one and falls
                // through to the status-only result below.
                if (doc.RootElement.TryGetProperty("code", out var codeEl) &&
                    codeEl.GetString() is { Length: > 0 } code)
                    return FromCode(code, status);
            }
            catch (JsonException) { /* falls through to HTTP status error */ }
        }
        // Example: an HTML error page returned with status 502 gives a ServerError whose ErrorCode
        // and message are both "HTTP 502".
        return new(AccountErrorKind.ServerError, $"HTTP {status}", $"HTTP {status}");
    }
}
