/*
 * Records which guide features have been opened and learned, and whether the overview was seen,
 * and round-trips this state through a small JSON string. The constructor parses what Raw writes.
 * It ignores payloads over 4096 UTF-8 bytes, malformed JSON, a different generation tag and
 * unknown feature names. Learned features are always a subset of opened ones: the constructor
 * unions them and Mark adds learned features to opened too. ResetLearning clears only learned, so
 * opened progress survives a reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public sealed class V2GuideProgress
{
    public const string StorageKey = "Windows.V2FeatureGuide.Progress";
    private const string Generation = "studio-v2";
    public const string ReleaseGeneration = "windows-2.0";
    public const string FullOnboardingKey = "Windows.V2FeatureGuide.FullOnboardingRelease";

    public static bool NeedsFullOnboarding(bool legacyCompleted, string? completedRelease)
    {
        // A null or different completed release forces the full flow even after the legacy flow
        // was completed.
        return !legacyCompleted || completedRelease != ReleaseGeneration;
    }

    public bool OverviewSeen { get; private set; }

    private readonly HashSet<V2GuideFeature> _learned = new();
    private readonly HashSet<V2GuideFeature> _opened = new();

    public V2GuideProgress(string? raw = null)
    {
        if (string.IsNullOrEmpty(raw) || Encoding.UTF8.GetByteCount(raw) > 4096)
            return;
        try
        {
            Stored? stored = JsonSerializer.Deserialize<Stored>(raw);
            // JSON null deserializes to a null stored record, which gives a null generation and so
            // an early return with empty state.
            if (stored?.Generation != Generation || stored.Learned == null)
                return;
            // Payloads saved without OverviewRelease read it as null, so the overview counts as
            // unseen again.
            OverviewSeen = stored.OverviewSeen && stored.OverviewRelease == ReleaseGeneration;
            foreach (string name in stored.Learned)
            {
                if (TryParseFeature(name, out V2GuideFeature feature))
                    _learned.Add(feature);
            }
            // Opened is optional in the stored record, so a missing list is read as empty.
            foreach (string name in stored.Opened ?? Array.Empty<string>())
            {
                if (TryParseFeature(name, out V2GuideFeature feature))
                    _opened.Add(feature);
            }
            _opened.UnionWith(_learned);
        }
        catch (JsonException)
        {
        }
    }

    private static bool TryParseFeature(string name, out V2GuideFeature feature)
    {
        // The round-trip check through ToString rejects numeric strings such as "3", and any other
        // text whose canonical name differs, even when TryParse accepts it.
        return Enum.TryParse(name, out feature) && Enum.IsDefined(feature) && feature.ToString() == name;
    }

    public bool Has(V2GuideFeature feature, V2GuideMilestone milestone) => milestone switch
    {
        V2GuideMilestone.opened => _opened.Contains(feature),
        V2GuideMilestone.learned => _learned.Contains(feature),
        _ => false,
    };

    public bool Mark(V2GuideFeature feature, V2GuideMilestone milestone)
    {
        // Values cast outside the enums are rejected. The result says whether the target set
        // changed.
        if (!Enum.IsDefined(feature) || !Enum.IsDefined(milestone))
            return false;
        if (milestone == V2GuideMilestone.opened)
            return _opened.Add(feature);
        bool added = _learned.Add(feature);
        _opened.Add(feature);
        return added;
    }

    public bool HasOpened(V2GuideFeature feature) => Has(feature, V2GuideMilestone.opened);

    public bool HasLearned(V2GuideFeature feature) => Has(feature, V2GuideMilestone.learned);

    public void MarkOpened(V2GuideFeature feature) => Mark(feature, V2GuideMilestone.opened);

    public void MarkLearned(V2GuideFeature feature) => Mark(feature, V2GuideMilestone.learned);

    public void MarkOverviewSeen() => OverviewSeen = true;

    public void ResetLearning() => _learned.Clear();

    public int OpenedCount => _opened.Count;

    public int LearnedCount => _learned.Count;

    public V2GuideFeature NextUnlearned(V2GuideFeature current)
    {
        // The search starts after current and wraps around to include current itself last. With
        // features A, B and C, current B, and only A unlearned, it walks C, A and returns A. If
        // every feature is learned, current is returned.
        V2GuideFeature[] all = Enum.GetValues<V2GuideFeature>();
        return all.SkipWhile(feature => feature != current)
            .Skip(1)
            .Concat(all)
            .FirstOrDefault(feature => !HasLearned(feature), current);
    }

    /// <summary>
    /// Names are sorted ordinally so equal state always serializes to the same string, stamped with
    /// the current release.
    /// </summary>
    public string Raw => JsonSerializer.Serialize(new Stored(
        Generation,
        OverviewSeen,
        _learned.Select(feature => feature.ToString()).Order(StringComparer.Ordinal).ToArray(),
        ReleaseGeneration,
        _opened.Select(feature => feature.ToString()).Order(StringComparer.Ordinal).ToArray()));

    public bool ShouldPresentAutomatically(bool onboardingComplete, bool otherDialog, bool outputBusy, bool fullscreen)
    {
        return onboardingComplete && !OverviewSeen && !otherDialog && !outputBusy && !fullscreen;
    }

    private sealed record Stored(string Generation, bool OverviewSeen, string[] Learned, string? OverviewRelease = null, string[]? Opened = null);
}
