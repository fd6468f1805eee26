/*
 * Nineteen GPU family kinds grouped by vendor and numbered from zero; a default value reads as
 * Unknown.
 */
namespace SelvoNor.CoreLogic;

public enum GpuFamilyKind
{
    Unknown,
    Software,
    NvidiaPreRtx,
    NvidiaRtx20,
    NvidiaRtx30,
    NvidiaRtx40,
    NvidiaRtx50,
    AmdLegacy,
    AmdRx5000,
    AmdRx6000,
    AmdRx7000,
    AmdRx9000,
    AmdIntegrated,
    IntelIntegrated,
    IntelArcAlchemist,
    IntelArcBattlemage,
    IntelOther,
    OtherDiscrete,
    OtherIntegrated
}
