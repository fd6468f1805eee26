using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SelvoNor.CoreLogic;

/// <summary>One IPv4 address of an up adapter (IPv4 null for a carrying adapter without one).</summary>
public sealed record PririliaLinkDiagnosisInterface(
    PririliaLinkDiagnosisTransport Transport,
    string? IPv4,
    int? PrefixLength,
    string InterfaceId);

/// <summary>What the host observed when a Link connection was tried.</summary>
public sealed record PririliaLinkNetworkDiagnosisInput(
    PririliaLinkConnectionStage Stage,
    IReadOnlyList<PririliaLinkDiagnosisInterface> Interfaces,
    bool VpnActive,
    PririliaLinkLocalNetworkPermission Permission,
    string? PeerHost);

/// <summary>
/// Pure diagnosis of why a LAN Link connection fails, from the adapters the host sees and how far
/// the connection got. The first cause that applies wins.
/// </summary>
public static class PririliaLinkNetworkDiagnosis
{
    /// <summary>Wi-Fi, Ethernet and a hotspot can carry the Link; cellular and others cannot.</summary>
    public static bool CarriesLink(PririliaLinkDiagnosisTransport transport) =>
        transport is PririliaLinkDiagnosisTransport.Wifi
            or PririliaLinkDiagnosisTransport.Ethernet
            or PririliaLinkDiagnosisTransport.Hotspot;

    /// <summary>An IPv4 literal in a private (10/8, 172.16/12, 192.168/16) or link-local range.</summary>
    public static bool IsLanIPv4(string? host)
    {
        if (!IPAddress.TryParse(host, out var address) || address.AddressFamily != AddressFamily.InterNetwork) return false;
        var b = address.GetAddressBytes();
        return b[0] == 10
            || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
            || (b[0] == 192 && b[1] == 168)
            || (b[0] == 169 && b[1] == 254);
    }

    /// <summary>The code in snake case, as shown in resource keys: DifferentSubnet is "different_subnet".</summary>
    public static string WireName(PririliaLinkNetworkDiagnosisCode code)
    {
        var name = code.ToString();
        var wire = new StringBuilder(name.Length + 8);
        for (var i = 0; i < name.Length; i++)
        {
            // A capital starts a new word unless it continues an acronym (IPv4, LAN).
            if (char.IsUpper(name[i]) && i > 0 && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1])))
                wire.Append('_');
            wire.Append(char.ToLowerInvariant(name[i]));
        }
        return wire.ToString();
    }

    public static PririliaLinkNetworkDiagnosisCode Diagnose(PririliaLinkNetworkDiagnosisInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (input.Permission == PririliaLinkLocalNetworkPermission.Denied)
            return PririliaLinkNetworkDiagnosisCode.LocalNetworkPermissionDenied;

        var carrying = input.Interfaces.Where(entry => CarriesLink(entry.Transport)).ToList();
        if (carrying.Count == 0)
            return input.Interfaces.Any(entry => entry.Transport == PririliaLinkDiagnosisTransport.Cellular)
                ? PririliaLinkNetworkDiagnosisCode.CellularOnly
                : PririliaLinkNetworkDiagnosisCode.NoLocalNetwork;
        var lan = carrying.Where(entry => IsLanIPv4(entry.IPv4)).ToList();
        if (lan.Count == 0) return PririliaLinkNetworkDiagnosisCode.NoLanIPv4;
        if (!IsLanIPv4(input.PeerHost)) return PririliaLinkNetworkDiagnosisCode.PeerAddressUnsupported;

        // The peer must share a subnet with a carrying adapter; sharing it with several distinct
        // adapters leaves the route to chance.
        var sameSubnet = lan.Where(entry => SameSubnet(entry, input.PeerHost!)).ToList();
        if (sameSubnet.Count == 0) return PririliaLinkNetworkDiagnosisCode.DifferentSubnet;
        if (sameSubnet.Select(entry => entry.InterfaceId).Distinct(StringComparer.Ordinal).Count() > 1)
            return PririliaLinkNetworkDiagnosisCode.AmbiguousRoute;

        return input.Stage switch
        {
            PririliaLinkConnectionStage.ConnectRefused => PririliaLinkNetworkDiagnosisCode.PeerNotListening,
            PririliaLinkConnectionStage.ConnectTimeout => input.VpnActive
                ? PririliaLinkNetworkDiagnosisCode.VpnMayBlock
                : PririliaLinkNetworkDiagnosisCode.SameSubnetUnreachable,
            _ => PririliaLinkNetworkDiagnosisCode.Ok,
        };
    }

    /// <summary>Without a known prefix a /24 is assumed, the usual home LAN.</summary>
    private static bool SameSubnet(PririliaLinkDiagnosisInterface entry, string peerHost)
    {
        if (!IPAddress.TryParse(entry.IPv4, out var local) || !IPAddress.TryParse(peerHost, out var peer)) return false;
        var prefix = entry.PrefixLength ?? 24;
        var mask = prefix >= 32 ? uint.MaxValue : ~(uint.MaxValue >> prefix);
        return (ToUInt(local) & mask) == (ToUInt(peer) & mask);
    }

    private static uint ToUInt(IPAddress address)
    {
        var b = address.GetAddressBytes();
        return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
    }
}
