/*
 * Decides whether a feature is granted and persists a watermark of the highest lease state seen: a
 * floor of revision and issue time for each account, the highest observed clock, and the accounts
 * seen on schema 2 or 3 leases. Read gives null when no file exists, a record flagged Unreadable
 * when the file is oversized, unparseable or fails validation, and the stored values otherwise.
 * Write goes through a temporary file moved over the target and swallows IO and access errors, so
 * callers must read back to confirm that a write landed.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ElreRio.License;
namespace SelvoNor.Entitlement;
public sealed record FeatureDecision(FeatureDecisionStatus Status, string? Blocker = null, string? Source = null)
{
    /// <summary>
    /// Every status other than Granted counts as not granted.
    /// </summary>
    public bool Granted => Status == FeatureDecisionStatus.Granted;
    public static FeatureDecision Grant(string source) => new(FeatureDecisionStatus.Granted, Source: source);
    public static FeatureDecision Block(FeatureDecisionStatus status, string blocker) => new(status, blocker);
}
/// <summary>
/// Null from the store means no watermark, while Unreadable means a file exists but failed checks.
/// The top-level AccountId, Revision and IssuedAt mirror the last lease written, and AccountLeases
/// holds the floor for each account.
/// </summary>
public sealed record Watermark(string AccountId, int Revision, string IssuedAt, string? MaxObservedUtc = null, string[]? V2Accounts = null, bool Unreadable = false, bool RequireV2 = false, IReadOnlyDictionary<string, AccountLeaseWatermark>? AccountLeases = null);
public sealed record AccountLeaseWatermark(int Revision, string IssuedAt);
public sealed class FileWatermarkStore : IWatermarkStore
{
    private readonly string _path;
    public FileWatermarkStore(string? path = null) => _path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvoNor", "entitlement-watermark.json");
    public Watermark? Read()
    {
        // The 256 KiB size cap is checked before any parsing. Validation requires a canonical
        // account id, a revision of 0 or more, parseable timestamps, and at most 256 schema 2
        // accounts and 256 lease entries, each of them valid. A failure returns Unreadable rather
        // than null, so a damaged file is never mistaken for an absent one.
        try { if (!File.Exists(_path)) return null; using var stream = File.OpenRead(_path); if (stream.Length > 262144) return new Watermark(string.Empty, 0, string.Empty, null, null, true, false, null); var file = JsonSerializer.Deserialize<WatermarkFile>(stream); if (file == null || !CanonicalAccountId.IsValid(file.AccountId) || file.Revision < 0 || !DateTimeOffset.TryParse(file.IssuedAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out _) || (file.MaxObservedUtc != null && !DateTimeOffset.TryParse(file.MaxObservedUtc, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out _)) || (file.V2Accounts != null && (file.V2Accounts.Length > 256 || file.V2Accounts.Any(account => !CanonicalAccountId.IsValid(account)))) || (file.AccountLeases != null && (file.AccountLeases.Count > 256 || file.AccountLeases.Any(entry => !CanonicalAccountId.IsValid(entry.Key) || entry.Value is null || entry.Value.Revision < 0 || !DateTimeOffset.TryParse(entry.Value.IssuedAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out _))))) return new Watermark(string.Empty, 0, string.Empty, null, null, true, false, null); return new Watermark(file.AccountId, file.Revision, file.IssuedAt, file.MaxObservedUtc, file.V2Accounts, false, file.RequireV2, file.AccountLeases); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return new Watermark(string.Empty, 0, string.Empty, null, null, true, false, null); }
    }
    public void Write(Watermark watermark)
    {
        try
        {
            var directory = Path.GetDirectoryName(_path);
            // GetDirectoryName gives an empty string for a bare file name, so no directory is
            // created in that case.
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            // The random suffix keeps concurrent writers apart, and CreateNew fails rather than
            // reusing an existing file.
            var temporary = _path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    // The lease map is copied into a concrete ordinal Dictionary because the JSON
                    // shape needs a Dictionary rather than the read-only interface.
                    JsonSerializer.Serialize(stream, new WatermarkFile { AccountId = watermark.AccountId, Revision = watermark.Revision, IssuedAt = watermark.IssuedAt, MaxObservedUtc = watermark.MaxObservedUtc, V2Accounts = watermark.V2Accounts, RequireV2 = watermark.RequireV2, AccountLeases = watermark.AccountLeases?.ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal) });
                    // Flush(true) pushes the bytes to disk before the move, so the renamed file is
                    // not left empty.
                    stream.Flush(true);
                }
                File.Move(temporary, _path, overwrite: true);
            }
            finally { if (File.Exists(temporary)) File.Delete(temporary); }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
    private sealed class WatermarkFile { [JsonPropertyName("account_id")] public string AccountId { get; set; } [JsonPropertyName("revision")] public int Revision { get; set; } [JsonPropertyName("issued_at")] public string IssuedAt { get; set; } [JsonPropertyName("max_observed_utc")] public string? MaxObservedUtc { get; set; } [JsonPropertyName("v2_accounts")] public string[]? V2Accounts { get; set; } [JsonPropertyName("require_v2")] public bool RequireV2 { get; set; } [JsonPropertyName("account_leases")] public Dictionary<string, AccountLeaseWatermark>? AccountLeases { get; set; } }
}
