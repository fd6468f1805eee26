using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;

namespace SelvoNor
{
    /// <summary>
    /// Thrown when a capture start step finds that its capture session is no longer the current
    /// one: a newer start, a stop or a dispose has taken over.
    /// </summary>
    public sealed class CaptureSessionCancelledException : OperationCanceledException
    {
        public CaptureSessionCancelledException(string message) : base(message) { }
    }
}

namespace SelvoNor.Services
{
    // The capture session: each admitted start gets a new generation, and every publication
    // checks that its session is still the current one.
    public sealed partial class CaptureService
    {
        private readonly CaptureSessionGate _captureSessionGate = new();

        public CaptureSessionSnapshot CurrentCaptureSessionSnapshot => _captureSessionGate.Current;

        /// <summary>The generation of the current capture session; 0 when none is admitted.</summary>
        public long DiagnosticCaptureGeneration => _captureSessionGate.Current.Generation;

        public bool IsCaptureSessionCurrent(CaptureSessionSnapshot captureSession)
            => _captureSessionGate.IsCurrent(captureSession);

        private void EnsureCaptureSessionCurrent(CaptureSessionSnapshot captureSession, string stage)
        {
            if (IsDisposed || !_captureSessionGate.IsCurrent(captureSession))
            {
                throw new CaptureSessionCancelledException(
                    $"capture_session_generation_{captureSession.Generation}_{stage}");
            }
        }

        /// <summary>The identity a capture session is keyed on: the most stable id the device has.</summary>
        private static string GetCaptureSessionIdentity(CaptureDevice device)
            => device.DevicePath ?? device.WinRTDeviceId ?? device.Id ?? device.Name ?? string.Empty;

        /// <summary>
        /// Starts the per-session state of a newly admitted session: audio recovery is keyed on
        /// it and the format evidence starts from the requested mode.
        /// </summary>
        private void InstallCaptureSession(CaptureSessionSnapshot captureSession)
        {
            _audioRecoveryGate.BeginSession(captureSession.Generation, captureSession.DeviceIdentity);
            BeginCaptureFormatEvidence(
                captureSession.Generation,
                _requestedWidth,
                _requestedHeight,
                _requestedFps,
                null,
                null);
        }

        private bool IsCurrentDeviceSession(long expectedSessionGeneration, string expectedDeviceKey)
        {
            lock (_deviceSessionPublicationSync)
            {
                return DeviceSessionIsCurrentCore(expectedSessionGeneration, expectedDeviceKey);
            }
        }

        /// <summary>
        /// Runs <paramref name="publish"/> only while <paramref name="publicationContext"/> is the
        /// installed start context. Callers hold the device-session lock.
        /// </summary>
        private bool TryPublishCaptureStartPublication(
            CaptureStartPublicationContext publicationContext,
            Action publish)
        {
            if (!ReferenceEquals(Volatile.Read(ref _captureStartPublicationContext), publicationContext))
            {
                return false;
            }
            publish();
            return true;
        }

        /// <summary>
        /// Takes the start context out of service: later publications under it are refused and
        /// its native presentation is no longer admitted. A context that was already replaced is
        /// only retired, never cleared over its successor.
        /// </summary>
        private void RetireCaptureStartPublicationContext(
            CaptureStartPublicationContext publicationContext,
            string reason)
        {
            bool wasCurrent;
            lock (_deviceSessionPublicationSync)
            {
                wasCurrent = ReferenceEquals(
                    Interlocked.CompareExchange(ref _captureStartPublicationContext, null, publicationContext),
                    publicationContext);
            }
            var nativeGeneration = publicationContext.RetireNativePresentation();
            Logger.Log(
                "Capture",
                $"Capture start context retired: generation={publicationContext.CaptureSessionGeneration} " +
                $"native={nativeGeneration} current={wasCurrent} reason={reason}");
        }

        private bool TryPublishCapturedNativePresentation(
            CaptureStartPublicationContext publicationContext,
            ulong nativeGeneration,
            Action publish)
        {
            var published = false;
            var contextPublished = TryPublishCaptureContext(
                publicationContext,
                () =>
                {
                    if (!publicationContext.IsNativePresentationAdmitted ||
                        publicationContext.NativePresentationGeneration != nativeGeneration)
                    {
                        return;
                    }
                    published = _captureSessionGate.TryPublish(publicationContext.CaptureSession, publish);
                });
            return contextPublished && published;
        }

        private bool TryPublishCapturedPhonePresentation(
            NativeFrameSessionBinding phoneBinding,
            Action publish)
        {
            lock (_deviceSessionPublicationSync)
            {
                if (!ReferenceEquals(Volatile.Read(ref _nativeFrameSessionBinding), phoneBinding) ||
                    _activeBackend != CaptureBackend.PhoneSource)
                {
                    return false;
                }
                publish();
                return true;
            }
        }

