/*
 * Formats an exception as one line with its type name, its HRESULT as eight hex digits and up to
 * twelve stack frames drawn from a fixed set of namespace prefixes. Every name passes through
 * Symbol, and the exception message is never read.
 */
using System.Diagnostics;

namespace SelvoNor.CoreLogic;

internal static class RuntimeExceptionDiagnostic
{
    internal static string Describe(Exception error)
    {
        if (error is null) return "kind=missing hr=unavailable frames=none";
        var builder = new System.Text.StringBuilder($"kind={Symbol(error.GetType().Name)} hr=0x{error.HResult:X8} frames=");
        var frames = new List<string>();
        var trace = new StackTrace(error, fNeedFileInfo: false);
        foreach (var frame in trace.GetFrames() ?? [])
        {
            var method = frame.GetMethod();
            var type = method?.DeclaringType;
            var scope = type?.Namespace ?? "";
            // Frames from other namespaces, and frames with no method or type, are skipped without
            // counting toward the limit of twelve.
            if (!scope.StartsWith("SelvoNor", StringComparison.Ordinal)
                && !scope.StartsWith("Microsoft", StringComparison.Ordinal)
                && !scope.StartsWith("Windows", StringComparison.Ordinal)
                && !scope.StartsWith("WinRT", StringComparison.Ordinal)) continue;
            frames.Add($"{Symbol(type?.FullName ?? "unknown")}.{Symbol(method?.Name ?? "unknown")}");
            if (frames.Count == 12) break;
        }
        return builder.Append(frames.Count == 0 ? "none" : string.Join(';', frames)).ToString();
    }

    /// <summary>
    /// Keeps the first 160 characters and replaces anything other than ASCII letters, digits and _
    /// . + &lt; &gt; with an underscore, so "List`1" becomes "List_1".
    /// </summary>
    private static string Symbol(string value) => new(value.Take(160).Select(c =>
        char.IsAsciiLetterOrDigit(c) || c is '_' or '.' or '+' or '<' or '>' ? c : '_').ToArray());
}
