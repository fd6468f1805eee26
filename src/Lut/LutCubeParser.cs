/*
 * Checks the bytes of a .cube LUT file and converts them into a canonical binary payload. Parse
 * decodes strict UTF-8 and splits the text into lines. Each line is a comment, a directive or a
 * data row; data rows and DOMAIN lines go through ParseTriplet, which calls ParseNumber on each
 * token. The TITLE line is tokenized on its own by ParseTitle so that quoting and # inside quotes
 * are honoured.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SelvoNor.Lut;

/// <summary>
/// SourceByteSize is the length of the input file, not of Bytes; Parse never passes
/// SkinSmoothingAmount, so it stays 0 for parsed files.
/// </summary>
internal sealed record CanonicalLutPayload(
    byte[] Bytes,
    string Title,
    int Dimension,
    int SourceByteSize,
    float SkinSmoothingAmount = 0f);

internal sealed class LutCubeValidationException : FormatException
{
    /// <summary>
    /// The category string is both the exception message and Category, so either one can be
    /// matched.
    /// </summary>
    public LutCubeValidationException(string category) : base(category) => Category = category;
    internal string Category { get; }
}

internal static partial class LutCubeParser
{
    /// <summary>
    /// The second constructor argument makes decoding throw on invalid byte sequences instead of
    /// substituting replacement characters; Parse maps that exception to invalid_utf8.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    /// <summary>
    /// 8-byte tag + two u16 fields + six floats: 8 + 2 + 2 + 24 = 36.
    /// </summary>
    private const int CanonicalHeaderLength = 36;
    /// <summary>
    /// Accepts only plain decimals with an optional sign and exponent, such as 1, -0.5, .25, 3. or
    /// 1e-3; it is checked first so only this textual shape reaches double.TryParse.
    /// </summary>
    [GeneratedRegex(@"^[+-]?(?:(?:[0-9]+(?:\.[0-9]*)?)|(?:\.[0-9]+))(?:[eE][+-]?[0-9]+)?$", RegexOptions.CultureInvariant)]
    private static partial Regex DecimalPattern();

    /// <summary>
    /// Tokenizes the whole line shell-style: whitespace separates tokens, single quotes keep text
    /// literally, double quotes honour backslash escapes, an unquoted backslash takes the next
    /// character literally, and an unquoted # ends the line. The result must be exactly TITLE and
    /// one nonempty token, so TITLE "My LUT" # grade yields My LUT.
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
                    // Only these four characters lose their backslash; any other escaped character
                    // keeps it, so \t inside double quotes stays as two characters.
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
            // Set before the quote check so an empty quoted pair still counts as a token; TITLE ""
            // then yields an empty second token and fails the check below.
            tokenStarted = true;
            if (character is '"' or '\'') quote = character;
            else if (character == '\\')
            {
                if (++index >= line.Length) throw Error("invalid_title");
                token.Append(line[index]);
            }
            else token.Append(character);
        }
        if (quote != '\0') throw Error("invalid_title");
        if (tokenStarted) tokens.Add(token.ToString());
        if (tokens.Count != 2 || tokens[0] != "TITLE" || tokens[1].Length == 0)
            throw Error("invalid_title");
        return tokens[1];
    }

    /// <summary>
    /// Requires exactly three numbers after an optional directive word, so DOMAIN_MIN 0 0 0 and a
    /// row 0.1 0.2 0.3 pass, while extra or missing values throw invalid_numeric.
    /// </summary>
    private static void ParseTriplet(string[] parts, Span<float> destination, bool hasDirective)
    {
        var offset = hasDirective ? 1 : 0;
        if (parts.Length != offset + 3) throw Error("invalid_numeric");
        for (var index = 0; index < 3; index++)
            destination[index] = ParseNumber(parts[index + offset]);
    }

    private static float ParseNumber(string token)
    {
        // Spelled-out NaN and infinity are caught first so they report non_finite instead of
        // failing the pattern as invalid_numeric.
        if (IsNonFiniteToken(token)) throw Error("non_finite");
        if (!DecimalPattern().IsMatch(token) || !double.TryParse(
                token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            throw Error("invalid_numeric");
        // A literal that matches the pattern can still overflow a double, such as 1e400, which
        // TryParse returns as infinity.
        if (!double.IsFinite(value)) throw Error("non_finite");
        // 65504 is the largest finite half-precision value; anything larger in magnitude is
        // rejected.
        if (Math.Abs(value) > 65_504d) throw Error("unsafe_magnitude");
        var result = (float)value;
        // -0f compares equal to 0f, so negative zero becomes +0 and both spellings produce the
        // same payload bytes.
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

    /// <summary>
    /// Parses a .cube 3D LUT into the canonical payload handed to the renderer: a 36-byte
    /// little-endian header (8-byte tag "JDLUT1\0\0", u16 canonical version, u16 dimension,
    /// domain minimum and maximum as three floats each) followed by dimension^3 RGB float rows in
    /// file order, red varying fastest. Any violation throws <see cref="LutCubeValidationException"/>
    /// with one of the contract's validation categories.
    /// </summary>
    internal static CanonicalLutPayload Parse(ReadOnlySpan<byte> source)
    {
        // Size is checked on the raw bytes before decoding, so oversized input is never decoded.
        if (source.Length > LutContractGenerated.MaxFileBytes) throw Error("file_too_large");
        string text;
        try
        {
            text = StrictUtf8.GetString(source);
        }
        catch (DecoderFallbackException)
        {
            throw Error("invalid_utf8");
        }
        // A leading byte-order mark is not part of the first line.
        if (text.Length > 0 && text[0] == '\uFEFF') text = text[1..];

        // Splitting on \n leaves a trailing \r on CRLF lines, removed below; a final newline adds
        // one empty entry, which is skipped as blank but still counts toward MaxLogicalLines.
        var lines = text.Split('\n');
        if (lines.Length > LutContractGenerated.MaxLogicalLines) throw Error("too_many_lines");

        string? title = null;
        int dimension = 0;
        float[]? domainMin = null, domainMax = null;
        float[]? rows = null;
        var rowCount = 0;
        // One stack buffer serves both DOMAIN lines; ToArray copies it out so the second directive
        // cannot overwrite the first.
        Span<float> triplet = stackalloc float[3];
        foreach (var rawLine in lines)
        {
            var line = rawLine.EndsWith('\r') ? rawLine[..^1] : rawLine;
            // The limit counts UTF-8 bytes without the \r, so a multi-byte character counts as
            // several bytes.
            if (Encoding.UTF8.GetByteCount(line) > LutContractGenerated.MaxLineBytes) throw Error("line_too_long");
            var trimmed = line.Trim();
            if (trimmed.Length == 0 || trimmed[0] == '#') continue;
            var hash = trimmed.IndexOf('#');
            // Inline comments are cut from every line except a TITLE line, whose # may sit inside
            // quotes. parts[0] always exists because blank and comment-only lines were skipped.
            var parts = (hash < 0 || trimmed.StartsWith("TITLE", StringComparison.Ordinal) ? trimmed : trimmed[..hash])
                .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "TITLE":
                    if (title is not null) throw Error("duplicate_directive");
                    title = ParseTitle(trimmed);
                    break;
                case "LUT_3D_SIZE":
                    if (dimension != 0) throw Error("duplicate_directive");
                    // NumberStyles.None accepts digits only, so signs, spaces and decimal points
                    // fail; sizes 0 and 1 are rejected before the supported-size lookup.
                    if (parts.Length != 2 || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out dimension) || dimension <= 1)
                        throw Error("invalid_dimension");
                    if (!LutContractGenerated.SupportedDimensions.Contains(dimension)) throw Error("unsupported_dimension");
                    // Three floats per lattice point: a size of 33 allocates 33^3 x 3 = 107,811
                    // floats.
                    rows = new float[dimension * dimension * dimension * 3];
                    break;
                case "DOMAIN_MIN":
                    if (domainMin is not null) throw Error("duplicate_directive");
                    ParseTriplet(parts, triplet, hasDirective: true);
                    domainMin = triplet.ToArray();
                    break;
                case "DOMAIN_MAX":
                    if (domainMax is not null) throw Error("duplicate_directive");
                    ParseTriplet(parts, triplet, hasDirective: true);
                    domainMax = triplet.ToArray();
                    break;
                default:
                    // A data row starts with a number; any other leading word is a directive this
                    // contract does not know.
                    if (!(char.IsAsciiDigit(parts[0][0]) || parts[0][0] is '+' or '-' or '.') &&
                        !IsNonFiniteToken(parts[0]))
                        throw Error("unknown_directive");
                    // Rows are accepted only after LUT_3D_SIZE has allocated the buffer; the next
                    // check throws on the first row beyond dimension^3 instead of writing past the
                    // array.
                    if (rows is null) throw Error("data_before_size");
                    if (rowCount * 3 >= rows.Length) throw Error("row_count");
                    ParseTriplet(parts, rows.AsSpan(rowCount * 3, 3), hasDirective: false);
                    rowCount++;
                    break;
            }
        }

        if (rows is null) throw Error("missing_size");
        // Too few rows are caught here, since only excess rows are detected inside the loop.
        if (rowCount * 3 != rows.Length) throw Error("row_count");
        // Missing DOMAIN lines default to 0..1 per channel; each channel's maximum must exceed its
        // minimum by at least MinimumDomainSpan, so an inverted or flat domain throws
        // invalid_domain.
        domainMin ??= [0f, 0f, 0f];
        domainMax ??= [1f, 1f, 1f];
        for (var channel = 0; channel < 3; channel++)
            if (!(domainMax[channel] - domainMin[channel] >= LutContractGenerated.MinimumDomainSpan))
                throw Error("invalid_domain");

        // For size 33: 36 + 107,811 x 4 = 431,280 bytes.
        var bytes = new byte[CanonicalHeaderLength + rows.Length * sizeof(float)];
        var span = bytes.AsSpan();
        "JDLUT1\0\0"u8.CopyTo(span);
        BinaryPrimitives.WriteUInt16LittleEndian(span[8..], LutContractGenerated.CanonicalVersion);
        BinaryPrimitives.WriteUInt16LittleEndian(span[10..], (ushort)dimension);
        for (var channel = 0; channel < 3; channel++)
        {
            BinaryPrimitives.WriteSingleLittleEndian(span[(12 + channel * 4)..], domainMin[channel]);
            BinaryPrimitives.WriteSingleLittleEndian(span[(24 + channel * 4)..], domainMax[channel]);
        }
        for (var index = 0; index < rows.Length; index++)
            BinaryPrimitives.WriteSingleLittleEndian(span[(CanonicalHeaderLength + index * 4)..], rows[index]);
        // A file without TITLE gets an empty title instead of null.
        return new CanonicalLutPayload(bytes, title ?? string.Empty, dimension, source.Length);
    }

    private static LutCubeValidationException Error(string category) => new(category);
}
