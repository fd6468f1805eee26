/*
 * Picks capture settings for a device from a chip-family string. ForChip lowercases the input and
 * tests it against a fixed sequence of substring checks. The first match returns a preset record
 * with codec, frame rate, NV12 and 120fps support, audio sample rate and an optional warning. The
 * identifier fields are filled once, when the type initializes, by
 * UsbDeviceInfoService.DecodeChipCode.
 */
using System;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// 根据设备的 Chip family 推荐采集参数策略。芯片族识别码由
/// <see cref="UsbDeviceInfoService.DecodeChipCode"/> 解码存储，避免硬编码
/// 芯片型号字符串。
/// </summary>
public record DeviceStrategy(
    string PreferredCodec,
    int MaxFps,
    bool SupportsNv12Direct,
    bool Supports120fps,
    int AudioMaxSampleRate,
    string? QualityWarning
)
{
    // 芯片族识别码（解码后不显示给用户，仅用于内部匹配）
    private static readonly string SecMS2109 = UsbDeviceInfoService.DecodeChipCode("bXMyMTA5");
    private static readonly string SecMS2130s = UsbDeviceInfoService.DecodeChipCode("bXMyMTMwcw==");
    private static readonly string SecMS2130sSlash = UsbDeviceInfoService.DecodeChipCode("bXMyMTMwL3M=");
    private static readonly string SecMS2130 = UsbDeviceInfoService.DecodeChipCode("bXMyMTMw");
    private static readonly string SecMS2131 = UsbDeviceInfoService.DecodeChipCode("bXMyMTMx");
    private static readonly string SecMacrosilicon = UsbDeviceInfoService.DecodeChipCode("bWFjcm9zaWxpY29u");

    /// <summary>
    /// 根据解码后的设备芯片族字符串返回策略
    /// </summary>
    public static DeviceStrategy ForChip(string chipFamily)
    {
        // Contains compares ordinally against the decoded fields as they stand, so these fields
        // only match if they are lowercase too; a null chipFamily throws here.
        var c = chipFamily.ToLowerInvariant();

        // 识别码说明见各静态字段定义

        // MS2109 系列：只支持 MJPEG，30fps
        if (c.Contains(SecMS2109))
        {
            // Checks run top to bottom, so the earliest branch wins: a string containing both
            // SecMS2130s and SecMS2130 returns the NV12 preset, because that branch is tested
            // first.
            return new DeviceStrategy("MJPEG", 30, false, false, 48000, null);
        }

        // MS2130s 系列：原生支持 NV12 Direct，120fps
        if (c.Contains(SecMS2130s) || c.Contains(SecMS2130sSlash))
        {
            return new DeviceStrategy("NV12", 120, true, true, 96000, null);
        }

        // 其他 MS213x 系列（如 MS2131）：自动选择编码，60fps
        if (c.Contains(SecMS2130) || c.Contains(SecMS2131) || c.Contains(SecMacrosilicon))
        {
            // Same values as the final fallback, so these identifiers change nothing today except
            // stopping the low-end check below from running.
            return new DeviceStrategy("auto", 60, false, false, 48000, null);
        }

        // 低端 / 老机芯（Actions AM8352 等）：优先 MJPEG，资源开销低，拖串流更稳
        if (c.Contains("actions") || c.Contains("am8352"))
        {
            // This is the only preset with a non-null QualityWarning, and its text is looked up
            // through L10n.L each time this branch is taken.
            return new DeviceStrategy("MJPEG", 30, false, false, 48000,
                L10n.L("windows/device/low_end_chip_warning"));
        }

        // 兜底：保持原有行为
        return new DeviceStrategy("auto", 60, false, false, 48000, null);
    }
}
