/*
 * Stores up to five remembered phone pairing endpoints and one primary six-digit pairing code in a
 * single file. The file is encrypted with the Windows current-user data protection API unless
 * other protect and unprotect functions are injected. Each read or write holds a lock object
 * shared by all instances with the same full path, and loads through LoadCore, which classifies
 * the file as missing, loaded or unavailable. Writers refuse to replace an unavailable record.
 * Every write re-sanitizes and swaps the file in through a temp file. RememberCore alone raises
 * EndpointRemembered, after releasing the lock, with a revision reserved inside it.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

/// <summary>
/// Protects only explicit remote-pairing credentials. Pairing codes are intentionally never used
/// as target names; operations must reference path-derived stable device identity instead.
/// </summary>
public sealed class AndroidPhonePairingCredentialStore
{
    /// <summary>
    /// Extra entropy passed to both Protect and Unprotect; a file can only be read back with the
    /// same bytes, so changing them turns every existing record into an Unavailable load.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("pririlia-capture-v1-android-phone-pairing");
    /// <summary>
    /// Keyed by the full file path so that separate store instances over one file serialize their
    /// read-modify-write cycles instead of each holding its own lock.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> MutationLocks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed the same way, so a handler attached through one instance also hears Remember calls
    /// made through any other instance for the same path.
    /// </summary>
    private static readonly ConcurrentDictionary<string, NotificationHub> NotificationHubs = new(StringComparer.OrdinalIgnoreCase);
    private readonly string _filePath;
    private readonly object _mutationLock;
    private readonly NotificationHub _notificationHub;
    /// <summary>
    /// Off Windows the default transforms throw PlatformNotSupportedException, which derives from
    /// NotSupportedException. LoadCore and SaveCore catch that, so an existing file loads as
    /// Unavailable and saves return false.
    /// </summary>
    private readonly Func<byte[], byte[]> _protect;
    private readonly Func<byte[], byte[]> _unprotect;

    public AndroidPhonePairingCredentialStore(
        string? rootDirectory = null,
        Func<byte[], byte[]>? protect = null,
        Func<byte[], byte[]>? unprotect = null)
    {
        var root = rootDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvoNor");
        // GetFullPath normalizes the path, so relative and absolute roots naming the same folder
        // share one lock and one hub.
        _filePath = Path.GetFullPath(Path.Combine(root, "secure", "android_phone_pairing.bin"));
        _mutationLock = MutationLocks.GetOrAdd(_filePath, static _ => new object());
        _notificationHub = NotificationHubs.GetOrAdd(_filePath, static _ => new NotificationHub());
        _protect = protect ?? (plain => OperatingSystem.IsWindows() ? ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser) : throw new PlatformNotSupportedException());
        _unprotect = unprotect ?? (cipher => OperatingSystem.IsWindows() ? ProtectedData.Unprotect(cipher, Entropy, DataProtectionScope.CurrentUser) : throw new PlatformNotSupportedException());
    }

    /// <summary>
    /// The accessors forward to the static per-path hub rather than a field, so a handler stays
    /// attached after this instance is dropped until it is removed explicitly.
    /// </summary>
    internal event EventHandler<AndroidPhonePairingEndpointRememberedEventArgs>? EndpointRemembered
    {
        add => _notificationHub.Add(value);
        remove => _notificationHub.Remove(value);
    }

    /// <summary>
    /// One-shot migration happens under the same lock as all subsequent mutations. The in-memory
    /// migration capability may be called exactly once; if it returns false, no legacy loss path runs.
    /// </summary>
    internal AndroidPhonePairingCredentials? LoadAndMigrate(
        string legacyCode, string legacyRecent, Func<bool> deleteLegacy)
    {
        // LoadCore runs before deleteLegacy, and deleteLegacy is invoked on every call even when a
        // readable secure record already exists.
        lock (_mutationLock)
        {
            var secure = LoadCore();
            if (!deleteLegacy())
                // Fail closed: some writable copy of a legacy code may remain. Do not publish
                // credentials or protect a new store until the one-shot deletion succeeds.
                return AndroidPhonePairingCredentials.Empty;
            // Once deletion has succeeded, an existing readable store wins and the legacy
            // arguments are ignored.
            if (secure.State == SecureLoadState.Loaded)
                return secure.Credentials;
            // An unreadable record is never overwritten with migrated legacy values.
            if (secure.State == SecureLoadState.Unavailable)
                return AndroidPhonePairingCredentials.Empty;
            var migrated = Sanitize(new AndroidPhonePairingCredentials(
                IsValidCode(legacyCode) ? legacyCode : "",
                ParseLegacyEndpoints(legacyRecent)));
            // With nothing valid to migrate, nothing is written and the file stays missing.
            if (string.IsNullOrEmpty(migrated.LastPairingCode) && migrated.RecentEndpoints.Count == 0)
                return AndroidPhonePairingCredentials.Empty;
            // If the write fails the caller gets an empty result, although the legacy copy has
            // already been deleted.
            return SaveCore(migrated) ? migrated : AndroidPhonePairingCredentials.Empty;
        }
    }

    public AndroidPhonePairingCredentials? Load()
    {
        lock (_mutationLock)
        {
            var result = LoadCore();
            // Missing and unreadable are distinct to callers, whereas an already-sanitized
            // Loaded empty value is a valid "no saved row" result for both merge paths.
            return result.State == SecureLoadState.Loaded
                ? result.Credentials
                : null;
        }
    }

    /// <summary>
    /// Write destinations may overwrite trusted downgraded content, but must never treat a
    /// downgrade as permission to create a store next to untrusted data an operator did not protect.
    /// </summary>
    internal bool ProtectedRecordExists
    {
        get
        {
            // Only existence is checked, so a corrupt or unreadable file still counts as present.
            // Taking the lock keeps the answer from landing in the middle of this store's own
            // Replace or Move.
            lock (_mutationLock)
                return File.Exists(_filePath);
        }
    }

    [SuppressMessage("Reliability", "CA1031:Do not catch general exception types", Justification = "Any damaged credential record is downgraded to unavailable; the Apply operation itself remains successful by contract.")]
    private SecureLoadResult LoadCore()
    {
        // Missing is the one state in which writers may create a fresh file.
        if (!File.Exists(_filePath))
            return new SecureLoadResult(SecureLoadState.Missing);
        try
        {
            // JSON that omits members can still yield nulls despite non-nullable declarations. Any
            // such null makes the record Unavailable rather than partly loaded.
            var plain = _unprotect(File.ReadAllBytes(_filePath));
            var loaded = JsonSerializer.Deserialize<AndroidPhonePairingCredentials>(plain);
            return loaded is not null && loaded.LastPairingCode is not null && loaded.RecentEndpoints is not null
                && !loaded.RecentEndpoints.Any(endpoint => endpoint is null || endpoint.Host is null || endpoint.PairingCode is null)
                ? new SecureLoadResult(SecureLoadState.Loaded, Sanitize(loaded))
                // Invalid protected JSON is treated like unavailable protected material: callers
                // may still merge credentials supplied in this transient Apply as plaintext fallback content.
                : new SecureLoadResult(SecureLoadState.Unavailable);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            return new SecureLoadResult(SecureLoadState.Unavailable);
        }
    }

    public bool Save(AndroidPhonePairingCredentials credentials)
    {
        lock (_mutationLock)
        {
            // Incoming endpoints come first and win on identity key, existing rows with other keys
            // follow, and SanitizeEndpoints cuts the list to five. For example, 2 incoming plus 5
            // existing with no shared key gives 7, and the last two existing rows are dropped. The
            // primary code always comes from the incoming credentials.
            var sanitized = Sanitize(credentials);
            var existing = LoadCore();
            if (existing.State == SecureLoadState.Unavailable)
                // A corrupt/protected record must not be replaced by conflicting UI or Apply
                // plaintext transport data while still overwriting this process's ephemeral codes.
                return false;
            if (existing.State == SecureLoadState.Loaded)
            {
                var updatedKeys = sanitized.RecentEndpoints.Select(IdentityKey).ToHashSet(StringComparer.Ordinal);
                sanitized = sanitized with
                {
                    RecentEndpoints = SanitizeEndpoints(sanitized.RecentEndpoints
                        .Concat(existing.Credentials!.RecentEndpoints.Where(existingEndpoint =>
                        {
                            var key = IdentityKey(existingEndpoint);
                            return !updatedKeys.Contains(key);
                        })))
                };
            }
            return SaveCore(sanitized);
        }
    }

    public bool Remember(AndroidPhonePairingEndpoint endpoint) => RememberCore(endpoint, updatePrimaryPairingCode: false);

    /// <summary>Successful consume updates both the backup/rebuild list and the recovery UI's primary code.</summary>
    public bool RememberPrimary(AndroidPhonePairingEndpoint endpoint) => RememberCore(endpoint, updatePrimaryPairingCode: true);

    /// <summary>
    /// Removes a persisted endpoint by its directory identity. Ambiguous migrations are retained
    /// because deleting more than the requested account would be content-destructive.
    /// </summary>
    public bool ForgetEndpoint(string? stableDeviceId, bool clearPrimaryCode)
    {
        // A null or blank id is rejected before the lock or the file is touched.
        var identity = stableDeviceId?.Trim() ?? "";
        if (identity.Length == 0)
            return false;
        lock (_mutationLock)
        {
            var existing = LoadCore();
            if (existing.State != SecureLoadState.Loaded)
                return false;
            var current = existing.Credentials!;
            // Exactly one match is required, so zero matches also returns false without writing
            // anything.
            if (current.RecentEndpoints.Where(endpoint => string.Equals(DirectoryIdentity(endpoint), identity, StringComparison.Ordinal)).ToArray().Length != 1)
                // Duplicate migrated IDs are evidence of an ambiguous store, not a mutation target.
                return false;
            var endpoints = current.RecentEndpoints
                .Where(endpoint => !string.Equals(DirectoryIdentity(endpoint), identity, StringComparison.Ordinal))
                .ToArray();
            // Unless clearPrimaryCode is set, the primary code survives even if it belonged to the
            // removed endpoint.
            return SaveCore(new AndroidPhonePairingCredentials(clearPrimaryCode ? "" : current.LastPairingCode, endpoints));
        }
    }

    internal static string DirectoryIdentity(AndroidPhonePairingEndpoint endpoint) => DirectoryIdentity(endpoint.DeviceId, endpoint.Host, endpoint.Port);

    internal static string DirectoryIdentity(string? deviceId, string? host, int port)
    {
        var canonicalDevice = PririliaLinkPendingProfile.CanonicalDeviceId(deviceId);
        return canonicalDevice.Length > 0 ? "id:" + canonicalDevice : "endpoint:" + host?.Trim().ToLowerInvariant() + ":" + port;
    }

    private bool RememberCore(AndroidPhonePairingEndpoint endpoint, bool updatePrimaryPairingCode)
    {
        bool saved;
        long notificationRevision = 0;
        lock (_mutationLock)
        {
            // LastUsed is stamped before sanitizing, and an invalid endpoint is rejected before
            // any file access.
            var remembered = SanitizeEndpoint(endpoint with { LastUsed = DateTimeOffset.UtcNow });
            if (remembered is null)
                return false;
            var existing = LoadCore();
            if (existing.State == SecureLoadState.Unavailable)
                // Corrupt or protected-but-unreadable content must not be silently replaced by a new plaintext list.
                return false;
            // When the file is missing, the new list starts from the empty credentials.
            var current = existing.Credentials ?? AndroidPhonePairingCredentials.Empty;
            var rememberedKey = IdentityKey(remembered);
            // Putting the remembered endpoint first makes it the most recent row, so the five-row
            // cut drops the oldest entries.
            var endpoints = new[] { remembered }
                .Concat(current.RecentEndpoints.Where(existingEndpoint =>
                    IdentityKey(existingEndpoint) != rememberedKey
                    && !ShouldRetireLegacyOrManualDuplicate(remembered, existingEndpoint)));
            saved = SaveCore(new AndroidPhonePairingCredentials(
                updatePrimaryPairingCode ? remembered.PairingCode : current.LastPairingCode,
                SanitizeEndpoints(endpoints)));
            // Revisions are reserved inside the lock, so their order matches the order of saves.
            // Publishing after the lock is released keeps handlers from blocking other writers.
            if (saved)
                notificationRevision = _notificationHub.ReserveRevision();
        }
        if (saved)
            _notificationHub.Publish(notificationRevision);
        return saved;
    }

    [SuppressMessage("Reliability", "CA1031:Do not catch general exception types", Justification = "Credential persistence returns false instead of exposing protection or filesystem implementation details.")]
    private bool SaveCore(AndroidPhonePairingCredentials credentials)
    {
        // Reset to null once the temp file has been moved into place, so finally deletes only a
        // leftover temp file.
        string? tempPath = null;
        try
        {
            // Sanitizing here means every write path enforces the limits, whatever the caller
            // passed.
            var sanitized = Sanitize(credentials);
            var plain = _protect(JsonSerializer.SerializeToUtf8Bytes(sanitized));
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            // The temp file sits beside the target so Replace and Move stay on one volume; a
            // random name plus CreateNew avoids clobbering another writer's temp file.
            tempPath = _filePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // WriteThrough and Flush(true) push the bytes to disk before the swap, so the target
            // holds either the old record or a complete new one.
            using (var stream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
            {
                stream.Write(plain);
                stream.Flush(true);
            }
            // File.Replace requires an existing destination; it is called with no backup and with
            // metadata errors ignored, and a first write uses Move instead.
            if (File.Exists(_filePath))
                File.Replace(tempPath, _filePath, null, true);
            else
                File.Move(tempPath, _filePath);
            tempPath = null;
            return true;
        }
        catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // A failure leaves the previous file in place; the temp file is removed in finally.
            return false;
        }
        finally
        {
            if (tempPath is not null)
            {
                // Delete failures are swallowed so they cannot mask the result already being
                // returned.
                try { File.Delete(tempPath); } catch { }
            }
        }
    }

    private static AndroidPhonePairingCredentials Sanitize(AndroidPhonePairingCredentials credentials)
    {
        // An invalid primary code is blanked instead of rejecting the whole record.
        var code = IsValidCode(credentials.LastPairingCode) ? credentials.LastPairingCode : "";
        var endpoints = SanitizeEndpoints(credentials.RecentEndpoints);
        return new AndroidPhonePairingCredentials(code, endpoints);
    }

    /// <summary>
    /// The first occurrence of each IdentityKey wins, and reading stops after five accepted rows,
    /// so later input is never sanitized.
    /// </summary>
    private static IReadOnlyList<AndroidPhonePairingEndpoint> SanitizeEndpoints(IEnumerable<AndroidPhonePairingEndpoint> endpoints)
    {
        var sanitized = new List<AndroidPhonePairingEndpoint>(5);
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var endpoint in endpoints)
        {
            var value = SanitizeEndpoint(endpoint);
            if (value is not null && keys.Add(IdentityKey(value)))
            {
                sanitized.Add(value);
                if (sanitized.Count == 5)
                    break;
            }
        }
        return sanitized;
    }

    private static AndroidPhonePairingEndpoint? SanitizeEndpoint(AndroidPhonePairingEndpoint endpoint)
    {
        // Host names are rejected because the host must parse as an IP address and pass the
        // network policy's private IPv4 check. The port must lie in 1–65535 and the code must be
        // six digits.
        if (!IPAddress.TryParse(endpoint.Host?.Trim() ?? "", out var address)
            || !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(address)
            || endpoint.Port is < 1 or > 65535 || !IsValidCode(endpoint.PairingCode))
            return null;
        // The host is rewritten from the parsed address. Optional text that is too long or holds
        // control characters becomes null rather than being truncated.
        return endpoint with
        {
            Host = address.ToString(),
            DeviceId = NormalizeOptionalText(endpoint.DeviceId, 128),
            DeviceName = NormalizeOptionalText(endpoint.DeviceName, 160),
            Platform = NormalizeOptionalText(endpoint.Platform, 32)
        };
    }

    private static string IdentityKey(AndroidPhonePairingEndpoint endpoint)
    {
        // A server identity remains stable across address/connection-name changes; without
        // one, only direct compatibility rows are matched by endpoint.
        var canonicalDevice = PririliaLinkPendingProfile.CanonicalDeviceId(endpoint.DeviceId);
        // The "device:" prefix differs from DirectoryIdentity's "id:", so these keys cannot be
        // compared with DirectoryIdentity strings.
        return canonicalDevice.Length > 0 ? "device:" + canonicalDevice : DirectoryIdentity(endpoint);
    }

    private static bool ShouldRetireLegacyOrManualDuplicate(AndroidPhonePairingEndpoint remembered, AndroidPhonePairingEndpoint existing)
    {
        // Both sides are already sanitized, so their hosts are in parsed-address form before they
        // are compared.
        if (!string.Equals(remembered.Host, existing.Host, StringComparison.OrdinalIgnoreCase) || remembered.Port != existing.Port)
            return false;
        // Only rows with no canonical id or a "manual:" id are retired; a row the server
        // identified is kept even at the same address.
        var existingDevice = PririliaLinkPendingProfile.CanonicalDeviceId(existing.DeviceId);
        // Directory identity is host/port for rows that the server did not identify.
        return existingDevice.Length == 0 || existingDevice.StartsWith("manual:", StringComparison.Ordinal);
    }

    private static IReadOnlyList<AndroidPhonePairingEndpoint> ParseLegacyEndpoints(string raw) => raw.Split('\n', StringSplitOptions.RemoveEmptyEntries)
        .Select(line => line.Split('|'))
        .Where(parts => parts.Length == 3 && int.TryParse(parts[1], out var port) && port is >= 1 and <= 65535 && IsValidCode(parts[2]))
        .Select(parts => new AndroidPhonePairingEndpoint(parts[0], int.Parse(parts[1]), parts[2]))
        .Where(endpoint => SanitizeEndpoint(endpoint) is not null)
        .Take(5)
        .ToArray();

    /// <summary>
    /// Exactly six ASCII digits: "012345" passes, while "12345" and non-ASCII digits fail.
    /// </summary>
    private static bool IsValidCode(string value) => value.Length == 6 && value.All(static c => c is >= '0' and <= '9');

    /// <summary>
    /// Credentials is set only in the Loaded state; the other states leave it null.
    /// </summary>
    private readonly record struct SecureLoadResult(
        SecureLoadState State,
        AndroidPhonePairingCredentials? Credentials = null);

    private enum SecureLoadState
    {
        Missing,
        Loaded,
        Unavailable,
    }

    /// <summary>
    /// One hub exists per file path, shared by every store instance over that path.
    /// </summary>
    private sealed class NotificationHub
    {
        private readonly object _gate = new();
        private EventHandler<AndroidPhonePairingEndpointRememberedEventArgs>? _handlers;
        private long _revision;

        internal void Add(EventHandler<AndroidPhonePairingEndpointRememberedEventArgs>? handler)
        {
            if (handler is null)
                return;
            lock (_gate)
                _handlers += handler;
        }

        internal void Remove(EventHandler<AndroidPhonePairingEndpointRememberedEventArgs>? handler)
        {
            if (handler is null)
                return;
            lock (_gate)
                _handlers -= handler;
        }

        internal long ReserveRevision()
        {
            lock (_gate)
                return unchecked(++_revision);
        }

        internal void Publish(long revision)
        {
            EventHandler<AndroidPhonePairingEndpointRememberedEventArgs>? handlers;
            lock (_gate)
                handlers = _handlers;
            if (handlers is null)
                return;
            var args = new AndroidPhonePairingEndpointRememberedEventArgs(revision);
            // Each handler runs separately and its exceptions are swallowed, so one failing
            // subscriber neither stops the others nor fails Remember. The sender is the hub, not
            // the store.
            foreach (EventHandler<AndroidPhonePairingEndpointRememberedEventArgs> handler in handlers.GetInvocationList())
            {
                try { handler(this, args); }
                catch { }
            }
        }
    }

    internal static string? NormalizeOptionalText(string? value, int maximum)
    {
        var normalized = value?.Trim();
        // " Phone A " becomes "Phone A". Whitespace-only text, text longer than the maximum, or
        // text containing a control character becomes null.
        return !string.IsNullOrEmpty(normalized) && normalized.Length <= maximum && !normalized.Any(char.IsControl)
            ? normalized : null;
    }
}
