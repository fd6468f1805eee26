/*
 * Tracks which capture session is currently delivering frames, so that a first-frame watchdog can
 * tell whether a frame has arrived for it. Each session takes a new generation number from a
 * counter. Its epoch is published through DeliveredFrameSessionEpochPublication, and a frame is
 * recorded only when its generation matches that epoch. Readers take sequence-checked snapshots of
 * the last frame's fields. The active watchdog attempt is guarded by _watchdogAttemptLock; its
 * baseline is rewritten by session prepare, activate and invalidate, and Watch4kFirstFrameAsync
 * polls the combined evidence until the policy reports completion, a session change, cancellation
 * or timeout. The same state also gates frame-content luma evidence (managed or native), highlight
 * sample copies, per-reader managed timing, and the lazily built phone source services.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

public sealed partial class CaptureService
{
    /// <summary>
    /// Publish or retire the publicly readable generation epoch once for a
    /// capture session. Native delivered-frame updates intentionally do not call
    /// this path: a continuous frame stream must not become a control-plane
    /// broadcast storm or force readers to re-read their first-frame deadlines.
    /// </summary>
    private long PrepareDeliveredFrameSession()
    {
        // The raw counter moves here, before any epoch is published. Watch4kFirstFrameAsync
        // compares this counter with the published epoch to detect a session that is prepared but
        // not yet activated.
        long generation = Interlocked.Increment(ref _deliveredFrameGeneration);
        // The attempt is replaced with a new record built by `with` under the lock, never mutated
        // in place. A caller that copied the old reference keeps an unchanged baseline.
        lock (_watchdogAttemptLock)
        {
            var attempt = _activeWatchdogAttempt;
            if (attempt != null)
            {
                // The classifier receives the current baseline and the new generation and returns
                // the baseline to store, before readers can see the epoch.
                _activeWatchdogAttempt = attempt with
                {
                    Baseline = SelvoNor.CoreLogic.FourKDeliveredFrameClassifier
                        .PrepareCaptureGeneration(
                            attempt.Baseline,
                            generation),
                };
            }
        }
        // Nothing is published yet. The caller must pass this value to
        // ActivateDeliveredFrameSession, as BeginDeliveredFrameSession does.
        return generation;
    }

    /// <summary>
    /// Updates the attempt baseline first, then publishes the epoch. Publishing last means an epoch
    /// visible to readers already has its baseline adjusted under the lock.
    /// </summary>
    private void ActivateDeliveredFrameSession(long generation)
    {
        lock (_watchdogAttemptLock)
        {
            var attempt = _activeWatchdogAttempt;
            if (attempt != null)
            {
                _activeWatchdogAttempt = attempt with
                {
                    Baseline = SelvoNor.CoreLogic.FourKDeliveredFrameClassifier
                        .ActivateCaptureGeneration(
                            attempt.Baseline,
                            generation),
                };
            }
        }
        // Math.Max keeps the activation timestamp at least 1. The frame sequence read here becomes
        // the epoch's activation sequence, which CurrentDeliveredFrameEvidence later passes to
        // IsCurrentGenerationFrame beside the observed sequence.
        SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
            .Activate(
                ref _deliveredFrameSessionEpoch,
                generation,
                Math.Max(1, Stopwatch.GetTimestamp()),
                Interlocked.Read(ref _deliveredFrameSequence));
    }

    private void BeginDeliveredFrameSession()
    {
        // Prepare must run before Activate. Otherwise the attempt baseline would not hold the
        // generation when the epoch becomes readable.
        ActivateDeliveredFrameSession(PrepareDeliveredFrameSession());
    }

    /// <summary>
    /// Clears the native binding and the managed content evidence before the epoch is retired. No
    /// content reading can then be bound to the session being torn down.
    /// </summary>
    private void InvalidateDeliveredFrameSession()
    {
        Volatile.Write(ref _nativeFrameSessionBinding, null);
        InvalidateFrameContentEvidence();
        // Invalidate yields the retired epoch, or null if none was published; null is mapped to 0.
        long previousGeneration =
            SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
                .Invalidate(ref _deliveredFrameSessionEpoch)?.Generation ?? 0;
        lock (_watchdogAttemptLock)
        {
            var attempt = _activeWatchdogAttempt;
            if (attempt != null)
            {
                var baseline = attempt.Baseline;
                // Example: the attempt expects generation 5 and epoch 5 is retired here. No frame
                // of generation 5 can arrive any more, so the attempt is dropped.
                bool expectedGenerationDisappeared =
                    previousGeneration != 0 &&
                    baseline.ExpectedCaptureGeneration == previousGeneration;
                // No epoch was published, but the baseline holds a pending generation. That
                // session was prepared and never activated.
                bool activationAborted =
                    previousGeneration == 0 &&
                    baseline.PendingCaptureGeneration != 0;
                if (expectedGenerationDisappeared || activationAborted)
                {
                    // No delivered generation can complete this explicit
                    // watchdog attempt. Drop the active probe.
                    _activeWatchdogAttempt = null;
                }
            }
        }
    }

    /// <summary>
    /// Without a callback generation, the frame is checked against the epoch just read. Only a
    /// published epoch and a positive size are then required.
    /// </summary>
    private void RecordDeliveredFrame(int width, int height, long timestamp)
    {
        var epoch = SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
            .Read(ref _deliveredFrameSessionEpoch);
        RecordDeliveredFrame(
            epoch,
            epoch?.Generation ?? 0,
            width,
            height,
            timestamp);
    }

    // Certify the caller's generation directly instead of resampling the
    // mutable global epoch for it.
    private bool RecordDeliveredFrame(
        long callbackGeneration,
        int width,
        int height,
        long timestamp)
    {
        // The epoch is read here, while the caller's generation is kept as given. A frame from
        // generation 4 arriving after epoch 5 is published is therefore rejected, not relabelled.
        var epoch = SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
            .Read(ref _deliveredFrameSessionEpoch);
        return RecordDeliveredFrame(epoch, callbackGeneration, width, height, timestamp);
    }

    /// <summary>
    /// Returns false and writes nothing if no epoch is published (generation 0), if the callback
    /// generation differs from the epoch, or if either dimension is zero or negative.
    /// </summary>
    private bool RecordDeliveredFrame(
        SelvoNor.CoreLogic.DeliveredFrameSessionEpoch epoch,
        long callbackGeneration,
        int width,
        int height,
        long timestamp)
    {
        long generation = epoch?.Generation ?? 0;
        if (generation == 0 || generation != callbackGeneration || width <= 0 || height <= 0)
            return false;

        // These four writes are not atomic as a group. The sequence increment after them is what
        // lets GetDeliveredFrameObservation notice a snapshot taken mid-update.
        Volatile.Write(ref _lastDeliveredFrameGeneration, generation);
        Volatile.Write(ref _lastDeliveredFrameWidth, width);
        Volatile.Write(ref _lastDeliveredFrameHeight, height);
        Volatile.Write(ref _lastDeliveredFrameTimestamp, timestamp);

        // Readers compare the sequence before and after their snapshot. There
        // is no separate writer-completion handshake for a high-rate producer
        // to synchronously wait on.
        Interlocked.Increment(ref _deliveredFrameSequence);
        return true;
    }

    /// <summary>
    /// Reads the sequence, then the frame fields, then the sequence again, in a seqlock-style
    /// check. A match means no RecordDeliveredFrame completed in between.
    /// </summary>
    private SelvoNor.CoreLogic.DeliveredFrameObservation GetDeliveredFrameObservation()
    {
        long beforeSequence;
        const int maxAttempts = 3;

        // Three attempts at most, so a reader never spins against a continuous producer.
        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            beforeSequence = Interlocked.Read(ref _deliveredFrameSequence);
            var observation = new SelvoNor.CoreLogic.DeliveredFrameObservation(
                beforeSequence,
                Volatile.Read(ref _lastDeliveredFrameGeneration),
                Volatile.Read(ref _lastDeliveredFrameWidth),
                Volatile.Read(ref _lastDeliveredFrameHeight),
                Volatile.Read(ref _lastDeliveredFrameTimestamp));
            // Example: the sequence reads 10, a frame completes and it becomes 11; the fields may
            // then mix two frames, so the read is retried.
            if (beforeSequence == Interlocked.Read(ref _deliveredFrameSequence))
                return observation;
        }

        // A live high-rate producer may outrun the reader-side fingerprint.
        // Return the latest snapshot as evidence.
        return new SelvoNor.CoreLogic.DeliveredFrameObservation(
            Interlocked.Read(ref _deliveredFrameSequence),
            Volatile.Read(ref _lastDeliveredFrameGeneration),
            Volatile.Read(ref _lastDeliveredFrameWidth),
            Volatile.Read(ref _lastDeliveredFrameHeight),
            Volatile.Read(ref _lastDeliveredFrameTimestamp));
    }

    /// <summary>
    /// Combines the published epoch with a frame snapshot. It returns default when no epoch is
    /// published, or when the epoch is replaced during each of three attempts. Without a
    /// current-generation frame, the sequence falls back to the activation sequence and width and
    /// height are 0.
    /// </summary>
    internal DeliveredFrameSessionEvidence CurrentDeliveredFrameEvidence
    {
        get
        {
            const int maxAttempts = 3;

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                var epoch = SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
                    .Read(ref _deliveredFrameSessionEpoch);
                if (epoch == null)
                    return default;

                // The snapshot is taken between two epoch reads. IsCurrent then confirms the epoch
                // was not swapped while the fields were read, and a swap triggers another attempt.
                var observation = GetDeliveredFrameObservation();
                if (!SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
                        .IsCurrent(ref _deliveredFrameSessionEpoch, epoch))
                {
                    continue;
                }

                // The policy decides from the epoch's generation and activation sequence, together
                // with the observed generation and sequence, whether the last recorded frame
                // belongs to this session.
                bool currentFrame =
                    SelvoNor.CoreLogic.CaptureSignalHealthPolicy.IsCurrentGenerationFrame(
                        epoch.Generation,
                        epoch.ActivationSequence,
                        observation.CaptureGeneration,
                        observation.Sequence);
                return new DeliveredFrameSessionEvidence(
                    epoch.Generation,
                    epoch.ActivatedAtTimestamp,
                    epoch.ActivationSequence,
                    currentFrame ? observation.Sequence : epoch.ActivationSequence,
                    currentFrame,
                    currentFrame ? observation.Width : 0,
                    currentFrame ? observation.Height : 0);
            }

            return default;
        }
    }

    /// <summary>
    /// Clears only when the id matches. A finishing stale watchdog therefore cannot remove a newer
    /// attempt started by BeginWatchdogAttempt.
    /// </summary>
    private void CompleteWatchdogAttempt(Guid attemptId)
    {
        lock (_watchdogAttemptLock)
        {
            if (_activeWatchdogAttempt?.AttemptId == attemptId)
                _activeWatchdogAttempt = null;
        }
    }

    /// <summary>
    /// Cancel an unfinished UI-scoped watchdog.
    /// </summary>
    public void CancelWatchdogAttempt(Guid attemptId)
    {
        // Guid.Empty is treated as no attempt and returns without taking the lock.
        if (attemptId == Guid.Empty)
            return;
        CompleteWatchdogAttempt(attemptId);
    }

    /// <summary>
    /// Replaces any active attempt. After that, an earlier watchdog's CompleteWatchdogAttempt no
    /// longer clears anything.
    /// </summary>
    public Guid BeginWatchdogAttempt()
    {
        var attemptId = Guid.NewGuid();
        lock (_watchdogAttemptLock)
        {
            // The baseline records the frame sequence and published generation at start (0 when no
            // epoch exists). Its remaining two values start at 0 and are set by prepare and
            // activate.
            _activeWatchdogAttempt = new WatchdogAttemptState(
                attemptId,
                new SelvoNor.CoreLogic.DeliveredFrameAttemptBaseline(
                    Interlocked.Read(ref _deliveredFrameSequence),
                    SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
                        .Read(ref _deliveredFrameSessionEpoch)?.Generation ?? 0,
                    0,
                    0));
        }
        return attemptId;
    }

    /// <summary>
    /// Wait for a delivered capture frame for the given watchdog attempt.
    /// Cancellation and session changes are reported as a cancelled verification.
    /// </summary>
    public async Task<FirstFrameWatchdogOutcome> Watch4kFirstFrameAsync(
        Guid attemptId,
        CancellationToken ct = default,
        int? timeoutMsOverride = null)
    {
        // The counter is read before the epoch. If they differ, a newer session has been prepared
        // but not activated, and the watchdog reports cancellation at once.
        var anchorGeneration = _deliveredFrameGeneration;
        SelvoNor.CoreLogic.DeliveredFrameSessionEpoch? anchor =
            SelvoNor.CoreLogic.DeliveredFrameSessionEpochPublication
                .Read(ref _deliveredFrameSessionEpoch);
        // The baseline in this snapshot is the one classified on every poll below.
        CaptureService.WatchdogAttemptState? state;
        lock (_watchdogAttemptLock)
            state = _activeWatchdogAttempt;

        // Early exits return zero elapsed time and leave the active attempt untouched.
        if (state?.AttemptId != attemptId ||
            anchor == null ||
            anchor.Generation != anchorGeneration)
        {
            return new FirstFrameWatchdogOutcome(
                FirstFrameWatchdogResult.VerificationCancelled, TimeSpan.Zero);
        }

        // The timeout never goes below 1000 ms. An override of 250 becomes 1000, and a null
        // override falls back to the policy default, which is floored the same way.
        var timeoutMs = Math.Max(1000, timeoutMsOverride ?? SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.TimeoutMilliseconds);
        var sw = Stopwatch.StartNew();
        // nextLog advances by a fixed step rather than to the current time. After a long stall,
        // successive polls can log back to back until it catches up.
        var nextLog = LogProgressInterval;

        while (sw.Elapsed.TotalMilliseconds < timeoutMs)
        {
            // Every exit path calls CompleteWatchdogAttempt, so this attempt does not stay active
            // after the method returns.
            if (ct.IsCancellationRequested)
            {
                CompleteWatchdogAttempt(attemptId);
                return new FirstFrameWatchdogOutcome(
                    FirstFrameWatchdogResult.VerificationCancelled, sw.Elapsed);
            }

            // Fresh evidence on each poll. A session swap between polls reaches the classifier,
            // which may report SessionChanged.
            var observation = CurrentDeliveredFrameEvidence;
            var sessionResult = SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.ClassifySession(
                state.Baseline,
                observation,
                (long)sw.Elapsed.TotalMilliseconds,
                timeoutMs);
            if (sessionResult == SelvoNor.CoreLogic.CaptureFirstFrameProgress.SessionChanged)
            {
                CompleteWatchdogAttempt(attemptId);
                return new FirstFrameWatchdogOutcome(
                    FirstFrameWatchdogResult.VerificationCancelled, sw.Elapsed);
            }

            if (SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.IsComplete(sessionResult))
            {
                // Content metrics are read before the attempt is cleared and are attached to the
                // outcome.
                var frameMetrics = CurrentFrameContentEvidence.Metrics;
                CompleteWatchdogAttempt(attemptId);
                return new FirstFrameWatchdogOutcome(
                    SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.ToResult(sessionResult),
                    sw.Elapsed,
                    frameMetrics);
            }

            // The progress message logs the anchor generation beside the currently active
            // generation and sequence, so a mismatch is visible in the log.
            if (sw.Elapsed >= nextLog)
            {
                Log(SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.FormatProgressMessage(
                    sw.Elapsed.TotalSeconds,
                    timeoutMs / 1000.0,
                    anchor.Generation,
                    observation.ActiveGeneration,
                    observation.Sequence));
                nextLog += LogProgressInterval;
            }

            try
            {
                // Passing ct makes the delay throw on cancellation. That is handled like the
                // explicit check at the top of the loop.
                await Task.Delay(PollInterval, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                CompleteWatchdogAttempt(attemptId);
                return new FirstFrameWatchdogOutcome(
                    FirstFrameWatchdogResult.VerificationCancelled, sw.Elapsed);
            }
        }

        // Once the loop ends, one last reading is classified with the timeout rule instead of the
        // polling rule.
        sw.Stop();
        var finalObservation = CurrentDeliveredFrameEvidence;
        var finalResult = SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.ClassifyTimeout(
            state.Baseline,
            finalObservation);
        if (finalResult == SelvoNor.CoreLogic.CaptureFirstFrameProgress.SessionChanged)
        {
            CompleteWatchdogAttempt(attemptId);
            return new FirstFrameWatchdogOutcome(
                FirstFrameWatchdogResult.VerificationCancelled, sw.Elapsed);
        }

        // The timeout message is logged only when the final classification is not complete.
        if (!SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.IsComplete(finalResult))
        {
            Log(SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.FormatTimeoutMessage(
                timeoutMs / 1000.0,
                anchor.Generation,
                finalObservation.ActiveGeneration,
                finalObservation.Sequence));
        }

        // Metrics are read and returned whatever the final result.
        var completeFrameMetrics = CurrentFrameContentEvidence.Metrics;
        CompleteWatchdogAttempt(attemptId);
        return new FirstFrameWatchdogOutcome(
            SelvoNor.CoreLogic.CaptureFirstFrameWatchdogPolicy.ToResult(finalResult),
            sw.Elapsed,
            completeFrameMetrics);
    }

    /// <summary>
    /// IsNativeCoreActive is checked on every read, so the source can change between reads.
    /// </summary>
    internal CaptureFrameContentEvidence CurrentFrameContentEvidence =>
        IsNativeCoreActive
            ? ReadNativeFrameContentEvidence()
            : ReadManagedFrameContentEvidence();

    /// <summary>
    /// Rate-limits content sampling. The CAS loop lets only one thread claim a slot whose
    /// nextAllowed it read. Example: nextAllowed is 1000 and now is 1200, so the winner stores 1200
    /// plus the interval; a loser retries, then sees now below the new value and returns false.
    /// </summary>
    private bool TryCaptureManagedFrameContentSample(
        SoftwareBitmap bitmap,
        out CaptureFrameContentMetrics metrics,
        out long sampledAtTimestamp)
    {
        metrics = default;
        sampledAtTimestamp = 0;

        long now = Stopwatch.GetTimestamp();
        while (true)
        {
            long nextAllowed = Volatile.Read(ref _nextManagedFrameContentSampleTimestamp);
            if (now < nextAllowed) return false;
            if (Interlocked.CompareExchange(
                    ref _nextManagedFrameContentSampleTimestamp,
                    now + FrameContentSampleIntervalTicks,
                    nextAllowed) == nextAllowed)
            {
                break;
            }
        }

        // The slot is already consumed even when the bitmap is rejected here.
        if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
            bitmap.PixelWidth <= 0 ||
            bitmap.PixelHeight <= 0)
        {
            return false;
        }

        // The direct path is tried first. The linear readback path runs only when it fails.
        if (!TryCaptureManagedFrameContentSampleDirect(bitmap, out metrics) &&
            !TryCaptureManagedFrameContentSampleLinearFallback(bitmap, out metrics))
        {
            return false;
        }
        // The timestamp is the one used to claim the slot, not the time analysis finished.
        sampledAtTimestamp = now;
        return true;
    }

    private bool TryCaptureManagedFrameContentSampleLinearFallback(
        SoftwareBitmap bitmap,
        out CaptureFrameContentMetrics metrics)
    {
        metrics = default;
        byte[] rented = null;
        try
        {
            // checked makes an overflowing size throw, which the catch turns into false. Example:
            // 3840x2160 gives 33,177,600 bytes. The pool may hand back a larger array, so only the
            // first length bytes are used.
            int length = checked(bitmap.PixelWidth * bitmap.PixelHeight * 4);
            rented = ArrayPool<byte>.Shared.Rent(length);
            bitmap.CopyToBuffer(rented.AsBuffer(0, length));
            long fallbackCount = Interlocked.Increment(
                ref _frameContentLinearReadbackFallbackCount);
            // Logs on the first fallback and on every 120th after it, so a persistent fallback
            // does not log every frame.
            if (fallbackCount == 1 || fallbackCount % 120 == 0)
            {
                Logger.Log(
                    "SignalHealth",
                    $"Frame content evidence used linear readback fallback count={fallbackCount} " +
                    $"size={bitmap.PixelWidth}x{bitmap.PixelHeight}");
            }
            // The copy is tightly packed, so the offset is 0 and the stride is width times 4. The
            // whole frame is passed as the region to analyse.
            return CaptureFrameContentPolicy.TryAnalyzePackedBgraGrid(
                rented.AsSpan(0, length),
                bitmap.PixelWidth,
                bitmap.PixelHeight,
                0,
                checked(bitmap.PixelWidth * 4),
                bitmap.PixelWidth,
                bitmap.PixelHeight,
                FrameContentSampleWidth,
                9,
                out metrics);
        }
        catch
        {
            // Any failure, including overflow or copy errors, reports no sample.
            return false;
        }
        finally
        {
            // Runs on every exit path. The array goes back to the shared pool without clearing.
            if (rented != null)
                ArrayPool<byte>.Shared.Return(rented, clearArray: false);
        }
    }

    /// <summary>
    /// Publishes only while the session snapshot is current and a frame of a positive current
    /// generation exists. The observation is stamped with that generation and a new sample
    /// sequence.
    /// </summary>
    private void PublishManagedFrameContentEvidence(
        CaptureSessionSnapshot captureSession,
        CaptureFrameContentMetrics metrics,
        long sampledAtTimestamp)
    {
        if (!_captureSessionGate.IsCurrent(captureSession))
            return;

        var delivered = CurrentDeliveredFrameEvidence;
        if (!delivered.HasCurrentFrame || delivered.ActiveGeneration <= 0)
            return;

        Volatile.Write(
            ref _managedFrameContentObservation,
            new ManagedFrameContentObservation(
                delivered.ActiveGeneration,
                Interlocked.Increment(ref _managedFrameContentSequence),
                sampledAtTimestamp,
                metrics));
    }

    /// <summary>
    /// Returns default unless the stored observation's generation equals the currently delivered
    /// generation. Samples from a retired session are therefore never reported.
    /// </summary>
    private CaptureFrameContentEvidence ReadManagedFrameContentEvidence()
    {
        var observation = Volatile.Read(ref _managedFrameContentObservation);
        var delivered = CurrentDeliveredFrameEvidence;
        if (observation == null ||
            !delivered.HasCurrentFrame ||
            observation.CaptureGeneration != delivered.ActiveGeneration)
        {
            return default;
        }

        // Age in seconds from Stopwatch ticks, floored at 0.
        double age = Math.Max(
            0,
            (Stopwatch.GetTimestamp() - observation.SampledAtTimestamp) /
                (double)Stopwatch.Frequency);
        return new CaptureFrameContentEvidence(
            observation.CaptureGeneration,
            observation.SampleSequence,
            age,
            observation.Metrics);
    }

    /// <summary>
    /// Asks the native core to fill a 64-byte struct. It rejects a non-zero return, a size or
    /// version mismatch, a zero sequence, or a sequence above long.MaxValue, so the later cast to
    /// long keeps its value.
    /// </summary>
    private CaptureFrameContentEvidence ReadNativeFrameContentEvidence()
    {
        try
        {
            SelvoNor.Interop.FrameContentEvidenceNative evidence = default;
            if (SelvoNor.Interop.CaptureCore.cc_get_frame_content_evidence(
                    ref evidence,
                    64) != 0)
            {
                return default;
            }
            if (evidence.Size != 64u ||
                evidence.Version != 1 ||
                evidence.SampleSequence == 0 ||
                evidence.SampleSequence > long.MaxValue)
            {
                return default;
            }

            // The binding links the native source generation to a delivery generation. Evidence is
            // accepted only when both match, and only while a current frame exists.
            var binding = Volatile.Read(ref _nativeFrameSessionBinding);
            var delivered = CurrentDeliveredFrameEvidence;
            if (binding == null ||
                binding.SourceGeneration != evidence.SourceGeneration ||
                binding.DeliveryGeneration != delivered.ActiveGeneration ||
                !delivered.HasCurrentFrame)
            {
                return default;
            }

            // Both times are TickCount64 milliseconds. A sample stamped after now is rejected.
            // Example: now 10,500 and sample 10,000 give an age of 0.5 s.
            long nowMs = Environment.TickCount64;
            if (nowMs < 0 || evidence.SampleTimeMs > (ulong)nowMs)
                return default;

            long ageMs = nowMs - (long)evidence.SampleTimeMs;
            return new CaptureFrameContentEvidence(
                binding.DeliveryGeneration,
                (long)evidence.SampleSequence,
                ageMs / 1000.0,
                new CaptureFrameContentMetrics(
                    evidence.MeanLuma,
                    evidence.Variance,
                    evidence.MinimumLuma,
                    evidence.MaximumLuma,
                    evidence.SampleCount));
        }
        catch (EntryPointNotFoundException)
        {
            return default;
        }
        catch (DllNotFoundException)
        {
            return default;
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Resetting the next-sample time to 0 lets the next managed frame be sampled immediately.
    /// </summary>
    private void InvalidateFrameContentEvidence()
    {
        Volatile.Write(ref _managedFrameContentObservation, null);
        Volatile.Write(ref _nextManagedFrameContentSampleTimestamp, 0);
    }

    /// <summary>
    /// Copies a highlight sample into _frameArrivedBuffer, which is reallocated only when the
    /// required length changes. frameData is that shared buffer, so the next successful call
    /// overwrites it. The session is checked before and after the copy.
    /// </summary>
    private bool TryCopyHighlightVisualSample(
        SoftwareBitmap bitmap,
        CaptureSessionSnapshot captureSession,
        out byte[] frameData,
        out int sampleWidth,
        out int sampleHeight)
    {
        frameData = Array.Empty<byte>();
        sampleWidth = 0;
        sampleHeight = 0;
        if (!_captureSessionGate.IsCurrent(captureSession) ||
            bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
            !HighlightFrameSamplePolicy.TryCalculateSize(
                bitmap.PixelWidth,
                bitmap.PixelHeight,
                out var sampleSize))
        {
            return false;
        }

        int required = sampleSize.ByteLength;
        // Reallocates only on a length change, so steady-size frames reuse one buffer.
        if (_frameArrivedBuffer == null || _frameArrivedBuffer.Length != required)
            _frameArrivedBuffer = new byte[required];

        bool sampled = TryCopyHighlightVisualSampleDirect(
            bitmap,
            sampleSize,
            _frameArrivedBuffer);
        if (!sampled)
        {
            // The fallback writes its own sampleSize, which replaces the size calculated above.
            sampled = TryCopyHighlightVisualSampleLinearFallback(
                bitmap,
                captureSession,
                _frameArrivedBuffer,
                out sampleSize);
        }
        // Rechecking the session after the copy keeps a sample from a replaced session from being
        // returned.
        if (!sampled || !_captureSessionGate.IsCurrent(captureSession) || _frameArrivedBuffer == null)
            return false;

        frameData = _frameArrivedBuffer;
        sampleWidth = sampleSize.Width;
        sampleHeight = sampleSize.Height;
        return true;
    }

    /// <summary>
    /// Same readback pattern as the content fallback. The session is rechecked after the copy and
    /// before logging or sampling.
    /// </summary>
    private bool TryCopyHighlightVisualSampleLinearFallback(
        SoftwareBitmap bitmap,
        CaptureSessionSnapshot captureSession,
        byte[] destination,
        out HighlightFrameSampleSize sampleSize)
    {
        sampleSize = default;
        byte[] rented = null;
        try
        {
            // Overflow throws here and the catch turns it into false.
            int length = checked(bitmap.PixelWidth * bitmap.PixelHeight * 4);
            rented = ArrayPool<byte>.Shared.Rent(length);
            bitmap.CopyToBuffer(rented.AsBuffer(0, length));
            if (!_captureSessionGate.IsCurrent(captureSession))
                return false;
            long fallbackCount = Interlocked.Increment(
                ref _highlightLinearReadbackFallbackCount);
            // Logs on the first fallback and on every 120th after it.
            if (fallbackCount == 1 || fallbackCount % 120 == 0)
            {
                Logger.Log(
                    "Highlight",
                    $"Visual sample used linear readback fallback count={fallbackCount} " +
                    $"size={bitmap.PixelWidth}x{bitmap.PixelHeight}");
            }
            return HighlightFrameSamplePolicy.TrySamplePackedBgra(
                rented.AsSpan(0, length),
                bitmap.PixelWidth,
                bitmap.PixelHeight,
                0,
                checked(bitmap.PixelWidth * 4),
                bitmap.PixelWidth,
                bitmap.PixelHeight,
                destination,
                out sampleSize);
        }
        catch
        {
            // Any failure reports no sample; the finally block still returns the rented array.
            return false;
        }
        finally
        {
            if (rented != null)
                ArrayPool<byte>.Shared.Return(rented, clearArray: false);
        }
    }

    /// <summary>
    /// Negative generations are clamped to 0, which marks the state as not current. Publishing a
    /// new object invalidates recorders that hold the old reference, through the ReferenceEquals
    /// check.
    /// </summary>
    private void ResetManagedCaptureTimingEvidence(
        long captureSessionGeneration,
        long readerGeneration)
    {
        Volatile.Write(
            ref _managedCaptureTimingState,
            new ManagedCaptureTimingState(
                Math.Max(0, captureSessionGeneration),
                Math.Max(0, readerGeneration)));
    }

    /// <summary>
    /// A reader counts only if its generation is positive, the state's session is positive and
    /// equals the gate's current session, the state is still the published one, and the frame pump
    /// accepts the reader generation.
    /// </summary>
    private bool IsCurrentManagedTimingReader(
        ManagedCaptureTimingState state,
        long readerGeneration)
    {
        return readerGeneration > 0 &&
            state.CaptureSessionGeneration > 0 &&
            state.CaptureSessionGeneration == _captureSessionGate.Current.Generation &&
            state.ReaderGeneration == readerGeneration &&
            ReferenceEquals(state, Volatile.Read(ref _managedCaptureTimingState)) &&
            _mediaCaptureFramePump.IsCurrent(readerGeneration);
    }

    private void RecordMediaCaptureCallbackEntry(
        long readerGeneration,
        long callbackEntryTicks)
    {
        var state = Volatile.Read(ref _managedCaptureTimingState);
        if (!IsCurrentManagedTimingReader(state, readerGeneration))
            return;

        // Cadence is recorded only for the current reader; callbacks from replaced readers return
        // above.
        state.CallbackCadence.Observe(callbackEntryTicks);
    }

    private void RecordMediaCaptureSourceTimestamp(
        long readerGeneration,
        long sourceTimestampTicks)
    {
        var state = Volatile.Read(ref _managedCaptureTimingState);
        if (!IsCurrentManagedTimingReader(state, readerGeneration))
            return;

        state.SourceCadence.Observe(sourceTimestampTicks);
    }

    private void RecordMediaCaptureAcquireBitmapDuration(
        long readerGeneration,
        long callbackEntryTicks,
        long bitmapReadyTicks)
    {
        var state = Volatile.Read(ref _managedCaptureTimingState);
        if (!IsCurrentManagedTimingReader(state, readerGeneration))
            return;

        // Only positive durations are stored, and each stores only the latest value. Currentness
        // is checked again just before the write to narrow the window in which a replaced reader
        // can write.
        long elapsed = bitmapReadyTicks - callbackEntryTicks;
        if (elapsed > 0 && IsCurrentManagedTimingReader(state, readerGeneration))
            Interlocked.Exchange(ref state.AcquireBitmapTicks, elapsed);
    }

    private void RecordMediaCaptureProcessDuration(
        long readerGeneration,
        long processStartedTicks,
        long processFinishedTicks)
    {
        var state = Volatile.Read(ref _managedCaptureTimingState);
        if (!IsCurrentManagedTimingReader(state, readerGeneration))
            return;

        // Same rule as the acquire duration: a positive elapsed time, rechecked, replaces the
        // previous value.
        long elapsed = processFinishedTicks - processStartedTicks;
        if (elapsed > 0 && IsCurrentManagedTimingReader(state, readerGeneration))
            Interlocked.Exchange(ref state.ProcessTotalTicks, elapsed);
    }

    private void RecordMediaCaptureUiHandoffDuration(
        long readerGeneration,
        long handoffStartedTicks,
        long handoffFinishedTicks)
    {
        var state = Volatile.Read(ref _managedCaptureTimingState);
        if (!IsCurrentManagedTimingReader(state, readerGeneration))
            return;

        // Same rule again, for the UI handoff duration.
        long elapsed = handoffFinishedTicks - handoffStartedTicks;
        if (elapsed > 0 && IsCurrentManagedTimingReader(state, readerGeneration))
            Interlocked.Exchange(ref state.UiHandoffTicks, elapsed);
    }

    public ManagedCaptureTimingEvidence ReadManagedCaptureTimingEvidence()
    {
        // Any backend other than MediaCapture reports no timing.
        if (_activeBackend != CaptureBackend.MediaCapture)
            return default;

        return ReadManagedCaptureTimingEvidenceCore();
    }

    /// <summary>
    /// Returns default unless both the state and the resulting evidence belong to the given reader.
    /// A retry inside the core may switch to a newer state.
    /// </summary>
    private ManagedCaptureTimingEvidence ReadManagedCaptureTimingEvidenceForReader(
        long readerGeneration)
    {
        var state = Volatile.Read(ref _managedCaptureTimingState);
        if (state.ReaderGeneration != readerGeneration)
            return default;

        var evidence = ReadManagedCaptureTimingEvidenceCore(state);
        return evidence.ReaderGeneration == readerGeneration ? evidence : default;
    }

    /// <summary>
    /// Reads all counters, then checks the state was not replaced meanwhile. On replacement it
    /// drops initialState and retries with the live state, three times at most.
    /// </summary>
    private ManagedCaptureTimingEvidence ReadManagedCaptureTimingEvidenceCore(
        ManagedCaptureTimingState initialState = null)
    {
        const int maxAttempts = 3;
        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            var state = initialState ?? Volatile.Read(ref _managedCaptureTimingState);
            long sessionGeneration = state.CaptureSessionGeneration;
            long readerGeneration = state.ReaderGeneration;
            if (sessionGeneration <= 0 ||
                !IsCurrentManagedTimingReader(state, readerGeneration) ||
                sessionGeneration != _captureSessionGate.Current.Generation)
            {
                return default;
            }

            // Intervals come from the cadence objects; durations are read with Interlocked to
            // match their Interlocked writes.
            long sourceInterval = state.SourceCadence.LatestIntervalTicks;
            long callbackInterval = state.CallbackCadence.LatestIntervalTicks;
            long acquire = Interlocked.Read(ref state.AcquireBitmapTicks);
            long process = Interlocked.Read(ref state.ProcessTotalTicks);
            long handoff = Interlocked.Read(ref state.UiHandoffTicks);
            if (!ReferenceEquals(state, Volatile.Read(ref _managedCaptureTimingState)))
            {
                initialState = null;
                continue;
            }
            return ManagedCaptureTimingPolicy.Create(
                sessionGeneration,
                readerGeneration,
                sourceInterval,
                callbackInterval,
                acquire,
                process,
                handoff,
                Stopwatch.Frequency);
        }

        return default;
    }

    /// <summary>
    /// Arms the verifier only for a capture-card device in a current recovery, with passthrough
    /// enabled (default true) and audio not muted (default false). In every other case it logs why
    /// and returns.
    /// </summary>
    private void ArmPostRecoveryAudioSilenceVerifier(
        string audioId,
        int recoveryGeneration,
        long audioSessionGeneration,
        Models.CaptureDevice recoveryDevice)
    {
        if (recoveryDevice == null ||
            !recoveryDevice.IsCaptureCard ||
            !IsAudioRecoveryCurrent(recoveryGeneration, audioSessionGeneration, recoveryDevice) ||
            !AppSettings.Instance.Get<bool>("IsAudioPassthroughEnabled", true) ||
            AppSettings.Instance.Get<bool>("IsAudioMuted", false))
        {
            Logger.Log(
                "NativeCore",
                $"post-recovery silence verifier not armed: stale/non-capture/muted " +
                $"generation={recoveryGeneration}");
            return;
        }

        Logger.Log(
            "NativeCore",
            $"★ arming post-recovery silence verifier generation={recoveryGeneration} " +
            $"audioSession={audioSessionGeneration}");
        // The second argument is passed as true for this post-recovery arming.
        ScheduleAudioSilenceWatchdog(
            audioId,
            true,
            recoveryGeneration,
            audioSessionGeneration,
            recoveryDevice);
    }

    /// <summary>
    /// Empties all three failure keys. It logs only if the version key was non-empty, and reports
    /// errors through the logger instead of throwing.
    /// </summary>
    public static void ClearNativeCoreFailurePersistence()
    {
        try
        {
            bool hadPersistentFailure =
                !string.IsNullOrEmpty(AppSettings.Instance.Get<string>(NativeCoreFailedVersionKey, ""));
            AppSettings.Instance.Set<string>(NativeCoreFailedVersionKey, "");
            AppSettings.Instance.Set<string>(NativeCoreFailedReasonKey, "");
            AppSettings.Instance.Set<string>(NativeCoreFailedAtKey, "");
            if (hadPersistentFailure)
            {
                Logger.Log("Capture", "★ Cleared stale NativeCore persistent failure flag (Round 8 legacy)");
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Capture", ex, "Clearing stale NativeCore persistent failure flag");
        }
    }

    /// <summary>Phone Control is created once and reused.</summary>
    public PhoneAIControlService PhoneAIControl => _phoneAIControlService ??=
        new PhoneAIControlService(PhoneSourceService, null);

    /// <summary>Test-only hook.</summary>
    internal Func<Task> PhoneSourceNativeStartPublicationBarrierForTesting { get; set; }

    /// <summary>Long-lived phone source service, created on first use.</summary>
    public AndroidPhoneSourceService PhoneSourceService => _phoneSourceService ??=
        new AndroidPhoneSourceService(
            new CaptureCorePhoneVideoSink(this),
            null,
            null,
            _phoneSourceAudioSink ??= new CaptureCorePhoneAudioSink(this),
            null,
            true,
            endpoint => (_phoneSourcePairingCredentialStore ??=
                new AndroidPhonePairingCredentialStore(
                    DistributionChannel.LocalDataRoot,
                    null,
                    null))
                .RememberPrimary(endpoint))
        {
            // Set by the object initializer after the constructor runs, once, on the instance
            // cached by ??=.
            LinkIngressRegistry = LinkIngressRegistry,
        };

    /// <summary>
    /// Connects the phone audio lane to the given audio service.
    /// </summary>
    public void AttachPhoneSourceAudioService(AudioService audioService)
        => (_phoneSourceAudioSink ??= new CaptureCorePhoneAudioSink(this)).Attach(audioService);

    /// <summary>Register a live-recording active predicate used to defer disconnect.</summary>
    public void AttachPhoneSourceRecordingGuard(Func<bool> isRecording)
        => _phoneSourceRecordingActive = isRecording;

    /// <summary>
    /// True when a phone source stop must be deferred until recording ends.
    /// </summary>
    public bool IsPhoneSourceRecordingActive =>
        AndroidPhoneSourceService.DecideStop(
            _phoneSourceRecordingActive?.Invoke() == true,
            IsSinkWriterRecording) == AndroidPhoneSourceStopDecision.DeferUntilRecordingEnds;

    /// <summary>
    /// Called by the shell when the recording view model returns to idle, so
    /// a deferred phone source stop can resume.
    /// </summary>
    public void NotifyPhoneSourceRecordingStateChanged()
    {
        // While a stop must wait for recording to end, nothing is drained.
        if (IsPhoneSourceRecordingActive) return;
        DrainDeferredPhoneSourceStop();
    }

    /// <summary>
    /// The first call creates the completion task and starts disposal; later calls return the same
    /// task. RunContinuationsAsynchronously keeps awaiting code off the thread that completes it.
    /// The disposal is started outside the lock.
    /// </summary>
    internal Task DisposePhoneSourceAsync()
    {
        TaskCompletionSource completion;
        lock (_phoneSourceDisposeGate)
        {
            if (_phoneSourceDisposeTask != null)
                return _phoneSourceDisposeTask;
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _phoneSourceDisposeTask = completion.Task;
        }
        CompletePhoneSourceDisposeAsync(completion);
        return completion.Task;
    }
}
