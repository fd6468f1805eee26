/*
 * Three HDR backends numbered from zero; a default value reads as Sdr.
 */
namespace SelvoNor.CoreLogic;

public enum GpuHdrBackend
{
    Sdr,
    ShaderToneMap,
    NvidiaRtxTrueHdr
}
