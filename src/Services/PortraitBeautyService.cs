/*
 * Runs periodic face detection on small captured frames and sends the face rectangles, together
 * with a beauty recipe, to the capture core, on either the native monitor path or a software
 * session. Configure, SourceChanged, Deactivate and Dispose reset shared state under _stateLock
 * and bump _epoch. Once enabled, a 250 ms timer calls Tick, which expires stale faces and starts
 * at most one DetectAsync at a time, gated by _busy and a shared analysis lease. DetectAsync takes
 * a sample, converts it to 8-bit gray and awaits the landmark runtime. It then rechecks owner and
 * currency under the lock before it publishes and sets the status.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;

namespace SelvoNor.Services
{
    public sealed partial class PortraitBeautyService : IDisposable
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so all callers share one timer and
        /// one state.
        /// </summary>
        public static PortraitBeautyService Instance { get; } = new();

        /// <summary>
        /// Guards configuration, detection results and status; _feedLock is taken inside it by
        /// Configure, Deactivate and Dispose, and alone by DetectAsync.
        /// </summary>
        private readonly object _stateLock = new();
        private readonly object _feedLock = new();
        private readonly System.Threading.Timer _timer;
        private CaptureService? _capture;
        private PortraitBeautyStatus _status = new(PortraitBeautyState.Disabled, 0);
        private PortraitFaceRect[] _lastFaces = Array.Empty<PortraitFaceRect>();
        /// <summary>
        /// Regenerated by every Configure, so a detection that started before a reconfigure fails
        /// the owner comparison once its await returns.
        /// </summary>
        private Guid _analysisOwner = Guid.NewGuid();
        private Sample? _software, _lastPublishedSample;
        /// <summary>
        /// _epoch is incremented by Configure, Deactivate and Dispose; tasks and samples carry a
        /// copy and stop or are rejected when it no longer matches.
        /// </summary>
        private long _epoch, _lastOffered, _lastDetectedTime, _lastPublishedTime;
        private PortraitBeautyRecipeV2 _recipe = new();
        /// <summary>
        /// Set to 1 by Tick when it launches a detection and reset to 0 in DetectAsync's finally,
        /// so detections never overlap.
        /// </summary>
        private int _busy;
        private bool _enabled, _disposed;
        private ulong _lastSoftwareSession;
        // Renderer-reported processed pixels share identity with the sample that
        // requested them; readback immediately rejects a stale one.
        private SoftwareBeautyOutput? _softwareOutput;
        /// <summary>
        /// Returns the last software output only when its session and generation match and it is at
        /// most 500 ms old; for example Time 10,000 read at 10,600 gives 600 &gt; 500, so null, and
        /// a Time ahead of now is rejected too.
        /// </summary>
        internal SoftwareBeautyOutput? GetOutputSnapshot(ulong session, long generation)
        {
            var o = Volatile.Read(ref _softwareOutput);
            long now = Environment.TickCount64;
            return o is null || o.Session != session || o.Generation != generation ||
                now < (long)o.Time || now - (long)o.Time > 500 ? null : o;
        }
        public event Action<PortraitBeautyStatus>? StatusChanged;

        private PortraitBeautyService()
        {
            // The timer is created stopped; Configure starts or stops it.
            _timer = new System.Threading.Timer(_ => Tick(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public PortraitBeautyStatus Status => Volatile.Read(ref _status);
        public bool SoftwareSamplingEnabled => Volatile.Read(ref _enabled) && !Volatile.Read(ref _disposed);

        /// <summary>
        /// Builds a recipe with only Smoothing derived from amount, so every other recipe field
        /// takes its default.
        /// </summary>
        public PortraitBeautyStatus Configure(bool enabled, float amount, CaptureService? capture)
        {
            return Configure(enabled, new PortraitBeautyRecipeV2
            {
                Smoothing = PortraitBeautyPolicy.Amount(amount)
            }, capture);
        }

        /// <summary>
        /// Applies a full reset: any earlier faces, published sample and software mask are
        /// discarded before the new source and recipe take effect.
        /// </summary>
        public PortraitBeautyStatus Configure(
            bool enabled,
            PortraitBeautyRecipeV2 recipe,
            CaptureService? capture)
        {
            lock (_stateLock)
            {
                // After Dispose nothing changes and the current status is returned.
                if (_disposed) return _status;
                _capture = capture;
                _enabled = enabled;
                _recipe = recipe.Normalize();
                // A new owner and epoch invalidate any detection already in flight.
                _analysisOwner = Guid.NewGuid();
                _epoch++;
                _lastDetectedTime = 0;
                _lastPublishedTime = 0;
                _lastPublishedSample = null;
                _lastFaces = Array.Empty<PortraitFaceRect>();
                // Clears the mask for the previous software session before the capture reference
                // is replaced.
                ClearSoftwareMask();
                lock (_feedLock)
                {
                    _software = null;
                    _lastOffered = 0;
                }
                // If enabling analysis in the core throws, the method returns Error before the
                // timer is rescheduled, so the timer keeps its earlier schedule.
                try
                {
                    CaptureCore.cc_set_face_analysis_enabled(enabled ? 1 : 0);
                }
                catch (Exception ex)
                {
                    Logger.Log("PortraitBeauty", ex.Message);
                    return SetStatus(new(PortraitBeautyState.Error, 0));
                }
                // Due time 0 runs a first Tick at once, then one every 250 ms; disabling stops the
                // timer.
                _timer.Change(enabled ? 0 : Timeout.Infinite,
                              enabled ? 250 : Timeout.Infinite);
                // Enabled with an active capture waits for a face, enabled without one reports
                // NoSource, otherwise Disabled.
                return SetStatus(new(
                    enabled ? capture is { IsCapturing: true } ? PortraitBeautyState.WaitingForFace : PortraitBeautyState.NoSource
                    : PortraitBeautyState.Disabled, 0));
            }
        }

        /// <summary>
        /// Copies the current recipe under the lock with only Smoothing replaced; the lock is
        /// released before UpdateRecipe takes it again.
        /// </summary>
        public PortraitBeautyStatus UpdateAmount(float amount)
        {
            PortraitBeautyRecipeV2 recipe;
            lock (_stateLock) recipe = _recipe with
            {
                Smoothing = PortraitBeautyPolicy.Amount(amount)
            };
            return UpdateRecipe(recipe);
        }

        /// <summary>
        /// Changes only the recipe; unlike Configure it keeps the epoch and owner, so in-flight
        /// detection continues and the last faces can be republished at once.
        /// </summary>
        public PortraitBeautyStatus UpdateRecipe(PortraitBeautyRecipeV2 recipe)
        {
            lock (_stateLock)
            {
                if (_disposed) return Status;
                _recipe = recipe.Normalize();
                if (!_enabled) return SetStatus(new(PortraitBeautyState.Disabled, 0));
                try
                {
                    // A disabled recipe clears the mask on whichever path the capture uses.
                    if (!_recipe.Enabled)
                    {
                        ClearCurrentMask();
                        _lastPublishedTime = 0;
                        return SetStatus(new(PortraitBeautyState.Disabled, 0));
                    }
                    if (_capture is not { IsCapturing: true })
                        return SetStatus(new(PortraitBeautyState.NoSource, 0));
                    // Republishes the last detected faces with the new recipe when their sample
                    // still passes Current, so a slider change shows without waiting for the next
                    // detection.
                    if (_lastPublishedSample is { } s && _lastFaces.Length != 0 &&
                        Current(s, _capture))
                    {
                        int code = Publish(s, _lastFaces, _recipe);
                        // A return code of 0 means the core accepted the faces; the status then
                        // counts them.
                        _lastPublishedTime = code == 0 ? s.Time : 0;
                        return SetStatus(new(
                            code == 0 ? PortraitBeautyState.Active : PortraitBeautyState.Error,
                            code == 0 ? _lastFaces.Length : 0));
                    }
                    // Without a current sample the old faces are dropped; an Unsupported or Error
                    // status is kept rather than overwritten with WaitingForFace.
                    _lastPublishedSample = null;
                    _lastFaces = Array.Empty<PortraitFaceRect>();
                    _lastPublishedTime = 0;
                    return Status.State is PortraitBeautyState.Unsupported or PortraitBeautyState.Error ?
                        Status : SetStatus(new(PortraitBeautyState.WaitingForFace, 0));
                }
                catch (Exception ex)
                {
                    Logger.Log("PortraitBeauty", ex.Message);
                    return SetStatus(new(PortraitBeautyState.Error, 0));
                }
            }
        }

        /// <summary>
        /// Removes the software output and mask, then clears the native mask by sending zero faces
        /// with the core's current monitor generation and renderer epoch, or clears the capture's
        /// software session.
        /// </summary>
        private unsafe void ClearCurrentMask()
        {
            ClearSoftwareMask();
            var capture = _capture;
            if (capture is null) return;
            if (capture.IsNativeCoreActive)
                CaptureCore.cc_set_portrait_beauty(0, null, 0,
                    CaptureCore.cc_get_monitor_generation(),
                    CaptureCore.cc_get_lut_renderer_epoch(), 0);
            else if (capture.SoftwareStyleSession != 0)
                ClearSoftware(capture.SoftwareStyleSession);
        }

        /// <summary>
        /// Re-runs Configure with the existing settings, which also bumps the epoch and drops faces
        /// found on the old source.
        /// </summary>
        public void SourceChanged(CaptureService? capture)
        {
            bool enabled;
            PortraitBeautyRecipeV2 recipe;
            lock (_stateLock) { enabled = _enabled; recipe = _recipe; }
            Configure(enabled, recipe, capture);
        }

        /// <summary>
        /// Statuses are compared by value, so an unchanged status raises no event; every caller in
        /// this class holds _stateLock, so handlers run under it, and their exceptions are logged.
        /// </summary>
        private PortraitBeautyStatus SetStatus(PortraitBeautyStatus status)
        {
            var old = Volatile.Read(ref _status);
            if (old == status) return old;
            Volatile.Write(ref _status, status);
            try { StatusChanged?.Invoke(status); }
            catch (Exception ex) { Logger.Log("PortraitBeauty", ex.Message); }
            return status;
        }

        /// <summary>
        /// Clears the session recorded by the last software Publish; the session is forgotten even
        /// if the clear call throws.
        /// </summary>
        private void ClearSoftwareMask()
        {
            Volatile.Write(ref _softwareOutput, null);
            if (_lastSoftwareSession == 0) return;
            try { ClearSoftware(_lastSoftwareSession); }
            catch (Exception ex) { Logger.Log("PortraitBeauty", ex.Message); }
            _lastSoftwareSession = 0;
        }

        private static unsafe void ClearSoftware(ulong session) =>
            CaptureCore.cc_software_beauty_set(0, null, 0, session, 0);

        /// <summary>
        /// TryEnter skips expiry on this tick instead of blocking while another thread holds the
        /// lock; the detection launch below runs either way.
        /// </summary>
        private void Tick()
        {
            if (Monitor.TryEnter(_stateLock))
            {
                try
                {
                    // Expire stale face positions and the active status independently.
                    long now = Environment.TickCount64;
                    // Faces older than 500 ms are dropped so UpdateRecipe cannot republish them.
                    if (_lastPublishedSample is not null &&
                        (now < _lastPublishedSample.Time ||
                         now - _lastPublishedSample.Time > 500))
                    {
                        _lastPublishedSample = null;
                        _lastFaces = Array.Empty<PortraitFaceRect>();
                    }
                    // Active falls back to WaitingForFace when nothing has been published for 500
                    // ms, for example published at 1,000 and checked at 1,600.
                    if (_enabled && !_disposed &&
                        Status.State == PortraitBeautyState.Active &&
                        (now < _lastPublishedTime ||
                         now - _lastPublishedTime > 500))
                        SetStatus(new(PortraitBeautyState.WaitingForFace, 0));
                }
                finally { Monitor.Exit(_stateLock); }
            }
            // Only the thread that moves _busy from 0 to 1 goes on; if the shared lease is refused
            // the flag is released at once.
            if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0) return;
            if (!PortraitBeautyAnalysisFlight.Shared.TryAcquire(
                PortraitBeautyAnalysisOwner.SingleView,
                out var analysis))
            {
                Interlocked.Exchange(ref _busy, 0);
                return;
            }
            // The task is not awaited; DetectAsync's finally releases the lease and _busy.
            _ = Task.Run(() => DetectAsync(analysis));
        }
        private async Task DetectAsync(PortraitBeautyAnalysisFlight.Lease analysis)
        {
            // _epoch starts at 0 and only grows, so -1 makes the catch block return if the failure
            // came before the epoch was read.
            long taskEpoch = -1;
            try
            {
                CaptureService? capture; long epoch; byte[]? gray; Guid owner;
                lock (_stateLock)
                {
                    if (!_enabled || _disposed) return;
                    capture = _capture; epoch = _epoch; taskEpoch = epoch; owner = _analysisOwner;
                }
                if (capture is not { IsCapturing: true })
                {
                    lock (_stateLock) if (epoch == _epoch) SetStatus(new(PortraitBeautyState.NoSource, 0));
                    return;
                }
                // Rechecks after the capture test, since Configure may have run meanwhile.
                lock (_stateLock)
                    if (epoch != _epoch || owner != _analysisOwner || !_enabled || _disposed) return;
                Sample? sample;
                // Native captures are copied fresh from the core; software captures use the sample
                // last stored in _software.
                if (capture.IsNativeCoreActive)
                    sample = CopyNative(capture, epoch);
                else
                    lock (_feedLock) sample = _software;
                if (sample is null || !Current(sample, capture))
                {
                    lock (_stateLock) if (epoch == _epoch) SetStatus(new(PortraitBeautyState.WaitingForFace, 0));
                    return;
                }
                // A sample with the same timestamp as the last detection is skipped, so one frame
                // is analysed only once.
                if (sample.Time == _lastDetectedTime) return;
                _lastDetectedTime = sample.Time;
                gray = new byte[sample.Pixels.Length];
                // Weights sum to 256 before the shift by 8, so white 0xFFFFFF gives 256 × 255 >> 8
                // = 255.
                for (int i = 0; i < gray.Length; i++)
                {
                    uint p = sample.Pixels[i];
                    gray[i] = (byte)((77 * ((p >> 16) & 255) + 150 * ((p >> 8) & 255) + 29 * (p & 255)) >> 8);
                }
                // Software samples are identified by their session and native samples by the
                // monitor generation.
                var identity = new PortraitLandmarkSampleIdentity(
                    PortraitBeautyAnalysisOwner.SingleView,
                    Source: -1,
                    Owner: owner,
                    OwnerGeneration: epoch,
                    SessionGeneration: sample.Generation,
                    SourceToken: sample.SoftwareSession != 0
                                ? sample.SoftwareSession : sample.NativeGeneration,
                    SampleTime: (ulong)sample.Time);
                // Gray holds one byte per pixel with no padding, so the stride equals the width.
                var request = new PortraitLandmarkRequest(
                    Version: 1,
                    Identity: identity,
                    Gray8: gray,
                    Width: sample.Width,
                    Height: sample.Height,
                    Stride: sample.Width);
                var run = await PortraitLandmarkRuntimeHost.Shared.AnalyzeAsync(
                    request);
                // An unavailable runtime marks the service Unsupported, but only for the
                // configuration that started this run.
                if (run.Status == PortraitLandmarkRunStatus.Unavailable)
                {
                    lock (_stateLock) if (epoch == _epoch && owner == _analysisOwner) SetStatus(new(PortraitBeautyState.Unsupported, 0));
                    return;
                }
                // Busy or cancelled runs end quietly; the next tick tries again.
                if (run.Status is PortraitLandmarkRunStatus.Busy or
                    PortraitLandmarkRunStatus.Cancelled)
                    return;
                // Any other failure goes to the catch block, which resets the faces and reports
                // Error.
                if (!run.Succeeded)
                    throw run.Error ?? new InvalidOperationException(
                        $"Landmark provider rejected {run.Status}");
                // Revalidates after the await: a new owner means Configure ran, and Current
                // rejects a sample that has gone stale.
                lock (_stateLock)
                {
                    if (owner != _analysisOwner || !Current(sample, capture)) return;
                    var faces = run.Faces;
                    // Keeps the sample's identity without its pixels so UpdateRecipe can republish
                    // these faces.
                    _lastPublishedSample = sample with { Pixels = Array.Empty<uint>() };
                    _lastFaces = faces;
                    int code = Publish(sample, faces, _recipe);
                    // The publish time, which Tick's expiry reads, is set only when faces are
                    // actually shown.
                    _lastPublishedTime = code == 0 && faces.Length != 0 && _recipe.Enabled ? sample.Time : 0;
                    SetStatus(new(code != 0 ? PortraitBeautyState.Error :
                        !_recipe.Enabled ? PortraitBeautyState.Disabled :
                        faces.Length == 0 ? PortraitBeautyState.WaitingForFace : PortraitBeautyState.Active,
                        code == 0 && _recipe.Enabled ? faces.Length : 0));
                }
            }
            catch (Exception ex)
            {
                // Clears faces and the software mask, and sets analysis in the core again, but
                // only while this task's epoch is still current.
                Logger.Log("PortraitBeauty", ex.Message);
                lock (_stateLock)
                {
                    if (taskEpoch != _epoch || !_enabled || _disposed) return;
                    _lastPublishedSample = null;
                    _lastFaces = Array.Empty<PortraitFaceRect>();
                    _lastPublishedTime = 0;
                    ClearSoftwareMask();
                    try { CaptureCore.cc_set_face_analysis_enabled(_enabled ? 1 : 0); }
                    catch { }
                    if (_enabled && !_disposed) SetStatus(new(PortraitBeautyState.Error, 0));
                }
            }
            finally
            {
                // Runs on every exit path, so a later Tick can start the next detection.
                analysis.Dispose();
                Interlocked.Exchange(ref _busy, 0);
                PortraitLandmarkRuntimeHost.TryLogDiagnostics("PortraitBeauty");
            }
        }

        /// <summary>
        /// A sample is usable only while the service is enabled, the capture is the same object and
        /// still capturing, and the sample's own callback agrees. Its time, epoch, generation,
        /// session and renderer epoch must also pass PortraitBeautyPolicy.IsCurrent, and a native
        /// sample must still match the core's monitor generation.
        /// </summary>
        private bool Current(Sample sample, CaptureService capture)
        {
            lock (_stateLock)
            {
                if (!_enabled || _disposed || !ReferenceEquals(capture, _capture) ||
                    !capture.IsCapturing || sample.Current?.Invoke() == false) return false;
                // The native path compares renderer epochs; software captures pass 0, and pass the
                // capture's session in place of the native 0.
                ulong renderer = capture.IsNativeCoreActive
                    ? CaptureCore.cc_get_lut_renderer_epoch() : 0;
                return PortraitBeautyPolicy.IsCurrent(
                    sample.Time, Environment.TickCount64, sample.Epoch, _epoch,
                    sample.Generation, capture.DiagnosticCaptureGeneration,
                    sample.SoftwareSession, capture.IsNativeCoreActive ? 0 : capture.SoftwareStyleSession,
                    sample.RendererEpoch, renderer) &&
                       (sample.SoftwareSession != 0 || sample.NativeGeneration == CaptureCore.cc_get_monitor_generation());
            }
        }

        /// <summary>
        /// The capture generation and renderer epoch are read before the copy, so the sample
        /// carries the identity from before the copy.
        /// </summary>
        private static unsafe Sample? CopyNative(CaptureService capture, long epoch)
        {
            long generation0 = capture.DiagnosticCaptureGeneration;
            ulong renderer0 = CaptureCore.cc_get_lut_renderer_epoch();
            // The buffer holds the largest accepted frame, 256 × 144; the core reports the real
            // size.
            var packed = new uint[256 * 144];
            int width = 0, height = 0;
            ulong nativeGeneration = 0, time = 0;
            fixed (uint* p = packed)
            {
                if (CaptureCore.cc_copy_monitor_sample(p, packed.Length, &width, &height,
                    &nativeGeneration, &time) != 0) return null;
            }
            // A frame of 160 × 90 passes and is trimmed to 14,400 entries; any size outside 1–256
            // by 1–144 is rejected.
            if (width is < 1 or > 256 || height is < 1 or > 144) return null;
            Array.Resize(ref packed, width * height);
            return new Sample(packed, width, height, (long)time, epoch, generation0, 0, renderer0, nativeGeneration, null);
        }

        /// <summary>
        /// Flattens faces into X, Y, Width, Height floats, so two faces give eight values, and
        /// sends them with the recipe to the software session or the native renderer.
        /// </summary>
        private unsafe int Publish(Sample sample, PortraitFaceRect[] faces, PortraitBeautyRecipeV2 recipe)
        {
            var data = new float[faces.Length * 4];
            for (int i = 0; i < faces.Length; i++)
            {
                data[i * 4] = faces[i].X; data[i * 4 + 1] = faces[i].Y;
                data[i * 4 + 2] = faces[i].Width; data[i * 4 + 3] = faces[i].Height;
            }
            fixed (float* p = data)
            {
                var native = SoftwareRecordingProcessor.NativeRecipe(recipe);
                // Records the session so ClearSoftwareMask can clear it later, and stores an
                // output snapshot only when the call succeeded, the recipe is enabled and faces
                // exist.
                if (sample.SoftwareSession != 0)
                {
                    _lastSoftwareSession = sample.SoftwareSession;
                    int code = CaptureCore.cc_software_beauty_set_v2(&native, p, faces.Length,
                        sample.SoftwareSession, (ulong)sample.Time);
                    // Ownership is "current and fully registered", not a positive mask:
                    // disabling Smoothing while keeping Whiten is still actual output.
                    Volatile.Write(ref _softwareOutput, code == 0 && recipe.Enabled && faces.Length != 0
                        ? new SoftwareBeautyOutput(recipe, data, (ulong)sample.Time,
                            sample.SoftwareSession, sample.Generation) : null);
                    return code;
                }
                // The native call carries the sample's monitor generation, renderer epoch and time
                // along with the faces.
                return CaptureCore.cc_set_portrait_beauty_v2(&native, p, faces.Length,
                    sample.NativeGeneration, sample.RendererEpoch, (ulong)sample.Time);
            }
        }

        /// <summary>
        /// Takes effect only when the caller is the current capture, so a capture that was already
        /// replaced cannot switch off its successor.
        /// </summary>
        public void Deactivate(CaptureService owner)
        {
            lock (_stateLock)
            {
                if (_disposed || !ReferenceEquals(_capture, owner)) return;
                _enabled = false; _epoch++; _capture = null;
                _lastPublishedSample = null;
                _lastFaces = Array.Empty<PortraitFaceRect>();
                _lastPublishedTime = 0;
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                ClearSoftwareMask();
                try { CaptureCore.cc_set_face_analysis_enabled(0); }
                catch { }
                lock (_feedLock) _software = null;
                SetStatus(new(PortraitBeautyState.Disabled, 0));
            }
        }
        /// <summary>
        /// After this, Configure and UpdateRecipe return without changes, and the timer is disposed
        /// rather than stopped.
        /// </summary>
        public void Dispose()
        {
            lock (_stateLock)
            {
                if (_disposed) return;
                _disposed = true; _enabled = false; _epoch++; _capture = null;
                _lastPublishedSample = null;
                _lastFaces = Array.Empty<PortraitFaceRect>();
                _lastPublishedTime = 0;
                _timer.Dispose();
                ClearSoftwareMask();
                try { CaptureCore.cc_set_face_analysis_enabled(0); }
                catch { }
                lock (_feedLock) _software = null;
                SetStatus(new(PortraitBeautyState.Disabled, 0));
            }
        }

        /// <summary>
        /// Current is an optional extra validity callback; native samples pass null.
        /// </summary>
        private sealed record Sample(
            uint[] Pixels, int Width, int Height, long Time, long Epoch, long Generation,
            ulong SoftwareSession, ulong RendererEpoch, ulong NativeGeneration, Func<bool>? Current);
    }
}
