namespace SelvoNor.CoreLogic;

/// <summary>
/// Turns a localization key that no resource holds into a label a user can still read.
/// </summary>
public static class LocalizationKeyFallback
{
    /// <summary>
    /// Takes the key's last '/'- or '.'-separated segment, turns '_' and '-' into spaces and
    /// capitalises the first letter: "sidebar/ia/info/frame_rate" gives "Frame rate". A key with no
    /// usable segment is returned as it is.
    /// </summary>
    public static string Readable(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) return key ?? string.Empty;
        var trimmed = key.Trim().TrimEnd('/', '.');
        var cut = trimmed.LastIndexOfAny(['/', '.']);
        var leaf = (cut >= 0 ? trimmed[(cut + 1)..] : trimmed).Replace('_', ' ').Replace('-', ' ').Trim();
        if (leaf.Length == 0) return key;
        return char.ToUpperInvariant(leaf[0]) + leaf[1..];
    }
}
