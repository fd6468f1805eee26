using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

// What the view model, the views and the studio read from and tell the capture service.
public sealed partial class CaptureService
{
    /// <summary>The identity the current device's capture sessions are keyed on.</summary>
    public string? CurrentDeviceIdentity => _currentDevice is { } device ? GetCaptureSessionIdentity(device) : null;

    public bool CurrentDeviceIsCaptureCard => _currentDevice?.IsCaptureCard == true;

    public bool IsPhoneSourceActive => _activeBackend == CaptureBackend.PhoneSource;

    /// <summary>A camera (not a capture card) running on one of the managed backends.</summary>
    public bool IsManagedCameraBackend =>
        _activeBackend is CaptureBackend.MediaCapture or CaptureBackend.MFSourceReader &&
        _currentDevice is { IsCaptureCard: false };

    /// <summary>Software frames go through a colour style session that can apply a look.</summary>
    public bool SupportsProcessedSoftwareOutput => SoftwareStyleSession != 0;

    public string DiagnosticBackend => _activeBackend.ToString();

    public long DiagnosticNativeAudioGeneration => Interlocked.Read(ref _currentNativeAudioSessionGeneration);

    /// <summary>Sets what the highlight detection run wants from the software frames.</summary>
    public void UpdateHighlightFrameDemand(long detectionRunGeneration, bool needVisualSample, bool needOcrBitmap)
        => Volatile.Write(
            ref _highlightFrameDemand,
            HighlightFrameDemandSnapshot.Create(detectionRunGeneration, needVisualSample, needOcrBitmap));

    /// <summary>The device session that the view model began; publications check against it.</summary>
    public void BindDeviceSession(long generation, string deviceKey)
    {
        lock (_deviceSessionPublicationSync)
        {
            _deviceSessionGeneration = generation;
            _deviceSessionKey = deviceKey;
        }
    }

    /// <summary>Stops pending silence watchdogs and the audio recovery in flight.</summary>
    public void InvalidateAudioRecovery(string reason)
    {
        Interlocked.Increment(ref _audioWatchdogGeneration);
        _audioRecoveryGate.CancelInFlight(
            Interlocked.Read(ref _currentNativeAudioSessionGeneration),
            Volatile.Read(ref _currentNativeAudioDeviceKey));
        Logger.Log("NativeCore", $"audio recovery invalidated: {reason}");
    }
}
