namespace SelvoNor.Services;

/// <summary>
/// GPU telemetry of the system monitor, read by the info panel and the performance advisor. A
/// stand-in: the adapter name is read from DXGI once; the GPU load, memory, temperature and encoder
/// counters (Windows performance counters) are not read here, so HasGpuTelemetry stays false and
/// the callers hide those rows.
/// </summary>
public sealed partial class SystemMonitorService
{
    private bool _gpuNameRead;

    public bool HasGpuTelemetry { get; private set; }

    public string? GpuName { get; private set; }

    public double GpuUsage { get; private set; }

    public double GpuMemControllerUsage { get; private set; }

    public long VramUsedMB { get; private set; }

    public long VramTotalMB { get; private set; }

    public double GpuTempC { get; private set; }

    public double GpuEncoderUsage { get; private set; }

    /// <summary>Reads the primary adapter's name on first use.</summary>
    public void RefreshGpuTelemetryIfDue()
    {
        if (_gpuNameRead) return;
        _gpuNameRead = true;
        try
        {
            using var factory = Vortice.DXGI.DXGI.CreateDXGIFactory1<Vortice.DXGI.IDXGIFactory1>();
            if (factory.EnumAdapters1(0, out var adapter).Success)
            {
                using (adapter) GpuName = adapter.Description1.Description;
            }
        }
        catch (Exception ex)
        {
            SelvoNor.Helpers.Logger.Log("SystemMonitor", $"GPU name unavailable: {ex.Message}");
        }
    }
}
