namespace SelvoNor.Services;

public sealed partial class CaptureService
{
    /// <summary>How long a capability read waits for the device's reported formats.</summary>
    public static readonly TimeSpan KsCapJackBufferTimeout = TimeSpan.FromSeconds(2);
}
