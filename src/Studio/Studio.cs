/*
 * Holds the decision and bookkeeping helpers for a studio recorder. They validate output settings
 * and parse bitrate text, measure the encoded frame rate over a sliding window, and build
 * recording file paths. They also decide how audio inputs may be reused, track which camera
 * identities are held, rewrite a scene's stored audio, and order audio channels and track slots.
 * Shared state exists only in StudioCameraOwnership's static collections, which are guarded by one
 * lock and released by disposing the lease each reservation returns. StudioEncodedRate keeps
 * per-instance history, and every other helper is stateless.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Studio;

readonly record struct StudioOutputSettings(int Width, int Height, int Fps, int Bitrate) : IEquatable<StudioOutputSettings> {
    internal static readonly int[] FrameRates = [24, 25, 30, 50, 60];
    internal static readonly int[] Widths = [960, 1280, 1920];
    internal static StudioOutputSettings Default => new(1920, 1080, 30, 6_000_000);
    /// <summary>
    /// Width and Height must form one of three exact pairs, so 1920 by 720 fails. The bitrate is in
    /// bits per second.
    /// </summary>
    internal bool IsValid => ((Width == 960 && Height == 540) || (Width == 1280 && Height == 720) || (Width == 1920 && Height == 1080))
        && FrameRates.Contains(Fps)
        && Bitrate is >= 1_000_000 and <= 20_000_000;
    /// <summary>
    /// Reads kilobits per second and returns bits per second, or 0 on any rejection. For example, "
    /// 6000.5 " trims to 6000.5 and yields 6,000,500.
    /// </summary>
    internal static int ParseKilobits(string text) {string value = text.Trim();
        int decimals = value.IndexOf('.');
        // More than three fractional digits would be finer than one bit, so "6000.1234" returns 0
        // before parsing.
        if (decimals >= 0 && value.Length - decimals - 1 > 3)
            return 0;
        double rate = 0;
        // Only digits and one point are allowed, so signs, exponents and inner spaces fail. The
        // range of 1,000 to 20,000 kilobits matches the bitrate range that IsValid accepts.
        bool valid = value.Length is >= 1 and <= 16
            && value.Count(character => character == '.') <= 1
            && value.All(character => character == '.' || character is >= '0' and <= '9')
            && double.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out rate)
            && double.IsFinite(rate)
            && (rate is >= 1_000 and <= 20_000);
        return valid ? (int)Math.Round(rate * 1_000, MidpointRounding.AwayFromZero) : 0;
    }
}
sealed class StudioEncodedRate {
    readonly Queue<(long Time, ulong Frames)> _samples = new();
    internal void Reset() => _samples.Clear();
    /// <summary>
    /// Returns frames per second when time is in milliseconds. It returns null until the retained
    /// samples span at least 500 time units.
    /// </summary>
    internal double? Observe(long time, ulong frames) {
        // A negative time clears the history.
        if (time < 0) { Reset(); return null; }
        // Time that fails to increase, or a frame counter that goes backwards, means the counting
        // restarted, so the old samples are discarded.
        if (_samples.Count > 0 && (time <= _samples.Last().Time || frames < _samples.Last().Frames)) Reset();
        _samples.Enqueue((time, frames));
        while (_samples.Count > 32 || _samples.Count > 1 && time - _samples.ElementAt(1).Time >= 2_000) _samples.Dequeue();
        var first = _samples.Peek();
        // With a first sample of (0, 0) and a new sample of (1000, 30), the result is 30 * 1000 /
        // 1000 = 30.
        return time - first.Time >= 500 ? (frames - first.Frames) * 1_000d / (time - first.Time) : null;
    }
}
static class StudioRecordingPath {
    internal static string Allocate(string directory, DateTime localTime, Guid unique) {
        if (string.IsNullOrWhiteSpace(directory) || unique == Guid.Empty)
            throw new ArgumentException(@"Recording directory or identity is missing.");
        // The 32-digit GUID with no hyphens keeps two recordings started in the same second apart.
        return Path.Combine(Path.GetFullPath(directory),
            $"Pririlia-Program-{localTime:yyyyMMdd-HHmmss}-{unique:N}.mp4");
    }
}
static class StudioAudioInputPolicy {
    /// <summary>
    /// True only when a non-empty selection matches the resolved primary endpoint, ignoring case.
    /// </summary>
    internal static bool ReusesPrimary(string selectedEndpoint, string actualPrimary) =>
        selectedEndpoint.Length != 0 && !string.IsNullOrEmpty(actualPrimary)
            && string.Equals(selectedEndpoint, actualPrimary, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// True when the default endpoint is chosen, the primary is unresolved, and the primary may
    /// itself be the default. In that case a collision can't be ruled out.
    /// </summary>
    internal static bool RejectUnknownDefault(bool isDefault, string actualPrimary, bool primaryMayUseDefault) =>
        isDefault && string.IsNullOrEmpty(actualPrimary) && primaryMayUseDefault;
}
/// <summary>
/// An auxiliary hold on a camera is exclusive. Raw holds are counted per identity and may stack
/// with each other.
/// </summary>
static class StudioCameraOwnership {
    static readonly object Gate = new();
    static readonly HashSet<string> Auxiliary = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, int> RawTransitions = new(StringComparer.OrdinalIgnoreCase);
    sealed class Lease : IDisposable {
        string[] _identities; bool _auxiliary; int _closed;
        public Lease(string[] identities, bool auxiliary) { _identities = identities; _auxiliary = auxiliary; }
        public void Dispose() {
            // The exchange makes a second Dispose do nothing, so counts are released only once.
            if (Interlocked.Exchange(ref _closed, 1) != 0) return;
            lock (Gate) foreach (string id in _identities)
                if (_auxiliary) Auxiliary.Remove(id);
                else if (RawTransitions[id] == 1) RawTransitions.Remove(id); else RawTransitions[id]--;
        }
    }
    internal static bool HasAuxiliary(IEnumerable<string> identities) {
        lock (Gate) return identities.Any(id => !string.IsNullOrWhiteSpace(id) && Auxiliary.Contains(id)); }
    internal static bool HasAnyAuxiliary { get { lock (Gate) return Auxiliary.Count != 0; } }
    internal static IDisposable ReserveAuxiliary(string actualDeviceId) {
        if (string.IsNullOrWhiteSpace(actualDeviceId))
            throw new ArgumentException("Camera identity is missing.");
        lock (Gate) {
            // Refused when the identity has any holder of either kind.
            if (Auxiliary.Contains(actualDeviceId) || RawTransitions.ContainsKey(actualDeviceId))
                throw new InvalidOperationException("Camera already has an owner.");
            Auxiliary.Add(actualDeviceId);
            return new Lease([actualDeviceId], true);
        }
    }
    /// <summary>
    /// Blank identities are skipped and case-insensitive duplicates are merged, so each identity
    /// counts once per lease. Fails without changing any count if any identity is held auxiliary.
    /// Empty input succeeds with a lease that holds nothing.
    /// </summary>
    internal static bool TryReserveRaw(IEnumerable<string> identities, out IDisposable reservation) {
        var expected = identities.Where(id => !string.IsNullOrWhiteSpace(id)).Select(static id => id)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        lock (Gate) {
            if (expected.Any(Auxiliary.Contains)) { reservation = null; return false; }
            foreach (string id in expected) RawTransitions[id] = RawTransitions.GetValueOrDefault(id) + 1;
            reservation = new Lease(expected, false);
            return true;
        }
    }
}
static class StudioSceneAudioPersistence {
    /// <summary>
    /// Throws if the applied scene is absent. Otherwise it replaces only that scene's audio and
    /// re-encodes the library, keeping scene order.
    /// </summary>
    internal static string UpdateAppliedAudio(
        string storedLibrary, Guid appliedId, StudioSceneAudio[] actualAudio) {
        var library = StudioSceneLibrary.Decode(storedLibrary);
        if (!library.Scenes.Any(entry => entry.Id == appliedId))
            throw new ArgumentException("Applied scene is not in saved metadata.");

        var scenes = library.Scenes.Select(entry => entry.Id != appliedId
            ? entry
            : entry with { Audio = actualAudio.ToArray() });
        return (library with { Scenes = scenes.ToArray() }).Encode();
    }
}
static class StudioSceneAudioPolicy {
    internal static bool CanEditPending(Guid selectedId, Guid appliedId, bool draftOnly) =>
        draftOnly || selectedId == appliedId;
    internal static bool HasAudio(StudioSceneLayer layer) =>
        layer.Kind is StudioSourceKind.Link or StudioSourceKind.VideoFile;
    /// <summary>
    /// The match needs the same kind, the same runtime id and a case-sensitive identity.
    /// </summary>
    internal static bool IsAppliedLink(StudioScene applied, StudioSceneLayer layer) =>
        HasAudio(layer) && applied.Layers.Any(onAir =>
            onAir.Kind == layer.Kind && onAir.RuntimeId == layer.RuntimeId
            && string.Equals(onAir.Identity, layer.Identity, StringComparison.Ordinal));
    internal static StudioSceneAudio[] ReplacePreservingOrder(
        StudioSceneAudio[] values, StudioSceneAudio replacement) {
        // A match on role and source replaces the entry in a copy at the same position. Otherwise
        // the replacement is appended.
        int index = Array.FindIndex(values, before =>
            before.Role == replacement.Role && before.SourceId == replacement.SourceId);
        if (index < 0)
            return values.Append(replacement).ToArray();
        var updated = values.ToArray();
        updated[index] = replacement;
        return updated;
    }
}
readonly record struct StudioAudioChannelIdentity(StudioSceneAudioRole Role, Guid SourceId) : IEquatable<StudioAudioChannelIdentity> {
    /// <summary>
    /// The Source role requires a non-empty SourceId, and every other role requires an empty one.
    /// </summary>
    internal bool IsValid => Role == StudioSceneAudioRole.Source ? SourceId != Guid.Empty : SourceId == Guid.Empty;
    internal static StudioAudioChannelIdentity From(StudioSceneAudio value) =>
        new(value.Role, value.SourceId);
}
static class StudioAudioChannelOrder {
    internal static StudioAudioChannelIdentity[] Normalize(
        IEnumerable<StudioAudioChannelIdentity> preferred, IEnumerable<StudioAudioChannelIdentity> candidates) {
        // Invalid and duplicate candidates are dropped. Preferred entries still present keep their
        // order, and new ones follow. Preferred [B, A] with candidates [A, C, B] gives [B, A, C].
        var admitted = candidates.Where(value => value.IsValid).Distinct().ToArray();
        var admittedSet = admitted.ToHashSet();
        return preferred.Where(admittedSet.Contains).Concat(admitted).Distinct().ToArray();
    }
    internal static StudioAudioChannelIdentity[] MoveOne(
        IReadOnlyList<StudioAudioChannelIdentity> order, StudioAudioChannelIdentity identity, int direction) {
        if (direction is not (-1 or 1)) throw new ArgumentOutOfRangeException(nameof(direction));
        var values = order.ToArray();
        // Swaps with the neighbour. An absent identity or a move past either end returns an
        // unchanged copy.
        int source = Array.IndexOf(values, identity), destination = source + direction;
        if (source < 0 || destination < 0 || destination >= values.Length) return values;
        (values[source], values[destination]) = (values[destination], values[source]);
        return values;
    }
    internal static StudioAudioChannelIdentity[] MoveUnavailableToEnd(
        IReadOnlyList<StudioAudioChannelIdentity> order, StudioAudioChannelIdentity identity) {
        var values = order.ToList();
        int source = values.IndexOf(identity);
        // Already last or absent returns an unchanged copy.
        if (source < 0 || source == values.Count - 1) return values.ToArray();
        values.RemoveAt(source);
        values.Add(identity);
        return values.ToArray();
    }
    internal static int[] FreezeTrackSlots(IEnumerable<int> preferredSlots, uint mask) {
        // The mask needs at least one set bit, and only bits 0 to 9.
        if (mask == 0 || mask >> 10 != 0) throw new ArgumentException("Invalid audio track mask.");
        int[] occupied = Enumerable.Range(0, 10)
            .Where(slot => (mask & 1u << slot) != 0).ToArray();
        var allocated = occupied.ToHashSet();
        // Mask 0b1011 sets slots [0, 1, 3]. Preferred [3, 5, 0] then gives [3, 0, 1].
        return preferredSlots.Where(allocated.Contains).Concat(occupied).Distinct().ToArray();
    }
    internal static int[] ValidateTrackSlots(IEnumerable<int> orderedSlots, uint mask) {
        var actual = orderedSlots.ToArray();
        // With no preference this is every set slot in ascending order, and the given order must
        // be a permutation of it.
        var expected = FreezeTrackSlots([], mask);
        if (actual.Length != expected.Length || actual.Distinct().Count() != actual.Length
            || !actual.ToHashSet().SetEquals(expected))
            throw new ArgumentException("Independent audio order does not match its track mask.");
        return actual;
    }
}
static class StudioDirectorRetirementPolicy {
    /// <summary>
    /// Still blocks while the task is pending, and also when it faulted or was cancelled.
    /// </summary>
    internal static bool BlocksSingleLinkDemotion(Task retirement) =>
        !retirement.IsCompletedSuccessfully;
}
static class StudioAudioChannelAvailabilityPolicy {
    /// <summary>
    /// True when an available channel becomes unavailable, or when a channel is first seen
    /// unavailable. A repeated unavailable report gives false.
    /// </summary>
    internal static bool ShouldMoveUnavailableToEnd(bool? previouslyAvailable, bool available) =>
        !available && (previouslyAvailable != false);
}
