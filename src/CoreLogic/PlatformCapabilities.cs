namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Reports which GPU pipelines are actually available on the current device.
    /// Off is always supported; vendor-specific pipelines (Nvidia VSR, MetalFX,
    /// Snapdragon GSR, Direct3D SuperRes, Vulkan FSR, D3D11 Lanczos/CAS,
    /// OpenGL ES 3.0 Lanczos/CAS, NVOF, DirectML RIFE, Apple VideoToolbox ML
    /// interpolation, D3D11 Pyramid Optical Flow, CausalBlend30To60, HDR tone mapping
    /// and temporal noise reduction) must be explicitly opted in by the host build.
    /// </summary>
    public sealed record PlatformCapabilities
    {
        /// <summary>
        /// Every flag defaults to false, so a capability is unavailable until the host sets it.
        /// </summary>
        public bool DirectSr { init; get; }
        public bool NvidiaRtxVsr { init; get; }
        public bool AmdFsr2 { init; get; }
        public bool AppleVtMlSr { init; get; }
        public bool AppleMetalFXTemporal { init; get; }
        public bool AppleMetalFXSpatial { init; get; }
        public bool SnapdragonGsr2 { init; get; }
        public bool VulkanFsr { init; get; }
        public bool D3D11Lanczos2Cas { init; get; }
        public bool Gles3Lanczos2Cas { init; get; }
        public bool NvidiaNvof { init; get; }
        public bool DirectMlRife { init; get; }
        public bool AppleVtMlInterpolation { init; get; }
        public bool D3D11PyramidOpticalFlow { init; get; }
        /// <summary>
        /// This flag feeds the frame-generation check only; no super-resolution backend reads it.
        /// </summary>
        public bool CausalBlend30To60 { init; get; }
        /// <summary>
        /// HdrToneMap and TemporalNr are not read by either Supports overload; callers must check
        /// them directly.
        /// </summary>
        public bool HdrToneMap { init; get; }
        public bool TemporalNr { init; get; }

        /// <summary>
        /// Off is always supported, and any backend not listed here maps to false rather than
        /// throwing.
        /// </summary>
        public bool Supports(SuperResBackend backend)
            => backend switch
            {
                SuperResBackend.Off => true,
                SuperResBackend.DirectSr => DirectSr,
                SuperResBackend.NvidiaRtxVsr => NvidiaRtxVsr,
                SuperResBackend.AmdFsr2 => AmdFsr2,
                SuperResBackend.AppleVtMlSr => AppleVtMlSr,
                SuperResBackend.AppleMetalFXTemporal => AppleMetalFXTemporal,
                SuperResBackend.AppleMetalFXSpatial => AppleMetalFXSpatial,
                SuperResBackend.SnapdragonGsr2 => SnapdragonGsr2,
                SuperResBackend.VulkanFsr => VulkanFsr,
                SuperResBackend.D3D11Lanczos2Cas => D3D11Lanczos2Cas,
                SuperResBackend.Gles3Lanczos2Cas => Gles3Lanczos2Cas,
                _ => false,
            };

        /// <summary>
        /// Same rule as the super-resolution overload: Off is true, unlisted backends are false.
        /// </summary>
        public bool Supports(FrameGenBackend backend)
            => backend switch
            {
                FrameGenBackend.Off => true,
                FrameGenBackend.NvidiaNvof => NvidiaNvof,
                FrameGenBackend.DirectMlRife => DirectMlRife,
                FrameGenBackend.AppleVtMlInterpolation => AppleVtMlInterpolation,
                FrameGenBackend.D3D11PyramidOpticalFlow => D3D11PyramidOpticalFlow,
                FrameGenBackend.CausalBlend30To60 => CausalBlend30To60,
                _ => false,
            };
    }
}
