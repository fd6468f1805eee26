using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic
{
    /// <summary>The on-disk names for the highlight presets.</summary>
    public static class HighlightPresetNames
    {
        /// <summary>Declared from least to most aggressive.</summary>
        public static readonly HighlightPreset[] All = { HighlightPreset.Few, HighlightPreset.Balanced, HighlightPreset.Many };

        /// <summary>
        /// Any value other than Few or Many is written as "balanced".
        /// </summary>
        public static string RawValue(this HighlightPreset preset) => preset switch
        {
            HighlightPreset.Few => "few",
            HighlightPreset.Many => "many",
            _ => "balanced",
        };

        /// <returns>
        /// True only for a recognised name; otherwise <paramref name="preset"/> is
        /// <see cref="HighlightPreset.Balanced"/> and false is returned.
        /// </returns>
        public static bool TryParse(string? raw, out HighlightPreset preset)
        {
            // Matching is case-sensitive and exact, so "Few" or " few" is rejected.
            switch (raw)
            {
                case "few": preset = HighlightPreset.Few; return true;
                case "balanced": preset = HighlightPreset.Balanced; return true;
                case "many": preset = HighlightPreset.Many; return true;
                default: preset = HighlightPreset.Balanced; return false;
            }
        }
    }

    /// <summary>The score floor of a preset and the number of moments it is expected to produce per hour.</summary>
    public sealed record HighlightPresetRule
    {
        /// <summary>
        /// Parameterless constructor for deserialization; JsonRequired makes both values mandatory
        /// in JSON input.
        /// </summary>
        public HighlightPresetRule() { }

        public HighlightPresetRule(double scoreFloor, double perHour)
        {
            ScoreFloor = scoreFloor;
            PerHour = perHour;
        }

        [JsonRequired] public double ScoreFloor { get; init; }
        [JsonRequired] public double PerHour { get; init; }
    }
}
