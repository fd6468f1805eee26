/*
 * Checks that LutCubeParser turns .cube text into a canonical binary payload, and that each kind
 * of malformed input is reported through LutCubeValidationException with its own category string.
 */
using System.Buffers.Binary;
using System.Text;
using SelvoNor.Lut;

namespace ElreRio.Tests.Logic;

public sealed class LutCubeParserTests
{
    /// <summary>
    /// Builds a cube from an optional header, a LUT_3D_SIZE line and a count of identical 0.5 0.25
    /// 1 rows. The count is not tied to the size, so tests can also build short bodies.
    /// </summary>
    private static string Cube(int size, int rows, string header = "")
    {
        var text = new StringBuilder(header);
        text.Append("LUT_3D_SIZE ").Append(size).Append('\n');
        for (var i = 0; i < rows; i++) text.Append("0.5 0.25 1\n");
        return text.ToString();
    }

    [Fact]
    public void Parse_ValidCube_GivesCanonicalHeaderAndRows()
    {
        // 16³ = 4096 rows. The header mixes a comment, CRLF endings, a quoted title and a zero
        // DOMAIN_MIN.
        var source = Encoding.UTF8.GetBytes(Cube(16, 16 * 16 * 16, "# comment\r\nTITLE \"My LUT\"\r\nDOMAIN_MIN 0 0 0\n"));

        var payload = LutCubeParser.Parse(source);

        Assert.Equal("My LUT", payload.Title);
        Assert.Equal(16, payload.Dimension);
        // SourceByteSize is the length of the input text in bytes, not the length of the payload.
        Assert.Equal(source.Length, payload.SourceByteSize);
        // A 36-byte header plus 4096 rows × 3 channels × 4-byte floats: 36 + 49152 = 49188 bytes.
        Assert.Equal(36 + 16 * 16 * 16 * 3 * 4, payload.Bytes.Length);
        // The header the canonical readers take: tag "JDLUT1\0\0", version 1 at 8, dimension at 10.
        Assert.Equal("JDLUT1\0\0"u8.ToArray(), payload.Bytes[..8]);
        Assert.Equal(1, BinaryPrimitives.ReadUInt16LittleEndian(payload.Bytes.AsSpan(8)));
        Assert.Equal(16, BinaryPrimitives.ReadUInt16LittleEndian(payload.Bytes.AsSpan(10)));
        // The call itself is the check: the test passes only if the canonical validation does not
        // throw.
        StudioPreset.ValidateCanonical(payload.Bytes);
        // The header holds the float 1 at offset 24, and row data starts at 36, so offset 40 is
        // the first row's second value, 0.25.
        Assert.Equal(1f, BinaryPrimitives.ReadSingleLittleEndian(payload.Bytes.AsSpan(24)));
        Assert.Equal(0.25f, BinaryPrimitives.ReadSingleLittleEndian(payload.Bytes.AsSpan(36 + 4)));
    }

    /// <summary>
    /// Each case breaks one rule; a size of 7 is read but unsupported, while x cannot be read at
    /// all. The last case uses the DOMAIN_MIN that gives invalid_domain below but has no rows, and
    /// reports row_count, so the row count decides first.
    /// </summary>
    [Theory]
    [InlineData("0 0 0\nLUT_3D_SIZE 16\n", "data_before_size")]
    [InlineData("TITLE \"a\"\n", "missing_size")]
    [InlineData("LUT_3D_SIZE 7\n", "unsupported_dimension")]
    [InlineData("LUT_3D_SIZE x\n", "invalid_dimension")]
    [InlineData("LUT_3D_SIZE 16\nLUT_3D_SIZE 16\n", "duplicate_directive")]
    [InlineData("LUT_1D_SIZE 16\n", "unknown_directive")]
    [InlineData("TITLE My LUT\nLUT_3D_SIZE 16\n", "invalid_title")]
    [InlineData("LUT_3D_SIZE 16\n0 nan 0\n", "non_finite")]
    [InlineData("LUT_3D_SIZE 16\n0 0x1 0\n", "invalid_numeric")]
    [InlineData("LUT_3D_SIZE 16\n0 70000 0\n", "unsafe_magnitude")]
    [InlineData("DOMAIN_MIN 1 0 0\nDOMAIN_MAX 1 1 1\nLUT_3D_SIZE 16\n", "row_count")]
    public void Parse_BrokenCube_ReportsItsCategory(string text, string category)
    {
        var error = Assert.Throws<LutCubeValidationException>(() => LutCubeParser.Parse(Encoding.UTF8.GetBytes(text)));
        Assert.Equal(category, error.Category);
    }

    [Fact]
    public void Parse_RowCountAndDomainAndEncodingErrors()
    {
        // Ten rows where a size of 16 needs 4096.
        Assert.Equal("row_count", Assert.Throws<LutCubeValidationException>(
            () => LutCubeParser.Parse(Encoding.UTF8.GetBytes(Cube(16, 10)))).Category);
        // The row count is right here, so the nonzero DOMAIN_MIN is the only fault.
        Assert.Equal("invalid_domain", Assert.Throws<LutCubeValidationException>(
            () => LutCubeParser.Parse(Encoding.UTF8.GetBytes(Cube(16, 4096, "DOMAIN_MIN 1 0 0\n")))).Category);
        // 0xC3 starts a two-byte sequence, but 0x28 is not a continuation byte, so the input is
        // not valid UTF-8.
        Assert.Equal("invalid_utf8", Assert.Throws<LutCubeValidationException>(
            () => LutCubeParser.Parse(new byte[] { 0xC3, 0x28 })).Category);
    }
}
