using System;

namespace SelvoNor.CoreLogic;

/// <summary>Decides whether the one-time hardware gift prompt should be shown.
/// The caller still owns local settings and server eligibility state.</summary>
public static class HardwareGiftPromptPolicy
{
    /// <summary>
    /// The stored setting is keyed by this string, so changing it makes every device see the prompt
    /// again.
    /// </summary>
    public const string ShownSettingKey = "hardware_gift_prompt_shown_v3";

    /// <summary>
    /// All three conditions must hold, and an account that already owns a hardware gift never sees
    /// it.
    /// </summary>
    public static bool ShouldShow(
        bool isPririliaDevice,
        bool accountHasHardwareGift,
        bool alreadyShown)
        => isPririliaDevice && !accountHasHardwareGift && !alreadyShown;

    /// <summary>True only for a hardware gift whose source id points at a store order.</summary>
    public static bool IsHardwareOrderGift(string source, string sourceId)
        => source == "hardware" &&
           sourceId is not null &&
           (sourceId.StartsWith("store-order:", StringComparison.Ordinal) ||
            sourceId.StartsWith("jemge:", StringComparison.Ordinal));
}
