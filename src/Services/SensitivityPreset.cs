/*
 * Holds one named highlight sensitivity setting: the cooldown, which audio and visual detectors
 * are on and how sensitive each is, a random trigger interval, auto-save, OCR and an hourly count
 * limit. The defaults are a 10-second cooldown, 5 minutes and a limit of 20, with most switches
 * on.
 */
namespace SelvoNor.Services;

/// <summary>
/// 하이라이트 민감도 설정
/// </summary>
public sealed class SensitivityPreset
{
    public string Name { get; init; } = "";
    public HighlightSensitivity Sensitivity { get; init; }
    public int CooldownSeconds { get; init; } = 10;
    public bool AudioEnabled { get; init; } = true;
    public bool VisualEnabled { get; init; } = true;
    public float AudioSensitivity { get; init; }
    public float VisualSensitivity { get; init; }
    public bool RandomEnabled { get; init; }
    public int RandomMinutes { get; init; } = 5;
    public bool AutoSave { get; init; } = true;
    public bool OcrEnabled { get; init; } = true;
    public bool HourlyLimitEnabled { get; init; } = true;
    public int HourlyLimitCount { get; init; } = 20;
}
