namespace SelvoNor.CoreLogic;

/// <summary>
/// The cross-module constraints applied when user state is gated into engine structs.
/// </summary>
/// <param name="HoldOriginal">
/// Compare holds the original: the emitted compare mode is fixed and the stored user
/// compare mode is kept when reading back.
/// </param>
/// <param name="HdrSourceAvailable">
/// The source is HDR: HDR input mode is emitted and the color encoding is HLG.
/// </param>
/// <param name="HdrModuleUsable">
/// When false, the HDR module is disabled internally; the user preference stays untouched.
/// </param>
public readonly record struct EnhancementGateContext(
    bool HoldOriginal = false,
    bool HdrSourceAvailable = false,
    bool HdrModuleUsable = true);
