/*
 * Turns each confirmed replay moment from the shadow highlight detector into a saved clip. Start
 * subscribes once, and each confirmation is chained onto one task tail under a lock, so
 * collections run one at a time in arrival order. A collection dumps the recent buffer into a
 * temporary folder through DumpProvider and probes the dump's duration. It then plans one clip,
 * exports it into the clip library, registers it with the detector and raises ClipSaved, and it
 * always removes the temporary folder afterwards.
 */
using System.Linq;
using CoreLogic = global::SelvoNor.CoreLogic;
using FileSystem = System.IO.File;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

internal sealed class HighlightReplayCollector
{
    private int _started;

    /// <summary>Buffer-dump provider for the current recording session.</summary>
    public System.Func<string, double, System.Threading.Tasks.Task<string>>? DumpProvider { get; set; }

    /// <summary>Recording folder used to locate the clip library.</summary>
    public System.Func<string?> RecordingRootProvider { get; set; } = () => null;

    /// <summary>Fires on the collect task after a clip is saved (caller may hop threads).</summary>
    public event System.Action<string>? ClipSaved;

    private readonly object _queueLock = new();
    private System.Threading.Tasks.Task _tail = System.Threading.Tasks.Task.CompletedTask;

    private HighlightReplayCollector()
    {
    }

    public void Start()
    {
        // Exchange returns the previous value, so a repeated or concurrent call sees 1 and returns
        // without adding the handler a second time.
        if (System.Threading.Interlocked.Exchange(ref _started, 1) == 1) return;
        HighlightDetectionService.Shadow.ReplayMomentConfirmed += OnConfirmed;
    }

    private void OnConfirmed(CoreLogic.HighlightReplayMoment confirmed)
    {
        lock (_queueLock)
        {
            // The async lambda makes ContinueWith yield a nested task. Unwrap makes the tail
            // finish only when the collection finishes, and the catch inside keeps one failure
            // from reaching later collections.
            _tail = _tail.ContinueWith(async _ =>
            {
                try { await CollectAsync(confirmed).ConfigureAwait(false); }
                catch (System.Exception ex) { Logger.Log("HighlightReplay", $"Collect failed: {ex.GetType().Name}: {ex.Message}"); }
            }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.None,
            System.Threading.Tasks.TaskScheduler.Default).Unwrap();
        }
    }

    private async System.Threading.Tasks.Task CollectAsync(CoreLogic.HighlightReplayMoment confirmed)
    {
        // The provider is read into a local once, and the moment is dropped without logging if
        // there is no provider or no library directory.
        var dump = DumpProvider;
        if (dump is null) return;
        string? library = CoreLogic.HighlightAutoSlicePolicy.LibraryDirectory(
            RecordingRootProvider(), confirmed.SessionDirectory);
        if (library is null) return;

        string temporary = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
            "PririliaHighlightReplay", System.Guid.NewGuid().ToString("N"));
        try
        {
            System.IO.Directory.CreateDirectory(temporary);
            // The detector's current session time is preferred, and the moment's own Now is used
            // only when that is null.
            double at = HighlightDetectionService.Shadow.CurrentSessionTime() ?? confirmed.Now;
            double lastSec = CoreLogic.HighlightReplayCollectPlan.LastSeconds(confirmed.Dump, at, confirmed.BufferSec);
            string? buffer = await dump(temporary, lastSec).ConfigureAwait(false);
            if (string.IsNullOrEmpty(buffer) || !FileSystem.Exists(buffer))
            { Logger.Log("HighlightReplay", $"Buffer dump failed for {confirmed.Moment.Id}"); return; }

            // The probed duration may be null. It feeds Binding, whose OffsetSec is added to the
            // clip times for the file name and the registration, while the export below uses the
            // unshifted buffer-relative range.
            double? dumpSeconds = await HighlightV21InboxClipExporter.ProbeDurationAsync(buffer).ConfigureAwait(false);
            var binding = CoreLogic.HighlightReplayCollectPlan.Binding(
                confirmed.Moment, at, lastSec, dumpSeconds);
            var plan = CoreLogic.HighlightClipPlanner.Plan(
                new[] { confirmed.Moment }, confirmed.Records, new[] { binding }, null);
            if (plan.Clips.Count == 0)
                { Logger.Log("HighlightReplay", $"No clip for {confirmed.Moment.Id}: {string.Join(",", plan.Skipped.Select(s => s.Reason))}"); return; }

            var clip = plan.Clips[0];
            System.IO.Directory.CreateDirectory(library);
            // The name is built from the shifted start, and UniquePath is given File.Exists as its
            // existence check.
            string output = CoreLogic.HighlightReplayCollectPlan.UniquePath(
                library, CoreLogic.HighlightAutoSlicePolicy.ClipFileName(
                    clip with { InSec = clip.InSec + binding.OffsetSec }),
                FileSystem.Exists);
            bool exported = await HighlightV21InboxClipExporter.ExportAsync(
                buffer, new CoreLogic.HighlightV21InboxSourceRange(
                    clip.InSec, clip.OutSec), output).ConfigureAwait(false);
            if (!exported)
            { Logger.Log("HighlightReplay", $"Export failed for {confirmed.Moment.Id}"); return; }

            HighlightDetectionService.Shadow.RegisterReplayClip(
                confirmed.SessionDirectory, new CoreLogic.HighlightReplayClip(
                    confirmed.Moment,
                    output,
                    CoreLogic.HighlightSessionAnalyzer.Round6(clip.InSec + binding.OffsetSec),
                    CoreLogic.HighlightSessionAnalyzer.Round6(clip.OutSec + binding.OffsetSec)));
            Logger.Log("HighlightReplay", $"Saved {confirmed.Moment.Id} → {System.IO.Path.GetFileName(output)}");
            // If a subscriber throws, the error is only logged, and the clip stays saved and
            // registered.
            try { ClipSaved?.Invoke(output); } catch (System.Exception ex) { Logger.Log("HighlightReplay", $"ClipSaved handler failed: {ex.Message}"); }
        }
        catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException or System.ArgumentException or System.NotSupportedException)
        { Logger.Log("HighlightReplay", $"Collect I/O failed: {ex.Message}"); }
        finally
        {
            // This runs on every exit, including the early returns, and a failed delete is only
            // logged.
            try { if (System.IO.Directory.Exists(temporary)) System.IO.Directory.Delete(temporary, true); }
            catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException)
            { Logger.Log("HighlightReplay", $"Cannot delete temporary dump: {ex.Message}"); }
        }
    }

    public static HighlightReplayCollector Shared { get; } = new();
}
