/*
 * Stores a preset as JSON that carries a look's canonical LUT bytes and adjustment values, kept by
 * a store as one file per preset named after its id. Encode and Decode both run Validate, so
 * writing and reading enforce the same rules. The store lists, saves and deletes those files under
 * one semaphore that every store instance shares, so these operations never overlap.
 */
using System.Text;
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Lut;

internal sealed record StudioPreset {
    /// <summary>
    /// A largest 64-cube canonical of 3,145,764 bytes becomes 4,194,352 base64 characters in the
    /// JSON, which leaves room under this cap for the other fields.
    /// </summary>
    internal const int MaximumBytes = 4_500_000;
    internal static readonly JsonSerializerOptions JsonOptions = new() {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
    public string Format { get; init; } = "ELRERIO/1";
    public string Id { get; init; } = Guid.NewGuid().ToString("D");
    public required string Name { get; init; }
    public string LookId { get; init; } = "";
    public string LookName { get; init; } = "";
    public byte[] Canonical { get; init; } = Array.Empty<byte>();
    public double Strength { get; init; } = 1;
    public required string GuideCode { get; init; }
    public double Cas { get; init; }
    public double[] Bcs { get; init; } = new[] { 0d, 1d, 1d };
    public int Accent { get; init; }
    public int Skin { get; init; }
    /// <summary>
    /// The guide code must decode to a transfer whose Code equals it, and an analysis with Fxaa set
    /// allows no Cas above zero. An empty Canonical is accepted only with an empty LookId.
    /// </summary>
    internal void Validate() {
        var transfer = GuideTransfer.Decode(GuideCode);
        // Id must already be in the lowercase hyphenated D form, since parsing and reformatting it
        // must give back the same string. Bcs needs exactly three finite values, within -0.5..0.5,
        // 0.5..2 and 0..2.
        if (Format != "ELRERIO/1" ||
            !Guid.TryParseExact(Id, "D", out var parsed) ||
            parsed.ToString("D") != Id ||
            string.IsNullOrWhiteSpace(Name) ||
            Encoding.UTF8.GetByteCount(Name) > 192 ||
            Name.Any(c => c < 32 || c == 127) ||
            LookId is null || LookName is null ||
            Encoding.UTF8.GetByteCount(LookId) > 128 ||
            Encoding.UTF8.GetByteCount(LookName) > 192 ||
            !double.IsFinite(Strength) || Strength is < 0 or > 1 ||
            !double.IsFinite(Cas) || Cas is < 0 or > 1 ||
            Bcs is null || Bcs.Length != 3 ||
            Bcs.Any(n => !double.IsFinite(n)) ||
            Bcs[0] is < -0.5 or > 0.5 || Bcs[1] is < 0.5 or > 2 || Bcs[2] is < 0 or > 2 ||
            Accent is < 0 or > 5 || Skin is < 0 or > 2 ||
            Canonical is null ||
            transfer is null ||
            transfer.Analysis is null ||
            transfer.Code != GuideCode ||
            transfer.Analysis.Fxaa && Cas > 0)
            throw new FormatException("invalid studio preset");
        if (Canonical.Length == 0) {
            if (LookId != "")
                throw new FormatException("empty LUT");
            return;
        }
        ValidateCanonical(Canonical);
    }

    /// <summary>
    /// The layout is 8 fixed bytes, a 16-bit version that must be 1 and a 16-bit size n. Three axis
    /// minimums and three maximums follow as floats, then n³ entries of three floats each, all read
    /// in the machine's byte order.
    /// </summary>
    internal static void ValidateCanonical(byte[] bytes) {
        if (bytes.Length < 36 || bytes.Length > 36 + 64 * 64 * 64 * 12 ||
            !bytes.AsSpan(0, 8).SequenceEqual(new byte[] { 0x4A, 0x44, 0x4C, 0x55, 0x54, 0x31, 0, 0 }) ||
            BitConverter.ToUInt16(bytes, 8) != 1)
            throw new FormatException("invalid canonical header");
        int n = BitConverter.ToUInt16(bytes, 10);
        // For n = 33 the length must be exactly 36 + 35,937 × 12 = 431,280 bytes.
        if (!LutContractGenerated.SupportedDimensions.Contains(n) ||
            bytes.Length != 36 + n * n * n * 12)
            throw new FormatException("invalid canonical dimensions");
        // Checks every float, the domain bounds included. The exact length leaves a multiple of 4
        // bytes after offset 12, so no read runs past the end.
        for (int i = 12; i < bytes.Length; i += 4) {
            float value = BitConverter.ToSingle(bytes, i);
            if (!float.IsFinite(value) || Math.Abs(value) > 65504)
                throw new FormatException("invalid canonical value");
        }
        // Rejects an empty or inverted axis range, where the maximum is not at least 1e-6 above
        // the minimum.
        for (int axis = 0; axis < 3; axis++) {
            float min = BitConverter.ToSingle(bytes, 12 + axis * 4);
            float max = BitConverter.ToSingle(bytes, 24 + axis * 4);
            if (max - min < 1e-6f)
                throw new FormatException("invalid canonical domain");
        }
    }

    internal byte[] Encode() {
        Validate();
        byte[] encoded = JsonSerializer.SerializeToUtf8Bytes(this, JsonOptions);
        if (encoded.Length > MaximumBytes)
            throw new FormatException("preset too large");
        return encoded;
    }

    internal static StudioPreset Decode(byte[] bytes) {
        if (bytes.Length > MaximumBytes)
            throw new FormatException("preset too large");
        using var document = JsonDocument.Parse(bytes);
        // Presence is checked here because deserializing would fill a missing key with the
        // property default, such as a fresh random Id or a Strength of 1.
        foreach (string required in new[] {
            "format", "id", "name", "lookId", "lookName", "canonical",
            "strength", "guideCode", "cas", "bcs", "accent", "skin"
        }) {
            if (!document.RootElement.TryGetProperty(required, out _))
                throw new FormatException("missing preset field");
        }
        var preset = JsonSerializer.Deserialize<StudioPreset>(bytes, JsonOptions) ??
            throw new FormatException("invalid preset");
        preset.Validate();
        return preset;
    }
}

internal sealed class StudioPresetStore {
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private string root;
    public StudioPresetStore(string root) { this.root = root; }

