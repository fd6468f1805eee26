using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace SelvoNor.CoreLogic
{
    /// <summary>Live Windows adapter probe for the ONE-SHOT <c>pririlia_link</c> hint (D228) —
    /// OBSERVATION ONLY. Enumerates the up adapters, classifies each one's media
    /// (<see cref="Classify"/>, the load-bearing mapping), and feeds plain data into
    /// <see cref="PririliaLinkNetworkDiagnosis"/>. No adapter state is ever changed:
    /// no mode switching, no route or firewall changes, no virtual-adapter creation, no
    /// persistent registry writes. Best-effort by contract — an enumeration failure drops the
    /// adapter data instead of throwing.</summary>
    public static class WindowsPririliaLinkNetworkInspector
    {
        /// <summary>VPN / tunnel product markers matched against the adapter description. Like
        /// every classifier the text only ever produces the INFORMATIONAL <c>vpnActive</c>
        /// flag, never a reason code.</summary>
        private static readonly string[] VpnMarkers =
        {
            "vpn", "tap-windows", "wintun", "wireguard", "openvpn", "tailscale", "zerotier",
            "fortinet", "anyconnect", "globalprotect", "clash", "tunnel",
        };

        /// <summary>Hypervisor / container virtual switches — platform plumbing, classified
        /// <c>other</c> (never WiFi/Ethernet).</summary>
        private static readonly string[] VirtualSwitchMarkers =
        {
            "hyper-v", "vethernet", "vmware", "virtualbox", "docker", "wsl", "loopback", "bluetooth",
        };

        /// <summary>Classify one adapter's media from its OBSERVED type + description:
        /// VPN/tunnel types and description markers classify <see cref="PririliaLinkDiagnosisTransport.Other"/>
        /// and set the informational <c>vpnActive</c> flag; the virtual Wi-Fi Direct adapter is
        /// <c>hotspot</c>; virtual switches and the platform <c>Loopback</c> classify
        /// <c>other</c>; the native PLATFORM types map onto WiFi/Ethernet/Cellular. Anything
        /// unclassified is <see cref="PririliaLinkDiagnosisTransport.Other"/> — never defaulted to
        /// WiFi/Ethernet.</summary>
        public static (PririliaLinkDiagnosisTransport Transport, bool VpnActive) Classify(
            NetworkInterfaceType type, string description)
        {
            // Lower-casing once lets every marker below stay lower-case and match with ordinal
            // comparison; a null description becomes empty and matches no marker.
            var text = (description ?? string.Empty).ToLowerInvariant();
            // VPN detection runs first, so a tunnel whose description also names a virtual switch
            // or Wi-Fi Direct still sets the VPN flag.
            if (type == NetworkInterfaceType.Ppp || type == NetworkInterfaceType.Tunnel ||
                VpnMarkers.Any(marker => text.Contains(marker, StringComparison.Ordinal)))
            {
                return (PririliaLinkDiagnosisTransport.Other, true);
            }
            if (VirtualSwitchMarkers.Any(marker => text.Contains(marker, StringComparison.Ordinal)))
            {
                return (PririliaLinkDiagnosisTransport.Other, false);
            }
            // Wi-Fi Direct virtual adapters report a Wi-Fi type, so the text check must come
            // before the type switch or they would classify as Wifi.
            if (text.Contains("wi-fi direct virtual", StringComparison.Ordinal))
            {
                return (PririliaLinkDiagnosisTransport.Hotspot, false);
            }
            // Only these native types map onto a carrying transport; any other type, for example
            // Loopback or an unlisted Ethernet variant, falls through to Other.
            return type switch
            {
                NetworkInterfaceType.Wireless80211 =>
                    (PririliaLinkDiagnosisTransport.Wifi, false),
                NetworkInterfaceType.Ethernet or NetworkInterfaceType.Ethernet3Megabit or
                    NetworkInterfaceType.FastEthernetT or NetworkInterfaceType.FastEthernetFx or
                    NetworkInterfaceType.GigabitEthernet =>
                    (PririliaLinkDiagnosisTransport.Ethernet, false),
                NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 =>
                    (PririliaLinkDiagnosisTransport.Cellular, false),
                _ => (PririliaLinkDiagnosisTransport.Other, false),
            };
        }

        /// <summary>Probe the live host and hand the observed adapters to the pure
        /// <see cref="PririliaLinkNetworkDiagnosis"/>.</summary>
        public static PririliaLinkNetworkDiagnosisCode Diagnose(PririliaLinkConnectionStage stage, string? peerHost)
        {
            var entries = new List<PririliaLinkDiagnosisInterface>();
            var vpnActive = false;
            try
            {
                foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Down adapters and the platform loopback never carry the link, so they are
                    // skipped before any address work.
                    if (adapter.OperationalStatus != OperationalStatus.Up ||
                        adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    var (transport, isVpn) = Classify(adapter.NetworkInterfaceType, adapter.Description);
                    var hasIpv4 = false;
                    // One entry per IPv4 unicast address, so a multi-homed adapter contributes
                    // several entries that share the same adapter Id.
                    foreach (var address in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            continue;
                        }
                        hasIpv4 = true;
                        // PrefixLength can report 0 for a misconfigured adapter; a 0-bit snapshot
                        // prefix would mean the whole IPv4 space and trigger the LAN-like
                        // mismatch over-warnings. Scopes are 1-32 bits, so clamp to that.
                        int? prefix = address.PrefixLength >= 1 && address.PrefixLength <= 32
                            ? address.PrefixLength : null;
                        entries.Add(new PririliaLinkDiagnosisInterface(
                            transport, address.Address.ToString(), prefix, adapter.Id));
                    }
                    // A VPN adapter only raises the flag when it actually holds an IPv4 address;
                    // an idle tunnel without one leaves vpnActive false.
                    if (hasIpv4 && isVpn)
                    {
                        vpnActive = true;
                    }
                    else if (!hasIpv4 && PririliaLinkNetworkDiagnosis.CarriesLink(transport))
                    {
                        entries.Add(new PririliaLinkDiagnosisInterface(transport, null, null, adapter.Id));
                    }
                }
            }
            catch (NetworkInformationException)
            {
                // The contract is "no throw into the UI thread": a mid-snapshot adapter
                // change (NI_E_DATA_NOT_AVAILABLE) can surface as NetworkInformationException
                // from various properties. Drop the partial snapshot.
                entries.Clear();
            }
            // The egress lookup runs even after a failed snapshot; with no entries the match below
            // fails and nothing is rewritten.
            var egress = EgressLocalAddress(peerHost);
            // Kernel selected this local address to reach the peer — mark the link-carrying
            // entries as the kernel's egress choice.
            if (egress != null && entries.Any(entry =>
                PririliaLinkNetworkDiagnosis.CarriesLink(entry.Transport) && entry.IPv4 == egress))
            {
                // Every link-carrying entry is relabelled, not just the matching one, once the
                // kernel's chosen address is found among them; other transports keep their adapter
                // Id.
                entries = entries.Select(entry => PririliaLinkNetworkDiagnosis.CarriesLink(entry.Transport)
                    ? entry with { InterfaceId = "kernel-egress" }
                    : entry).ToList();
            }
            // Local-network permission is passed as Unknown because this probe never reads it.
            return PririliaLinkNetworkDiagnosis.Diagnose(new PririliaLinkNetworkDiagnosisInput(
                stage, entries, vpnActive, PririliaLinkLocalNetworkPermission.Unknown, peerHost));
        }

        /// <summary>In a LAN-like connect only: the local address the kernel picks to reach the
        /// peer. A connected UDP probe sends nothing. Any error → no egress evidence.</summary>
        private static string? EgressLocalAddress(string? peerHost)
        {
            // Only LAN-like IPv4 peers are probed; a hostname or a public address gets no egress
            // evidence.
            if (!PririliaLinkNetworkDiagnosis.IsLanIPv4(peerHost) ||
                !IPAddress.TryParse(peerHost, out var peer))
            {
                return null;
            }
            try
            {
                using var probe = new System.Net.Sockets.Socket(
                    System.Net.Sockets.AddressFamily.InterNetwork,
                    System.Net.Sockets.SocketType.Dgram,
                    System.Net.Sockets.ProtocolType.Udp);
                // Connect on a UDP socket only fixes the route and local endpoint, so no datagram
                // leaves the host; port 9 is just a placeholder destination port.
                probe.Connect(peer, 9);
                return (probe.LocalEndPoint as IPEndPoint)?.Address.ToString();
            }
            catch (System.Net.Sockets.SocketException)
            {
                return null;
            }
        }
    }
}
