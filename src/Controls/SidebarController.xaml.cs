/*
 * Turns the sidebar's view-model state into ready-to-bind display values: brushes, localized
 * status text, glyph codes, an opacity and an appearance index. Every getter reads the current
 * `ViewModel` on each access and builds a new `SolidColorBrush` where it returns one, so no state
 * is cached here. A null `ViewModel` falls back to empty text, the gray brush or a default index.
 * The highlight properties share one three-state rule: detection off, detection active while
 * recording or replay runs, and armed while idle.
 */
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{

    /// <summary>
    /// The view model's effective appearance wins; if the view model or its value is null, the
    /// saved `PreferredAppearance` setting is used, defaulting to "system". The match is exact and
    /// case-sensitive, so "light" gives 1, "dark" gives 2, and "system", "Dark" or any other string
    /// gives 0.
    /// </summary>
    public int SelectedAppearanceIndex
    {
        get
        {
            string appearance = ViewModel?.EffectiveUserDataAppearance
                ?? AppSettings.Instance.Get("PreferredAppearance", "system");
            return appearance switch
            {
                "light" => 1,
                "dark" => 2,
                _ => 0
            };
        }
    }

    /// <summary>
    /// Full opacity only when the unlock flag is true; a null view model or false dims the slider
    /// to 0.4.
    /// </summary>
    public double BcsSliderOpacity =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? 1.0 : 0.4;

    public SolidColorBrush ActualResolutionColor =>
        ViewModel?.IsResolutionMismatch == true
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 149, 0))
            : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89));

    public string MaxCapabilityLabel
    {
        get
        {
            var max = ViewModel?.MaxCapabilityText;
            // An empty or null max yields "" so no stray "/ " prefix shows; otherwise the result
            // reads "/ ", the localized label, a space and the max text.
            return string.IsNullOrEmpty(max) ? "" : $"/ {L10n.L("sidebar/max_capability")} {max}";
        }
    }

    public SolidColorBrush FpsColor
    {
        get
        {
            var fps = ViewModel?.MeasuredFps ?? 0;
            // Bands are checked top-down with inclusive lower bounds: 25 and up takes the first
            // brush, 15–24.x the second, anything above 0 the third. A value of 0, a negative
            // value or no view model gives gray.
            return fps >= 25 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89))
                 : fps >= 15 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0))
                 : fps > 0 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48))
                 : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
        }
    }

    public SolidColorBrush LatencyColor
    {
        get
        {
            var ms = ViewModel?.LatencyMs ?? 0;
            // Zero or negative latency, or no view model, gives gray; 1–49 ms takes the first
            // brush and 50 ms or more the second.
            return ms > 0
                ? ms < 50 ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89))
                          : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0))
                : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
        }
    }

    /// <summary>
    /// Recording, whether normal or studio program, is checked before instant replay. If both flags
    /// are set, the recording brush wins.
    /// </summary>
    public SolidColorBrush ModeStatusColor =>
        ViewModel?.IsRecording == true || ViewModel?.IsStudioProgramRecording == true
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48))
        : ViewModel?.IsInstantReplayRunning == true
            ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 199, 199))
        : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
    /// <summary>
    /// With no view model the switch sees `default(HealthGrade)`, so the brush then depends on
    /// which enum member has the value zero. A non-null view model is dereferenced through
    /// `SystemMonitor` without a null check.
    /// </summary>
    public SolidColorBrush HealthGradeColor => (ViewModel?.SystemMonitor.HealthGrade ?? default) switch
    {
        HealthGrade.Excellent => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 52, 199, 89)),
        HealthGrade.Good => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 122, 255)),
        HealthGrade.Fair => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 149, 0)),
        HealthGrade.Poor => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48)),
        _ => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147)),
    };

    public string HighlightStatusText
    {
        get
        {
            // The checks run in order: off, then active, then idle. The idle text is chosen only
            // after both earlier checks fail.
            if (ViewModel == null) return "";
            if (!ViewModel.IsHighlightDetectionEnabled)
                return L10n.L("highlight/status_off");
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
            {
                // The highlight count is passed as a format argument to the localized string, and
                // only when it is positive.
                return ViewModel.HighlightCount > 0
                    ? L10n.L("highlight/status_detecting_saved_only", ViewModel.HighlightCount)
                    : L10n.L("highlight/status_detecting_simple");
            }
            return ViewModel.RecordingMode == RecordingMode.FullRecording
                ? L10n.L("highlight/status_standby_recording")
                : L10n.L("highlight/status_standby_replay");
        }
    }

    public SolidColorBrush HighlightStatusColor
    {
        get
        {
            // The same three states as the status text, but a null view model shares the disabled
            // brush instead of yielding nothing.
            if (ViewModel == null || !ViewModel.IsHighlightDetectionEnabled) return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning) return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 200, 140, 0));
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 180, 140, 60));
        }
    }

    public string HighlightButtonIcon
    {
        get
        {
            if (ViewModel == null || !ViewModel.IsHighlightDetectionEnabled)
                return "\uE734"; // Star outline — off
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return "\uE735"; // Filled star — actively detecting
            return "\uE7C6";     // Armed, waiting for action
        }
    }

    public SolidColorBrush HighlightButtonBackground
    {
        get
        {
            if (ViewModel == null || !ViewModel.IsHighlightDetectionEnabled)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147)); // Gray
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0));   // Amber/Gold
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 214, 102));     // Softer gold
        }
    }

    public string HighlightHeaderIcon
    {
        get
        {
            // The `!= true` test treats a null view model the same as disabled detection. This
            // keeps the later dereferences safe.
            if (ViewModel?.IsHighlightDetectionEnabled != true)
                return "\uE734";
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return "\uE735";
            return "\uE7C6";
        }
    }

    public SolidColorBrush HighlightHeaderColor
    {
        get
        {
            if (ViewModel?.IsHighlightDetectionEnabled != true)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 142, 142, 147));
            if (ViewModel.IsRecording || ViewModel.IsInstantReplayRunning)
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 204, 0));
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 214, 102));
        }
    }

    public string ReplayStatusBadge
    {
        get
        {
            if (ViewModel == null) return "";
            // A badge shows only in SilentReplay mode while the replay buffer is running. Every
            // other case returns "" so the badge stays blank.
            if (ViewModel.RecordingMode != RecordingMode.SilentReplay) return "";
            if (!ViewModel.IsInstantReplayRunning) return "";
            // Any unmapped duration value falls back to 30 seconds, the same as `Seconds30`.
            int seconds = ViewModel.InstantReplay.Duration switch
            {
                ReplayDuration.Seconds15 => 15,
                ReplayDuration.Seconds30 => 30,
                ReplayDuration.Seconds60 => 60,
                _ => 30,
            };
            return L10n.L("status/replay_ready", seconds);
        }
    }
    /// <summary>
    /// A darker red while recording and a brighter red when idle or when there is no view model.
    /// </summary>
    public SolidColorBrush RecordButtonBackground => ViewModel?.IsRecording == true
        ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 200, 30, 30))
        : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 59, 48));
}
