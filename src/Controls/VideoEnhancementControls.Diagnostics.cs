/*
 * Rebuilds the preview-enhancement panel from the capture session, the user's module choices, the
 * native engine's diagnostics and optional Pro diagnostics. RefreshDiagnosticsOnly gathers these
 * inputs into the shared _liveFacts field. RefreshModuleCards, ModuleSummary and ParameterSummary
 * then read that field, so it must be assigned before the cards are refreshed. After the guide,
 * cards, output and extra sections are drawn, early returns pick one status path: needs-Pro,
 * managed camera backend, engine config off, engine not yet reporting, or running with full
 * telemetry. Each path ends by calling RefreshProTelemetry, and the overlay-module snapshot is
 * cached between inspections.
 */
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.UI;

namespace SelvoNor.Controls;

/// <summary>
/// Preview video-enhancement panel: setup guide, module cards, status line and live diagnostics.
/// </summary>
public sealed partial class VideoEnhancementControls : UserControl
{
    /// <summary>Refreshes the guide, module cards, status line and live telemetry. Overlay-module
    /// evidence is re-inspected at most every 5 s.</summary>
    private void RefreshDiagnosticsOnly()
    {
        // Between inspections the previous _overlaySnapshot is reused, so capturing it costs at
        // most one inspection per five seconds however often this refresh runs.
        if (DateTime.UtcNow - _lastOverlayInspectionUtc >= TimeSpan.FromSeconds(5.0))
        {
            _overlaySnapshot = WindowsOverlayModuleInspector.CaptureCurrentProcess();
            _lastOverlayInspectionUtc = DateTime.UtcNow;
        }

        var user = PreviewVideoEnhancement.CurrentUserState;
        var cfg = PreviewVideoEnhancement.CurrentConfig;
        var vm = DataContext as MainViewModel;
        // With no MainViewModel the pixel format is empty, so isMjpeg is false. The ordinal match
        // depends on NormalizePixelFormat yielding exactly "MJPEG".
        var pix = vm != null ? NormalizePixelFormat(vm.CaptureService.PixelFormat) : string.Empty;
        var isMjpeg = string.Equals(pix, "MJPEG", StringComparison.Ordinal);

        // Guide: capture video → audio → enhance, with live status.
        var capturing = vm?.CaptureService.IsCapturing ?? false;
        // audioOn needs both the enable flag and a selected device, so the null-forgiving
        // dereferences below only run when vm and the device are non-null.
        var audioOn = vm?.IsAudioEnabled == true && vm.SelectedAudioDevice != null;
        var audioName = audioOn ? vm!.SelectedAudioDevice!.Name : null;
        // Monitoring counts as muted when mute is on or passthrough is explicitly off. With vm
        // null both comparisons are false, so audioMuted is false.
        var audioMuted = vm?.IsAudioMuted == true || vm?.IsAudioPassthroughEnabled == false;
        // A muted device counts as active without any level. Otherwise the managed or native audio
        // level must exceed 0.0001.
        var audioActive = audioOn && (audioMuted || vm!.AudioLevel > 0.0001f || vm.CaptureService.NativeDiagnosticAudioLevel > 0.0001f);
        var audioMicLike = audioOn && PreviewVideoEnhancementPolicy.IsLikelyMicrophoneDeviceName(audioName);
        GuideVideoStatusText.Text = capturing ? "✓ " + L10n.L("capture/actual_output") + ": " + (string.IsNullOrEmpty(pix) ? "—" : pix) : "○ " + L10n.L("video_enhancement/guide/step1_video");
        // The audio step is ticked only for an enabled, active, non-microphone-like device. A
        // device whose name looks like a microphone keeps the step at "○" even while it carries
        // sound.
        GuideAudioStatusText.Text = audioOn && audioActive && !audioMicLike
            ? audioMuted ? $"✓ {L10n.L("settings/audio")}: {audioName} · {L10n.L("video_enhancement/guide/monitoring_muted")}" : "✓ " + L10n.L("settings/audio") + ": " + audioName
            : "○ " + L10n.L("video_enhancement/guide/step2_audio");
        // The enhance step needs capture running and an enabled non-microphone device, but not
        // measured audio activity.
        GuideEnhanceStatusText.Text = capturing && audioOn && !audioMicLike ? "✓ " + L10n.L("video_enhancement/guide/step3_enhance") : "○ " + L10n.L("video_enhancement/guide/step3_enhance");

        // The SOURCE extent is the native session's capture resolution, never the output window size.
        var (nativeSrcW, nativeSrcH) = TryReadNativeSourceExtent();
        // Non-positive extents are treated as unknown below. The output section then falls back to
        // the capture service's size, and the advisory may fall back to the working size.
        int srcW = nativeSrcW, srcH = nativeSrcH;

        // Native per-frame budget for the configured engine.
        var engineBase = PreviewVideoEnhancement.ToEngineBase(in cfg);
        // This budget is the denominator in the GPU text and is passed to the advisory
        // evaluations. The config-off path passes a fixed 8.0 instead.
        double overheadMs = EnhancementModuleStatusPolicy.NativeFrameBudgetMs(in engineBase);

        // Pro-only telemetry: StructSize 0 means no Pro diagnostics, and every consumer below gates on it.
        bool proOk = PreviewVideoEnhancement.TryGetProDiagnostics(out var pd) && pd.StructSize != 0;
        // Source rate: the higher of the measured and the current capture FPS.
        double srcFps = vm != null ? Math.Max(vm.CaptureService.MeasuredFps, vm.CaptureService.CurrentFps) : 0.0;
        // Defaulted so diag is assigned when engineOk short-circuits. Every read of diag is gated
        // by engineOk or comes after the !engineOk return.
        CaptureCore.VideoEnhancementDiagnosticsV21 diag = default;
        // The && chain means TryGetDiagnostics is not called while the config is disabled or the
        // renderer is still awaited.
        bool engineOk = cfg.Enabled != 0 && !PreviewVideoEnhancement.IsWaitingForRenderer && PreviewVideoEnhancement.TryGetDiagnostics(out diag);
        // Pro's unique-frame rate is preferred when above 0.5 fps. For example, a Pro value of 0.3
        // falls back to the higher capture rate.
        double unique = proOk && pd.SourceUniqueFps > 0.5 ? pd.SourceUniqueFps : srcFps;
        // An ActiveMode of -1 tells the resolver that no engine diagnostics are available.
        _yieldCause = EnhancementYieldPolicy.Resolve(engineOk ? diag.ActiveMode : -1, PreviewFXAA.Enabled || PreviewCAS.Amount > 0f, vm is not null && SourceOutputBar.HasHostStyle(vm));
        // ActiveMode codes map onto facts here: 2 is unsupported device, 3 is filter conflict, 6
        // is window not larger, and 7 or the suspend flag is budget pause. SrPassCount is -1 when
        // not running, which keeps it distinct from a running engine with zero passes.
        _liveFacts = new EnhancementLiveFacts
        {
            Entitled = PreviewVideoEnhancement.IsEntitled,
            Running = engineOk,
            DeviceUnsupported = engineOk && (diag.ActiveMode == 2 || diag.HardwareSupported == 0),
            FilterConflict = engineOk && diag.ActiveMode == 3,
            BudgetPaused = engineOk && (diag.BudgetSuspended != 0 || diag.ActiveMode == 7),
            BudgetDegradeLevel = engineOk && proOk ? pd.BudgetDegradeLevel : 0,
            HdrSourceAvailable = PreviewVideoEnhancement.SourceHdrSignalAvailable,
            TrueHdrDriverSupported = PreviewVideoEnhancement.TrueHdrDriverSupported,
            SdrToHdrOutputAvailable = PreviewVideoEnhancement.SdrToHdrOutputAvailable,
            ActiveSrEngine = proOk ? pd.ActiveSrEngine : -1,
            SourceFps = unique,
            RefreshHz = DisplayRefreshRate.PrimaryHz,
            SourceWidth = srcW,
            SourceHeight = srcH,
            WorkingWidth = engineOk ? diag.WorkingWidth : 0,
            WorkingHeight = engineOk ? diag.WorkingHeight : 0,
            SrPassCount = engineOk ? diag.SrPassCount : -1,
            WindowNotLarger = engineOk && diag.ActiveMode == 6,
            HoldOriginal = PreviewVideoEnhancement.HoldOriginalActive,
        };

        // Null rather than default structs are passed when diagnostics are unavailable, so card
        // code can tell missing data from zero values.
        RefreshModuleCards(user, engineOk ? diag : null, proOk ? pd : null);
        // Global on with every module switched off: the hub is at rest.
        var hubAtRest = user.GlobalEnabled && !user.Switches().ToDictionary().Values.Any(v => v);
        RefreshMoreEffectsSummary(user);
        RefreshLutHeader();
        // Output section: the native source extent, else the capture service's current size.
        var outW = srcW > 0 ? srcW : (capturing ? vm!.CaptureService.CurrentWidth : 0);
        var outH = srcH > 0 ? srcH : (capturing ? vm!.CaptureService.CurrentHeight : 0);
        // The default of the nullable type is null, matching the null passed to the neighbouring
        // refreshes.
        RefreshOutputSection(outW, outH, engineOk ? diag : default(CaptureCore.VideoEnhancementDiagnosticsV21?));
        RefreshExtraCards(user, engineOk ? diag : null, proOk ? pd : null);

        // The needs-Pro check comes before every other status path. The button is tagged "pro" and
        // shows sign-up gift days when the view model supplies them.
        if (user.GlobalEnabled && !PreviewVideoEnhancement.IsEntitled)
        {
            var days = vm?.SignUpGiftDays;
            CameraEnhancementPathButton.Content = days is { } d ? L10n.L("win/promo/signup_button", d) : L10n.L("enh_panel/win/pro/enhancement_upgrade");
            CameraEnhancementPathButton.Tag = "pro";
            CameraEnhancementPathButton.Visibility = Visibility.Visible;
            SetStatusLine(L10n.L("win/pro/enhancement_needs_pro") + (vm?.SignUpGiftSuffix ?? string.Empty), JDThemeBrushes.Tone.Warning, string.Empty);
            TelemetryGpuRowText.Text = L10n.L(P + "performance/empty");
            ResumeBudgetButton.Visibility = Visibility.Collapsed;
            RefreshProTelemetry();
            return;
        }
        // Clearing the tag keeps a stale "pro" marker off the button when the later paths reuse or
        // hide it.
        CameraEnhancementPathButton.Tag = null;

        // Managed camera backend: the preview effects cannot attach, so offer the enhancement path instead.
        var managedHub = user.GlobalEnabled && vm?.CaptureService.IsManagedCameraBackend == true;
        // The button's visibility is set on every pass here, so it is hidden again once the
        // backend is no longer managed.
        CameraEnhancementPathButton.Visibility = managedHub ? Visibility.Visible : Visibility.Collapsed;
        if (managedHub)
        {
            CameraEnhancementPathButton.Content = L10n.L(P + "win/camera/use_enhancement_path");
            SetStatusLine(L10n.L(P + "win/camera/managed_status"), JDThemeBrushes.Tone.Warning, string.Empty);
            TelemetryGpuRowText.Text = L10n.L(P + "performance/empty");
            ResumeBudgetButton.Visibility = Visibility.Collapsed;
            RefreshProTelemetry();
            return;
        }

        // With the engine config disabled, an enabled master switch shows an accent "starting"
        // status, and a disabled one shows neutral "off". The advisory gets the engine-off flag,
        // zero measured rates and a fixed 8.0 ms budget.
        if (cfg.Enabled == 0)
        {
            SetStatusLine(user.GlobalEnabled ? L10n.L(P + "status/starting") : L10n.L(P + "status/off"),
                user.GlobalEnabled ? JDThemeBrushes.Tone.Accent : JDThemeBrushes.Tone.Neutral, string.Empty);
            TelemetryGpuRowText.Text = L10n.L(P + "performance/empty");
            ResumeBudgetButton.Visibility = Visibility.Collapsed;
            ShowAdvisory(PreviewVideoEnhancementPolicy.EvaluatePainPointAdvisory(false, srcW, srcH, false, false, isMjpeg, 0, 0, 0, 0, 8.0, false, audioMicLike, false));
            RefreshProTelemetry();
            // The master gate is applied only when flat sections are in use and the user's master
            // switch is off. The same condition closes the later paths too.
            if (FlatSections && !user.GlobalEnabled) ApplyMasterGate(user, false);
            return;
        }
        // The config is enabled but no diagnostics came back. The status reads "none active" when
        // the hub is at rest and "starting" otherwise, and the advisory uses the configured
        // budget.
        if (!engineOk)
        {
            SetStatusLine(hubAtRest ? L10n.L(P + "none_active") : L10n.L(P + "status/starting"), hubAtRest ? JDThemeBrushes.Tone.Neutral : JDThemeBrushes.Tone.Accent, string.Empty);
            TelemetryGpuRowText.Text = L10n.L(P + "performance/empty");
            ResumeBudgetButton.Visibility = Visibility.Collapsed;
            ShowAdvisory(PreviewVideoEnhancementPolicy.EvaluatePainPointAdvisory(true, srcW, srcH, !user.SuperResolution, false, isMjpeg, 0, 0, 0, 0, overheadMs, false, audioMicLike, user.FrameGen));
            RefreshProTelemetry();
            if (FlatSections && !user.GlobalEnabled) ApplyMasterGate(user, false);
            return;
        }

        // The resume button appears for the suspend flag or for modes 7 and 8.
        var budgetSuspended = diag.BudgetSuspended != 0 || diag.ActiveMode == 7 || diag.ActiveMode == 8;
        ResumeBudgetButton.Visibility = budgetSuspended ? Visibility.Visible : Visibility.Collapsed;

        // p95 is preferred over the mean. For example, p95 0 and mean 4.2 shows 4.2 against the
        // budget, and both at or below 0.01 show a dash.
        var gpuDisplay = diag.GpuP95Ms > 0.01 ? diag.GpuP95Ms : diag.GpuMeanMs;
        var gpuText = gpuDisplay > 0.01 ? Num1(gpuDisplay) + " / " + Num1(overheadMs) + " ms" : "— / " + Num1(overheadMs) + " ms";

        // At rest wins over the engine's mode. Mode 1 reads as success, and any other mode takes
        // its status text from StatusResourceKey as a warning.
        if (hubAtRest)
            SetStatusLine(L10n.L(P + "none_active"), JDThemeBrushes.Tone.Neutral, string.Empty);
        else if (diag.ActiveMode == 1)
            SetStatusLine(L10n.L(P + "status/active"), JDThemeBrushes.Tone.Success, gpuText);
        else
        {
            SetStatusLine(L10n.L(PreviewVideoEnhancement.StatusResourceKey(cfg, diag)), JDThemeBrushes.Tone.Warning, gpuText);
        }

        // The first part is always either the GPU timings or the bare budget. Optical-flow, VSR,
        // 1% low and VRAM parts are appended only above their small thresholds, then joined with "
        // · ".
        var rateParts = new List<string>(6);
        if (diag.GpuMeanMs > 0.01 || diag.GpuP95Ms > 0.01)
            rateParts.Add(L10n.L(P + "live/gpu_format", Num2(diag.GpuMeanMs), Num2(gpuDisplay), Num1(overheadMs)));
        else
            rateParts.Add(L10n.L(P + "live/budget_format", Num1(overheadMs)));
        if (proOk && pd.OpticalFlowGpuMs > 0.01) rateParts.Add(L10n.L(P + "live/of_ms_format", Num2(pd.OpticalFlowGpuMs)));
        if (proOk && pd.RtxVsrGpuMs > 0.01) rateParts.Add(L10n.L(P + "live/vsr_ms_format", Num2(pd.RtxVsrGpuMs)));
        if (diag.Low1PercentFps > 0.05) rateParts.Add(L10n.L(P + "live/low1_format", Num1(diag.Low1PercentFps)));
        if (diag.EstimatedWorkingMiB > 0.05) rateParts.Add(L10n.L(P + "live/vram_format", Num1(diag.EstimatedWorkingMiB)));
        TelemetryGpuRowText.Text = string.Join(" · ", rateParts);
        // Zero SR passes at a working size of at least 3840×2160 lets that working size stand in
        // for an unknown source size in the advisory. For example, source 0×0 with working
        // 3840×2160 and no passes gives 3840×2160, while one pass gives 0×0.
        bool srUnavailable = diag.SrPassCount == 0 && diag.WorkingWidth >= 3840 && diag.WorkingHeight >= 2160;
        int advW = srcW > 0 ? srcW : (srUnavailable ? diag.WorkingWidth : 0);
        int advH = srcH > 0 ? srcH : (srUnavailable ? diag.WorkingHeight : 0);
        // Mode 4 is passed as its own advisory flag, alongside the submitted rate, 1% low and GPU
        // p95 from the engine.
        var advisory = PreviewVideoEnhancementPolicy.EvaluatePainPointAdvisory(true, advW, advH, !user.SuperResolution, diag.ActiveMode == 4,
            isMjpeg, diag.SubmittedFps, diag.Low1PercentFps, 0, diag.GpuP95Ms, overheadMs, false, audioMicLike, user.FrameGen);
        // The log fires only when the joined module list changes. Clearing the key when no risk
        // remains means the same set is logged again if it reappears.
        if (_overlaySnapshot.HasRisk)
        {
            var moduleKey = string.Join(", ", _overlaySnapshot.DetectedModules);
            if (!string.Equals(_lastLoggedOverlayModulesKey, moduleKey, StringComparison.Ordinal))
            {
                _lastLoggedOverlayModulesKey = moduleKey;
                Logger.Log("VideoEnhancement", $"Detected external overlay modules ({moduleKey}); suppressed banner under master strength.");
            }
        }
        else
        {
            _lastLoggedOverlayModulesKey = null;
        }
        ShowAdvisory(advisory);
        RefreshProTelemetry();

        // This runs only on the fully running path. The earlier returns apply the same gate
        // themselves.
        if (FlatSections && !user.GlobalEnabled) ApplyMasterGate(user, false);
    }

