namespace SelvoNor.Services;

/// <summary>
/// GPU telemetry the source bar's info panel reads. No GPU counter source is joined to this
/// monitor, so it reports no telemetry (HasGpuTelemetry false) and the panel leaves the GPU rows out.
/// </summary>
public sealed partial class SystemMonitorService
{
    public bool HasGpuTelemetry => false;

    public string? GpuName => null;

    public double GpuUsage => 0;

    public double GpuMemControllerUsage => 0;

    public double GpuEncoderUsage => 0;

    public double GpuTempC => 0;

    public long VramUsedMB => 0;

    public long VramTotalMB => 0;

    /// <summary>Nothing to sample: there is no GPU counter source.</summary>
    public void RefreshGpuTelemetryIfDue()
    {
    }
}
