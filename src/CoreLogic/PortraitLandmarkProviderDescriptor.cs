using System.Runtime.InteropServices;

namespace SelvoNor.CoreLogic;

/// <summary>Static identity of one detection provider: contract version, provider id, model identity,
/// the capability set and the largest input dimension it accepts.</summary>
[StructLayout(LayoutKind.Auto)]
internal readonly record struct PortraitLandmarkProviderDescriptor(
    int ContractVersion,
    string ProviderId,
    string ModelIdentity,
    PortraitLandmarkCapabilities Capabilities,
    int MaxInputDimension);
