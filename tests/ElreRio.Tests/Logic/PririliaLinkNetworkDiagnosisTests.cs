/*
 * Checks that PririliaLinkNetworkDiagnosis names a distinct cause for each failed connection
 * setup, from the stage, interfaces, VPN flag and peer address. It also checks how codes map to
 * wire names and localized resource keys.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class PririliaLinkNetworkDiagnosisTests
{
    /// <summary>
    /// Local network permission is always Unknown here, so only stage, VPN, peer and interfaces
    /// vary between cases.
    /// </summary>
    private static PririliaLinkNetworkDiagnosisCode Diagnose(PririliaLinkConnectionStage stage, string? peer, bool vpn = false,
        params PririliaLinkDiagnosisInterface[] interfaces) =>
        PririliaLinkNetworkDiagnosis.Diagnose(new(stage, interfaces, vpn, PririliaLinkLocalNetworkPermission.Unknown, peer));

    [Fact]
    public void Diagnose_NamesTheFirstCauseThatApplies()
    {
        var wifi = new PririliaLinkDiagnosisInterface(PririliaLinkDiagnosisTransport.Wifi, "192.168.1.20", 24, "wifi");
        var cell = new PririliaLinkDiagnosisInterface(PririliaLinkDiagnosisTransport.Cellular, "10.0.0.5", 8, "wwan");

        // The peer is a LAN address, but the only interface is cellular.
        Assert.Equal(PririliaLinkNetworkDiagnosisCode.CellularOnly, Diagnose(PririliaLinkConnectionStage.ConnectTimeout, "192.168.1.9", false, cell));
        Assert.Equal(PririliaLinkNetworkDiagnosisCode.PeerAddressUnsupported, Diagnose(PririliaLinkConnectionStage.ConnectTimeout, "8.8.8.8", false, wifi));
        Assert.Equal(PririliaLinkNetworkDiagnosisCode.DifferentSubnet, Diagnose(PririliaLinkConnectionStage.ConnectTimeout, "192.168.2.9", false, wifi));
        // Same subnet as 128 on the third octet's match, so only the VPN flag is left to blame.
        Assert.Equal(PririliaLinkNetworkDiagnosisCode.VpnMayBlock, Diagnose(PririliaLinkConnectionStage.ConnectTimeout, "192.168.1.9", true, wifi));
        // A refused connect, unlike a timeout, is diagnosed as nothing listening.
        Assert.Equal(PririliaLinkNetworkDiagnosisCode.PeerNotListening, Diagnose(PririliaLinkConnectionStage.ConnectRefused, "192.168.1.9", false, wifi));
        Assert.Equal("no_lan_ipv4", PririliaLinkNetworkDiagnosis.WireName(PririliaLinkNetworkDiagnosisCode.NoLanIPv4));
        Assert.Equal("pririlia_link/netdiag/different_subnet", PririliaLinkNetworkDiagnosisPresentation.ResourceKey("different_subnet"));
        // Neither generic code has a resource key of its own.
        Assert.Null(PririliaLinkNetworkDiagnosisPresentation.ResourceKey("unknown"));
        Assert.Null(PririliaLinkNetworkDiagnosisPresentation.ResourceKey("unreachable_unknown"));
        // For a preflight failure, UnreachableUnknown still gets a key: the general LAN
        // requirements hint.
        Assert.Equal("pririlia_link/lan_requirements_hint",
            PririliaLinkNetworkDiagnosisPresentation.PreflightFailureResourceKey(PririliaLinkNetworkDiagnosisCode.UnreachableUnknown));
    }
}
