using System.Runtime.InteropServices;

namespace SelvoNor.CoreLogic;

/// <summary>The frame-source identity stamped onto a job and onto its result. It carries
/// <c>Workspace:Source:Owner:OwnerGeneration:SessionGeneration:SourceToken:SampleTime</c>,
/// so a late result can be matched to the exact portrait frame it analysed.</summary>
/// <remarks>Equality is EXACT: SampleTime is included, so a frame-source restart that reuses a session /
/// source token but advances the sample time produces a DIFFERENT identity.</remarks>
[StructLayout(LayoutKind.Auto)]
internal readonly record struct PortraitLandmarkSampleIdentity(
    PortraitBeautyAnalysisOwner Workspace,
    int Source,
    Guid Owner,
    long OwnerGeneration,
    long SessionGeneration,
    ulong SourceToken,
    ulong SampleTime);
