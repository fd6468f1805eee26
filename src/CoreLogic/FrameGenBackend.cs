namespace SelvoNor.CoreLogic;

/// <summary>
/// Off is zero, so a default backend value means no frame generation.
/// </summary>
public enum FrameGenBackend
{
    Off,
    NvidiaNvof,
    DirectMlRife,
    AppleVtMlInterpolation,
    D3D11PyramidOpticalFlow,
    CausalBlend30To60
}
