namespace SelvoNor.CoreLogic;

public static class NativeCaptureRecoveryPolicy
{
    /// <summary>
    /// Retries transient WGC start races without matching broad Win32 facility
    /// codes. Codes are named at the platform boundary so the policy stays
    /// testable without depending on HRESULT helper availability.
    /// </summary>
    public static bool IsTransientStartFailure(int hresult) => unchecked((uint)hresult) switch
    {
        0x80004002 => true, // E_NOINTERFACE
        0x80070057 => true, // E_INVALIDARG
        0xC00D3704 => true,
        0xC00D3E84 => true,
        0xC00D3EA2 => true,
        _ => false,
    };

    /// <summary>
    /// Strict A/B is selector verification. A failed native start must remain a failed candidate.
    /// Automatic mode may always retain its established software behavior.
    /// </summary>
    public static bool AllowsManagedFallback(bool strictNativeAb) => !strictNativeAb;
}
