using System.Diagnostics;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Builds a privacy-safe runtime exception summary without retaining or exporting
/// the raw exception message. The exception type, HRESULT, and application stack
/// shape are stable diagnostic symbols; paths or captured screen content found in
/// a message are intentionally never included.
/// </summary>
internal static class RuntimeExceptionDiagnostic
{
    internal static string Describe(Exception? error)
    {
        if (error is null)
        {
            return "kind=missing hr=unavailable frames=none";
        }

        var result = new System.Text.StringBuilder(
            $"kind={Symbol(error.GetType().Name)} hr=0x{error.HResult:X8} frames=");
        var frames = new List<string>();
        // Frames are taken without file info, so no source paths appear, and only frames whose
        // namespace starts with the listed prefixes are kept.
        foreach (var frame in new StackTrace(error, false).GetFrames() ?? [])
        {
            var method = frame.GetMethod();
            var declaringType = method?.DeclaringType;
            var owner = declaringType?.Namespace ?? "";
            if (!(owner.StartsWith("SelvoNor", StringComparison.Ordinal) ||
                  owner.StartsWith("Microsoft", StringComparison.Ordinal) ||
                  owner.StartsWith("Windows", StringComparison.Ordinal) ||
                  owner.StartsWith("WinRT", StringComparison.Ordinal)))
            {
                continue;
            }

            frames.Add(Symbol(declaringType?.FullName ?? "unknown") + "." + Symbol(method?.Name ?? "unknown"));
            // At most 12 frames are listed, which keeps the summary short for deep stacks.
            if (frames.Count == 12)
            {
                break;
            }
        }

        return result.Append(frames.Count == 0 ? "none" : string.Join(';', frames)).ToString();
    }

    private static string Symbol(string value)
    {
        // Each symbol is cut to 160 characters and any character outside letters, digits and _ . +
        // < > becomes an underscore, so generic or localized names cannot inject separators such
        // as ';' or spaces.
        return new string(value
            .Take(160)
            .Select(c => c is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '_' or '.' or '+' or '<' or '>' ? c : '_')
            .ToArray());
    }
}
