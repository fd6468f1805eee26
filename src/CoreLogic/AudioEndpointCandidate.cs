using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// An audio endpoint together with the identifying properties and format
/// details used to match it against a capture device.
/// </summary>
public sealed record AudioEndpointCandidate(
    string Id,
    string FriendlyName,
    IReadOnlyList<string> PropertyValues,
    string? ContainerId = null,
    string? UsbInstanceStem = null,
    int SampleRate = 0,
    int BitsPerSample = 0,
    int Channels = 0);
