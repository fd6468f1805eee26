using System.Text.Json;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

/// <summary>
/// The app's key/value settings, kept in settings.json under the local data root. Every change is
/// written through at once (to a temporary file, then moved over the old one). When the data root
/// cannot be resolved the settings live in memory for the session, as the logger does.
/// </summary>
public sealed class AppSettings
{
    private const string InstallIdKey = "InstallId";
    private const string LastEmailKey = "LastEmail";

    private static readonly Lazy<AppSettings> _instance = new(() => new AppSettings(ResolvePath()));
    public static AppSettings Instance => _instance.Value;

    private readonly string? _path;
    private readonly object _gate = new();
    private readonly Dictionary<string, JsonNode?> _values;
    private readonly Dictionary<string, JsonNode?> _transient = new();

    /// <summary>Raised after the settings reached the file.</summary>
    public event EventHandler? SettingsSaved;

    internal AppSettings(string? path)
    {
        _path = path;
        _values = Load(path);
    }

    private static string? ResolvePath()
    {
        try { return Path.Combine(DistributionChannel.LocalDataRoot, "settings.json"); }
        catch { return null; }
    }

    private static Dictionary<string, JsonNode?> Load(string? path)
    {
        try
        {
            if (path is not null && File.Exists(path) && JsonNode.Parse(File.ReadAllText(path)) is JsonObject root)
                return root.ToDictionary(p => p.Key, p => p.Value?.DeepClone());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // A damaged or unreadable file starts the session with defaults.
        }
        return new Dictionary<string, JsonNode?>();
    }

    /// <summary>The stored value, or defaultValue when the key is missing or holds another type.</summary>
    public T Get<T>(string key, T defaultValue = default!)
    {
        lock (_gate)
        {
            if (!_transient.TryGetValue(key, out var node) && !_values.TryGetValue(key, out node))
                return defaultValue;
            try { return node is null ? defaultValue : node.Deserialize<T>() ?? defaultValue; }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
            {
                return defaultValue;
            }
        }
    }

    public void Set<T>(string key, T value)
    {
        lock (_gate)
        {
            _transient.Remove(key);
            _values[key] = JsonSerializer.SerializeToNode(value);
        }
        Save();
    }

    /// <summary>Holds a value for this session only; it is never written to the file.</summary>
    public void SetTransient<T>(string key, T value)
    {
        lock (_gate) _transient[key] = JsonSerializer.SerializeToNode(value);
    }

    public bool Remove(string key)
    {
        bool removed;
        lock (_gate) removed = _values.Remove(key) | _transient.Remove(key);
        if (removed) Save();
        return removed;
    }

    public bool ContainsKey(string key)
    {
        lock (_gate) return _values.ContainsKey(key) || _transient.ContainsKey(key);
    }

    public IReadOnlyList<string> Keys()
    {
        lock (_gate) return _values.Keys.Concat(_transient.Keys).Distinct().ToList();
    }

    public string GetOrCreateInstallId()
    {
        lock (_gate)
        {
            var existing = Get<string?>(InstallIdKey, null);
            if (!string.IsNullOrWhiteSpace(existing)) return existing;
            // The tickets API takes an install id of 16 characters from this alphabet.
            var created = System.Security.Cryptography.RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 16);
            Set(InstallIdKey, created);
            return created;
        }
    }

    public string? GetLastEmail() => Get<string?>(LastEmailKey, null);

    public void SetLastEmail(string email) => Set(LastEmailKey, email);

    /// <summary>
    /// Sets all the values and writes them in one go. When the write fails the earlier values are
    /// put back and false is returned, so the caller knows that nothing was stored.
    /// </summary>
    public bool TrySetStringsAndFlush(IReadOnlyDictionary<string, string> values)
    {
        lock (_gate)
        {
            var previous = values.Keys.ToDictionary(k => k, k => _values.TryGetValue(k, out var v) ? v : null);
            var existed = values.Keys.Where(_values.ContainsKey).ToHashSet();
            foreach (var (key, value) in values) _values[key] = JsonValue.Create(value);
            if (TryWrite()) return true;
            foreach (var (key, value) in previous)
            {
                if (existed.Contains(key)) _values[key] = value;
                else _values.Remove(key);
            }
            return false;
        }
    }

    /// <summary>
    /// Replaces a string value with <paramref name="update"/> of its current text ("" when missing)
    /// and writes it in one go; when the write fails the earlier value is put back and false is returned.
    /// </summary>
    public bool TryUpdateStringAndFlush(string key, Func<string, string> update)
    {
        lock (_gate)
        {
            var current = _values.TryGetValue(key, out var node) && node is JsonValue value &&
                value.TryGetValue<string>(out var text) ? text : "";
            return TrySetStringsAndFlush(new Dictionary<string, string> { [key] = update(current) });
        }
    }

    /// <summary>
    /// Removes the keys and writes the file in one go. Missing keys count as removed. When the write
    /// fails the values are put back and false is returned, so the caller knows they may still be stored.
    /// </summary>
    public bool RemoveAndFlush(params string[] keys)
    {
        lock (_gate)
        {
            var previous = keys.Where(_values.ContainsKey).Distinct().ToDictionary(k => k, k => _values[k]);
            foreach (var key in keys)
            {
                _values.Remove(key);
                _transient.Remove(key);
            }
            if (TryWrite()) return true;
            foreach (var (key, value) in previous) _values[key] = value;
            return false;
        }
    }

    /// <summary>Writes the settings to the file; a failed write is left for the next change.</summary>
    public void Save()
    {
        lock (_gate) TryWrite();
    }

    private bool TryWrite()
    {
        if (_path is null) return true;
        try
        {
            var root = new JsonObject();
            foreach (var (key, value) in _values) root[key] = value?.DeepClone();
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var temp = _path + ".tmp";
            File.WriteAllText(temp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, _path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Logger.Log("Settings", $"WARN settings not saved: {ex.GetType().Name}: {ex.Message}");
            return false;
        }
        SettingsSaved?.Invoke(this, EventArgs.Empty);
        return true;
    }
}
