namespace SelvoNor.CoreLogic;

/// <summary>
/// 高光灵敏度档位，只存纯数据。
/// </summary>
internal static class HighlightSensitivitySetting
{
    /// <summary>低灵敏度。</summary>
    public const int Low = 0;

    /// <summary>中灵敏度：默认档位。</summary>
    public const int Medium = 1;

    /// <summary>高灵敏度。</summary>
    public const int High = 2;

    /// <summary>超出范围的值按 Medium。</summary>
    public static int Normalize(int stored) =>
        stored is >= Low and <= High ? stored : Medium;
}
