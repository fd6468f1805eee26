/*
 * Sends a receiver-presence datagram over UDP at a fixed interval until stopped. Start launches a
 * background loop that rebuilds its destination list on every round. The list holds the limited
 * broadcast address plus the directed broadcast address of each up, non-virtual, link-capable IPv4
 * interface. Stop cancels the loop's token.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

internal sealed class PririliaLinkReceiverPresenceBeacon : IDisposable
{
    private const int DiscoveryPort = 39872;
    private string _discoveryId = "";
    private CancellationTokenSource? _cts;

    public bool IsRunning => _cts != null;

    public void Start(string discoveryId)
    {
        // A second Start while running is ignored, even with a different discovery id.
        if (_cts != null) return;
        _discoveryId = discoveryId;
        _cts = new CancellationTokenSource();
        _ = LoopAsync(_cts.Token);
    }

    public void Stop()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }

    public void Dispose() => Stop();

    private async Task LoopAsync(CancellationToken cancellationToken)
    {
        // The payload is built once per Start and always reports the receiver as not busy.
        var payload = PririliaLinkDiscoveryV3.ReceiverPresence(_discoveryId, Environment.MachineName, "Windows", busy: false);
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // A fresh socket and destination list each round, so interfaces that come up or go
                // down are picked up.
                using var socket = new UdpClient(AddressFamily.InterNetwork);
                socket.EnableBroadcast = true;
                foreach (var destination in Destinations())
                {
                    try { await socket.SendAsync(payload, new IPEndPoint(destination, DiscoveryPort), cancellationToken); }
                    catch (SocketException) { /* interface may be down between snapshot and send */ }
                }
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                Logger.Log("PririliaLinkPresence", $"Presence beacon skipped ({ex.GetType().Name})");
            }
            // The wait is cancellable, so Stop ends the loop without waiting out the interval.
            try { await Task.Delay(PririliaLinkDiscoveryV3.PresenceInterval, cancellationToken); }
            catch (OperationCanceledException) { break; }
        }
    }

    private static IEnumerable<IPAddress> Destinations()
    {
        // The set removes duplicates when several interfaces share a broadcast address, so each
        // address is sent to once per round.
        var set = new HashSet<IPAddress> { IPAddress.Broadcast };
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (nic.OperationalStatus != OperationalStatus.Up) continue;
            var (transport, virtualAdapter) = WindowsPririliaLinkNetworkInspector.Classify(nic.NetworkInterfaceType, nic.Description);
            if (virtualAdapter || !PririliaLinkNetworkDiagnosis.CarriesLink(transport)) continue;
            foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
            {
                // IPv6 addresses and entries without an IPv4 mask cannot yield a directed
                // broadcast address.
                if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null) continue;
                var directed = PririliaLinkNetworkPolicy.DirectedBroadcast(unicast.Address, unicast.IPv4Mask);
                if (directed != null) set.Add(directed);
            }
        }
        return set;
    }
}
