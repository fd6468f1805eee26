/*
 * Holds seven independent on/off module switches and converts them to and from a string-keyed
 * dictionary with fixed camelCase keys, so the two methods round-trip.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Per-module enhancement switches.
/// Each bool is independent; any combination is valid.
/// </summary>
public readonly record struct EnhancementModuleSwitches(
    bool FrameGen = false,
    bool SuperResolution = false,
    bool Clean = false,
    bool Detail = false,
    bool Hdr = false,
    bool Picture = false,
    bool Exclusion = false)
{
    /// <summary>
    /// Every switch is false here.
    /// </summary>
    public static EnhancementModuleSwitches AllOff { get; } = new();

    /// <summary>
    /// Builds a new dictionary on each call with ordinal, case-sensitive keys, so "frameGen" and
    /// "FrameGen" would be distinct keys.
    /// </summary>
    public Dictionary<string, bool> ToDictionary() => new(StringComparer.Ordinal)
    {
        ["frameGen"] = FrameGen,
        ["superResolution"] = SuperResolution,
        ["clean"] = Clean,
        ["detail"] = Detail,
        ["hdr"] = Hdr,
        ["picture"] = Picture,
        ["exclusion"] = Exclusion
    };

    /// <summary>
    /// A missing key reads as false, and unknown keys are ignored. For example, {"hdr": true}
    /// yields only Hdr true. Key matching follows the comparer of the dictionary passed in.
    /// </summary>
    public static EnhancementModuleSwitches FromDictionary(IReadOnlyDictionary<string, bool> switches) =>
        new(
            FrameGen: switches.TryGetValue("frameGen", out var fg) && fg,
            SuperResolution: switches.TryGetValue("superResolution", out var sr) && sr,
            Clean: switches.TryGetValue("clean", out var cl) && cl,
            Detail: switches.TryGetValue("detail", out var dt) && dt,
            Hdr: switches.TryGetValue("hdr", out var hd) && hd,
            Picture: switches.TryGetValue("picture", out var pc) && pc,
            Exclusion: switches.TryGetValue("exclusion", out var ex) && ex);
}
