/*
 * Contract for portrait landmark detection: a provider exposes a descriptor and analyzes a request
 * asynchronously with cancellation, and these enums describe capabilities, points and run status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

[Flags]
internal enum PortraitLandmarkCapabilities
{
    None = 0,
    FaceBounds = 1,
    SparseFivePoint = 2
}

/// <summary>
/// Numbering starts at 1, so a zero value names no point.
/// </summary>
internal enum PortraitLandmarkPointKind
{
    LeftEye = 1,
    RightEye = 2,
    NoseTip = 3,
    MouthLeft = 4,
    MouthRight = 5
}

internal enum PortraitLandmarkRunStatus
{
    Success,
    Busy,
    Unavailable,
    InvalidRequest,
    InvalidResult,
    Cancelled,
    Failed
}

internal interface IPortraitLandmarkProvider
{
    PortraitLandmarkProviderDescriptor Descriptor { get; }

    ValueTask<PortraitLandmarkResult> AnalyzeAsync(PortraitLandmarkRequest request, CancellationToken cancellationToken);
}
