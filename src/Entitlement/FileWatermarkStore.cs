/*
 * Persists a single Watermark as a JSON file. Read returns null when the file is missing. It
 * returns a Watermark with Unreadable set and empty fields when the file is too large, malformed
 * or fails validation. Write serializes to a temp file beside the target, flushes it to disk and
 * moves it over the target. Both methods swallow I/O and access errors instead of throwing them.
 */
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

public sealed class FileWatermarkStore : IWatermarkStore
{
    private readonly string _path;

    public FileWatermarkStore(string? path = null)
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // An explicit path wins; otherwise the file is SelvoNor/entitlement-watermark.json under
        // local application data.
        _path = path ?? Path.Combine(root, "SelvoNor", "entitlement-watermark.json");
    }

    public Watermark? Read()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return null;
            }

            using var stream = File.OpenRead(_path);
            // Files over 262,144 bytes (256 KiB) are reported as unreadable without being parsed.
            if (stream.Length > 262_144)
            {
                return new Watermark("", 0, "", Unreadable: true);
            }

            var value = JsonSerializer.Deserialize<WatermarkFile>(stream);
            // Because && binds tighter than ||, each optional field is checked only when present.
            // Both lists are capped at 256 entries. Every timestamp must parse with invariant
            // culture, assuming UTC when no offset is given.
            if (value is null
                || !CanonicalAccountId.IsValid(value.AccountId)
                || value.Revision < 0
                || !DateTimeOffset.TryParse(value.IssuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out _)
                || value.MaxObservedUtc is not null && !DateTimeOffset.TryParse(value.MaxObservedUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out _)
                || value.V2Accounts is not null && (value.V2Accounts.Length > 256 || value.V2Accounts.Any(account => !CanonicalAccountId.IsValid(account)))
                || value.AccountLeases is not null && (value.AccountLeases.Count > 256 || value.AccountLeases.Any(entry => !CanonicalAccountId.IsValid(entry.Key)
                    || entry.Value is null
                    || entry.Value.Revision < 0
                    || !DateTimeOffset.TryParse(entry.Value.IssuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out _))))
            {
                return new Watermark("", 0, "", Unreadable: true);
            }

            return new Watermark(value.AccountId, value.Revision, value.IssuedAt, value.MaxObservedUtc, value.V2Accounts, RequireV2: value.RequireV2, AccountLeases: value.AccountLeases);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // Only I/O, access and JSON errors are mapped to unreadable; other exception types
            // still propagate.
            return new Watermark("", 0, "", Unreadable: true);
        }
    }

    public void Write(Watermark watermark)
    {
        try
        {
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // A new GUID per call keeps concurrent writers off the same temp file, and CreateNew
            // fails rather than reuse an existing one.
            var temp = $"{_path}.{Guid.NewGuid():N}.tmp";
            try
            {
                using (var stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    // Leases are copied into an ordinal-keyed Dictionary because the serialized
                    // shape needs a concrete Dictionary.
                    JsonSerializer.Serialize(stream, new WatermarkFile
                    {
                        AccountId = watermark.AccountId,
                        Revision = watermark.Revision,
                        IssuedAt = watermark.IssuedAt,
                        MaxObservedUtc = watermark.MaxObservedUtc,
                        V2Accounts = watermark.V2Accounts,
                        RequireV2 = watermark.RequireV2,
                        AccountLeases = watermark.AccountLeases?.ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal)
                    });
                    // Forces the bytes to disk before the temp file replaces the target.
                    stream.Flush(flushToDisk: true);
                }

                File.Move(temp, _path, overwrite: true);
            }
            finally
            {
                // If serialization or the move failed, the temp file is still present and is
                // removed here; after a successful move it no longer exists.
                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// The on-disk JSON shape uses snake_case names. A missing revision deserializes as 0 and a
    /// missing require_v2 as false.
    /// </summary>
    private sealed class WatermarkFile
    {
        [JsonPropertyName("account_id")]
        public string AccountId { get; set; }

        [JsonPropertyName("revision")]
        public int Revision { get; set; }

        [JsonPropertyName("issued_at")]
        public string IssuedAt { get; set; }

        [JsonPropertyName("max_observed_utc")]
        public string? MaxObservedUtc { get; set; }

        [JsonPropertyName("v2_accounts")]
        public string[]? V2Accounts { get; set; }

        [JsonPropertyName("require_v2")]
        public bool RequireV2 { get; set; }

        [JsonPropertyName("account_leases")]
        public Dictionary<string, AccountLeaseWatermark>? AccountLeases { get; set; }
    }
}
