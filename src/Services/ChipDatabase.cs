/*
 * Device brands and chip family identifiers, with Generic and Unknown as the zero defaults.
 */
namespace SelvoNor.Services;

// ════════════════════════════════════════════════════════════════
// 设备品牌
// ════════════════════════════════════════════════════════════════
public enum DeviceBrand
{
    Generic,   // 通用设备
    Pririlia,
    ThirdParty // 第三方设备
}

/// <summary>
/// Members name either a specific part, such as RealtekSav2503, or only a vendor, such as Realtek,
/// so both levels of detail exist side by side.
/// </summary>
public enum ChipFamily
{
    Unknown,
    MS2109,
    MS2130,
    MS2130S,
    MS2131,
    MS2131S,
    IteIt9320,
    IteIt9335,
    IteUsb9339,
    IteUgreen25173,
    IteIt9910,
    EtronEj511,
    RealtekSav2503,
    RealtekSav2505,
    RealtekGc553Pro,
    Realtek,
    Elgato,
    AVerMedia,
    Magewell,
    ActionsAm8352,
    CypressFx3,
    Blackmagic,
    YuanSc710,
    YuanSc720,
    VxisVx2758,
    RazerRipsaw,
    Sunplus,
    J5create
}
