using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Keeps the highlight inbox's learned keep/delete preferences as one JSON settings value. A value
/// that is missing, unreadable or of another version reads as the empty profile.
/// </summary>
public static class HighlightPreferenceStore
{
    public static string Encode(HighlightPreferenceProfile profile) => JsonSerializer.Serialize(profile);

    public static HighlightPreferenceProfile Decode(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return HighlightPreferenceProfile.Empty;
        try
        {
            var stored = JsonSerializer.Deserialize<HighlightPreferenceProfile>(json);
            if (stored?.Reasons is null || stored.V != HighlightPreferenceProfile.Empty.V) return HighlightPreferenceProfile.Empty;
            return stored with { Reasons = new Dictionary<string, HighlightReasonDecisions>(stored.Reasons, StringComparer.Ordinal) };
        }
        catch (JsonException)
        {
            return HighlightPreferenceProfile.Empty;
        }
    }

    /// <summary>The stored value of a profile with no decisions.</summary>
    public static string Reset() => Encode(HighlightPreferenceProfile.Empty);
}