    private string[] Files() {
        if (!Directory.Exists(this.root)) return Array.Empty<string>();
        return Directory.GetFiles(this.root, "*.jemdopreset");
    }

    /// <summary>
    /// Rejects links, then trims each read to what is left of MaximumBytes + 1. A 5 MB file
    /// therefore stops at 4,500,001 bytes and throws without the rest being loaded.
    /// </summary>
    private static async Task<byte[]> Read(string path) {
        var info = new FileInfo(path);
        if (info.LinkTarget is not null) throw new FormatException("invalid preset file");
        using var stream = File.OpenRead(path);
        using var output = new MemoryStream();
        var chunk = new byte[65536];
        while (output.Length <= StudioPreset.MaximumBytes) {
            int n = await stream.ReadAsync(chunk.AsMemory(0, (int)Math.Min(chunk.Length, StudioPreset.MaximumBytes + 1 - output.Length))).ConfigureAwait(false);
            if (n == 0)
                break;
            output.Write(chunk, 0, n);
        }
        if (output.Length > StudioPreset.MaximumBytes)
            throw new FormatException("preset too large");
        return output.ToArray();
    }

    internal Task<List<StudioPreset>> List() => Task.Run(ListCore);
    /// <summary>
    /// Any unreadable, invalid or misnamed file throws and aborts the whole listing. A file must be
    /// named exactly its id plus the extension, and the results are sorted by Name.
    /// </summary>
    private async Task<List<StudioPreset>> ListCore() {
        await Gate.WaitAsync().ConfigureAwait(false);
        try {
            var result = new List<StudioPreset>();
            foreach (var path in Files()) {
                var preset = StudioPreset.Decode(await Read(path).ConfigureAwait(false));
                if (Path.GetFileName(path) != preset.Id + ".jemdopreset")
                    throw new FormatException("invalid preset filename");
                result.Add(preset);
            }
            return result.OrderBy(p => p.Name).ToList();
        } finally { Gate.Release(); }
    }

    internal Task Save(StudioPreset preset) => Task.Run(() => SaveCore(preset));
    private async Task SaveCore(StudioPreset preset) {
        await Gate.WaitAsync().ConfigureAwait(false);
        try {
            var encoded = preset.Encode();
            var existing = Files();
            var path = Path.Combine(root, preset.Id + ".jemdopreset");
            // Caps the library at 16 files, but replacing a preset with the same id still works
            // when the library is full.
            if (!existing.Contains(path) && existing.Length >= 16)
                throw new IOException("preset library full");
            // Totals the other presets by reading each one, so an oversized or linked file also
            // makes the save fail. The file being replaced is left out because its content is
            // about to change.
            long total = encoded.Length;
            foreach (var other in existing.Where(p => p != path))
                total += (await Read(other).ConfigureAwait(false)).Length;
            if (total > 64_000_000)
                throw new IOException("preset library full");
            Directory.CreateDirectory(root);
            // Writing to a .pending file and then moving it keeps a failed write from leaving a
            // partial preset. That name does not match the listing pattern, and the finally
            // removes any leftover.
            var temp = path + ".pending";
            try {
                await File.WriteAllBytesAsync(temp, encoded).ConfigureAwait(false);
                File.Move(temp, path, true);
            } finally { if (File.Exists(temp)) File.Delete(temp); }
        } finally { Gate.Release(); }
    }

    internal async Task Delete(string id) {
        // The canonical GUID form contains no path separators, so the deleted path stays inside
        // root.
        if (!Guid.TryParseExact(id, "D", out var parsed) || parsed.ToString("D") != id)
            throw new FormatException("invalid id");
        await Gate.WaitAsync().ConfigureAwait(false);
        try { File.Delete(Path.Combine(root, id + ".jemdopreset")); }
        finally { Gate.Release(); }
    }
}
