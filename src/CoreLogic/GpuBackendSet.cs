namespace SelvoNor.CoreLogic;

/// <summary>
/// The backends a GPU can run, combined as flags.
/// </summary>
[Flags]
public enum GpuBackendSet
{
    None = 0,
    D3D11Shader = 1,
    SmoothBlend = 2,
    OpticalFlowCompute = 4,
    NvidiaRtxVsr = 8,
    NvidiaRtxTrueHdr = 16
}
