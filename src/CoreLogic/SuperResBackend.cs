/*
 * Super-resolution backends across vendors and platforms, with Off as the zero default.
 */
using System.Security.Cryptography;

namespace SelvoNor.CoreLogic;

public enum SuperResBackend
{
    Off,
    DirectSr,
    NvidiaRtxVsr,
    AmdFsr2,
    AppleVtMlSr,
    AppleMetalFXTemporal,
    AppleMetalFXSpatial,
    SnapdragonGsr2,
    VulkanFsr,
    D3D11Lanczos2Cas,
    Gles3Lanczos2Cas
}
