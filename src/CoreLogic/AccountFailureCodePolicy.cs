/*
 * Maps failures from sign-in, code requests, phone code requests and membership catalog loads to
 * UI message keys, and filters raw error codes down to a restricted character set. String codes go
 * through LoginMessageKey or MembershipMessageKey. The exception-based methods match on exception
 * type, account error kind or HTTP status, then fall back to those string mappers.
 * CodeRequestMessageKey and the exception overload of LoginMessageKey both end in the string
 * LoginMessageKey. MembershipCatalogException carries a server code, so CatalogMessageKey can try
 * the membership mapping before it classifies transport failures.
 */
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>把认证与会员错误映射为界面文案键。</summary>
public static class AccountFailureCodePolicy
{
    /// <summary>已登录且不在认证中时，登录成功/登录中提示不落到父页脚。</summary>
    public static string AccountFooterMessage(bool signedIn, bool authenticating, string? message,
        string signedInMessage, string signingInMessage) =>
        !string.IsNullOrEmpty(message) && (!signedIn || authenticating ||
        (message != signedInMessage && message != signingInMessage)) ? message : null;

    /// <summary>
    /// Done always gives the signed-in key and Cancelled the network key, whatever the code is. Any
    /// other phase maps the code through LoginMessageKey, so a null code there gives the generic
    /// key.
    /// </summary>
    public static string TerminalLoginMessageKey(TrialFlow.Phase phase, string? code) => phase == TrialFlow.Phase.Done
        ? "account/signed_in" : phase == TrialFlow.Phase.Cancelled ? "account/error/network"
        : LoginMessageKey(code);

    public static string CatalogMessageKey(Exception? error)
    {
        // A typed catalog exception wins only when its code has a membership mapping. If
        // MembershipMessageKey returns null the pattern fails, and since the exception is also an
        // HttpRequestException it drops into the switch below.
        if (error is MembershipCatalogException typed && MembershipMessageKey(typed.Code) is { } code)
            return code;
        // Arms are tried in order: cancellation is a timeout, a JSON failure is invalid data,
        // 401/403 is denied and any other status is a service error. Only status-less exceptions
        // are split into network errors or the listed validation messages. A
        // MembershipCatalogException without a status carries its own fixed message, which is not
        // in that list, so it ends at unavailable.
        return error switch
        {
            OperationCanceledException => "account/membership/catalog_timeout",
            System.Text.Json.JsonException => "account/membership/catalog_invalid",
            HttpRequestException { StatusCode: System.Net.HttpStatusCode.Unauthorized
                or System.Net.HttpStatusCode.Forbidden } => "account/membership/catalog_denied",
            HttpRequestException { StatusCode: not null } => "account/membership/catalog_service",
            HttpRequestException { StatusCode: null, HttpRequestError: HttpRequestError.NameResolutionError
                or HttpRequestError.ConnectionError or HttpRequestError.SecureConnectionError } => "account/membership/catalog_network",
            HttpRequestException { StatusCode: null, Message: "invalid membership plan catalog" or "invalid membership plan item"
                or "invalid membership plan selection" or "invalid membership billing period" or "invalid membership plan arithmetic"
                or "invalid membership checkout availability" or "empty membership plan catalog" or "membership plan catalog is too large"
                or "invalid v2 plan catalog" or "invalid v2 plan item" or "duplicate v2 plan selection" }
                => "account/membership/catalog_invalid",
            _ => "account/membership/catalog_unavailable",
        };
    }

    /// <summary>会员合同/客户端错误码转为 Windows 专用文案键；未知码返回 null。</summary>
    public static string MembershipMessageKey(string? code) => code switch
    {
        "HARDWARE_GIFT_CLAIM_LIMIT" => "membership/claim_limit_reached",
        "PURCHASE_CLIENT_NOT_READY" or "PURCHASE_PLATFORM_NOT_SUPPORTED" => "windows/membership/client/not_ready",
        "PURCHASE_CLIENT_UPDATE_REQUIRED" => "windows/membership/client/update_required",
        "MEMBERSHIP_POLICY_NOT_PUBLISHED" or "MEMBERSHIP_CONTRACT_UNAVAILABLE"
            or "MEMBERSHIP_POLICY_UNAVAILABLE" or "MEMBERSHIP_POLICY_UPDATE_REQUIRED"
                => "windows/membership/policy/not_published",
        "UNSUPPORTED_MEMBERSHIP_CONTRACT" => "windows/membership/client/update_required",
        "MEMBERSHIP_CLIENTS_UNAVAILABLE" => "windows/membership/client/contract_unavailable",
        "PAYMENT_CHANNEL_PENDING" => "pro/website/cn_detail",
        _ => null,
    };