    /// <summary>
    /// A null resource key only collapses the text, leaving its previous content in place.
    /// </summary>
    private void ShowAdvisory(PreviewVideoEnhancementPolicy.PainPointAdvisory advisory)
    {
        var key = PreviewVideoEnhancementPolicy.AdvisoryResourceKey(advisory);
        if (key is not null)
        {
            AdvisoryText.Text = L10n.L(key);
            AdvisoryText.Visibility = Visibility.Visible;
        }
        else
        {
            AdvisoryText.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>Short live name for the engine that actually bound.</summary>
    private static string SrEngineName(int activeSrEngine) => activeSrEngine switch
    {
        2 => L10n.L(P + "sr/engine_short_rtx"),
        3 => L10n.L(P + "sr/engine_short_amd"),
        4 => L10n.L(P + "sr/engine_short_intel"),
        _ => L10n.L(P + "sr/engine_short_lanczos"),
    };

    /// <summary>
    /// Rebuilds _moduleStates keyed by module id, with a later duplicate id overwriting an earlier
    /// one. _isSyncingUi is raised while controls are written, and finally restores its prior value
    /// so nested calls do not clear it early.
    /// </summary>
    private void RefreshModuleCards(EnhancementUserState s, CaptureCore.VideoEnhancementDiagnosticsV21? diag, CaptureCore.WindowsProEnhancementDiagnosticsV1? pd)
    {
        var resolved = EnhancementModuleStatusPolicy.Resolve(s, _liveFacts);
        var states = new Dictionary<string, EnhancementModuleState>(StringComparer.Ordinal);
        foreach (var state in resolved)
            states[state.Id] = state;
        _moduleStates = states;

        var wasSyncing = _isSyncingUi;
        _isSyncingUi = true;
        try
        {
            foreach (var card in _cards.Values)
            {
                // Cards without a resolved state keep whatever they showed before.
                if (!states.TryGetValue(card.Module, out var state)) continue;

                // Blocked forces the toggle off even when the user requested the module.
                var isOn = state.Requested && state.State != EnhancementModuleDisplayState.Blocked;
                // Properties are written only when they differ, which avoids redundant updates on
                // every refresh.
                if (card.Toggle.IsOn != isOn) card.Toggle.IsOn = isOn;

                var summary = ModuleSummary(card.Module, state, s, diag, pd);
                if (card.Summary.Text != summary) card.Summary.Text = summary;
                AutomationProperties.SetName(card.Card, card.Title.Text + ", " + summary);

                // The off row shows only for a module that is neither on nor blocked.
                card.OffRow.Visibility = isOn || state.State == EnhancementModuleDisplayState.Blocked ? Visibility.Collapsed : Visibility.Visible;
                // Standby caused by the master switch shows no reason line. For that case
                // ModuleSummary shows the module's parameters instead.
                var showReason = state.State == EnhancementModuleDisplayState.Blocked
                    || (state.State == EnhancementModuleDisplayState.Standby && state.Reason != "global_off");
                card.Reason.Visibility = showReason ? Visibility.Visible : Visibility.Collapsed;
                if (showReason) card.Reason.Text = ReasonText(state.Reason, card.Module, s);
            }
        }
        finally
        {
            _isSyncingUi = wasSyncing;
        }

        // These follow-on refreshes run after _moduleStates and the cards are updated.
        RefreshFrameGenAdvice(s);
        RefreshSecondPassAvailability(s, diag);
        RefreshSrChain(s, diag, pd);
    }

    /// <summary>
    /// Off, Blocked and Standby have fixed texts. Any other state shows active parameters, plus a
    /// budget reason when the resolver marked the module "degraded" at the current degrade level.
    /// </summary>
    private string ModuleSummary(string module, EnhancementModuleState state, EnhancementUserState s, CaptureCore.VideoEnhancementDiagnosticsV21? diag, CaptureCore.WindowsProEnhancementDiagnosticsV1? pd)
    {
        switch (state.State)
        {
            case EnhancementModuleDisplayState.Off:
                return L10n.L(P + "off");
            case EnhancementModuleDisplayState.Blocked:
                return ReasonText(state.Reason, module, s);
            case EnhancementModuleDisplayState.Standby:
                return state.Reason == "global_off" ? ParameterSummary(module, s, false, diag, pd) : ReasonText(state.Reason, module, s);
            default:
            {
                var budgetKey = state.Note == "degraded"
                    ? EnhancementModuleStatusPolicy.BudgetReasonKey(module, _liveFacts.BudgetDegradeLevel, false)
                    : null;
                var parameters = ParameterSummary(module, s, true, diag, pd);
                return budgetKey != null ? parameters + " · " + L10n.L(P + budgetKey) : parameters;
            }
        }
    }

    /// <summary>
    /// The default branch covers every id not matched above and describes the exclusion zones.
    /// </summary>
    private string ParameterSummary(string module, EnhancementUserState s, bool active, CaptureCore.VideoEnhancementDiagnosticsV21? diag, CaptureCore.WindowsProEnhancementDiagnosticsV1? pd)
    {
        switch (module)
        {
            case "frameGen":
            {
                // Only the label clamps the multiplier to 2–4, so 5 reads as 4. FrameGenAdvisor
                // receives the raw multiplier.
                var label = s.IsOpticalFlow
                    ? L10n.L(P + "frame_gen/summary_of", Math.Clamp(s.FrameGenMultiplier, 2, 4))
                    : L10n.L(P + "frame_gen/summary_blend");
                // The live line needs an active module and a source rate above 1 fps. The output
                // rate comes from FrameGenAdvisor using the display refresh and output cap.
                if (active && _liveFacts.SourceFps > 1.0)
                {
                    var advice = FrameGenAdvisor.Evaluate(_liveFacts.SourceFps, _liveFacts.RefreshHz, s.IsOpticalFlow, s.FrameGenMultiplier, s.OutputFpsCap);
                    var live = label + " · " + L10n.L(P + "frame_gen/summary_live", Num1(_liveFacts.SourceFps), Num1(advice.OutputFps));
                    if (pd is { } ofPro && ofPro.OpticalFlowGpuMs > 0.01)
                        live = live + " · " + Num1(ofPro.OpticalFlowGpuMs) + " ms";
                    return live;
                }
                return label;
            }
            case "superResolution":
            {
                // The upscale line needs SR passes and a working height above the known source
                // height. For example, source 1080 and working 2160 shows "1080p → 2160p ·
                // engine".
                if (active && diag is { } srDiag && srDiag.SrPassCount > 0 && _liveFacts.SourceHeight > 0 && srDiag.WorkingHeight > _liveFacts.SourceHeight)
                {
                    // With no Pro diagnostics the engine code is 1, which falls to the default
                    // Lanczos label.
                    var engine = SrEngineName(pd?.ActiveSrEngine ?? 1);
                    var text = $"{_liveFacts.SourceHeight}p → {srDiag.WorkingHeight}p · {engine}";
                    if (pd is { } srPro && srPro.RtxVsrGpuMs > 0.01)
                        text = text + " · " + Num1(srPro.RtxVsrGpuMs) + " ms";
                    return text;
                }
                return SrTargetLabel(s.SrTarget);
            }
            case "clean":
                // Two or more clean layers show the layer count. Otherwise the denoise and deband
                // percentages are shown.
                return s.CleanLayerCount >= 2
                    ? L10n.L(P + "summary/layers", s.CleanLayerCount)
                    : L10n.L(P + "summary/clean", Percent(s.CleanDenoise), Percent(s.CleanDeband));
            case "detail":
            {
                var detail = L10n.L(P + "summary/detail", Percent(s.DetailSharpness));
                return s.SecondPassDetailEnabled ? detail + " · " + L10n.L(P + "summary/second_pass") : detail;
            }
            case "hdr":
                return s.RtxTrueHdrEnabled ? L10n.L(P + "hdr/summary_truehdr") : L10n.L("video_enhancement/hdr/tonemap");
            case "picture":
                return s.PictureAutomatic ? L10n.L(P + "summary/auto", Percent(s.PictureAutoAmount)) : L10n.L(P + "summary/manual");
            default:
            {
                var zone = s.HasCustomZone0 ? L10n.L(P + "zone/custom") : ExclusionPresetShortLabel(s.ExclusionPreset);
                // Extra zones are clamped to 0–3, so the count runs 1–4: five extra zones show 4.
                // The count suffix appears only above one.
                var zoneCount = 1 + Math.Clamp(s.ExtraZoneCount, 0, 3);
                if (zoneCount > 1)
                    zone = zone + " · " + L10n.L(P + "exclusion/zone_count", zoneCount);
                return s.ShowExclusionOutline ? zone + " · " + L10n.L(P + "summary/outline") : zone;
            }
        }
    }
}
