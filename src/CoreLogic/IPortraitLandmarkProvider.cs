/*
 * Contract pairing a descriptor property with a cancellable AnalyzeAsync that returns its result
 * as a ValueTask.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

internal interface IPortraitLandmarkProvider
{
    PortraitLandmarkProviderDescriptor Descriptor { get; }

    ValueTask<PortraitLandmarkResult> AnalyzeAsync(PortraitLandmarkRequest request, CancellationToken cancellationToken);
}