        /// <summary>Applies <paramref name="update"/> to the format evidence without losing a concurrent write.</summary>
        private void UpdateCaptureFormatEvidence(
            long captureSessionGeneration,
            Func<CaptureFormatEvidenceState, CaptureFormatEvidenceState> update)
        {
            while (true)
            {
                var current = Volatile.Read(ref _captureFormatEvidence);
                var next = update(current);
                if (ReferenceEquals(next, current) ||
                    ReferenceEquals(Interlocked.CompareExchange(ref _captureFormatEvidence, next, current), current))
                {
                    return;
                }
            }
        }

        private void ClearCaptureFormatEvidenceOwner(
            CaptureFormatEvidenceOwnerKind ownerKind,
            long ownerGeneration)
        {
            UpdateCaptureFormatEvidence(
                ownerGeneration,
                state => CaptureFormatEvidencePolicy.ClearOwner(state, ownerKind, ownerGeneration));
        }

        /// <summary>
        /// A native start publishes only while both its native lease and its capture session are
        /// current.
        /// </summary>
        private static class CaptureStartPublicationGate
        {
            public static bool TryPublish(
                NativeStartGenerationFence nativeStartFence,
                NativeStartLease nativeLease,
                CaptureSessionGate captureSessionGate,
                CaptureSessionSnapshot captureSession,
                Action publish)
            {
                var published = false;
                var nativePublished = nativeStartFence.TryPublish(
                    nativeLease,
                    () => published = captureSessionGate.TryPublish(captureSession, publish));
                return nativePublished && published;
            }
        }

        /// <summary>
        /// Hands out capture session snapshots. Only the snapshot of the latest Begin is current;
        /// Invalidate leaves no session current.
        /// </summary>
        private sealed class CaptureSessionGate
        {
            private readonly object _sync = new();
            private long _sequence;
            private CaptureSessionSnapshot _current;

            public CaptureSessionSnapshot Current
            {
                get { lock (_sync) return _current; }
            }

            public CaptureSessionSnapshot Begin(string deviceIdentity)
            {
                lock (_sync)
                {
                    _current = new CaptureSessionSnapshot(++_sequence, deviceIdentity ?? string.Empty);
                    return _current;
                }
            }

            public bool IsCurrent(CaptureSessionSnapshot captureSession)
            {
                lock (_sync)
                {
                    return captureSession.Generation > 0 && captureSession.Equals(_current);
                }
            }

            /// <summary>Runs <paramref name="publish"/> only while the session is current.</summary>
            public bool TryPublish(CaptureSessionSnapshot captureSession, Action publish)
            {
                lock (_sync)
                {
                    if (captureSession.Generation <= 0 || !captureSession.Equals(_current)) return false;
                    publish();
                    return true;
                }
            }

            public void Invalidate()
            {
                lock (_sync)
                {
                    _current = default;
                }
            }
        }
    }
}

namespace SelvoNor.Services
{
    // The public entry points of a device start.
    public sealed partial class CaptureService
    {
        public Task StartAsync(
            CaptureDevice device,
            int width,
            int height,
            double fps,
            string? requestedPixelFormat = null)
            => StartAsyncInternal(
                device,
                width,
                height,
                fps,
                skipNativeCore: false,
                requestedPixelFormat: requestedPixelFormat);

        /// <summary>
        /// A start that does not use the native core: the managed backends only. Over 1080p this is
        /// the managed UHD path, which fails with ManagedUhdStartException rather than falling back.
        /// </summary>
        public Task StartManagedFallbackAsync(
            CaptureDevice device,
            int width,
            int height,
            double fps,
            string? requestedPixelFormat = null)
            => StartAsyncInternal(
                device,
                width,
                height,
                fps,
                skipNativeCore: true,
                requestedPixelFormat: requestedPixelFormat);

        /// <summary>
        /// A start of a 4K preset being validated: MediaCapture in exclusive control is tried before
        /// the Media Foundation recovery path.
        /// </summary>
        public Task StartFourKValidationAsync(
            CaptureDevice device,
            int width,
            int height,
            double fps,
            string? requestedPixelFormat = null)
            => StartAsyncInternal(
                device,
                width,
                height,
                fps,
                skipNativeCore: false,
                isExplicitFourKValidation: true,
                requestedPixelFormat: requestedPixelFormat);

        /// <summary>
        /// A start that publishes only while <paramref name="publicationOwner"/> and the expected
        /// device session are current.
        /// </summary>
        internal Task StartOwnedAsync(
            CaptureDevice device,
            int width,
            int height,
            double fps,
            string? requestedPixelFormat,
            CaptureStartPublicationOwner publicationOwner,
            long expectedDeviceSessionGeneration,
            string expectedDeviceSessionKey)
            => StartAsyncInternal(
                device,
                width,
                height,
                fps,
                skipNativeCore: false,
                requestedPixelFormat: requestedPixelFormat,
                publicationOwner: publicationOwner,
                expectedDeviceSessionGeneration: expectedDeviceSessionGeneration,
                expectedDeviceSessionKey: expectedDeviceSessionKey);
    }
}
