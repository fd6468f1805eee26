using System.Buffers.Binary;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SelvoNor.Lut;

internal sealed record CanonicalLutPayload(
    byte[] Bytes,
    string Title,
    int Dimension,
    int SourceByteSize,
    float SkinSmoothingAmount = 0f);

internal sealed class LutCubeValidationException : FormatException
{
    public LutCubeValidationException(string category) : base(category) => Category = category;
    internal string Category { get; }
}

internal static partial class LutCubeParser
{
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    private const int CanonicalHeaderLength = 36;
    [GeneratedRegex(@"^[+-]?(?:(?:[0-9]+(?:\.[0-9]*)?)|(?:\.[0-9]+))(?:[eE][+-]?[0-9]+)?$", RegexOptions.CultureInvariant)]
    private static partial Regex DecimalPattern();

    /// <summary>
    /// Splits the line shell-style: single quotes are literal, double quotes allow escapes, and an
    /// unquoted '#' starts a comment.
    /// </summary>
    private static string ParseTitle(string line)
    {
        var tokens = new List<string>(2);
        var token = new StringBuilder();
        var tokenStarted = false;
        char quote = '\0';
        for (var index = 0; index < line.Length; index++)
        {
            var character = line[index];
            if (quote == '\'')
            {
                if (character == '\'') quote = '\0';
                else token.Append(character);
                continue;
            }
            if (quote == '"')
            {
                if (character == '"') quote = '\0';
                else if (character == '\\')
                {
                    if (++index >= line.Length) throw Error("invalid_title");
                    var escaped = line[index];
                    // Inside double quotes only these four characters lose the backslash; a
                    // backslash before a newline is dropped, and any other escape keeps the
                    // backslash.
                    if (escaped is '"' or '\\' or '$' or '`') token.Append(escaped);
                    else if (escaped != '\n') token.Append('\\').Append(escaped);
                }
                else token.Append(character);
                continue;
            }
            if (character == '#') break;
            if (char.IsWhiteSpace(character))
            {
                if (tokenStarted)
                {
                    tokens.Add(token.ToString());
                    token.Clear();
                    tokenStarted = false;
                }
                continue;
            }
            tokenStarted = true;
            if (character is '"' or '\'') quote = character;
            else if (character == '\\')
            {
                if (++index >= line.Length) throw Error("invalid_title");
                token.Append(line[index]);
            }
            else token.Append(character);
        }
        // An unclosed quote is rejected rather than running to the end of the line.
        if (quote != '\0') throw Error("invalid_title");
        if (tokenStarted) tokens.Add(token.ToString());
        // Exactly "TITLE" followed by one non-empty token is accepted; for example, TITLE "My LUT"
        // gives My LUT, while an unquoted TITLE My LUT gives three tokens and fails.
        if (tokens.Count != 2 || tokens[0] != "TITLE" || tokens[1].Length == 0)
            throw Error("invalid_title");
        return tokens[1];
    }

    private static void ParseTriplet(string[] parts, Span<float> destination, bool hasDirective)
    {
        // When the line starts with a keyword, the three numbers follow that first token.
        var offset = hasDirective ? 1 : 0;
        if (parts.Length != offset + 3) throw Error("invalid_numeric");
        for (var index = 0; index < 3; index++)
            destination[index] = ParseNumber(parts[index + offset]);
    }

    private static float ParseNumber(string token)
    {
        // Non-finite words are checked first so they report as non_finite rather than as an
        // invalid number.
        if (IsNonFiniteToken(token)) throw Error("non_finite");
        // The pattern accepts only plain decimals with an optional exponent, excluding hex,
        // thousands separators and leading or trailing spaces before parsing.
        if (!DecimalPattern().IsMatch(token) || !double.TryParse(
                token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            throw Error("invalid_numeric");
        if (!double.IsFinite(value)) throw Error("non_finite");
        // 65504 is the largest finite half-precision value, so every accepted number fits in a
        // 16-bit float.
        if (Math.Abs(value) > 65_504d) throw Error("unsafe_magnitude");
        var result = (float)value;
        // Turns -0 into +0 so equal values always have the same bits.
        return result == 0f ? 0f : result;
    }

    private static bool IsNonFiniteToken(string token)
    {
        return token.Equals("nan", StringComparison.OrdinalIgnoreCase)
               || token.Equals("+nan", StringComparison.OrdinalIgnoreCase)
               || token.Equals("-nan", StringComparison.OrdinalIgnoreCase)
               || token.Equals("inf", StringComparison.OrdinalIgnoreCase)
               || token.Equals("+inf", StringComparison.OrdinalIgnoreCase)
               || token.Equals("-inf", StringComparison.OrdinalIgnoreCase)
               || token.Equals("infinity", StringComparison.OrdinalIgnoreCase)
               || token.Equals("+infinity", StringComparison.OrdinalIgnoreCase)
               || token.Equals("-infinity", StringComparison.OrdinalIgnoreCase);
    }

    private static LutCubeValidationException Error(string category) => new(category);
}
