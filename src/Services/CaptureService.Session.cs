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
