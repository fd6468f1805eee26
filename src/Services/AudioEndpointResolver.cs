using NAudio.CoreAudioApi;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;

namespace SelvoNor.Services;

/// <summary>
/// Finds the Windows capture endpoint that carries the audio of a video capture device: the
/// active capture endpoints are read from the system and AudioEndpointSelectionPolicy picks the
/// one that matches the device's USB identity. Where Windows audio is not reachable no endpoint
/// is found, which the policy reports as unresolved.
/// </summary>
internal static class AudioEndpointResolver
{
    // PKEY_Device_ContainerId: the physical device that the endpoint belongs to.
    private static readonly PropertyKey ContainerIdKey =
        new(new Guid("8c7ed206-3f8a-4827-b3ab-ae9e1faefc6c"), 2);

    public static AudioEndpointSelection Resolve(CaptureDevice device)
    {
        ArgumentNullException.ThrowIfNull(device);
        var identity = CaptureDeviceIdentityResolver.Resolve(device);
        var selection = AudioEndpointSelectionPolicy.Select(
            identity,
            EnumerateActiveCaptureEndpoints(),
            device.Name);
        Logger.Log(
            "Audio",
            $"endpoint for '{device.Name}': reason={selection.Reason} id={selection.EndpointId ?? "none"}");
        return selection;
    }

    /// <summary>Logs the default render endpoint, against which passthrough audio is played.</summary>
    public static void LogDefaultRenderAndProcessSession(string context)
    {
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            using var render = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            Logger.Log(
                "Audio",
                $"[{context}] default render='{render.FriendlyName}' id={render.ID} pid={Environment.ProcessId}");
        }
        catch (Exception ex)
        {
            Logger.Log("Audio", $"[{context}] default render unavailable: {ex.Message}");
        }
    }

    private static IReadOnlyList<AudioEndpointCandidate> EnumerateActiveCaptureEndpoints()
    {
        var candidates = new List<AudioEndpointCandidate>();
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            foreach (var endpoint in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
            {
                using (endpoint)
                {
                    var values = new List<string>();
                    string? containerId = null;
                    var properties = endpoint.Properties;
                    for (int i = 0; i < properties.Count; i++)
                    {
                        try
                        {
                            var property = properties[i];
                            var value = property.Value;
                            if (value is null) continue;
                            if (property.Key.formatId == ContainerIdKey.formatId &&
                                property.Key.propertyId == ContainerIdKey.propertyId)
                            {
                                containerId = value.ToString();
                            }
                            if (value is string text) values.Add(text);
                        }
                        catch
                        {
                            // A property that cannot be read is left out.
                        }
                    }
                    candidates.Add(new AudioEndpointCandidate(
                        endpoint.ID,
                        endpoint.FriendlyName,
                        values,
                        containerId));
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Audio", $"capture endpoint enumeration unavailable: {ex.Message}");
        }
        return candidates;
    }
}
