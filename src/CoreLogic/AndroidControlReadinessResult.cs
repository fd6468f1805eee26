namespace SelvoNor.CoreLogic;

/// <summary>
/// Outcome of the Android input-control readiness check, with the vendor
/// whose content protection blocks input.
/// </summary>
public readonly record struct AndroidControlReadinessResult(
    AndroidControlReadinessKind Kind,
    AndroidControlVendor Vendor = AndroidControlVendor.Other)
{
    /// <summary>
    /// Resource key explaining why control is blocked (per vendor when input
    /// injection is blocked); null when nothing blocks it.
    /// </summary>
    public string? BlockingStatusKey => Kind switch
    {
        AndroidControlReadinessKind.InjectionBlocked =>
            "phone_ai_control.input_blocked." + AndroidControlReadiness.VendorWireName(Vendor),
        AndroidControlReadinessKind.Unauthorized => "phone_ai_control.adb_unauthorized",
        _ => null,
    };

    /// <summary>
    /// Generic control-gate status resource key.
    /// </summary>
    public string StatusResourceKey => Kind switch
    {
        AndroidControlReadinessKind.Ready => "android_control/input_ready",
        AndroidControlReadinessKind.InjectionBlocked => "android_control/input_blocked",
        AndroidControlReadinessKind.Unauthorized => "android_control/input_unauthorized",
        _ => "android_control/input_inconclusive",
    };

    /// <summary>
    /// Explanation resource key; the blocked variant names the vendor.
    /// </summary>
    public string DetailResourceKey => Kind switch
    {
        AndroidControlReadinessKind.Ready => "android_control/input_ready_help",
        AndroidControlReadinessKind.InjectionBlocked =>
            "android_control/input_blocked_help/" + AndroidControlReadiness.VendorWireName(Vendor),
        AndroidControlReadinessKind.Unauthorized => "android_control/input_unauthorized_help",
        _ => "android_control/input_inconclusive_help",
    };
}
