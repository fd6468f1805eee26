/*
 * Three SR backends numbered from zero; a default value reads as None.
 */
namespace SelvoNor.CoreLogic;

public enum GpuSrBackend
{
    None,
    D3D11Shader,
    NvidiaRtxVsr
}
