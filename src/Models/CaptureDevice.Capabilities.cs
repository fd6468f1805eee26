namespace SelvoNor.Models;

/// <summary>The largest signal a capture device reports it can deliver (0 x 0 when none is known).</summary>
public sealed record CaptureDeviceCapabilityDetails(int MaxSignalWidth, int MaxSignalHeight);

public sealed partial class CaptureDevice
{
    /// <summary>
    /// The device's self-reported maximum signal size, read from the formats it reported when
    /// enumerated. Waits up to <paramref name="timeout"/> for the enumeration to fill them in.
    /// </summary>
    public async Task<CaptureDeviceCapabilityDetails> GetCapabilityDetailsAsync(TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (SupportedFormats.Count == 0 && DateTime.UtcNow < deadline)
            await Task.Delay(100).ConfigureAwait(false);
        var formats = SupportedFormats.ToList();
        return formats.Count == 0
            ? new CaptureDeviceCapabilityDetails(0, 0)
            : new CaptureDeviceCapabilityDetails(formats.Max(f => f.Width), formats.Max(f => f.Height));
    }
}
