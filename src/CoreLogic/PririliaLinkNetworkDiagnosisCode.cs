/*
 * Codes for link network diagnosis: Ok as zero, or a permission, network, subnet, route or
 * reachability problem.
 */
using System.Net.NetworkInformation;

namespace SelvoNor.CoreLogic;

public enum PririliaLinkNetworkDiagnosisCode
{
    Ok,
    LocalNetworkPermissionDenied,
    CellularOnly,
    NoLocalNetwork,
    NoLanIPv4,
    PeerAddressUnsupported,
    DifferentSubnet,
    AmbiguousRoute,
    PeerNotListening,
    VpnMayBlock,
    SameSubnetUnreachable,
    UnreachableUnknown
}
