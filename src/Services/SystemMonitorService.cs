using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// Samples this process's CPU use and the system memory load every two seconds and grades the
/// machine's health from them (CPU over 80 %, memory over 85 %: the HUD's limits). Readings are
/// published on the thread that created the service.
/// </summary>
public sealed partial class SystemMonitorService : ObservableObject, IDisposable
{
    private static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(2);
    private readonly DispatcherQueue? _dispatcher = DispatcherQueue.GetForCurrentThread();
    private readonly System.Threading.Timer _timer;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private TimeSpan _lastCpuTime;
    private TimeSpan _lastWallTime;
    private readonly HashSet<StudioResourcePressureAction> _enabledConsumers = new();

    /// <summary>Raised for a resource-pressure decision; a handler returns true once it acted.</summary>
    internal event Func<ResourcePressureDecision, bool>? SmartDegradeTriggered;

    /// <summary>Raised when delivered frames stall.</summary>
    public event Action? FrameStalled;

    [ObservableProperty] private double _cpuUsage;
    [ObservableProperty] private double _memoryUsage;
    [ObservableProperty] private ThermalState _thermalState = ThermalState.Normal;
    [ObservableProperty] private HealthGrade _healthGrade = HealthGrade.Excellent;
    [ObservableProperty] private double _audioLevelPercent;
    [ObservableProperty] private string? _chipName;

    public SystemMonitorService()
    {
        _lastCpuTime = Process.GetCurrentProcess().TotalProcessorTime;
        _lastWallTime = _clock.Elapsed;
        _timer = new System.Threading.Timer(_ => Sample(), null, SampleInterval, SampleInterval);
    }

    public string CpuDisplay => $"{CpuUsage:F0}%";

    public string MemoryDisplay => $"{MemoryUsage:F0}%";

    public string ThermalDisplay => ThermalState switch
    {
        ThermalState.Normal => L10n.L("thermal/normal"),
        ThermalState.Fair => L10n.L("thermal/fair"),
        ThermalState.Serious => L10n.L("thermal/serious"),
        ThermalState.Critical => L10n.L("thermal/critical"),
        _ => L10n.L("thermal/unknown")
    };

    public string HealthDisplay => HealthGrade switch
    {
        HealthGrade.Excellent => L10n.L("hud/health/excellent"),
        HealthGrade.Good => L10n.L("health/good"),
        HealthGrade.Fair => L10n.L("hud/health/fair"),
        HealthGrade.Poor => L10n.L("hud/health/poor"),
        _ => L10n.L("thermal/unknown")
    };

    public bool IsWarning => HealthGrade >= HealthGrade.Fair;

    public string HealthAdvice => IsWarning ? HealthDisplay : string.Empty;

    /// <summary>Records that an optional consumer which pressure may pause was turned on again.</summary>
    internal void NotifyOptionalConsumerEnabled(StudioResourcePressureAction action)
    {
        lock (_enabledConsumers) _enabledConsumers.Add(action);
    }

    private void Sample()
    {
        double cpu;
        double memory;
        try
        {
            var cpuTime = Process.GetCurrentProcess().TotalProcessorTime;
            var wall = _clock.Elapsed;
            var elapsed = (wall - _lastWallTime).TotalMilliseconds * Environment.ProcessorCount;
            cpu = elapsed > 0 ? Math.Clamp((cpuTime - _lastCpuTime).TotalMilliseconds / elapsed * 100, 0, 100) : 0;
            _lastCpuTime = cpuTime;
            _lastWallTime = wall;
            var gc = GC.GetGCMemoryInfo();
            memory = gc.TotalAvailableMemoryBytes > 0
                ? Math.Clamp(gc.MemoryLoadBytes * 100.0 / gc.TotalAvailableMemoryBytes, 0, 100)
                : 0;
        }
        catch (Exception ex)
        {
            Logger.Error("SystemMonitor", ex, "sample failed");
            return;
        }

        if (_dispatcher is null || _dispatcher.HasThreadAccess) Publish();
        else _dispatcher.TryEnqueue(Publish);

        void Publish()
        {
            CpuUsage = cpu;
            MemoryUsage = memory;
            var over = (cpu > 80 ? 1 : 0) + (memory > 85 ? 1 : 0);
            HealthGrade = over switch { 0 => HealthGrade.Excellent, 1 => HealthGrade.Fair, _ => HealthGrade.Poor };
        }
    }

    partial void OnCpuUsageChanged(double value) => OnPropertyChanged(nameof(CpuDisplay));

    partial void OnMemoryUsageChanged(double value) => OnPropertyChanged(nameof(MemoryDisplay));

    partial void OnThermalStateChanged(ThermalState value) => OnPropertyChanged(nameof(ThermalDisplay));

    partial void OnHealthGradeChanged(HealthGrade value)
    {
        OnPropertyChanged(nameof(HealthDisplay));
        OnPropertyChanged(nameof(IsWarning));
        OnPropertyChanged(nameof(HealthAdvice));
    }

    public void Dispose() => _timer.Dispose();
}
