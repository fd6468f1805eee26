/*
 * Tracks whether capture frames are arriving for the current capture session, and derives health
 * evidence from that arrival data, from sampled frame content and from managed capture timing. A
 * session is first prepared, which takes a new generation and stamps it on any active watchdog
 * attempt. It is then activated, which publishes an epoch holding that generation, the activation
 * time and the delivered-frame sequence at that moment. Frame callbacks record size and time only
 * when their generation matches the published epoch, and readers compare later sequence numbers
 * against the epoch to decide whether a current frame exists. Content samples, highlight samples
 * and timing readings are each tied to a session or reader generation and dropped once that
 * generation is replaced. The rest of the file lazily builds and wires the phone source services
 * and their recording-based stop deferral.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Helpers;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Starts a new delivered-frame generation and records it on the active watchdog attempt's
        /// baseline, but does not publish it to frame callbacks yet; callers pass the returned
        /// generation to ActivateDeliveredFrameSession, which does the publishing.
        /// </summary>
        private long PrepareDeliveredFrameSession()
        {
            // The atomic increment gives every caller a distinct, rising generation even under
            // concurrent starts, and the first call returns 1, so 0 stays free to mean "no
            // session" as the rest of the file treats it.
            var generation = Interlocked.Increment(ref _deliveredFrameGeneration);
            // The same lock guards every read and replacement of the watchdog attempt, so this
            // update cannot interleave with BeginWatchdogAttempt, CompleteWatchdogAttempt or
            // InvalidateDeliveredFrameSession.
            lock (_watchdogAttemptLock)
            {
                var active = _activeWatchdogAttempt;
                if (active != null)
                {
                    // Builds a copy of the attempt with a new baseline and swaps it in, rather
                    // than changing the instance other code may still hold.
                    _activeWatchdogAttempt = active with
                    {
                        Baseline = FourKDeliveredFrameClassifier.PrepareCaptureGeneration(
                            active.Baseline,
                            generation)
                    };
                }
            }
            return generation;
        }

        /// <summary>
        /// Finishes what PrepareDeliveredFrameSession started: it updates the watchdog baseline for
        /// the generation, then publishes the epoch that frame callbacks and evidence readers check
        /// against.
        /// </summary>
        private void ActivateDeliveredFrameSession(long generation)
        {
            lock (_watchdogAttemptLock)
            {
                var active = _activeWatchdogAttempt;
                if (active != null)
                {
                    _activeWatchdogAttempt = active with
                    {
                        Baseline = FourKDeliveredFrameClassifier.ActivateCaptureGeneration(
                            active.Baseline,
                            generation)
                    };
                }
            }
            // The activation sequence is the delivered-frame count at this moment, so readers can
            // tell frames counted after activation from those counted before it; Math.Max keeps
            // the published timestamp at 1 or more so it is never 0.
            DeliveredFrameSessionEpochPublication.Activate(
                ref _deliveredFrameSessionEpoch,
                generation,
                Math.Max(1, Stopwatch.GetTimestamp()),
                Interlocked.Read(ref _deliveredFrameSequence));
        }

        /// <summary>
        /// Shorthand for callers that need nothing to happen between preparing and activating a
        /// generation.
        /// </summary>
        private void BeginDeliveredFrameSession()
            => ActivateDeliveredFrameSession(PrepareDeliveredFrameSession());

        /// <summary>
        /// Tears down the current session's evidence: it unbinds native frames, drops content
        /// samples, withdraws the published epoch and, where the watchdog attempt belongs to this
        /// session, drops that attempt too.
        /// </summary>
        private void InvalidateDeliveredFrameSession()
        {
            Volatile.Write(ref _nativeFrameSessionBinding, null);
            InvalidateFrameContentEvidence();
            // Invalidate returns the withdrawn epoch, if there was one; 0 stands for "no epoch was
            // published".
            var invalidatedGeneration = DeliveredFrameSessionEpochPublication.Invalidate(
                ref _deliveredFrameSessionEpoch)?.Generation ?? 0L;
            lock (_watchdogAttemptLock)
            {
                var active = _activeWatchdogAttempt;
                if (active == null)
                {
                    return;
                }

                var baseline = active.Baseline;
                // An attempt expecting the generation just withdrawn is dropped. For example, with
                // generation 5 withdrawn, an attempt expecting 5 is cleared, while one expecting 4
                // is kept.
                var invalidatedAttemptGeneration =
                    invalidatedGeneration != 0L &&
                    baseline.ExpectedCaptureGeneration == invalidatedGeneration;
                // When no epoch existed to withdraw, an attempt that still has a pending
                // preparation generation is dropped as well.
                var invalidatedPreparationGeneration =
                    invalidatedGeneration == 0L &&
                    baseline.PendingCaptureGeneration != 0L;
                if (invalidatedAttemptGeneration || invalidatedPreparationGeneration)
                {
                    _activeWatchdogAttempt = null;
                }
            }
        }

        /// <summary>
        /// Reads the epoch and passes its own generation as the callback generation, so this
        /// overload fails only when no epoch is published or the size is not positive; the bool
        /// result is not used.
        /// </summary>
        private void RecordDeliveredFrame(int width, int height, long timestamp)
        {
            var epoch = DeliveredFrameSessionEpochPublication.Read(
                ref _deliveredFrameSessionEpoch);
            RecordDeliveredFrame(epoch, epoch?.Generation ?? 0L, width, height, timestamp);
        }

        /// <summary>
        /// For callbacks that captured their generation when they started: if the session has
        /// changed since then, the frame is not recorded and false is returned.
        /// </summary>
        private bool RecordDeliveredFrame(
            long callbackGeneration,
            int width,
            int height,
            long timestamp)
        {
            var epoch = DeliveredFrameSessionEpochPublication.Read(
                ref _deliveredFrameSessionEpoch);
            return RecordDeliveredFrame(epoch, callbackGeneration, width, height, timestamp);
        }

        /// <summary>
        /// Records a frame only when an epoch is published (generation not 0), the callback's
        /// generation equals it, and both dimensions are positive. For example, a callback from
        /// generation 3 arriving after epoch 4 is published returns false and writes nothing.
        /// </summary>
        private bool RecordDeliveredFrame(
            DeliveredFrameSessionEpoch? epoch,
            long callbackGeneration,
            int width,
            int height,
            long timestamp)
        {
            var generation = epoch?.Generation ?? 0L;
            var sizeIsValid = width > 0 && height > 0;
            if (generation == 0L || generation != callbackGeneration || !sizeIsValid)
            {
                return false;
            }

            // The paired native readers observe each native arrival once, and the managed readers
            // observe each managed frame once. The two generation-scoped paths are either duplicates
            // or useful heterogeneous fail-over for the same live current-session arrival.
            Volatile.Write(ref _lastDeliveredFrameGeneration, generation);
            Volatile.Write(ref _lastDeliveredFrameWidth, width);
            Volatile.Write(ref _lastDeliveredFrameHeight, height);
            Volatile.Write(ref _lastDeliveredFrameTimestamp, timestamp);
            // The sequence is bumped after the four field writes, so a reader that sees the same
            // sequence before and after its reads knows no completed record landed in between.
            Interlocked.Increment(ref _deliveredFrameSequence);
            return true;
        }

        /// <summary>
        /// Takes a snapshot of the last recorded frame. It reads the sequence, then the four
        /// fields, then the sequence again, and returns the snapshot when both sequence reads
        /// agree. It makes up to three attempts; after that it returns one last read without the
        /// check.
        /// </summary>
        private DeliveredFrameObservation GetDeliveredFrameObservation()
        {
            for (var attempt = 0; attempt < 3; attempt++)
            {
                var sequence = Interlocked.Read(ref _deliveredFrameSequence);
                var observation = new DeliveredFrameObservation(
                    sequence,
                    Volatile.Read(ref _lastDeliveredFrameGeneration),
                    Volatile.Read(ref _lastDeliveredFrameWidth),
                    Volatile.Read(ref _lastDeliveredFrameHeight),
                    Volatile.Read(ref _lastDeliveredFrameTimestamp));
                var after = Interlocked.Read(ref _deliveredFrameSequence);
                if (sequence == after)
                {
                    return observation;
                }
            }

            return new DeliveredFrameObservation(
                Interlocked.Read(ref _deliveredFrameSequence),
                Volatile.Read(ref _lastDeliveredFrameGeneration),
                Volatile.Read(ref _lastDeliveredFrameWidth),
                Volatile.Read(ref _lastDeliveredFrameHeight),
                Volatile.Read(ref _lastDeliveredFrameTimestamp));
        }

        /// <summary>
        /// Combines the published epoch with the latest frame snapshot. It returns default when no
        /// epoch is published, or when the epoch was replaced during each of three attempts.
        /// </summary>
        internal DeliveredFrameSessionEvidence CurrentDeliveredFrameEvidence
        {
            get
            {
                for (var attempt = 0; attempt < 3; attempt++)
                {
                    var generation = DeliveredFrameSessionEpochPublication.Read(
                        ref _deliveredFrameSessionEpoch);
                    if (generation == null)
                    {
                        return default;
                    }

                    var observation = GetDeliveredFrameObservation();
                    // If the epoch changed while the snapshot was being taken, the snapshot may
                    // belong to another session, so it is thrown away and the attempt repeats.
                    if (!DeliveredFrameSessionEpochPublication.IsCurrent(
                        ref _deliveredFrameSessionEpoch,
                        generation))
                    {
                        continue;
                    }

                    var hasCurrentFrame = CaptureSignalHealthPolicy.IsCurrentGenerationFrame(
                        generation.Generation,
                        generation.ActivationSequence,
                        observation.CaptureGeneration,
                        observation.Sequence);
                    // Without a current frame, the reported sequence falls back to the activation
                    // sequence and the size to 0x0. For example, with activation at sequence 40
                    // and a matching frame at 42, the result reports 42 and that frame's size;
                    // otherwise it reports 40 and 0x0.
                    return new DeliveredFrameSessionEvidence(
                        generation.Generation,
                        generation.ActivatedAtTimestamp,
                        generation.ActivationSequence,
                        hasCurrentFrame
                            ? observation.Sequence
                            : generation.ActivationSequence,
                        hasCurrentFrame,
                        hasCurrentFrame ? observation.Width : 0,
                        hasCurrentFrame ? observation.Height : 0);
                }

                return default;
            }
        }

        /// <summary>
        /// Clears the active attempt only when its id matches, so finishing an old attempt cannot
        /// discard a newer one started in the meantime.
        /// </summary>
        private void CompleteWatchdogAttempt(Guid attemptId)
        {
            lock (_watchdogAttemptLock)
            {
                // Do not clear a different active attempt after a timeout has already completed.
                if (_activeWatchdogAttempt?.AttemptId == attemptId)
                {
                    _activeWatchdogAttempt = null;
                }
            }
        }

        public void CancelWatchdogAttempt(Guid attemptId)
        {
            // An empty id returns at once without taking the lock.
            if (attemptId != Guid.Empty)
            {
                CompleteWatchdogAttempt(attemptId);
            }
        }

        /// <summary>
        /// Replaces any active attempt with a new one. Its baseline starts from the current
        /// delivered-frame sequence and the published epoch's generation (0 when none), and its
        /// other two values are 0. After the replacement, the previous attempt's id no longer
        /// matches, so completing or cancelling it has no effect.
        /// </summary>
        public Guid BeginWatchdogAttempt()
        {
            var attemptId = Guid.NewGuid();
            lock (_watchdogAttemptLock)
            {
                _activeWatchdogAttempt = new WatchdogAttemptState(
                    attemptId,
                    new DeliveredFrameAttemptBaseline(
                        Interlocked.Read(ref _deliveredFrameSequence),
                        DeliveredFrameSessionEpochPublication
                            .Read(ref _deliveredFrameSessionEpoch)?.Generation ?? 0L,
                        0L,
                        0L));
            }

            return attemptId;
        }

        internal CaptureFrameContentEvidence CurrentFrameContentEvidence
        {
            get
            {
                // The source of content evidence follows the active core: the native core's own
                // sampler when it is active, otherwise the managed samples published from software
                // bitmaps.
                if (!IsNativeCoreActive)
                {
                    return ReadManagedFrameContentEvidence();
                }

                return ReadNativeFrameContentEvidence();
            }
        }

        /// <summary>
        /// Produces at most one content sample per FrameContentSampleIntervalTicks, however many
        /// callers request frames. It claims the time slot first, then checks the bitmap format,
        /// then tries the direct readback before the linear copy. The output timestamp is the time
        /// the slot was claimed.
        /// </summary>
        private bool TryCaptureManagedFrameContentSample(
            SoftwareBitmap bitmap,
            out CaptureFrameContentMetrics metrics,
            out long sampledAtTimestamp)
        {
            metrics = default;
            sampledAtTimestamp = 0;

            // Claim the cadence slot before touching pixels. Menu, recording, and overlay rendering
            // can request frames at the source cadence, but content evidence has slower display
            // timeliness and independent ownership of its 9x9 readback.
            var timestamp = Stopwatch.GetTimestamp();
            // Compare-and-swap loop: a thread that loses the swap reads the slot again and usually
            // finds it already pushed forward. For example, with the slot at 1000, an interval of
            // 500 and two threads both at 1200, one thread sets 1700 and the other then sees 1700
            // and returns false.
            long observedNextSample;
            do
            {
                observedNextSample = Volatile.Read(ref _nextManagedFrameContentSampleTimestamp);
                if (timestamp < observedNextSample)
                {
                    return false;
                }
            }
            while (Interlocked.CompareExchange(
                ref _nextManagedFrameContentSampleTimestamp,
                timestamp + FrameContentSampleIntervalTicks,
                observedNextSample) != observedNextSample);

            // Software capture normally provides BGRA8. Keep Direct3D surfaces on their dedicated
            // frame-server path; do not convert format inside the health timer/frame path.
            if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                bitmap.PixelWidth <= 0 || bitmap.PixelHeight <= 0)
            {
                // The slot is already used up here, so a rejected bitmap still delays the next
                // sample by one interval.
                return false;
            }

            // The linear fallback runs only when the direct readback fails, and it overwrites that
            // path's metrics.
            if (!TryCaptureManagedFrameContentSampleDirect(bitmap, out metrics) &&
                !TryCaptureManagedFrameContentSampleLinearFallback(bitmap, out metrics))
            {
                return false;
            }

            sampledAtTimestamp = timestamp;
            return true;
        }

        /// <summary>
        /// Copies the whole bitmap into a pooled array as tightly packed BGRA, with a row stride of
        /// width × 4, and analyzes a grid of FrameContentSampleWidth × FrameContentSampleHeight
        /// from it. Any exception, including overflow in the checked size calculation, yields
        /// false.
        /// </summary>
        private bool TryCaptureManagedFrameContentSampleLinearFallback(
            SoftwareBitmap bitmap,
            out CaptureFrameContentMetrics metrics)
        {
            metrics = default;
            byte[]? rented = null;
            try
            {
                // Compatibility fallback for non-buffer-backed SoftwareBitmaps. It is deliberately
                // protected by the same claimed cadence slot and array pool as readback copying.
                var byteLength = checked(bitmap.PixelWidth * bitmap.PixelHeight * 4);
                // Rent can return a larger array than requested, so both the span and the buffer
                // view are limited to byteLength; for example, 1920x1080 gives 8,294,400 bytes.
                rented = ArrayPool<byte>.Shared.Rent(byteLength);
                var span = rented.AsSpan(0, byteLength);
                bitmap.CopyToBuffer(rented.AsBuffer(0, byteLength));
                var fallbackCount =
                    Interlocked.Increment(ref _frameContentLinearReadbackFallbackCount);
                // Logging is throttled to the 1st, 120th, 240th use and so on, so that frequent
                // fallbacks do not flood the log.
                if (fallbackCount == 1 || fallbackCount % 120 == 0)
                {
                    Logger.Log(
                        "SignalHealth",
                        $"Frame content evidence used linear readback fallback count={fallbackCount} " +
                        $"size={bitmap.PixelWidth}x{bitmap.PixelHeight}");
                }
                return CaptureFrameContentPolicy.TryAnalyzePackedBgraGrid(
                    span,
                    bitmap.PixelWidth,
                    bitmap.PixelHeight,
                    planeStartIndex: 0,
                    planeStride: checked(bitmap.PixelWidth * 4),
                    planeWidth: bitmap.PixelWidth,
                    planeHeight: bitmap.PixelHeight,
                    sampleWidth: FrameContentSampleWidth,
                    sampleHeight: FrameContentSampleHeight,
                    out metrics);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (rented != null)
                {
                    // With clearArray false, the pixel bytes are left in the pooled array when it
                    // is returned, ready for the next renter.
                    ArrayPool<byte>.Shared.Return(rented, clearArray: false);
                }
            }
        }

        /// <summary>
        /// Publishes a managed content sample tagged with the active delivery generation and a new
        /// sample sequence. It is dropped when the capture session changed while sampling, or when
        /// the current epoch has no current frame.
        /// </summary>
        private void PublishManagedFrameContentEvidence(
            CaptureSessionSnapshot captureSession,
            CaptureFrameContentMetrics metrics,
            long sampledAtTimestamp)
        {
            if (!_captureSessionGate.IsCurrent(captureSession))
            {
                return;
            }

            var deliveryEvidence = CurrentDeliveredFrameEvidence;
            if (!deliveryEvidence.HasCurrentFrame || deliveryEvidence.ActiveGeneration <= 0)
            {
                return;
            }

            Volatile.Write(ref _managedFrameContentObservation,
                new ManagedFrameContentObservation(
                    deliveryEvidence.ActiveGeneration,
                    Interlocked.Increment(ref _managedFrameContentSequence),
                    sampledAtTimestamp,
                    metrics));
        }

        /// <summary>
        /// Returns the managed sample only while it belongs to the generation that currently has a
        /// delivered frame, together with its age in seconds.
        /// </summary>
        private CaptureFrameContentEvidence ReadManagedFrameContentEvidence()
        {
            var observation = Volatile.Read(ref _managedFrameContentObservation);
            var deliveryEvidence = CurrentDeliveredFrameEvidence;
            if (observation == null || !deliveryEvidence.HasCurrentFrame ||
                observation.CaptureGeneration != deliveryEvidence.ActiveGeneration)
            {
                return default;
            }

            // The age divides Stopwatch ticks by Stopwatch.Frequency and is clamped at 0; for
            // example, a difference of Frequency / 2 ticks gives 0.5.
            var age = Math.Max(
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
        /// Asks the native core for its latest content sample and accepts it only if the struct is
        /// well formed and belongs to the current native binding and delivery generation. Any
        /// exception, such as a missing native library or entry point, yields default.
        /// </summary>
        private CaptureFrameContentEvidence ReadNativeFrameContentEvidence()
        {
            try
            {
                var evidence = default(FrameContentEvidenceNative);
                // The native struct is 64 bytes; the call is told this size, and the returned Size
                // and Version must match before any field is trusted.
                var result = CaptureCore.cc_get_frame_content_evidence(
                    ref evidence,
                    64);
                // A sample sequence of 0 counts as "no sample", and values above long.MaxValue are
                // rejected so that the later cast to long cannot wrap.
                if (result != 0 ||
                    evidence.Size != 64u ||
                    evidence.Version != 1u ||
                    evidence.SampleSequence == 0 ||
                    evidence.SampleSequence > long.MaxValue)
                {
                    return default;
                }

                // Content metrics are a second heterogeneous observer sharing the same R5 PTS
                // tiebreaker as managed content evidence. Whichever complete current sample arrives
                // first may authorize the single active capture generation.
                var binding = Volatile.Read(ref _nativeFrameSessionBinding);
                var deliveryEvidence = CurrentDeliveredFrameEvidence;
                // The native sample must come from the source generation bound to this session,
                // and that binding must point at the delivery generation that currently has a
                // frame.
                if (binding == null ||
                    binding.SourceGeneration != evidence.SourceGeneration ||
                    binding.DeliveryGeneration != deliveryEvidence.ActiveGeneration ||
                    !deliveryEvidence.HasCurrentFrame)
                {
                    return default;
                }

                var nowTickCount = Environment.TickCount64;
                // A negative tick count, or a sample time later than now, is rejected so the
                // unsigned subtraction below cannot wrap; for example, now 10,500 ms and sample
                // 10,000 ms give an age of 0.5 s.
                if (nowTickCount < 0 || evidence.SampleTimeMs > unchecked((ulong)nowTickCount))
                {
                    return default;
                }
                var age = unchecked((ulong)nowTickCount - evidence.SampleTimeMs) / 1000.0;
                return new CaptureFrameContentEvidence(
                    binding.DeliveryGeneration,
                    unchecked((long)evidence.SampleSequence),
                    age,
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
        /// Resetting the next-sample time to 0 lets the first managed frame of the next session
        /// take a content sample at once.
        /// </summary>
        private void InvalidateFrameContentEvidence()
        {
            Volatile.Write(ref _managedFrameContentObservation, null);
            Volatile.Write(ref _nextManagedFrameContentSampleTimestamp, 0L);
        }

        /// <summary>
        /// Produces a downsampled BGRA sample for the highlight scene. It requires the current
        /// capture session, BGRA8 input and a size accepted by the sample policy, and tries the
        /// direct copy first, then the linear fallback. frameData is the shared reusable buffer
        /// itself, not a copy, so a later successful call overwrites its contents.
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

            var byteLength = sampleSize.ByteLength;
            // A new buffer is allocated only when the computed byte length changes; as long as the
            // size stays the same, every call writes into the same array.
            if (_frameArrivedBuffer == null || _frameArrivedBuffer.Length != byteLength)
            {
                // The high-resolution downsample sweeps the full 4K BGRA source (≈33 MB) and the result
                // buffer is unioned into the highlight scene drawn to SurfaceImageSource, so allocating it
                // per frame on a background thread forces Gen1/Gen2 collections that contend badly with
                // Win2D/D2D rendering on the UI thread and degrade frame production into a tearing-prone
                // low-FPS output. Reuse a single buffer when the computed sample size is stable.
                _frameArrivedBuffer = new byte[byteLength];
            }
            var published = TryCopyHighlightVisualSampleDirect(
                bitmap,
                sampleSize,
                _frameArrivedBuffer);
            if (!published)
            {
                // The fallback reports its own sample size, which replaces the size calculated
                // earlier.
                published = TryCopyHighlightVisualSampleLinearFallback(
                    bitmap,
                    captureSession,
                    _frameArrivedBuffer,
                    out sampleSize);
            }
            // The copy can take a while, so the session is checked again and a sample from a
            // replaced session is not handed out.
            if (!published || !_captureSessionGate.IsCurrent(captureSession) || _frameArrivedBuffer == null)
            {
                return false;
            }

            frameData = _frameArrivedBuffer;
            sampleWidth = sampleSize.Width;
            sampleHeight = sampleSize.Height;
            return true;
        }

        /// <summary>
        /// Works like the content fallback: the whole bitmap is copied into a pooled packed-BGRA
        /// array and sampled into destination. Here, though, the session is checked again after the
        /// copy and before sampling. Any exception yields false.
        /// </summary>
        private bool TryCopyHighlightVisualSampleLinearFallback(
            SoftwareBitmap bitmap,
            CaptureSessionSnapshot captureSession,
            byte[] destination,
            out HighlightFrameSampleSize sampleSize)
        {
            sampleSize = default;
            byte[]? rented = null;
            try
            {
                var sourceByteLength = checked(
                    bitmap.PixelWidth * bitmap.PixelHeight * 4);
                rented = ArrayPool<byte>.Shared.Rent(sourceByteLength);
                var span = rented.AsSpan(0, sourceByteLength);
                bitmap.CopyToBuffer(rented.AsBuffer(0, sourceByteLength));
                if (!_captureSessionGate.IsCurrent(captureSession))
                {
                    return false;
                }

                var fallbackCount = Interlocked.Increment(ref _highlightLinearReadbackFallbackCount);
                if (fallbackCount == 1 || fallbackCount % 120 == 0)
                {
                    Logger.Log(
                        "Highlight",
                        $"Visual sample used linear readback fallback count={fallbackCount} " +
                        $"size={bitmap.PixelWidth}x{bitmap.PixelHeight}");
                }
                return HighlightFrameSamplePolicy.TrySamplePackedBgra(
                    span,
                    bitmap.PixelWidth,
                    bitmap.PixelHeight,
                    planeStartIndex: 0,
                    planeStride: checked(bitmap.PixelWidth * 4),
                    planeWidth: bitmap.PixelWidth,
                    planeHeight: bitmap.PixelHeight,
                    destination,
                    out sampleSize);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (rented != null)
                {
                    ArrayPool<byte>.Shared.Return(rented, clearArray: false);
                }
            }
        }

        internal event Action<float>? NativeAudioLevelObserved;

        private void NotifyHighlightNativeAudioLevel(float level)
        {
            // Exceptions from subscribers are swallowed so they cannot reach the code that reports
            // native audio levels.
            try { NativeAudioLevelObserved?.Invoke(level); }
            catch { }
        }

        /// <summary>
        /// Installs a fresh timing state for a new session and reader pair. Negative generations
        /// are stored as 0, and a 0 generation makes IsCurrentManagedTimingReader reject the state.
        /// Because each reset creates a new instance, callbacks holding an older instance fail the
        /// reference check.
        /// </summary>
        private void ResetManagedCaptureTimingEvidence(
            long captureSessionGeneration,
            long readerGeneration)
        {
            Volatile.Write(ref _managedCaptureTimingState,
                new ManagedCaptureTimingState(
                    Math.Max(0L, captureSessionGeneration),
                    Math.Max(0L, readerGeneration)));
        }

        // Cadence evidence belongs only to the exact current capture generation and its ProcessFrame
        // loop. The generation values alone ABA across a restart that returns to the same source id.
        // Validate the instance without any await between the atomic field read and its use: a fresh
        // empty state for the next reader or a different current state cannot adopt this callback.
        private bool IsCurrentManagedTimingReader(
            ManagedCaptureTimingState state,
            long readerGeneration)
        {
            // All six conditions must hold: positive generations, a session generation equal to
            // the gate's current one, a matching reader generation, this exact state instance
            // still being the published one, and the frame pump still treating this reader as
            // current. For example, reader 7 is rejected once the pump has moved on to reader 8.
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
            {
                return;
            }
            // Feeds the callback entry time into the callback cadence tracker of the state checked
            // just above.
            state.CallbackCadence.Observe(callbackEntryTicks);
        }

        private void RecordMediaCaptureSourceTimestamp(
            long readerGeneration,
            long sourceTimestampTicks)
        {
            var state = Volatile.Read(ref _managedCaptureTimingState);
            if (!IsCurrentManagedTimingReader(state, readerGeneration))
            {
                return;
            }
            // Feeds the frame's source timestamp into the source cadence tracker, which is
            // separate from the callback cadence.
            state.SourceCadence.Observe(sourceTimestampTicks);
        }

        /// <summary>
        /// Stores the most recent bitmap-acquire duration, replacing the previous one rather than
        /// adding to it. Non-positive durations are ignored.
        /// </summary>
        private void RecordMediaCaptureAcquireBitmapDuration(
            long readerGeneration,
            long callbackEntryTicks,
            long bitmapReadyTicks)
        {
            var state = Volatile.Read(ref _managedCaptureTimingState);
            if (!IsCurrentManagedTimingReader(state, readerGeneration))
            {
                return;
            }

            var duration = bitmapReadyTicks - callbackEntryTicks;
            // The reader is checked again right before the write so that a reader replaced while
            // the duration was computed does not update the state.
            if (duration > 0 && IsCurrentManagedTimingReader(state, readerGeneration))
            {
                Interlocked.Exchange(ref state.AcquireBitmapTicks, duration);
            }
        }

        /// <summary>
        /// Stores the most recent positive frame-processing duration, checking before the write
        /// that the reader is still current, just as the acquire duration does.
        /// </summary>
        private void RecordMediaCaptureProcessDuration(
            long readerGeneration,
            long processStartedTicks,
            long processFinishedTicks)
        {
            var state = Volatile.Read(ref _managedCaptureTimingState);
            if (!IsCurrentManagedTimingReader(state, readerGeneration))
            {
                return;
            }

            var duration = processFinishedTicks - processStartedTicks;
            if (duration > 0 && IsCurrentManagedTimingReader(state, readerGeneration))
            {
                Interlocked.Exchange(ref state.ProcessTotalTicks, duration);
            }
        }

        /// <summary>
        /// Stores the most recent positive UI handoff duration, under the same checks that the
        /// other duration recorders use.
        /// </summary>
        private void RecordMediaCaptureUiHandoffDuration(
            long readerGeneration,
            long handoffStartedTicks,
            long handoffFinishedTicks)
        {
            var state = Volatile.Read(ref _managedCaptureTimingState);
            if (!IsCurrentManagedTimingReader(state, readerGeneration))
            {
                return;
            }

            var duration = handoffFinishedTicks - handoffStartedTicks;
            if (duration > 0 && IsCurrentManagedTimingReader(state, readerGeneration))
            {
                Interlocked.Exchange(ref state.UiHandoffTicks, duration);
            }
        }

        public ManagedCaptureTimingEvidence ReadManagedCaptureTimingEvidence()
        {
            // DXGI drives native core cadence below. Never expose an idle MediaCapture state from
            // the previous backend as if it were part of the current DXGI timing epoch.
            if (_activeBackend != CaptureBackend.MediaCapture)
            {
                return default;
            }

            return ReadManagedCaptureTimingEvidenceCore();
        }

        /// <summary>
        /// Returns timing evidence only for the given reader. It starts from the published state
        /// only if that state belongs to this reader, and discards the result if a retry in the
        /// core picked up a different reader's state.
        /// </summary>
        private ManagedCaptureTimingEvidence ReadManagedCaptureTimingEvidenceForReader(
            long readerGeneration)
        {
            // Bind every read to the reader that produced health evidence instead of accepting the
            // shared active state after that reader has already been superseded.
            var state = Volatile.Read(ref _managedCaptureTimingState);
            if (state.ReaderGeneration != readerGeneration)
            {
                return default;
            }

            var evidence = ReadManagedCaptureTimingEvidenceCore(state);
            return evidence.ReaderGeneration == readerGeneration ? evidence : default;
        }

        private ManagedCaptureTimingEvidence ReadManagedCaptureTimingEvidenceCore(
            ManagedCaptureTimingState? initialState = null)
        {
            // A callback can replace the timing state between the reads below. Retry that
            // consistency window but never return combined old/new values.
            for (var attempt = 0; attempt < 3; attempt++)
            {
                // The first pass uses the caller's state when one is given; after a replacement,
                // initialState is cleared so that later passes read the newest published state.
                var state = initialState ?? Volatile.Read(ref _managedCaptureTimingState);
                var captureSessionGeneration = state.CaptureSessionGeneration;
                var readerGeneration = state.ReaderGeneration;
                if (captureSessionGeneration <= 0 ||
                    !IsCurrentManagedTimingReader(state, readerGeneration) ||
                    (captureSessionGeneration != _captureSessionGate.Current.Generation))
                {
                    return default;
                }

                var sourceIntervalTicks = state.SourceCadence.LatestIntervalTicks;
                var callbackIntervalTicks = state.CallbackCadence.LatestIntervalTicks;
                var acquireBitmapTicks = Interlocked.Read(ref state.AcquireBitmapTicks);
                var processTotalTicks = Interlocked.Read(ref state.ProcessTotalTicks);
                var uiHandoffTicks = Interlocked.Read(ref state.UiHandoffTicks);
                // If the state instance was swapped during the five reads, the values may come
                // from two states, so none of them are used.
                if (!ReferenceEquals(state,
                    Volatile.Read(ref _managedCaptureTimingState)))
                {
                    // A newer reader state arrived during the reads. Retry without tearing or
                    // accepting either state.
                    initialState = null;
                    continue;
                }

                // The raw tick values and Stopwatch.Frequency are passed to the policy, which
                // builds the evidence from them; after three torn passes, default is returned
                // instead.
                return ManagedCaptureTimingPolicy.Create(
                    captureSessionGeneration,
                    readerGeneration,
                    sourceIntervalTicks,
                    callbackIntervalTicks,
                    acquireBitmapTicks,
                    processTotalTicks,
                    uiHandoffTicks,
                    Stopwatch.Frequency);
            }

            return default;
        }

        /// <summary>
        /// Schedules a silence watchdog after audio recovery, but only for a capture-card device
        /// whose recovery is still current, while passthrough is on (default true) and audio is not
        /// muted (default false). Otherwise it logs and returns.
        /// </summary>
        private void ArmPostRecoveryAudioSilenceVerifier(
            string audioId, 
            int recoveryGeneration,
            long audioSessionGeneration, 
            CaptureDevice recoveryDevice)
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
            ScheduleAudioSilenceWatchdog(
                audioId,
                true,
                recoveryGeneration,
                audioSessionGeneration,
                recoveryDevice);
        }

        /// <summary>
        /// Blanks all three persisted native-core failure settings, and logs only if the version
        /// setting held a value. Exceptions are logged and not rethrown.
        /// </summary>
        public static void ClearNativeCoreFailurePersistence()
        {
            try
            {
                var hadLegacyFailureState = !string.IsNullOrEmpty(
                    AppSettings.Instance.Get<string>(NativeCoreFailedVersionKey, string.Empty));
                AppSettings.Instance.Set(NativeCoreFailedVersionKey, string.Empty);
                AppSettings.Instance.Set(NativeCoreFailedReasonKey, string.Empty);
                AppSettings.Instance.Set(NativeCoreFailedAtKey, string.Empty);
                if (hadLegacyFailureState)
                {
                    Logger.Log("Capture", "★ Cleared stale NativeCore persistent failure flag (Round 8 legacy)");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Capture", ex, "Clearing stale NativeCore persistent failure flag");
            }
        }


        /// <summary>
        /// Created on first access and reused, built around PhoneSourceService, which this access
        /// also creates if it does not exist yet.
        /// </summary>
        public PhoneAIControlService PhoneAIControl =>
            _phoneAIControlService ??= new PhoneAIControlService(PhoneSourceService);

        internal Func<Task>? PhoneSourceNativeStartPublicationBarrierForTesting { get; set; }

        /// <summary>
        /// Created on first access. It shares the audio sink field with LinkMirrorAudioSink and
        /// AttachPhoneSourceAudioService, so all three use one sink instance. The credential store
        /// is created the first time an endpoint is remembered as primary, and LinkIngressRegistry
        /// is copied in when the service is built.
        /// </summary>
        public AndroidPhoneSourceService PhoneSourceService
        {
            get
            {
                return _phoneSourceService ??= new AndroidPhoneSourceService(
                    new CaptureCorePhoneVideoSink(this),
                    nativeStartPublicationBarrier: null,
                    nativeReconnectBarrier: null,
                    audioSink: _phoneSourceAudioSink ??= new CaptureCorePhoneAudioSink(this),
                    null,
                    true,
                    endpoint => (_phoneSourcePairingCredentialStore ??= new AndroidPhonePairingCredentialStore(
                        DistributionChannel.LocalDataRoot,
                        null,
                        null)).RememberPrimary(endpoint))
                {
                    LinkIngressRegistry = LinkIngressRegistry
                };
            }
        }

        /// <summary>
        /// This uses its own field, so link mirroring gets a video sink instance separate from the
        /// one built into PhoneSourceService.
        /// </summary>
        internal IAndroidVideoSink LinkMirrorVideoSink =>
            _linkMirrorVideoSink ??= new CaptureCorePhoneVideoSink(this);

        internal IAndroidAudioSink LinkMirrorAudioSink =>
            _phoneSourceAudioSink ??= new CaptureCorePhoneAudioSink(this);

        public void AttachPhoneSourceAudioService(AudioService audioService)
        {
            (_phoneSourceAudioSink ??= new CaptureCorePhoneAudioSink(this)).Attach(audioService);
        }

        /// <summary>
        /// Application-level recording guard for the phone source. The real SinkWriter recording
        /// state remains the admission authority for the watchdog and capture guards; this hook is
        /// read only by the phone source stop decision.
        /// </summary>
        public void AttachPhoneSourceRecordingGuard(Func<bool> isRecording)
        {
            // Replaces any earlier guard; only the most recently attached delegate is consulted.
            _phoneSourceRecordingActive = isRecording;
        }

        /// <summary>
        /// True while a phone source stop must be deferred until recording ends, as decided by
        /// <see cref="AndroidPhoneSourceService.DecideStop"/> from the application-level recording
        /// guard and the SinkWriter recording state.
        /// </summary>
        public bool IsPhoneSourceRecordingActive
        {
            get
            {
                // A guard that was never attached counts as not recording, so the decision then
                // rests on the SinkWriter state alone.
                var recordingActive = _phoneSourceRecordingActive?.Invoke() ?? false;
                return AndroidPhoneSourceService.DecideStop(recordingActive, IsSinkWriterRecording)
                       == AndroidPhoneSourceStopDecision.DeferUntilRecordingEnds;
            }
        }

        /// <summary>
        /// Recording state change notification: once no stop needs to be deferred, run the deferred
        /// phone source stop.
        /// </summary>
        public void NotifyPhoneSourceRecordingStateChanged()
        {
            // While the stop still has to be deferred, nothing happens; the deferred stop runs on
            // the first notification after recording has ended.
            if (IsPhoneSourceRecordingActive)
            {
                return;
            }
            DrainDeferredPhoneSourceStop();
        }
    }
}
