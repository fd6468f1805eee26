using System.Linq;
using System.Text;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public sealed class V2GuideProgress
{
    public const string StorageKey = "Windows.V2FeatureGuide.Progress";

    private const string Generation = "studio-v2";
    public const string ReleaseGeneration = "windows-2.0";
    // Durable sentinel for the v2 Welcome. Pririlia's OnboardingFinished flag is
    // still global, so relying on it alone would skip first-run features after
    // a real upgrade. This is deliberately outside the learned/opened progress
    // JSON: Windows may recover that JSON and mask the old 2.0.2 malformed-data
    // reset, while this key is read before that recovery.
    public const string FullOnboardingKey = "Windows.V2FeatureGuide.FullOnboardingRelease";

    // Only an installation that predates the durable sentinel is migrated as
    // already onboarded. A 2.0.2 installation, sentinel with malformed
    // progress JSON, or a value received from a future release must enter the
    // complete first-use path.
    public static bool NeedsFullOnboarding(bool legacyCompleted, string? completedRelease) =>
        !legacyCompleted || completedRelease != ReleaseGeneration;
    public bool OverviewSeen { get; private set; }

    private readonly System.Collections.Generic.HashSet<V2GuideFeature> _learned = [],
        _opened = [];

    public V2GuideProgress(string? raw = null)
    {
        // Oversized or empty input leaves a fresh state: nothing opened or learned and the
        // overview unseen. The 4096 limit counts UTF-8 bytes, not characters.
        if (string.IsNullOrEmpty(raw) || Encoding.UTF8.GetByteCount(raw) > 4096)
            return;
        try
        {
            var stored = JsonSerializer.Deserialize<Stored>(raw);
            // A payload from another generation or without a Learned array is dropped whole rather
            // than partly kept.
            if (stored?.Generation != Generation || stored.Learned == null)
                return;
            // Overview remains per release, but learned features deliberately
            // survive upgrades and app updates.
            OverviewSeen = stored.OverviewSeen && stored.OverviewRelease == ReleaseGeneration;
            // A name must parse, be defined and round-trip exactly, so numeric strings such as "3"
            // or names in another case are ignored.
            foreach (var value in stored.Learned)
                if (System.Enum.TryParse<V2GuideFeature>(value, out var feature)
                    && System.Enum.IsDefined(feature) && feature.ToString() == value)
                    _learned.Add(feature);
            // Old learned records predate the Opened milestone. Deliberately
            // optional: those users should not see every feature callout again.
            foreach (var value in stored.Opened ?? [])
                if (System.Enum.TryParse<V2GuideFeature>(value, out var feature)
                    && System.Enum.IsDefined(feature) && feature.ToString() == value)
                    _opened.Add(feature);
            // Learned implies opened, so a learned feature never shows its opened callout again.
            _opened.UnionWith(_learned);
        }
        catch (JsonException) { }
    }

    /// <summary>
    /// An undefined milestone value reports false instead of throwing.
    /// </summary>
    public bool Has(V2GuideFeature feature, V2GuideMilestone milestone) => milestone switch
    {
        V2GuideMilestone.opened => _opened.Contains(feature),
        V2GuideMilestone.learned => _learned.Contains(feature),
        _ => false,
    };
    /// <summary>
    /// Returns true only when the requested milestone set actually grew; marking learned also
    /// records opened.
    /// </summary>
    public bool Mark(V2GuideFeature feature, V2GuideMilestone milestone)
    {
        if (!System.Enum.IsDefined(feature) || !System.Enum.IsDefined(milestone)) return false;
        if (milestone == V2GuideMilestone.opened) return _opened.Add(feature);
        bool changed = _learned.Add(feature);
        _opened.Add(feature);
        return changed;
    }

    public bool HasOpened(V2GuideFeature feature) => Has(feature, V2GuideMilestone.opened);
    public bool HasLearned(V2GuideFeature feature) => Has(feature, V2GuideMilestone.learned);
    public void MarkOpened(V2GuideFeature feature) => Mark(feature, V2GuideMilestone.opened);
    public void MarkLearned(V2GuideFeature feature) => Mark(feature, V2GuideMilestone.learned);
    public void MarkOverviewSeen() => OverviewSeen = true;

    // Onboarding repeat replays the sequence for review, but it must not make
    // every feature show its one-time callout again.
    public void ResetLearning() => _learned.Clear();
    public int OpenedCount => _opened.Count;
    public int LearnedCount => _learned.Count;

    // Walk forward from the current card, wrapping around; the current card
    // itself when every feature has been learned.
    public V2GuideFeature NextUnlearned(V2GuideFeature current) =>
        System.Linq.Enumerable.Skip(
                System.Enum.GetValues<V2GuideFeature>().SkipWhile(feature => feature != current), 1)
            .Concat(System.Enum.GetValues<V2GuideFeature>())
            .FirstOrDefault(feature => !HasLearned(feature), current);

    /// <summary>
    /// Lists are sorted ordinally so that the same state always serializes to the same string.
    /// </summary>
    public string Raw => JsonSerializer.Serialize(new Stored(
        Generation,
        OverviewSeen,
        [.. _learned.Select(f => f.ToString()).OrderBy(s => s, System.StringComparer.Ordinal)],
        ReleaseGeneration,
        [.. _opened.Select(f => f.ToString()).OrderBy(s => s, System.StringComparer.Ordinal)]));

    /// <summary>
    /// The overview opens on its own only once onboarding is done and nothing else holds the
    /// screen.
    /// </summary>
    public bool ShouldPresentAutomatically(
        bool onboardingComplete,
        bool otherDialog,
        bool outputBusy,
        bool fullscreen) =>
        onboardingComplete && !OverviewSeen && !otherDialog && !outputBusy && !fullscreen;

    /// <summary>
    /// OverviewRelease and Opened are optional so that older records without them still
    /// deserialize.
    /// </summary>
    private sealed record Stored(
        string Generation,
        bool OverviewSeen,
        string[] Learned,
        string? OverviewRelease = null,
        string[]? Opened = null);
}
