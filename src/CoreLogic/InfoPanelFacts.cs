/*
 * Immutable record that carries one snapshot of the values for an info panel: source, signal,
 * audio, frame counts, GPU, recording, system load and session time, each set only at creation
 * through init.
 */
namespace SelvoNor.CoreLogic;

public sealed record InfoPanelFacts
{
    public SourceOutputFacts Core { get; init; } = new();
    public string DeviceName { get; init; } = "No source";

    public string SignalStatus { get; init; } = "No signal";
    public bool SignalWarn { get; init; }

    public string AudioDevice { get; init; } = "Audio unavailable";
    /// <summary>
    /// Nullable, so a reading that is not available can stay null rather than appear as zero.
    /// </summary>
    public double? AudioLevel { get; init; }
    public bool AudioMuted { get; init; }
    public double? AudioSyncOffsetMs { get; init; }

    public int DegradeLevel { get; init; }
    public long DroppedFrames { get; init; }
    public long PresentedFrames { get; init; }

    public string GpuName { get; init; } = string.Empty;
    public double? GpuUsagePercent { get; init; }
    public double? GpuMemControllerPercent { get; init; }
    public long? VramUsedMB { get; init; }
    public long? VramTotalMB { get; init; }
    public double? GpuTempC { get; init; }
    public double? GpuEncoderPercent { get; init; }
    /// <summary>
    /// Unlike the GPU readings above, this is not nullable, so an unset value reads as 0.
    /// </summary>
    public double DisplayHz { get; init; }

    public string RecordingSummary { get; init; } = string.Empty;
    public string RecordingElapsed { get; init; } = string.Empty;
    public bool Recording { get; init; }
    public string SnapshotSummary { get; init; } = string.Empty;

    /// <summary>
    /// Three states: on, off, or null when the state is not known.
    /// </summary>
    public bool? VirtualCameraOn { get; init; }

    public double? CpuPercent { get; init; }
    public double? MemoryPercent { get; init; }
    public int? ThermalLevel { get; init; }
    public string ThermalText { get; init; } = string.Empty;

    public string HealthText { get; init; } = string.Empty;
    /// <summary>
    /// The default is text shaped as hours, minutes and seconds.
    /// </summary>
    public string SessionTime { get; init; } = "00:00:00";
}
