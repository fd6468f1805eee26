/*
 * Immutable label/value row with an optional warning flag and audio level.
 */
namespace SelvoNor.CoreLogic;

public sealed record InfoPanelRow(
    string Label,
    string Value,
    bool Warn = false,
    double? AudioLevel = null,
    bool AudioMuted = false);
