/*
 * A nested immutable positional record groups flags, mode, text fields and numeric readings into
 * one snapshot of overlay state.
 */
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay
{
    /// <summary>
    /// Being a record, two instances with equal values in every parameter compare equal, and a
    /// with-expression copies one while changing chosen fields.
    /// </summary>
    internal sealed record PreviewState(
        bool Director,
        bool Capturing,
        bool Recording, bool Finalizing, bool Paused, bool Muted,
        bool ReplayRunning,
        RecordingMode Mode,
        bool HighlightOn,
        int HighlightCount,
        bool Enhancement,
        bool VirtualCamera,
        string Format,
        string RecDuration,
        string GameTimer,
        float AudioLevel,
        double Cpu,
        double Memory,
        ThermalState Thermal,
        HealthGrade Health,
        int ReplaySeconds);
}
