// Stand-in for the highlight auto-slicer: the renderer that cuts each detected highlight of a recorded
// session into its own clip file and renders highlight reels with a media encoder this build does not
// carry. It slices and renders nothing: no clip is added, and a reel render gives null (the inbox then
// shows its reel-failed message). What needs no encoder is real: reading a session's second-by-second
// records, saving the reel draft, and removing the clips (file and manifest entry) the user deleted or
// did not keep.
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public sealed class HighlightAutoSlicer
{
    private const string RecordsFileName = "records.jsonl";

    public static HighlightAutoSlicer Shared { get; } = new();

    /// <summary>Raised after a session's clips changed on disk.</summary>
    public event Action? ClipsUpdated;

    /// <summary>Raised once a session's clips are cut; this stand-in cuts none, so it never fires.</summary>
#pragma warning disable CS0067
    internal event Action<HighlightSessionSliced>? SessionSliced;
#pragma warning restore CS0067

    /// <summary>The recording root, under which the session's clips and reels are written.</summary>
    public Func<string?> RecordingRootProvider { get; set; } = () => null;

    /// <summary>Whether the slicer cuts clips during a session; this stand-in cuts none, so it is off.</summary>
    public static bool IsEnabled => false;

    private volatile bool _captureBusy;

    /// <summary>Recording or finalizing: slicing waits until the capture is no longer busy.</summary>
    public void SetCaptureBusy(bool busy) => _captureBusy = busy;

    public void Start()
    {
    }

    public void ProcessPending()
    {
    }

    public Task<string?> RenderReelAsync(string sessionDirectory, HighlightReelPlan plan) => Task.FromResult<string?>(null);

    public void RemoveClip(string eventId, string sessionDirectory) =>
        RemoveClips(sessionDirectory, clip => clip.EventId == eventId);

    public void RemoveUnkeptClips(string sessionDirectory, IReadOnlySet<string> keptEventIds) =>
        RemoveClips(sessionDirectory, clip => !keptEventIds.Contains(clip.EventId));

    private void RemoveClips(string sessionDirectory, Func<HighlightClipManifestClip, bool> remove)
    {
        var manifest = HighlightClipManifestCodec.Load(sessionDirectory);
        if (manifest is null) return;
        var removed = manifest.Clips.Where(remove).ToList();
        if (removed.Count == 0) return;
        foreach (var clip in removed)
        {
            try { File.Delete(clip.Path); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        HighlightClipManifestCodec.Save(sessionDirectory, manifest with { Clips = manifest.Clips.Except(removed).ToList() });
        ClipsUpdated?.Invoke();
    }

    /// <summary>The session's stored second-by-second records; a torn last line is skipped.</summary>
    public static IReadOnlyList<HighlightSecondRecord> SessionRecords(string sessionDirectory)
    {
        var path = Path.Combine(sessionDirectory, RecordsFileName);
        var records = new List<HighlightSecondRecord>();
        if (!File.Exists(path)) return records;
        foreach (var line in File.ReadLines(path))
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            try
            {
                if (JsonSerializer.Deserialize<HighlightSecondRecord>(line, HighlightPolicy.JsonOptions) is { } record)
                    records.Add(record);
            }
            catch (JsonException)
            {
            }
        }
        return records;
    }

    public static bool SaveDraft(string sessionDirectory, HighlightReelPlan plan) => HighlightReelDraftCodec.Save(sessionDirectory, plan);
}
