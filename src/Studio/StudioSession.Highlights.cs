/*
 * Turns the native highlight detector on the program mix on and off, and turns its latest event
 * into a saved clip from the replay buffer. SetProgramHighlights and
 * RefreshProgramHighlightConfiguration configure the detector and take a lease whose pipeline and
 * detector generations are bound into the snapshot policy and the safety ledger. A caller first
 * calls TryBeginProgramHighlight, which returns an accepted event, a pending ledger token and a
 * replay media lease. It then passes all three to SaveAutomaticHighlightAsync, or hands the token
 * to CancelProgramHighlight. Saving shares the _replaySaving flag and _replaySave task with manual
 * replay saves, so only one clip is written at a time.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Studio;

/// <summary>
/// Automatic Program highlights: the native detector on the program mix, its events accepted by
/// generation and freshness, held to the cooldown and hourly quota, and saved from the replay buffer.
/// </summary>
internal sealed partial class StudioSession
{
    /// <summary>
    /// Five seconds in 100 ns ticks (50,000,000). The detector is told 5000 ms as SignalTtlMs, and
    /// TryAccept is given the same span as its freshness limit, so both sides use one bound.
    /// </summary>
    private static readonly long HighlightSignalTtl100ns = TimeSpan.FromSeconds(5).Ticks;
    private readonly StudioProgramHighlightSnapshotPolicy _highlightSnapshots = new();
    private readonly StudioProgramHighlightSafetyLedger _highlightLedger = new();
    /// <summary>
    /// Returned by the native configure call and passed back on every snapshot and on disable. It
    /// is reset to default once highlights are turned off.
    /// </summary>
    private StudioNativeProgramHighlightLeaseV1 _highlightLease;
    private bool _highlightsEnabled;

    internal bool ProgramHighlightsEnabled => _highlightsEnabled;

    /// <summary>Turns the Program highlight detector on or off (on only while replay buffers the program).</summary>
    internal void SetProgramHighlights(bool enabled)
    {
        // Turning off is a no-op when already off. Otherwise the snapshot policy and ledger
        // generation are invalidated before the native detector is disabled, and a missing native
        // library or entry point is ignored so disabling never throws for that reason.
        if (!enabled)
        {
            if (!_highlightsEnabled) return;
            _highlightsEnabled = false;
            _highlightSnapshots.Invalidate();
            _highlightLedger.InvalidateGeneration();
            try { StudioNative.cc_studio_program_highlight_disable(in _highlightLease); }
            catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
            _highlightLease = default;
            return;
        }
        // The detector needs a started session whose replay buffers the program packets; replay
        // fed by the main picture's own encoder (_replayNative) is refused.
        if (!_started || !HasReplay || _replayNative)
            throw new InvalidOperationException("Program highlights need a running Program replay.");
        // _admission returns a predicate for the feature, which is invoked here at the moment of
        // enabling.
        if (!_admission(WindowsMembershipFeature.Highlight)())
            throw new UnauthorizedAccessException("Highlights are not included in this membership.");
        _highlightsEnabled = true;
        RefreshProgramHighlightConfiguration();
    }

    /// <summary>Applies the saved highlight sensitivities to the running detector.</summary>
    internal void RefreshProgramHighlightConfiguration()
    {
        if (!_highlightsEnabled) return;
        var settings = AppSettings.Instance;
        // Sensitivities are clamped to 0..1 with 0.5 as default: a saved 1.4 becomes 1, a saved
        // -0.2 becomes 0.
        var config = new StudioNativeProgramHighlightConfigV1
        {
            Size = (uint)System.Runtime.CompilerServices.Unsafe.SizeOf<StudioNativeProgramHighlightConfigV1>(),
            Version = 1,
            Enabled = 1,
            AudioEnabled = 1,
            VisualEnabled = 1,
            AudioSensitivity = Math.Clamp(settings.Get("HlAudioSensitivity", 0.5f), 0f, 1f),
            VisualSensitivity = Math.Clamp(settings.Get("HlVisualSensitivity", 0.5f), 0f, 1f),
            VisualSampleIntervalMs = 200,
            SignalTtlMs = (uint)TimeSpan.FromTicks(HighlightSignalTtl100ns).TotalMilliseconds,
        };
        // The ledger's cooldown and quota are set before the detector is reconfigured, so they
        // hold for every event of the new lease.
        _highlightLedger.Configure(StudioProgramHighlightSafetyConfiguration.Default);
        int hr = StudioNative.cc_studio_program_highlight_configure(in config, out var lease);
        // On a failed configure, highlights are switched off first, which also disables the
        // previous lease, and then the HRESULT is reported.
        if (hr != 0)
        {
            SetProgramHighlights(false);
            throw new InvalidOperationException($"Program highlight configuration failed (0x{hr:X8}).");
        }
        _highlightLease = lease;
        var generation = new StudioProgramHighlightGeneration((long)lease.PipelineGeneration, (long)lease.DetectorGeneration);
        // With an invalid generation from the lease, the snapshot policy and ledger are left
        // unbound and the method returns without error.
        if (!generation.IsValid) return;
        _highlightSnapshots.BindExpectedGeneration(generation);
        _highlightLedger.BindGeneration(generation);
    }

    /// <summary>
    /// Takes the detector's latest event when it is new, fresh, within the cooldown and quota, and
    /// the replay buffer still holds its moment: a pending reservation and the media lease to save.
    /// </summary>
    internal bool TryBeginProgramHighlight(out StudioProgramHighlightAcceptedEvent accepted,
        out StudioProgramHighlightPendingToken pending, out StudioReplayMediaLease media)
    {
        accepted = default;
        pending = default;
        media = default;
        // The replay reference is read once, so a concurrent detach cannot null it between the
        // checks below.
        var replay = _replay;
        // No event is taken while a replay save is running, because the save would be refused by
        // the shared _replaySaving flag.
        if (!_highlightsEnabled || replay is null || ReplaySaving) return false;
        StudioNativeProgramHighlightSnapshotV1 native;
        try
        {
            // A failed snapshot call or a missing native library reads as no event.
            if (StudioNative.cc_studio_program_highlight_snapshot(in _highlightLease, out native) != 0) return false;
        }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { return false; }
        var snapshot = new StudioProgramHighlightSnapshotV1(native.Size, native.Version, (long)native.PipelineGeneration,
            (long)native.DetectorGeneration, native.Sequence, native.EventToken, (StudioProgramHighlightReason)native.Reason,
            native.Flags, native.EventMediaTimeUs, native.EventQpc100ns, native.PublishedQpc100ns);
        long now = Monotonic100ns();
        // TryAccept applies the generation, novelty and the 5-second freshness checks against the
        // current monotonic time.
        if (!_highlightSnapshots.TryAccept(in snapshot, now, HighlightSignalTtl100ns, out accepted)) return false;
        // The buffer must still hold the event's media time; otherwise there is nothing to save.
        if (!replay.TryCaptureMediaLease(accepted.EventMediaTimeUs, out media)) return false;
        // The ledger reservation is taken last, so no reservation is made for an event the earlier
        // checks reject.
        return _highlightLedger.TryBegin(in accepted, now, out pending);
    }

    internal void CancelProgramHighlight(StudioProgramHighlightPendingToken pending) =>
        _highlightLedger.Cancel(pending);

    /// <summary>Saves the highlight's window of the replay buffer once its reservation is admitted.</summary>
    internal async Task SaveAutomaticHighlightAsync(string destination, StudioProgramHighlightAcceptedEvent accepted,
        StudioReplayMediaLease media, StudioProgramHighlightPendingToken pending)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(destination);
        try
        {
            var replay = _replay;
            // The media lease must still match the buffer and the ledger must admit the
            // reservation at the current time; a replay restarted since TryBegin fails the first
            // check.
            if (replay is null || !replay.IsCurrent(media) || !_highlightLedger.TryAdmit(pending, Monotonic100ns()))
                throw new InvalidOperationException("The highlight is no longer current.");
            // Claims the save flag shared with SaveReplayAsync, so only one clip is written at a
            // time.
            if (Interlocked.CompareExchange(ref _replaySaving, 1, 0) != 0)
                throw new InvalidOperationException("A replay is already being saved.");
            try
            {
                var packets = replay.SnapshotWindow(media);
                // The file is written off the caller's thread. The task is kept in _replaySave so
                // FinishReplayBeforeCloseAsync can wait for it.
                var save = Task.Run(() => WriteClip(destination, packets));
                _replaySave = save;
                await save;
                Logger.Log("Studio", $"Program highlight saved reason={accepted.Reason} sequence={accepted.Sequence}");
            }
            finally { Volatile.Write(ref _replaySaving, 0); }
        }
        finally
        {
            // The pending token is cancelled in every outcome, success included, so it never stays
            // pending after this call.
            _highlightLedger.Cancel(pending);
        }
    }
}
