/*
 * Accepts an account id only if its parsed GUID, reformatted as "D", matches it exactly, so an
 * uppercase id that parses is still rejected.
 */
using System;

namespace SelvoNor.Entitlement;

/// <summary>account_id 必须是小写、带连字符（"D" 格式）的规范 GUID 字符串。</summary>
public static class CanonicalAccountId
{
    public static bool IsValid(string? value) =>
        value is not null
        && Guid.TryParseExact(value, "D", out var parsed)
        && string.Equals(value, parsed.ToString("D"), StringComparison.Ordinal);
}
