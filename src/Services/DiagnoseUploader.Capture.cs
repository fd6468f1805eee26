using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.ViewModels;

namespace SelvoNor.Services;

/// <summary>The parts of the diagnose uploader that read the view model and the capture service.</summary>
public sealed partial class DiagnoseUploader
{
    public static Inputs GatherInputs(MainViewModel? viewModel, string description, string category, string? email,
        string? scene, string? sentryEventId, IReadOnlyDictionary<string, string>? extra)
    {
        var snapshot = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["app_version"] = AppVersion.Current,
            ["os_version"] = Environment.OSVersion.VersionString,
            ["culture"] = System.Globalization.CultureInfo.CurrentUICulture.Name,
            ["time_utc"] = DateTime.UtcNow.ToString("O"),
        };
        if (viewModel is not null)
        {
            snapshot["resolution"] = viewModel.CurrentResolution ?? "";
            snapshot["pixel_format"] = viewModel.PixelFormat ?? "";
        }
        if (extra is not null)
            foreach (var pair in extra) snapshot[pair.Key] = pair.Value;
        return new Inputs(description, category, email, scene, sentryEventId, snapshot);
    }

    public static TelemetryService.CaptureSnapshot BuildTelemetryCaptureSnapshot(CaptureService capture, CaptureDevice device)
    {
        bool open = capture.IsCapturing;
        bool? fresh = open ? DateTime.Now - capture.LastVideoFrameTime < TimeSpan.FromSeconds(2) : null;
        return new TelemetryService.CaptureSnapshot(
            open ? "capturing" : "idle",
            fresh switch { true => "signal", false => "no_signal", null => "unknown" },
            open,
            fresh);
    }
}
