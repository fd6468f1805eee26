/*
 * Declares plain data carriers for GPU facts: the identity and memory of each adapter, plus a
 * probe result describing the rendering adapter, driver and RTX feature state. Neither type has
 * behavior beyond record equality and init-only assignment.
 */
namespace SelvoNor.CoreLogic
{
    public readonly record struct GpuAdapterFacts(
        uint VendorId,
        uint DeviceId,
        string Name,
        uint LuidLow,
        int LuidHigh,
        bool IsIntegrated,
        ulong DedicatedVramBytes);

    /// <summary>
    /// All properties are init-only, so values are set once by an object initializer or copied and
    /// changed with a with-expression.
    /// </summary>
    public sealed record GpuCapabilityFacts
    {
        public bool HasProbe { get; init; }
        public uint VendorId { get; init; }
        public uint DeviceId { get; init; }
        /// <summary>
        /// Empty by default, so an instance created without a name does not carry null.
        /// </summary>
        public string AdapterName { get; init; } = string.Empty;
        public bool IsHardwareDevice { get; init; }
        public bool HasRenderDevice { get; init; }
        public bool IsIntegrated { get; init; }
        public bool HasDiscreteAdapterOnSystem { get; init; }
        public ulong DedicatedVramBytes { get; init; }
        public ulong DriverUmdVersion { get; init; }
        public int FeatureLevel { get; init; }
        public bool CrossAdapterPresentLikely { get; init; }
        public uint RenderLuidLow { get; init; }
        public int RenderLuidHigh { get; init; }
        public uint RequestedLuidLow { get; init; }
        public int RequestedLuidHigh { get; init; }
        public GpuAdapterSelectionReason AdapterSelectionReason { get; init; }

        public bool RtxVsrProbeReady { get; init; }
        /// <summary>
        /// Null leaves support unreported, which is distinct from false.
        /// </summary>
        public bool? RtxVsrDriverSupported { get; init; }
        public bool? RtxTrueHdrDriverSupported { get; init; }
        public int? ActiveSrEngine { get; init; }
        public int? ActiveFrameGenMultiplier { get; init; }
        public int? ActiveFrameGenAlgorithm { get; init; }
    }
}
