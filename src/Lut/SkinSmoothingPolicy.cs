/*
 * Gives each listed built-in look id a fixed skin smoothing amount and any other id 0, and accepts
 * an amount only when it is finite and between 0 and MaximumAmount.
 */
namespace SelvoNor.Lut;

internal static class SkinSmoothingPolicy {
    internal const float MaximumAmount = 0.6f;

    /// <summary>
    /// Ids match exactly and case-sensitively, and only "live.beauty-soft" gets the full 0.6 cap.
    /// </summary>
    internal static float AmountForBuiltin(string id) => id switch {
        "live.skin-natural" => 0.28f,
        "live.beauty-soft" => MaximumAmount,
        "live.fair-skin-balance" => 0.4f,
        "live.deep-skin-balance" => 0.28f,
        "live.lowlight-face" => 0.48f,
        "live.outdoor-host" => 0.2f,
        _ => 0f
    };

    internal static bool IsValidAmount(float amount) =>
        float.IsFinite(amount) && amount >= 0f && amount <= MaximumAmount;
}