    /// <summary>
    /// Both the lowercase pririlia_auth_ codes and the uppercase contract codes are accepted. A
    /// null or unmapped code gives the generic key.
    /// </summary>
    public static string LoginMessageKey(string? code)
    {
        // Codes must match exactly and case-sensitively, so "HTTP 429" is not listed and gives the
        // generic key, while the prefixed expired-code value and "CODE_EXPIRED" both give the
        // invalid-code key.
        return code switch
        {
            "pririlia_auth_bad_email" or "INVALID_EMAIL" => "account/error/invalid/email",
            "pririlia_auth_bad_code" or "pririlia_auth_code_expired" or "INVALID_CODE" or "CODE_EXPIRED" => "account/error/invalid/code",
            "pririlia_auth_rate_limited" or "RATE_LIMITED" or "TOO_MANY_REQUESTS" => "account/error/rate/limited",
            "NETWORK" => "account/error/network",
            "SERVICE_UNAVAILABLE" or "PRIRILIA_SERVER_ERROR" or "EMAIL_DELIVERY_FAILED" => "account/error/service",
            _ => "account/error/generic",
        };
    }

    /// <summary>
    /// Order matters: Network kind and cancellation map to network first. A ServerError whose code
    /// maps only to generic is raised to the service key, so code "HTTP 500" gives
    /// account/error/service, while "RATE_LIMITED" keeps the rate-limit key. Any other
    /// HttpRequestException counts as network.
    /// </summary>
    public static string LoginMessageKey(Exception? error) => error switch
    {
        AccountException { Kind: AccountErrorKind.Network } => "account/error/network",
        OperationCanceledException => "account/error/network",
        AccountException account when account.Kind == AccountErrorKind.ServerError
            && LoginMessageKey(account.ErrorCode) == "account/error/generic" => "account/error/service",
        AccountException account => LoginMessageKey(account.ErrorCode),
        HttpRequestException => "account/error/network",
        _ => "account/error/generic",
    };

    // HTTP 5xx 服务端错误视为验证码发送失败。
    public static string CodeRequestMessageKey(Exception? error)
    {
        // Only AccountException gets send-specific handling; any other error, including null, goes
        // straight to LoginMessageKey.
        if (error is AccountException account)
        {
            switch (account.ErrorCode)
            {
                case "pririlia_auth_email_failed":
                case "EMAIL_DELIVERY_FAILED": return "account/error/code_send_failed";
                // LoginMessageKey does not know "HTTP 429", so this case is what gives a throttled
                // send the rate-limit key instead of generic or service.
                case "HTTP 429": return "account/error/rate/limited";
            }
            // Ordinal prefix test, so "HTTP 503" with ServerError kind becomes send failed; the
            // same code with another kind falls through to LoginMessageKey.
            if (account.Kind == AccountErrorKind.ServerError && account.ErrorCode.StartsWith("HTTP 5", StringComparison.Ordinal))
                return "account/error/code_send_failed";
        }
        return LoginMessageKey(error);
    }

    /// <summary>
    /// This never falls back to LoginMessageKey: only invalid-phone, rate-limit and network-like
    /// failures get specific keys. Any other error, including null or an HttpRequestException that
    /// has a status, gives phone_unavailable. Arms are checked in order, so a rate-limit code with
    /// Network kind still gives rate-limited.
    /// </summary>
    public static string PhoneCodeRequestMessageKey(Exception? error) => error switch
    {
        AccountException { ErrorCode: "PHONE_INVALID" } => "account/error/invalid_phone",
        AccountException { ErrorCode: "PHONE_RATE_LIMITED" or "HTTP 429" or "RATE_LIMITED"
            or "TOO_MANY_REQUESTS" or "pririlia_auth_rate_limited" } => "account/error/rate/limited",
        AccountException { Kind: AccountErrorKind.Network } => "account/error/network",
        HttpRequestException { StatusCode: null } => "account/error/network",
        OperationCanceledException => "account/error/network",
        _ => "account/error/phone_unavailable",
    };

    /// <summary>
    /// Null, blank or longer than 64 characters gives ACCOUNT_ERROR. Otherwise a code passes only
    /// if it is all uppercase, digits and '_', or starts with pririlia_auth_ and is all lowercase,
    /// digits and '_'. So "HTTP 429" becomes ACCOUNT_ERROR because of the space. &amp;&amp; binds
    /// tighter than ||.
    /// </summary>
    public static string Safe(string? code) =>
        string.IsNullOrWhiteSpace(code) || code.Length > 64 ? "ACCOUNT_ERROR"
            : code.All(character => character is >= 'A' and <= 'Z' or >= '0' and <= '9' or '_')
                || code.StartsWith("pririlia_auth_", StringComparison.Ordinal)
                && code.All(character => character is >= 'a' and <= 'z' or >= '0' and <= '9' or '_') ? code
            : "ACCOUNT_ERROR";
}

/// <summary>会员目录或购买不可用时携带服务端错误码的异常。</summary>
public sealed class MembershipCatalogException(string code, System.Net.HttpStatusCode? status = null)
    : HttpRequestException("membership purchase unavailable", null, status)
{
    /// <summary>
    /// Server code that CatalogMessageKey passes to MembershipMessageKey; the base exception
    /// message stays the same whatever the code.
    /// </summary>
    public string Code { get; } = code;
}
