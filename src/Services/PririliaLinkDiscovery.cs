/*
 * Announces this Windows machine as a DNS-SD "_pririlia-receiver._tcp" service and browses the
 * local domain for other such receivers. The publisher binds a listener on a system-chosen port,
 * attaches TXT attributes from PririliaLinkDiscoveryV3.BonjourTxtRecord and registers the
 * instance. A generation counter lets Stop cancel a Start that is still awaiting. The browser
 * merges partial watcher updates per device, parses the TXT pairs and keeps only receivers that
 * parse and report a Bonjour-only platform. It raises Changed with a copied list outside its lock.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

public sealed class ReplayStateChangedEventArgs(bool isRunning) : EventArgs
{
    public bool IsRunning { get; } = isRunning;
}

internal sealed class PririliaLinkBonjourPresencePublisher : IDisposable
{
    private global::Windows.Networking.Sockets.StreamSocketListener? _listener;
    private global::Windows.Networking.ServiceDiscovery.Dnssd.DnssdServiceInstance? _instance;
    /// <summary>
    /// Start and Stop both increment this; an awaiting Start compares its captured value to detect
    /// that Stop or another Start ran meanwhile, and then abandons registration.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Callers cannot await this async void method, so failures are only logged; while a listener
    /// exists, further calls return at once.
    /// </summary>
    public async void Start(string discoveryId)
    {
        if (_listener is not null) return;
        int generation = ++_generation;
        var listener = new global::Windows.Networking.Sockets.StreamSocketListener();
        // Stored before the first await so that a second Start during binding sees it and returns.
        _listener = listener;
        try
        {
            // An empty service name lets the system pick the port, which is then read back for the
            // instance.
            await listener.BindServiceNameAsync("");
            // Stop may have disposed the listener during the bind, so registration is skipped.
            if (generation != _generation) return;
            var instance = new global::Windows.Networking.ServiceDiscovery.Dnssd.DnssdServiceInstance(
                discoveryId + "._pririlia-receiver._tcp.local", null,
                ushort.Parse(listener.Information.LocalPort));
            foreach (var (key, value) in PririliaLinkDiscoveryV3.BonjourTxtRecord(discoveryId,
                Environment.MachineName, "Windows", false))
            {
                // A repeated key overwrites the earlier value.
                instance.TextAttributes[key] = value;
            }
            await instance.RegisterStreamSocketListenerAsync(listener);
            if (generation != _generation) return;
            _instance = instance;
        }
        catch (Exception ex)
        {
            Logger.Log("PririliaLinkBonjour", $"Presence registration skipped ({ex.GetType().Name})");
        }
    }

    public void Stop()
    {
        _generation++;
        _instance = null;
        // Disposal errors are swallowed so that Stop always clears the field.
        try { _listener?.Dispose(); } catch { }
        _listener = null;
    }

    public void Dispose() => Stop();
}

internal sealed class PririliaLinkBonjourReceiverBrowser : IDisposable
{
    private const string DnssdProtocolId = "{4526e8c1-8aac-4153-9b16-55e86ada0e54}";
    /// <summary>
    /// Requested so that Added and Updated events carry the instance name and TXT attributes.
    /// </summary>
    private static readonly string[] Properties =
    [
        "System.Devices.Dnssd.InstanceName", "System.Devices.Dnssd.TextAttributes"
    ];
    private readonly object _gate = new();
    private readonly Dictionary<string, PririliaLinkNearbyReceiver> _byDeviceId = new(StringComparer.Ordinal);
    // Last known properties per device, since updates carry only the properties that changed.
    private readonly Dictionary<string, Dictionary<string, object>> _propertiesByDeviceId = new(StringComparer.Ordinal);
    private global::Windows.Devices.Enumeration.DeviceWatcher? _watcher;
    public event EventHandler<IReadOnlyList<PririliaLinkNearbyReceiver>>? Changed;

    public void Start()
    {
        if (_watcher is not null) return;
        try
        {
            // Matches only local-domain instances of the same service type the publisher
            // registers.
            const string query =
                $"System.Devices.AepService.ProtocolId:={DnssdProtocolId} " +
                "AND System.Devices.Dnssd.Domain:=\"local\" " +
                "AND System.Devices.Dnssd.ServiceName:=\"_pririlia-receiver._tcp\"";
            var watcher = global::Windows.Devices.Enumeration.DeviceInformation.CreateWatcher(
                query, Properties,
                global::Windows.Devices.Enumeration.DeviceInformationKind.AssociationEndpointService);
            // Watcher events can arrive concurrently, so each handler takes _gate before touching
            // shared state.
            watcher.Added += (_, info) => Upsert(info.Id, info.Properties);
            watcher.Updated += (_, update) => Upsert(update.Id, update.Properties);
            watcher.Removed += (_, update) => Remove(update.Id);
            _watcher = watcher;
            watcher.Start();
        }
        catch (Exception ex)
        {
            // Cleared so that a later Start can retry.
            _watcher = null;
            Logger.Log("PririliaLinkBonjour", $"Receiver browsing skipped ({ex.GetType().Name})");
        }
    }

    public void Stop()
    {
        try
        {
            // Stop is only called in these two states; other states leave the watcher as it is.
            if (_watcher?.Status is global::Windows.Devices.Enumeration.DeviceWatcherStatus.Started or
                global::Windows.Devices.Enumeration.DeviceWatcherStatus.EnumerationCompleted)
            {
                _watcher.Stop();
            }
        }
        catch { }
        _watcher = null;
        // No Changed event is raised here; after a restart, the lists are rebuilt from fresh Added
        // events.
        lock (_gate) { _byDeviceId.Clear(); _propertiesByDeviceId.Clear(); }
    }

    public void Dispose() => Stop();

    private void Upsert(string deviceId, IReadOnlyDictionary<string, object> properties)
    {
        IReadOnlyList<PririliaLinkNearbyReceiver>? snapshot = null;
        lock (_gate)
        {
            if (!_propertiesByDeviceId.TryGetValue(deviceId, out var merged))
            {
                merged = new Dictionary<string, object>(StringComparer.Ordinal);
                _propertiesByDeviceId[deviceId] = merged;
            }
            foreach (var (key, item) in properties) merged[key] = item;
            // A copy is taken under the lock so parsing can read it unlocked while other events
            // keep updating the merged map.
            properties = new Dictionary<string, object>(merged, StringComparer.Ordinal);
        }
        var attributes = new Dictionary<string, string>(StringComparer.Ordinal);
        if (properties.TryGetValue("System.Devices.Dnssd.TextAttributes", out var value) &&
            value is string[] pairs)
        {
            foreach (var pair in pairs)
            {
                // "id=abc" gives key "id", value "abc"; "a=b=c" gives "a" and "b=c"; "flag" and
                // "=x" are skipped because the separator must follow at least one character.
                int separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    attributes[pair[..separator]] = pair[(separator + 1)..];
                }
            }
        }
        string? instanceName = properties.TryGetValue(
            "System.Devices.Dnssd.InstanceName", out var instanceValue)
            ? instanceValue as string
            : null;
        lock (_gate)
        {
            // Accepted only with an instance name, a successful parse stamped with the current UTC
            // time, and a Bonjour-only platform; otherwise any earlier entry for the device is
            // dropped.
            if (instanceName is not null &&
                PririliaLinkDiscoveryV3.TryParseBonjour(
                    instanceName, attributes, DateTime.UtcNow, out var receiver) &&
                receiver is not null &&
                PririliaLinkDiscoveryV3.IsBonjourOnlyPlatform(receiver.Platform))
            {
                _byDeviceId[deviceId] = receiver;
            }
            else if (!_byDeviceId.Remove(deviceId))
            {
                // Nothing was stored or removed, so the list is unchanged and no event fires.
                return;
            }
            snapshot = [.. _byDeviceId.Values];
        }
        // Raised outside the lock so handlers do not run while holding _gate.
        Changed?.Invoke(this, snapshot);
    }

    private void Remove(string deviceId)
    {
        IReadOnlyList<PririliaLinkNearbyReceiver> snapshot;
        lock (_gate)
        {
            // Merged properties are dropped even for devices never accepted; the event fires only
            // if the accepted list changed.
            _propertiesByDeviceId.Remove(deviceId);
            if (!_byDeviceId.Remove(deviceId)) return;
            snapshot = [.. _byDeviceId.Values];
        }
        Changed?.Invoke(this, snapshot);
    }
}
