/*
 * Maps account API failures to exceptions that carry an AccountErrorKind for the UI and the
 * server's error code. FromResponse looks for a "code" property in the JSON response body and
 * hands any non-empty value to FromCode. If the body is empty, is not JSON or has no usable code,
 * the result is a ServerError labelled only with the HTTP status. FromCode gives seven known codes
 * their own kinds. Any other code becomes ServerError, or Network when the status is null.
 */
using System;
using System.Text.Json;

namespace SelvoNor.Entitlement;

public sealed class AccountException : Exception
{
    public AccountErrorKind Kind { get; }
    public string ErrorCode { get; }

    public AccountException(AccountErrorKind kind, string errorCode, string message) : base(message)
    {
        Kind = kind;
        ErrorCode = errorCode;
    }

    /// <summary>
    /// With a null status, known codes still map to their kind, but the message interpolates an
    /// empty status, e.g. "INVALID_CLIENT (HTTP )".
    /// </summary>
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

    public static AccountException FromResponse(string body, int status)
    {
        if (!string.IsNullOrEmpty(body))
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.TryGetProperty("code", out var c))
                {
                    var code = c.GetString();
                    // The emptiness check already rules out null, so the null-forgiving operator
                    // only quiets the compiler. Known codes keep the real status in their message.
                    if (!string.IsNullOrEmpty(code)) return FromCode(code!, status);
                }
            }
            catch (JsonException)
            {
                // 非 JSON 的 4xx/5xx：保持为服务端错误
            }
        }
        // This is reached for an empty body, for a non-JSON body (the catch above) and for JSON
        // without a non-empty code. All three produce the same "HTTP {status}" code and message.
        return new(AccountErrorKind.ServerError, $"HTTP {status}", $"HTTP {status}");
    }
}
