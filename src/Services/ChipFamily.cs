/*
 * Enumerates capture chip families by vendor and model, plus device brand groupings; Unknown and
 * Generic are the default values, used when no specific family or brand applies.
 */
namespace SelvoNor.Services;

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

public enum DeviceBrand
{
    Generic,
    Pririlia,
    ThirdParty
}
