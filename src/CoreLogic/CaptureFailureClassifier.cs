/*
 * Turns raw HRESULT values from capture and audio calls into yes/no checks and short text labels.
 * Values are cast to uint so that negative signed codes compare equal to the unsigned constants.
 */
namespace SelvoNor.CoreLogic;

internal static class CaptureFailureClassifier
{
    private const uint ErrorBusy = 0x800700AAu;
    private const uint MfERebootRequired = 0xC00D7167u;
    private const uint MfHwMftFailedStartStreaming = 0xC00D3704u;
    private const uint AudclntDeviceInUse = 0x8889000Au;
    private const uint AudclntDeviceInvalidated = 0x88890004u;

    internal static bool IsRecoverableMfProbeFailure(int hresult) => hresult is unchecked((int)0xC00D3704);
    internal static bool IsAudioRebootRequired(int hresult) => hresult == unchecked((int)0xC00D7167);
    internal static bool IsAudioEndpointBusy(int hresult) => (uint)hresult is ErrorBusy or AudclntDeviceInUse;
    internal static bool IsAudioEndpointInvalidated(int hresult) => hresult == unchecked((int)0x88890004);

    /// <summary>
    /// Zero maps to "none", and any unlisted code maps to the generic "audio-recovery-failed"
    /// label.
    /// </summary>
    internal static string DescribeAudioRecoveryFailure(int hresult) => (uint)hresult switch
    {
        0 => "none",
        ErrorBusy or AudclntDeviceInUse => "audio-endpoint-busy",
        AudclntDeviceInvalidated => "audio-endpoint-invalidated",
        MfERebootRequired => "audio-reboot-required",
        _ => "audio-recovery-failed"
    };

    /// <summary>
    /// Only the streaming-start constant and the four codes listed after it count as transient.
    /// Every other value, including zero, returns false.
    /// </summary>
    internal static bool IsTransientNativeStartFailure(int hresult) => (uint)hresult switch
    {
        MfHwMftFailedStartStreaming => true,
        0xC00D3E84u => true,
        0x80004002u => true,
        0x80070057u => true,
        0xC00D3EA2u => true,
        _ => false
    };
}
