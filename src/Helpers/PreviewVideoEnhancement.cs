using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using Windows.System;
using SelvoNor.Interop;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

internal static class PreviewVideoEnhancement
{
    private const string LogTag = "VideoEnhancementV21";
    /// <summary>
    /// Result code that Apply treats, together with a renderer epoch of 0, as a legal early start:
    /// the config is kept and the engine waits for a renderer. PushProConfigForEpoch does not log
    /// this code when the Pro setter returns it.
    /// </summary>
    private const int HrNotValidState = unchecked((int)0x8007139F);
    /// <summary>
    /// Environment variable read through IsExperimentalEnabled on every access, so a change takes
    /// effect on the next call. Apply passes its opt-in result to
    /// PreviewVideoEnhancementPolicy.CanDispatchEnable before anything reaches the native side, and
    /// NotifySessionBoundary returns at once when it does not opt in.
    /// </summary>
    public const string ExperimentalEnvVar = "PRIRILIA_V21_VIDEO_ENHANCEMENT";

    /// <summary>
    /// Guards _current, _proConfig, _userState, _wave2State, the entitlement fields, the renderer
    /// epoch and the hold-original, picture and master-restore flags. Native calls and StateChanged
    /// happen after it is released; the lazy loaders EnsureUserStateLoadedLocked and
    /// LoadWave2StateLocked do read AppSettings while holding it, and the edit callback of
    /// UpdateWave2State also runs inside it.
    /// </summary>
    private static readonly object Sync = new();
    /// <summary>
    /// Base config last accepted by Apply, or kept by Apply's early-start branch while no renderer
    /// exists. It holds the user's unmirrored exclusion coordinates; the mirrored form is built
    /// only for the native call. Starts as the default off config.
    /// </summary>
    private static CaptureCore.VideoEnhancementConfigV21 _current = CreateDefaultOffConfig();
    /// <summary>
    /// Preset to come back to, updated by Apply; LastNonOffPreset never reports Off from it.
    /// </summary>
    private static PresetKind _lastNonOffPreset = PresetKind.ConsoleCrisp;
    /// <summary>
    /// Renderer epoch that received the last enabled base config. 0 means no renderer holds it: set
    /// by Apply's early-start branch, by a disabling Apply and by a Stop boundary.
    /// IsWaitingForRenderer and RendererEpochCurrent both read it.
    /// </summary>
    private static ulong _lastAppliedRendererEpoch;
    /// <summary>
    /// Virtual camera enhancement switch; starts on, and the native side is told on every set.
    /// </summary>
    private static bool _virtualCameraEnhancementEnabled = true;
    /// <summary>
    /// Pro config sent by PushProConfigForEpoch. It is rebuilt from the gated user state by
    /// EnsureUserStateLoadedLocked and ApplyUserState, and written directly by exclusion-zone
    /// commits, custom presets, console scenarios and the one-time GPU default.
    /// </summary>
    private static CaptureCore.WindowsProEnhancementConfigV1 _proConfig = CreateDefaultProConfig();
    /// <summary>
    /// Entitlement from ConfigureEntitlement. Enabling paths check it and, when it is false, run
    /// _onEntitlementDenied outside Sync instead of touching the engine.
    /// </summary>
    private static bool _isEntitled;
    private static Action? _onEntitlementDenied;
    /// <summary>
    /// TickCount64 value when enhancement last went from off to on, used for the dwell reported at
    /// the next off. 0 means no start was seen, and the dwell is then reported as null.
    /// RecordUsageTransitions writes it after Sync is released.
    /// </summary>
    private static long _enabledSinceTickMs;

    /// <summary>Host-wired reporter for enhancement usage transitions
    /// (feature, action, optional dwell).</summary>
    internal static Action<string, string, int?>? UsageEventReporter;

    /// <summary>
    /// Whether the preview is mirrored; volatile so DisplayMirrored can be read without Sync.
    /// Apply, EffectiveExclusionRect and GetExclusionZones use it to mirror the primary exclusion
    /// rect.
    /// </summary>
    private static volatile bool s_displayMirrored;

    /// <summary>
    /// Settings marker written the first time ApplyRecommendedGpuDefaultsOnce passes its device
    /// checks, so the recommended RtxVsrQuality default is considered at most once per settings
    /// store.
    /// </summary>
    private const string GpuPolicyDefaultsMarkerKey = "v21_gpu_policy_defaults_v1";
    /// <summary>
    /// Per-key Pro setting for the RtxVsrQuality tier. LoadProConfigFromSettings reads it, and its
    /// mere presence counts as an explicit user choice that blocks the recommended default.
    /// </summary>
    private const string RtxVsrTierSettingKey = "v21_pro_rtx_vsr_tier";
    /// <summary>
    /// EvaluateGpuCapability reuses a cached decision younger than this many milliseconds unless
    /// refresh is forced.
    /// </summary>
    private const long GpuEvaluationCacheMs = 2000;
    /// <summary>
    /// The adapter selection and the capability cache are immutable records replaced as a whole
    /// through Volatile.Write, so readers get either the old or the new record without taking Sync.
    /// </summary>
    private static AdapterSelectionState? _adapterSelectionState;
    private static GpuEvaluationCache? _gpuEvaluationCache;
    /// <summary>
    /// 0 until the first call of ApplyRecommendedGpuDefaultsOnce that reaches its CompareExchange,
    /// then 1 for the rest of the process.
    /// </summary>
    private static int _gpuPolicyDefaultsChecked;

    /// <summary>
    /// Wrapper record so the selection can be published and read with a single reference write and
    /// read.
    /// </summary>
    private sealed record AdapterSelectionState(GpuAdapterSelection Selection);

    /// <summary>
    /// Facts and the decision derived from them, stamped with the TickCount64 of the evaluation so
    /// EvaluateGpuCapability can age them.
    /// </summary>
    private sealed record GpuEvaluationCache(
        long TickMs,
        GpuCapabilityFacts Facts,
        GpuCapabilityDecision Decision);

    /// <summary>
    /// Wave-2 state, null until LoadWave2StateLocked first runs. CurrentWave2State and
    /// UpdateWave2State hand out and store clones of it.
    /// </summary>
    internal static SelvoNor.CoreLogic.PreviewVideoEnhancementPolicy.Wave2EnhancementState? _wave2State;
    /// <summary>
    /// Index into the list built by GetExclusionZones; the setter and CommitExclusionZoneList clamp
    /// it to that list's bounds, with 0 for an empty list.
    /// </summary>
    private static int _activeExclusionZoneIndex;
    /// <summary>
    /// AppSettings key holding the wave-2 state as JSON.
    /// </summary>
    private const string Wave2SettingsKey = "v24_enh_wave2_state";

    // Backend truth of the last scenario-driven apply, so status can name the
    // backends that actually ran. Not persisted.
    private static D3D11BackendTruth? _lastV22Truth;

    /// <summary>
    /// Durable user state, loaded lazily by EnsureUserStateLoadedLocked. Its GlobalEnabled is the
    /// master switch; the engine configs are derived from it by gating, and paths that write the
    /// engine directly adopt their result back into it.
    /// </summary>
    private static EnhancementUserState? _userState;
    /// <summary>
    /// Hold-original flag from SetHoldOriginal. It feeds the gate context, so it changes what
    /// ApplyUserState sends without altering the stored user state.
    /// </summary>
    private static bool _holdOriginal;

    /// <summary>
    /// Set on a thread while ApplyUserState runs. An Apply made from inside that call skips
    /// SyncUserStateFromEngineLocked and AfterExternalEngineChange, which would otherwise adopt the
    /// engine config back into the user state and could call ApplyUserState again. Being
    /// thread-static, a direct Apply on another thread still syncs.
    /// </summary>
    [ThreadStatic]
    private static bool t_applyingUserState;

    /// <summary>
    /// Raised after state changes and always outside Sync, so handlers can read the properties here
    /// without waiting on the caller's lock.
    /// </summary>
    internal static event Action? StateChanged;

    internal static bool IsEntitled
    {
        get { lock (Sync) return _isEntitled; }
    }

    /// <summary>
    /// Stores the entitlement and the denial callback. When entitlement is withdrawn while the
    /// engine is enabled, the default off config is applied; Apply checks entitlement only for
    /// enabling, so that disable goes through. The apply runs after Sync is released because Apply
    /// takes the lock and raises StateChanged itself.
    /// </summary>
    internal static void ConfigureEntitlement(bool allowed, Action? onDenied = null)
    {
        bool force = false;
        lock (Sync)
        {
            _isEntitled = allowed;
            _onEntitlementDenied = onDenied;
            if (!allowed && _current.Enabled != 0)
            {
                force = true;
            }
        }
        if (force)
        {
            var cfg = CreateDefaultOffConfig();
            Apply(in cfg);
        }
        if (allowed)
        {
            // Entitlement granted: restore the remembered master switch.
            TryRestoreRememberedMaster();
        }
    }

    internal static bool VirtualCameraEnhancementEnabled
    {
        get { lock (Sync) return _virtualCameraEnhancementEnabled; }
        // The native switch is sent on every set, even when the value is unchanged, while
        // StateChanged fires only on an actual change. If the native library or entry point cannot
        // be loaded, the managed flag still changes.
        set
        {
            bool changed;
            lock (Sync)
            {
                changed = _virtualCameraEnhancementEnabled != value;
                _virtualCameraEnhancementEnabled = value;
            }
            try
            {
                CaptureCore.cc_preview_virtual_camera_set_enhanced(value ? 1 : 0);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            if (changed)
            {
                StateChanged?.Invoke();
            }
        }
    }

    /// <summary>
    /// Primary exclusion rect as the native side sees it: the stored rect is first mirrored for the
    /// current display orientation, then resolved against the zone preset. GetExclusionZones builds
    /// its first zone the same way.
    /// </summary>
    internal static PreviewVideoEnhancementPolicy.NormalizedExclusionRect EffectiveExclusionRect
    {
        get
        {
            var c = CurrentConfig;
            var (mx, cy, cw, ch) = PreviewVideoEnhancementPolicy.PresetForDisplayMirror(
                c.ExclusionZonePreset,
                c.CustomExclusionX,
                c.CustomExclusionY,
                c.CustomExclusionW,
                c.CustomExclusionH,
                DisplayMirrored);
            return PreviewVideoEnhancementPolicy.ResolveEffectiveExclusionRect(
                c.ExclusionZonePreset,
                mx,
                cy,
                cw,
                ch);
        }
    }

    internal static bool DisplayMirrored => s_displayMirrored;

    /// <summary>
    /// Only a change does anything. The base config is re-applied when enhancement is on and a zone
    /// preset is set, because the mirror is folded into the exclusion coordinates only inside
    /// Apply; in every other case listeners are just told.
    /// </summary>
    internal static void SetDisplayMirrored(bool mirrored)
    {
        if (s_displayMirrored == mirrored)
        {
            return;
        }

        s_displayMirrored = mirrored;
        var c = CurrentConfig;
        if (c.Enabled != 0 && c.ExclusionZonePreset != 0)
        {
            Apply(in c);
        }

        StateChanged?.Invoke();
    }

    /// <summary>
    /// Writes a dragged rect, clamped by ClampDraggedExclusionRect, as the custom exclusion rect.
    /// Returns false when the clamped rect is inactive or enhancement is off. A preset of 0 is what
    /// SetDisplayMirrored reads as no zone, so BottomLeftMinimap is chosen when none was set; an
    /// existing preset is kept.
    /// </summary>
    internal static bool SetCustomExclusionRect(float x, float y, float w, float h)
    {
        var normalized = PreviewVideoEnhancementPolicy.ClampDraggedExclusionRect(x, y, w, h);
        if (!normalized.Active)
        {
            return false;
        }

        var c = CurrentConfig;
        if (c.Enabled == 0)
        {
            return false;
        }

        c.CustomExclusionX = normalized.X;
        c.CustomExclusionY = normalized.Y;
        c.CustomExclusionW = normalized.W;
        c.CustomExclusionH = normalized.H;
        if (c.ExclusionZonePreset == 0)
        {
            c.ExclusionZonePreset = (int)ExclusionZoneKind.BottomLeftMinimap;
        }
        return Apply(in c);
    }

    internal static bool IsExperimentalEnabled
        => PreviewVideoEnhancementPolicy.IsExperimentalOptInValue(Environment.GetEnvironmentVariable(ExperimentalEnvVar));

    /// <summary>
    /// Preset to offer when switching back on; a stored Off is reported as ConsoleCrisp, so callers
    /// never receive Off here.
    /// </summary>
    internal static PresetKind LastNonOffPreset
    {
        get { lock (Sync) return _lastNonOffPreset == PresetKind.Off ? PresetKind.ConsoleCrisp : _lastNonOffPreset; }
    }

    /// <summary>
    /// True from an enable that had no renderer epoch until the next Apply that lands on a
    /// renderer, and after a Stop boundary while enabled.
    /// </summary>
    internal static bool IsWaitingForRenderer
    {
        get { lock (Sync) return _current.Enabled != 0 && _lastAppliedRendererEpoch == 0; }
    }

    internal static CaptureCore.VideoEnhancementConfigV21 CurrentConfig
    {
        get { lock (Sync) return _current; }
    }

    /// <summary>
    /// Order matters: off first, then waiting for a renderer, then a diagnostics read. Both the
    /// waiting state and a failed diagnostics read report starting rather than a stale mode.
    /// </summary>
    internal static string CurrentStatusResourceKey()
    {
        var cfg = CurrentConfig;
        if (cfg.Enabled == 0)
        {
            return "video_enhancement/off";
        }
        if (IsWaitingForRenderer)
        {
            return "video_enhancement/starting";
        }
        if (!TryGetDiagnostics(out var diag))
        {
            return "video_enhancement/starting";
        }

        return StatusResourceKey(cfg, diag);
    }

    /// <summary>
    /// Maps the native ActiveMode to a resource key. Mode 1 is split further by CompareMode: 0
    /// gives active, 1 original, anything else comparing. Mode 5 reads as starting until the engine
    /// has counted any enhanced present or bypassed frame. Unknown modes fall back to starting.
    /// </summary>
    internal static string StatusResourceKey(CaptureCore.VideoEnhancementConfigV21 configuration, CaptureCore.VideoEnhancementDiagnosticsV21 diagnostics)
    {
        return diagnostics.ActiveMode switch
        {
            1 => configuration.CompareMode switch
            {
                0 => "video_enhancement/active",
                1 => "video_enhancement/original",
                _ => "video_enhancement/comparing",
            },
            2 => "video_enhancement/unsupported",
            3 => "video_enhancement/styles_active",
            4 => "video_enhancement/sdr_only",
            5 => diagnostics.EnhancedPresents == 0 && diagnostics.BypassedFrames == 0
                ? "video_enhancement/starting"
                : "video_enhancement/original",
            6 => "video_enhancement/enlarge_hint",
            7 => "video_enhancement/paused",
            8 => "video_enhancement/failed",
            _ => "video_enhancement/starting",
        };
    }

    /// <summary>
    /// Baseline for every base config built here, presets included. StructSize is stamped from the
    /// marshalled size; fields not listed, such as CleanDenoise, DetailSharpness, PictureEnabled,
    /// FrameGenMode and all exclusion fields, stay at zero.
    /// </summary>
    internal static CaptureCore.VideoEnhancementConfigV21 CreateDefaultOffConfig()
    {
        return new CaptureCore.VideoEnhancementConfigV21
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementConfigV21>(),
            Enabled = 0,
            Preset = (int)PresetKind.Off,
            ResolutionMode = (int)ResolutionKind.AutoViewport,
            DualPassMode = (int)DualPassKind.AutoCascade,
            HdrInputMode = (int)HdrInputKind.Bypass,
            AaPlacement = (int)AaPlacementKind.Off,
            CompareMode = (int)CompareKind.Off,
            RotationQuarterTurns = 0,
            ColorEncoding = 0,
            SplitPosition = 0.5f,
            DetailAntiRinging = 0.75f,
            HudTextProtection = 0.55f,
            SkinProtection = 0.40f,
            PictureAutomatic = 1,
            PictureAutoAmount = 0.60f,
            PictureStrengthMix = 1.0f,
            HighlightProtect = 0.35f,
            Clarity = 0.12f,
            Vibrance = 0.08f,
            ChromaKeep = 0.50f,
            NeutralBalance = 0.35f,
            LumaKeep = 0.25f,
            LocalCompression = 0.30f,
            TemporalStability = 0.25f,
            SecondPassAntiRinging = 0.80f,
        };
    }
    /// <summary>
    /// Off returns the disabled baseline unchanged. Any other value enables the config and
    /// overrides only the fields its case lists, all others keeping the off defaults. LowLatency,
    /// for example, keeps DetailSharpness at 0, forces SinglePass and turns both protections and
    /// the picture stage off, while Custom enables the picture stage with automatic values off. A
    /// value without a case is enabled with the baseline fields.
    /// </summary>
    internal static CaptureCore.VideoEnhancementConfigV21 CreatePresetConfig(PresetKind preset)
    {
        var cfg = CreateDefaultOffConfig();
        if (preset == PresetKind.Off)
        {
            return cfg;
        }

        cfg.Enabled = 1;
        cfg.Preset = (int)preset;
        switch (preset)
        {
            case PresetKind.ConsoleCrisp:
                cfg.CleanDeband = 0.18f;
                cfg.DetailSharpness = 0.42f;
                cfg.DetailAntiRinging = 0.82f;
                cfg.SecondPassDetailEnabled = 1;
                cfg.SecondPassSharpness = 0.24f;
                cfg.SecondPassAntiRinging = 0.88f;
                cfg.HudTextProtection = 0.60f;
                cfg.SkinProtection = 0.35f;
                cfg.PictureEnabled = 1;
                cfg.PictureAutoAmount = 0.50f;
                break;
            case PresetKind.StreamClean:
                cfg.AaPlacement = (int)AaPlacementKind.PreSr;
                cfg.CleanDenoise = 0.38f;
                cfg.CleanDeband = 0.45f;
                cfg.CleanFxaa = 1;
                cfg.CleanLayerCount = 2;
                cfg.CleanLayer0Denoise = 0.40f;
                cfg.CleanLayer0Deband = 0.25f;
                cfg.CleanLayer0Weight = 0.85f;
                cfg.CleanLayer1Denoise = 0.14f;
                cfg.CleanLayer1Deband = 0.50f;
                cfg.CleanLayer1Weight = 0.75f;
                cfg.DetailSharpness = 0.34f;
                cfg.DetailAntiRinging = 0.85f;
                cfg.HudTextProtection = 0.65f;
                cfg.SkinProtection = 0.55f;
                cfg.PictureEnabled = 1;
                cfg.PictureAutoAmount = 0.65f;
                break;
            case PresetKind.SupersampleAa:
                cfg.ResolutionMode = (int)ResolutionKind.Supersample2X;
                cfg.AaPlacement = (int)AaPlacementKind.Both;
                cfg.CleanDenoise = 0.10f;
                cfg.CleanDeband = 0.20f;
                cfg.CleanFxaa = 1;
                cfg.DetailSharpness = 0.28f;
                cfg.DetailAntiRinging = 0.90f;
                cfg.HudTextProtection = 0.55f;
                cfg.SkinProtection = 0.40f;
                cfg.PictureEnabled = 1;
                cfg.PictureAutoAmount = 0.45f;
                break;
            case PresetKind.LowLatency:
                cfg.DualPassMode = (int)DualPassKind.SinglePass;
                cfg.DetailAntiRinging = 0.75f;
                cfg.HudTextProtection = 0.0f;
                cfg.SkinProtection = 0.0f;
                cfg.PictureEnabled = 0;
                break;
            case PresetKind.Custom:
                cfg.CleanDenoise = 0.15f;
                cfg.CleanDeband = 0.25f;
                cfg.DetailSharpness = 0.35f;
                cfg.DetailAntiRinging = 0.80f;
                cfg.PictureEnabled = 1;
                cfg.PictureAutomatic = 0;
                break;
        }

        return cfg;
    }

    /// <summary>
    /// Bakes the preset's automatic picture targets into explicit values and clears
    /// PictureAutomatic, so later edits start from concrete numbers. PictureAutoAmount is clamped
    /// to 0..1 and scales every target except HueShift, which is set to 0. For StreamClean with
    /// amount 0.65, HighlightProtect becomes 0.45 × 0.65 = 0.2925 and ChromaKeep 0.70 × 0.65 =
    /// 0.455; an amount of 1.4 behaves like 1.
    /// </summary>
    internal static void AdoptAutomaticPictureValues(ref CaptureCore.VideoEnhancementConfigV21 cfg)
    {
        float amount = MathF.Max(0f, MathF.Min(1f, cfg.PictureAutoAmount));
        // No runtime source measurement here. These are bounded, visibly-owned
        // preset recommendations, not a fake adaptive signal analyser.
        switch ((PresetKind)cfg.Preset)
        {
            case PresetKind.StreamClean:
                cfg.ShadowLift = 0.06f * amount;
                cfg.HighlightProtect = 0.45f * amount;
                cfg.Clarity = 0.14f * amount;
                cfg.Vibrance = 0.06f * amount;
                cfg.ChromaKeep = 0.70f * amount;
                cfg.HueShift = 0.0f;
                cfg.NeutralBalance = 0.45f * amount;
                cfg.LumaKeep = 0.30f * amount;
                cfg.LocalCompression = 0.40f * amount;
                cfg.TemporalStability = 0.35f * amount;
                break;
            case PresetKind.SupersampleAa:
                cfg.ShadowLift = 0.02f * amount;
                cfg.HighlightProtect = 0.35f * amount;
                cfg.Clarity = 0.08f * amount;
                cfg.Vibrance = 0.04f * amount;
                cfg.ChromaKeep = 0.65f * amount;
                cfg.HueShift = 0.0f;
                cfg.NeutralBalance = 0.35f * amount;
                cfg.LumaKeep = 0.25f * amount;
                cfg.LocalCompression = 0.32f * amount;
                cfg.TemporalStability = 0.25f * amount;
                break;
            // ConsoleCrisp, LowLatency, Custom, Off and any value without its own case share these
            // targets.
            default:
                cfg.ShadowLift = 0.04f * amount;
                cfg.HighlightProtect = 0.40f * amount;
                cfg.Clarity = 0.12f * amount;
                cfg.Vibrance = 0.08f * amount;
                cfg.ChromaKeep = 0.60f * amount;
                cfg.HueShift = 0.0f;
                cfg.NeutralBalance = 0.38f * amount;
                cfg.LumaKeep = 0.22f * amount;
                cfg.LocalCompression = 0.30f * amount;
                cfg.TemporalStability = 0.22f * amount;
                break;
        }

        cfg.PictureAutomatic = 0;
    }

    /// <summary>
    /// Reports usage from the before and after configs. Off to on stores the start tick and reports
    /// toggled_on; on to off reports toggled_off with the dwell, so on at tick 10 000 and off at 75
    /// 000 gives 65 000 ms, clamped into int range. While on, a scene_preset event is sent whenever
    /// the preset changes to anything but 0 or Custom, including on the call that turns it on.
    /// </summary>
    private static void RecordUsageTransitions(
        in CaptureCore.VideoEnhancementConfigV21 previous,
        in CaptureCore.VideoEnhancementConfigV21 current,
        Action<string, string, int?>? reporter)
    {
        bool wasOn = previous.Enabled != 0;
        bool isOn = current.Enabled != 0;
        // TickCount64 is a monotonic millisecond count, so the dwell does not follow wall-clock
        // changes.
        long now = Environment.TickCount64;
        if (!wasOn && isOn)
        {
            _enabledSinceTickMs = now;
            reporter?.Invoke("enhancement", "toggled_on", null);
        }
        else if (wasOn && !isOn)
        {
            int? dwellMs = _enabledSinceTickMs > 0
                ? (int?)Math.Clamp(now - _enabledSinceTickMs, 0, int.MaxValue)
                : null;
            _enabledSinceTickMs = 0;
            reporter?.Invoke("enhancement", "toggled_off", dwellMs);
        }

        if (isOn && current.Preset != previous.Preset
            && current.Preset is not 0 and not (int)PresetKind.Custom)
        {
            reporter?.Invoke("scene_preset", "triggered", null);
        }
    }

    /// <summary>
    /// Main path into the native base engine. The gates run in order: experimental switch,
    /// entitlement for enables only, parameter bounds; a refusal returns false without touching
    /// stored state. An accepted native call, or the early-start branch, replaces _current,
    /// remembers the preset, adopts the result into the user state, reports usage and raises
    /// StateChanged. The result says whether the config was accepted or kept.
    /// </summary>
    internal static bool Apply(in CaptureCore.VideoEnhancementConfigV21 requested)
    {
        if (!PreviewVideoEnhancementPolicy.CanDispatchEnable(
            IsExperimentalEnabled,
            requested.Enabled != 0))
        {
            Logger.Log(
                LogTag,
                $"Refusing V2.1 enhancement enable because {ExperimentalEnvVar}=0");
            return false;
        }

        // Disabling never needs entitlement, so an off config always passes this check.
        if (requested.Enabled != 0 && !IsEntitled)
        {
            Action? callback;
            lock (Sync) { callback = _onEntitlementDenied; }
            callback?.Invoke();
            StateChanged?.Invoke();
            return false;
        }

        // Bounds are checked on the requested values before the mirror adjustment below, so a rect
        // is judged in the user's coordinates.
        if (!PreviewVideoEnhancementPolicy.ValidateParameters(
            requested.Preset,
            requested.ResolutionMode,
            requested.DualPassMode,
            requested.HdrInputMode,
            requested.AaPlacement,
            requested.CompareMode,
            requested.RotationQuarterTurns,
            requested.SplitPosition,
            requested.CleanDenoise,
            requested.CleanDeband,
            requested.DetailSharpness,
            requested.DetailAntiRinging,
            requested.HudTextProtection,
            requested.SkinProtection,
            requested.PictureStrengthMix,
            requested.CleanLayerCount,
            requested.SecondPassDetailEnabled,
            requested.SecondPassSharpness,
            requested.SecondPassAntiRinging,
            requested.FrameGenMode,
            requested.ExclusionZonePreset,
            requested.ShowExclusionOutline,
            requested.CustomExclusionX,
            requested.CustomExclusionY,
            requested.CustomExclusionW,
            requested.CustomExclusionH))
        {
            Logger.Log(
                LogTag,
                "Refusing V2.1 enhancement config outside contract bounds");
            return false;
        }

        // A local copy is stamped with the real struct size, so a caller's StructSize reaches
        // neither the engine nor _current.
        var requestedConfig = requested;
        requestedConfig.StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementConfigV21>();
        // The gate context is taken before the native call and before Sync; it reads settings and
        // native probes and takes Sync on its own.
        var gateCtx = CurrentGateContext();
        bool panelChanged = false;
        try
        {
            // The epoch is read once and sent with the config; the same value is stored as
            // _lastAppliedRendererEpoch and used for the Pro push, so all three refer to one
            // renderer.
            ulong epoch = CaptureCore.cc_get_lut_renderer_epoch();
            // The native copy differs from what is stored: the outline flag is translated by
            // ExclusionOverlayPolicy and the custom rect is mirrored for the display. _current
            // keeps the unmirrored rect so a later mirror change can rebuild the native form.
            var nativeConfig = requestedConfig;
            nativeConfig.ShowExclusionOutline = ExclusionOverlayPolicy.NativeOutlineFlag(requestedConfig.ShowExclusionOutline);
            (nativeConfig.CustomExclusionX, nativeConfig.CustomExclusionY, nativeConfig.CustomExclusionW, nativeConfig.CustomExclusionH) =
                PreviewVideoEnhancementPolicy.PresetForDisplayMirror(
                    nativeConfig.ExclusionZonePreset,
                    nativeConfig.CustomExclusionX,
                    nativeConfig.CustomExclusionY,
                    nativeConfig.CustomExclusionW,
                    nativeConfig.CustomExclusionH,
                    DisplayMirrored);
            int hr = CaptureCore.cc_set_preview_video_enhancement_v21(in nativeConfig, epoch);
            CaptureCore.VideoEnhancementConfigV21 previousCfg;
            Action<string, string, int?>? reporter;
            // Taken only when no renderer exists yet; the same code against a live epoch falls
            // through to the error path. No Pro push happens here because there is no epoch to
            // push to; a later Apply or ApplyUserState carries it.
            if (hr == HrNotValidState && epoch == 0)
            {
                // Early Start is legal: keep the new config and paint the real core
                // status while the next preview swap chain is being created.
                lock (Sync)
                {
                    previousCfg = _current;
                    reporter = UsageEventReporter;
                    // Preset memory: an enabling config with a preset records that preset;
                    // otherwise the preset being replaced is kept, so turning off ConsoleCrisp
                    // still leaves ConsoleCrisp remembered.
                    if (requestedConfig.Enabled != 0 && requestedConfig.Preset != 0)
                    {
                        _lastNonOffPreset = (PresetKind)requestedConfig.Preset;
                    }
                    else if (_current.Preset != 0)
                    {
                        _lastNonOffPreset = (PresetKind)_current.Preset;
                    }
                    _current = requestedConfig;
                    _lastAppliedRendererEpoch = 0;
                    // Adopts the accepted config into the user state while still under Sync; the
                    // returned flag asks for one re-normalisation after the lock is released.
                    panelChanged = SyncUserStateFromEngineLocked(in requestedConfig, gateCtx);
                }
                // The reporter was captured under Sync and is invoked after it, so the handler
                // runs without holding the lock.
                RecordUsageTransitions(
                    in previousCfg,
                    in requestedConfig,
                    reporter);
                StateChanged?.Invoke();
                AfterExternalEngineChange(panelChanged);
                return true;
            }

            // Any other failure is logged and leaves _current, the epoch and the user state as
            // they were.
            if (hr < 0)
            {
                Logger.Log(
                    LogTag,
                    $"cc_set_preview_video_enhancement_v21 rejected hr=0x{hr:X8}");
                return false;
            }

            lock (Sync)
            {
                previousCfg = _current;
                reporter = UsageEventReporter;
                if (requestedConfig.Enabled != 0 && requestedConfig.Preset != 0)
                {
                    _lastNonOffPreset = (PresetKind)requestedConfig.Preset;
                }
                else if (_current.Preset != 0)
                {
                    _lastNonOffPreset = (PresetKind)_current.Preset;
                }
                _current = requestedConfig;
                // A disabled config clears the epoch, so IsWaitingForRenderer and
                // RendererEpochCurrent start over on the next enable.
                _lastAppliedRendererEpoch = requestedConfig.Enabled != 0 ? epoch : 0;
                panelChanged = SyncUserStateFromEngineLocked(in requestedConfig, gateCtx);
            }
            RecordUsageTransitions(
                in previousCfg,
                in requestedConfig,
                reporter);
            // The Pro and wave-2 configs follow the base config only when it is enabled on a live
            // renderer; a disabled engine gets no Pro push here.
            if (requestedConfig.Enabled != 0 && epoch != 0)
            {
                PushProConfigForEpoch(epoch);
            }

            StateChanged?.Invoke();
            AfterExternalEngineChange(panelChanged);
            return true;
        }
        catch (DllNotFoundException)
        {
            // A native library or entry point that cannot be loaded makes the call return false
            // without a log line; other exceptions below are logged.
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(Apply));
            return false;
        }
    }

    /// <summary>
    /// Re-sends the config when the renderer may have changed. A disabled config needs nothing and
    /// reports success. PreviewVideoEnhancementPolicy.ShouldReapplyOnRendererEpoch compares the
    /// stored epoch with the live one; when it declines, true is returned without any native write.
    /// </summary>
    internal static bool ReapplyCurrentForActiveEpoch()
    {
        CaptureCore.VideoEnhancementConfigV21 cfg;
        ulong pushedEpoch;
        lock (Sync)
        {
            cfg = _current;
            pushedEpoch = _lastAppliedRendererEpoch;
        }
        if (cfg.Enabled == 0)
        {
            return true;
        }

        try
        {
            ulong epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (!PreviewVideoEnhancementPolicy.ShouldReapplyOnRendererEpoch(
                IsExperimentalEnabled,
                cfg.Enabled != 0,
                pushedEpoch,
                epoch))
            {
                return true;
            }
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
        // Republish the whole configuration through the user-state path.
        return ApplyUserState(CurrentUserState);
    }

    /// <summary>
    /// Tells the native engine about a source switch, stop or pause/resume. A Stop always clears
    /// the stored epoch, so an enabled config then reports waiting until the next renderer takes
    /// it. With nothing enabled no native call is made and only a Stop raises StateChanged.
    /// Otherwise the result reflects the native reset code.
    /// </summary>
    internal static bool NotifySessionBoundary(ResetReasonKind reason)
    {
        if (!IsExperimentalEnabled)
        {
            return true;
        }

        bool hasActiveConfig;
        lock (Sync)
        {
            hasActiveConfig = _current.Enabled != 0;
            if (reason == ResetReasonKind.Stop)
            {
                _lastAppliedRendererEpoch = 0;
            }
        }

        if (!hasActiveConfig)
        {
            if (reason == ResetReasonKind.Stop)
            {
                StateChanged?.Invoke();
            }
            return true;
        }

        try
        {
            ulong epoch = CaptureCore.cc_get_lut_renderer_epoch();
            int hr = CaptureCore.cc_reset_preview_video_enhancement_v21((int)reason, epoch);
            StateChanged?.Invoke();
            return hr >= 0;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(NotifySessionBoundary));
            return false;
        }
    }

    /// <summary>
    /// StructSize is set before the call, as in every probe reader here; when the library or entry
    /// point cannot be loaded, the result is false and diag carries only that field.
    /// </summary>
    internal static bool TryGetDiagnostics(out CaptureCore.VideoEnhancementDiagnosticsV21 diag)
    {
        diag = new CaptureCore.VideoEnhancementDiagnosticsV21
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementDiagnosticsV21>(),
        };

        try
        {
            return CaptureCore.cc_get_preview_video_enhancement_diagnostics_v21(ref diag) >= 0;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Same pattern as TryGetDiagnostics, with the size taken from the unmanaged sizeof, which is
    /// why the method is unsafe.
    /// </summary>
    internal static unsafe bool TryGetGpuHardwareProbe(out CaptureCore.GpuHardwareProbeV21 probe)
    {
        probe = new CaptureCore.GpuHardwareProbeV21
        {
            StructSize = (uint)sizeof(CaptureCore.GpuHardwareProbeV21),
        };

        try
        {
            return CaptureCore.cc_get_gpu_hardware_probe_v21(ref probe) >= 0;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Succeeds only when the native call returns a non-negative code and the struct size reported
    /// back equals 112; any other size counts as no probe. Unexpected exceptions are logged and
    /// also give false.
    /// </summary>
    internal static bool TryGetGpuCapabilityProbe(out CaptureCore.GpuCapabilityProbeV1 probe)
    {
        probe = new CaptureCore.GpuCapabilityProbeV1
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.GpuCapabilityProbeV1>(),
        };

        try
        {
            return CaptureCore.cc_get_gpu_capability_probe_v1(ref probe) >= 0
                && probe.StructSize == 112;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(TryGetGpuCapabilityProbe));
            return false;
        }
    }

    /// <summary>
    /// Reads this executable's value under the per-user DirectX GPU preference key, matched by the
    /// exact process path, and lets GpuCapabilityPolicy.ParseWindowsGpuPreference turn it into a
    /// number. An unknown process path, an absent key or value, or any exception gives 0.
    /// </summary>
    private static int ReadWindowsGpuPreferenceForThisApp()
    {
        try
        {
            string? path = Environment.ProcessPath;
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\DirectX\UserGpuPreferences");
            var raw = key?.GetValue(path) as string;
            return GpuCapabilityPolicy.ParseWindowsGpuPreference(raw);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Turns enumerated adapters into policy facts in the same order. The integrated flag comes
    /// from GpuCapabilityPolicy.EffectiveIsIntegrated, which sees the vendor and name along with
    /// the native flag.
    /// </summary>
    private static List<GpuAdapterFacts> BuildAdapterFacts(
        IReadOnlyList<GpuAdapterItem> adapters)
    {
        var facts = new List<GpuAdapterFacts>(adapters.Count);
        foreach (var item in adapters)
        {
            facts.Add(new GpuAdapterFacts(
                item.VendorId,
                item.DeviceId,
                item.Name,
                item.LuidLow,
                item.LuidHigh,
                GpuCapabilityPolicy.EffectiveIsIntegrated(
                    item.VendorId,
                    item.Name,
                    item.IsIntegrated),
                item.DedicatedVramBytes));
        }
        return facts;
    }

    /// <summary>
    /// Chooses the render adapter from the user's LUID, the probe's high-performance LUID (0:0 when
    /// the probe fails) and the per-app preference, with preferHighPerformance set when that
    /// preference parses to 2. The new selection is published, the capability cache is cleared so
    /// the next evaluation describes the new adapter, and the native side receives the LUID; native
    /// load failures there are ignored and the log line is written either way.
    /// </summary>
    private static void ApplyEffectiveGpuAdapterPreference(uint userLuidLow, int userLuidHigh)
    {
        var facts = BuildAdapterFacts(EnumerateGpuAdapters());
        uint preferredLow = 0;
        int preferredHigh = 0;
        if (TryGetGpuCapabilityProbe(out var probe))
        {
            preferredLow = probe.HighPerformanceLuidLow;
            preferredHigh = probe.HighPerformanceLuidHigh;
        }
        int windowsPref = ReadWindowsGpuPreferenceForThisApp();
        var selection = GpuCapabilityPolicy.SelectRenderAdapter(
            facts,
            userLuidLow,
            userLuidHigh,
            preferredLow,
            preferredHigh,
            windowsPref,
            preferHighPerformance: windowsPref == 2);
        Volatile.Write(ref _adapterSelectionState, new AdapterSelectionState(selection));
        // Adapter change invalidates both the stable identity and the
        // capability facts derived from that adapter.
        Volatile.Write(ref _gpuEvaluationCache, null);
        try
        {
            CaptureCore.cc_set_preferred_gpu_adapter_luid_v1(
                selection.LuidLow,
                selection.LuidHigh);
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
        Logger.Log(
            LogTag,
            $"GPU adapter policy: reason={selection.Reason} adapters={facts.Count} luid={selection.LuidHigh:X8}:{selection.LuidLow:X8}");
    }

    /// <summary>
    /// Before any selection is published this reports LUID 0:0 with SystemDefault.
    /// </summary>
    internal static GpuAdapterSelection CurrentGpuAdapterSelection
        => Volatile.Read(ref _adapterSelectionState)?.Selection
            ?? new GpuAdapterSelection(
                0,
                0,
                GpuAdapterSelectionReason.SystemDefault);

    /// <summary>
    /// Both read the cache, so they are null before the first evaluation and right after an adapter
    /// change clears it.
    /// </summary>
    internal static GpuCapabilityDecision? LastGpuCapabilityDecision
        => Volatile.Read(ref _gpuEvaluationCache)?.Decision;

    internal static GpuCapabilityFacts? LastGpuCapabilityFacts
        => Volatile.Read(ref _gpuEvaluationCache)?.Facts;

    /// <summary>
    /// Cached for GpuEvaluationCacheMs: evaluated at tick 5 000, a call at 6 500 returns the cached
    /// decision and one at 7 000 recomputes, since 2 000 is not below the limit. A failing fact
    /// collection is logged and evaluated as empty facts. The new cache entry is published before
    /// ApplyRecommendedGpuDefaultsOnce runs, so LastGpuCapabilityDecision and
    /// LastGpuCapabilityFacts already reflect this evaluation.
    /// </summary>
    internal static GpuCapabilityDecision EvaluateGpuCapability(bool forceRefresh = false)
    {
        long now = Environment.TickCount64;
        var cached = Volatile.Read(ref _gpuEvaluationCache);
        if (!forceRefresh
            && cached is not null
            && now - cached.TickMs < GpuEvaluationCacheMs)
        {
            return cached.Decision;
        }
        GpuCapabilityFacts facts;
        try
        {
            facts = CollectGpuCapabilityFacts();
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(CollectGpuCapabilityFacts));
            facts = new GpuCapabilityFacts();
        }
        var request = BuildGpuUserRequest();
        var decision = GpuCapabilityPolicy.Evaluate(facts, request);
        Volatile.Write(ref _gpuEvaluationCache, new GpuEvaluationCache(now, facts, decision));
        ApplyRecommendedGpuDefaultsOnce(facts, decision);
        return decision;
    }

    /// <summary>
    /// Describes what the user asks of the GPU. The frame-generation mode prefers the Pro
    /// multiplier; when it is 0 the base FrameGenMode decides, 2 when set and 1 otherwise, so
    /// multiplier 0 with FrameGenMode 1 gives 2. The HDR request needs ColorEncoding 1 and a
    /// non-bypass HDR input.
    /// </summary>
    private static GpuUserRequest BuildGpuUserRequest()
    {
        CaptureCore.VideoEnhancementConfigV21 cfg;
        CaptureCore.WindowsProEnhancementConfigV1 p;
        lock (Sync)
        {
            cfg = _current;
            p = _proConfig;
        }
        int fgMode = p.FrameGenMultiplier != 0
            ? p.FrameGenMultiplier
            : (cfg.FrameGenMode != 0 ? 2 : 1);
        return new GpuUserRequest(
            p.SrEngineMode,
            p.RtxTrueHdrEnabled != 0,
            fgMode,
            p.FrameGenAlgorithm,
            cfg.ColorEncoding == 1 && cfg.HdrInputMode != 0,
            cfg.Enabled != 0);
    }

    /// <summary>
    /// Merges the capability probe, the hardware probe and the adapter list into one facts record,
    /// preferring the capability probe for vendor, device, VRAM and the hardware flag. With neither
    /// probe the record is empty; HasProbe is true whenever at least one probe answered.
    /// </summary>
    private static GpuCapabilityFacts CollectGpuCapabilityFacts()
    {
        bool hasProbe = TryGetGpuCapabilityProbe(out var probe);
        bool hasHardware = TryGetGpuHardwareProbe(out var hardware);
        if (!hasProbe && !hasHardware)
        {
            return new GpuCapabilityFacts();
        }

        var adapters = BuildAdapterFacts(EnumerateGpuAdapters());
        // The system counts as having a discrete adapter when any enumerated adapter is not
        // integrated; with an empty list the hardware probe's own flag is used instead.
        bool anyRenderable = false;
        GpuAdapterFacts? renderAdapter = null;
        foreach (var a in adapters)
        {
            if (!a.IsIntegrated)
            {
                anyRenderable = true;
            }
            if (hasProbe && a.LuidLow == probe.RenderLuidLow
                && a.LuidHigh == probe.RenderLuidHigh)
            {
                renderAdapter = a;
            }
        }
        if (adapters.Count == 0 && hasHardware)
        {
            anyRenderable = hardware.HasDiscreteAdapterOnSystem != 0;
        }

        uint vendorId = hasProbe ? probe.VendorId : hardware.VendorId;
        uint deviceId = hasProbe ? probe.DeviceId : hardware.DeviceId;
        // The hardware probe's name, integrated flag and RtxVsr readiness are used only when it
        // describes the same vendor and device as the capability probe, or when there is no
        // capability probe. Otherwise the name comes from the enumerated adapter with the render
        // LUID or is empty, and RtxVsr readiness falls back to the classified family.
        bool sameAdapter = hasHardware
            && (!hasProbe
                || (hardware.VendorId == probe.VendorId
                    && hardware.DeviceId == probe.DeviceId));
        string? adapterName = renderAdapter?.Name;
        if (string.IsNullOrEmpty(adapterName))
        {
            adapterName = sameAdapter ? hardware.GetAdapterName() : string.Empty;
        }
        bool integrated = renderAdapter?.IsIntegrated
            ?? (sameAdapter && hardware.IsIntegratedAdapter != 0);
        ulong vram = hasProbe
            ? probe.DedicatedVideoMemoryBytes
            : hardware.DedicatedVideoMemoryBytes;
        bool isHardware = hasProbe
            ? probe.IsHardwareDevice != 0
            : (hasHardware && hardware.IsHardwareAdapter != 0);
        var family = GpuCapabilityPolicy.ClassifyFamily(
            vendorId,
            adapterName,
            integrated,
            isHardware);
        bool rtxVsrReady = sameAdapter
            ? hardware.NvidiaRtxVsrProbeReady != 0
            : GpuCapabilityPolicy.IsNvidiaRtx(family);
        CaptureCore.VideoEnhancementConfigV21 current;
        lock (Sync)
        {
            current = _current;
        }
        bool? driverTrueHdr = null;
        bool? driverSr = null;
        int? activeSr = null;
        int? activeFg = null;
        int? activeFgAlgo = null;
        // Driver-reported support and the active engines are filled only while enhancement is on
        // and the Pro engine has seen source frames or chosen an SR engine; otherwise they stay
        // null.
        if (current.Enabled != 0
            && TryGetProDiagnostics(out var pro)
            && (pro.UniqueSourceFrames > 0 || pro.ActiveSrEngine != 0))
        {
            driverSr = pro.RtxVsrDriverSupported != 0;
            driverTrueHdr = pro.RtxTrueHdrDriverSupported != 0;
            activeSr = pro.ActiveSrEngine;
            activeFg = pro.ActiveFrameGenMultiplier;
            activeFgAlgo = pro.ActiveFrameGenAlgorithm;
        }
        var selection = CurrentGpuAdapterSelection;
        return new GpuCapabilityFacts
        {
            HasProbe = true,
            VendorId = vendorId,
            DeviceId = deviceId,
            AdapterName = adapterName ?? string.Empty,
            IsHardwareDevice = isHardware,
            HasRenderDevice = hasProbe && probe.HasRenderDevice != 0,
            IsIntegrated = integrated,
            HasDiscreteAdapterOnSystem = anyRenderable,
            DedicatedVramBytes = vram,
            DriverUmdVersion = hasProbe ? probe.DriverUmdVersion : 0,
            FeatureLevel = hasProbe ? probe.FeatureLevel : 0,
            CrossAdapterPresentLikely = hasProbe && probe.CrossAdapterPresentLikely != 0,
            RenderLuidLow = hasProbe ? probe.RenderLuidLow : 0,
            RenderLuidHigh = hasProbe ? probe.RenderLuidHigh : 0,
            RequestedLuidLow = selection.LuidLow,
            RequestedLuidHigh = selection.LuidHigh,
            AdapterSelectionReason = selection.Reason,
            RtxVsrProbeReady = rtxVsrReady,
            RtxVsrDriverSupported = driverSr,
            RtxTrueHdrDriverSupported = driverTrueHdr,
            ActiveSrEngine = activeSr,
            ActiveFrameGenMultiplier = activeFg,
            ActiveFrameGenAlgorithm = activeFgAlgo,
        };
    }

    /// <summary>
    /// Seeds the RtxVsrQuality tier from the decision once. A device that is not hardware or has no
    /// render device returns before the once-flag, so a later evaluation can still try; past that
    /// flag this runs at most once per process, and the settings marker limits it to once per
    /// settings store.
    /// </summary>
    private static void ApplyRecommendedGpuDefaultsOnce(
        GpuCapabilityFacts facts,
        GpuCapabilityDecision decision)
    {
        if (!facts.HasRenderDevice || !facts.IsHardwareDevice)
        {
            return;
        }
        if (Interlocked.CompareExchange(
            ref _gpuPolicyDefaultsChecked,
            1,
            0) != 0)
        {
            return;
        }
        try
        {
            var settings = AppSettings.Instance;
            if (settings.ContainsKey(GpuPolicyDefaultsMarkerKey))
            {
                return;
            }
            // The marker is written before the remaining checks, so an explicit tier, a saved user
            // state or a family that is not RTX ends the matter for every later run as well.
            settings.Set(GpuPolicyDefaultsMarkerKey, true);
            bool explicitTier = settings.ContainsKey(RtxVsrTierSettingKey);
            bool hasSavedState = settings.ContainsKey("v23_enh_user_state");
            if (explicitTier || hasSavedState
                || !GpuCapabilityPolicy.IsNvidiaRtx(decision.Family))
            {
                return;
            }
            // The recommended tier is clamped to 1..4 and written to both the user state and
            // _proConfig under one lock, so CurrentProConfig and the saved state agree before the
            // push.
            int tier = Math.Clamp(decision.RecommendedRtxVsrQuality, 1, 4);
            CaptureCore.WindowsProEnhancementConfigV1 pro;
            EnhancementUserState state;
            ulong epoch;
            lock (Sync)
            {
                state = EnsureUserStateLoadedLocked() with { RtxVsrQuality = tier };
                _userState = state;
                _proConfig.RtxVsrQuality = tier;
                pro = _proConfig;
            }
            PersistUserState(state);
            Logger.Log(
                LogTag,
                $"GPU policy default RTX VSR tier={pro.RtxVsrQuality} family={decision.Family} tier={decision.RecommendedTier}");
            // Pushed only when a renderer exists; otherwise the next Pro push carries the tier.
            epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (epoch != 0)
            {
                PushProConfigForEpoch(epoch);
            }
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(ApplyRecommendedGpuDefaultsOnce));
        }
    }

    /// <summary>
    /// Pro defaults: SR engine mode 0, tier 2, multiplier 1, GPU priority 1, 1000-nit peak,
    /// exposure 0, compare pause on and feather 0.012 for every zone. Fields not listed, such as
    /// the extra zone rects and shapes, start at zero.
    /// </summary>
    private static CaptureCore.WindowsProEnhancementConfigV1 CreateDefaultProConfig()
    {
        return new CaptureCore.WindowsProEnhancementConfigV1
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.WindowsProEnhancementConfigV1>(),
            SrEngineMode = 0,
            RtxVsrQuality = 2,
            RtxTrueHdrEnabled = 0,
            OutputResolutionOverride = 0,
            DownscaleBackMode = 0,
            FrameGenMultiplier = 1,
            FrameGenAlgorithm = 0,
            DuplicateFrameRemoval = 0,
            OutputFpsCap = 0,
            GpuPriorityLevel = 1,
            DisplaySyncMode = 0,
            HdrPeakNits = 1000.0f,
            HdrExposure = 0.0f,
            ExtraExclusionCount = 0,
            Zone0Shape = 0,
            Zone0Feather = 0.012f,
            PauseFgDuringCompare = 1,
            ExtraZone1Feather = 0.012f,
            ExtraZone2Feather = 0.012f,
            ExtraZone3Feather = 0.012f,
        };
    }

    /// <summary>
    /// Reads the per-key Pro settings, each clamped into its range, so a stored fps cap of 500
    /// becomes 240 and a peak of 100 nits becomes 200. An exception stops the reads: fields read
    /// before it keep their values and the rest keep defaults. MigrateLegacyUserState is its caller
    /// here.
    /// </summary>
    private static CaptureCore.WindowsProEnhancementConfigV1 LoadProConfigFromSettings()
    {
        var config = CreateDefaultProConfig();
        try
        {
            var s = AppSettings.Instance;
            config.SrEngineMode = Math.Clamp(s.Get<int>("v21_pro_sr_engine", 0), 0, 2);
            config.RtxVsrQuality = Math.Clamp(s.Get<int>(RtxVsrTierSettingKey, 2), 1, 4);
            config.RtxTrueHdrEnabled = s.Get<bool>("v21_pro_rtx_truehdr", false) ? 1 : 0;
            config.OutputResolutionOverride = Math.Clamp(s.Get<int>("v21_pro_out_res_override", 0), 0, 6);
            config.DownscaleBackMode = Math.Clamp(s.Get<int>("v21_pro_downscale_back", 0), 0, 2);
            config.FrameGenMultiplier = Math.Clamp(s.Get<int>("v21_pro_fg_mult", 1), 0, 6);
            config.FrameGenAlgorithm = Math.Clamp(s.Get<int>("v21_pro_fg_algo", 0), 0, 1);
            config.DuplicateFrameRemoval = Math.Clamp(s.Get<int>("v21_pro_dup_removal", 0), 0, 2);
            config.OutputFpsCap = Math.Clamp(s.Get<int>("v21_pro_fps_cap", 0), 0, 240);
            config.GpuPriorityLevel = Math.Clamp(s.Get<int>("v21_pro_gpu_priority", 1), 0, 2);
            config.DisplaySyncMode = Math.Clamp(s.Get<int>("v21_pro_display_sync", 0), 0, 1);
            config.HdrPeakNits = Math.Clamp((float)s.Get<double>("v21_pro_hdr_nits", 1000.0), 200.0f, 4000.0f);
            config.HdrExposure = Math.Clamp((float)s.Get<double>("v21_pro_hdr_exposure", 0.0), -1.0f, 1.0f);
            config.Zone0Shape = Math.Clamp(s.Get<int>("v21_pro_zone0_shape", 0), 0, 1);
            config.Zone0Feather = Math.Clamp((float)s.Get<double>("v21_pro_zone0_feather", 0.012), 0.002f, 0.05f);
            config.PauseFgDuringCompare = s.Get<bool>("v21_pro_pause_fg_compare", true) ? 1 : 0;
        }
        catch
        {
        }
        return config;
    }

    /// <summary>Applies the saved GPU adapter preference once, when the type
    /// is first used.</summary>
    private static readonly bool _preferredLuidApplied = ApplySavedGpuAdapterPreferenceAtStartup();

    /// <summary>
    /// Runs once through the _preferredLuidApplied initializer. The low LUID part is stored as a
    /// string and parsed as uint; if it does not parse, both parts become 0, meaning no user
    /// choice. Any exception makes the initializer false rather than failing type initialization.
    /// </summary>
    private static bool ApplySavedGpuAdapterPreferenceAtStartup()
    {
        try
        {
            var raw = AppSettings.Instance.Get<string>("v21_pro_gpu_luid_low", "0");
            int high = AppSettings.Instance.Get<int>("v21_pro_gpu_luid_high", 0);
            if (!uint.TryParse(raw, out uint low))
            {
                low = 0;
                high = 0;
            }
            ApplyEffectiveGpuAdapterPreference(low, high);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>The saved preferred adapter LUID from settings, or (0, 0).</summary>
    internal static (uint LuidLow, int LuidHigh) GetPreferredGpuAdapterLuid()
    {
        // Returns the stored pair even when ApplyEffectiveGpuAdapterPreference chose another
        // adapter; CurrentGpuAdapterSelection holds the effective one. An unparsable low part or
        // any exception gives (0, 0).
        try
        {
            var raw = AppSettings.Instance.Get<string>("v21_pro_gpu_luid_low", "0");
            int high = AppSettings.Instance.Get<int>("v21_pro_gpu_luid_high", 0);
            if (uint.TryParse(raw, out uint low))
            {
                return (low, high);
            }
        }
        catch
        {
        }
        return (0, 0);
    }

    /// <summary>
    /// Persists the choice first, then re-runs the adapter policy. StateChanged is raised even when
    /// saving or applying failed.
    /// </summary>
    internal static void SetPreferredGpuAdapterLuid(uint luidLow, int luidHigh)
    {
        try
        {
            AppSettings.Instance.Set("v21_pro_gpu_luid_low", luidLow.ToString());
            AppSettings.Instance.Set("v21_pro_gpu_luid_high", luidHigh);
            ApplyEffectiveGpuAdapterPreference(luidLow, luidHigh);
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(SetPreferredGpuAdapterLuid));
        }
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Native enumeration into a stack buffer of 8 entries, each stamped with its size. The
    /// reported count is capped at 8, so a ninth adapter is never listed. On any failure the list
    /// collected so far is returned, often empty.
    /// </summary>
    internal static unsafe IReadOnlyList<GpuAdapterItem> EnumerateGpuAdapters()
    {
        var list = new List<GpuAdapterItem>(4);
        try
        {
            CaptureCore.DxgiAdapterInfoV1* buf = stackalloc CaptureCore.DxgiAdapterInfoV1[8];
            for (int i = 0; i < 8; i++)
            {
                buf[i].StructSize = (uint)sizeof(CaptureCore.DxgiAdapterInfoV1);
            }
            if (CaptureCore.cc_enum_dxgi_adapters_v1(buf, 8, out int count) >= 0 && count > 0)
            {
                int n = Math.Min(count, 8);
                for (int i = 0; i < n; i++)
                {
                    list.Add(new GpuAdapterItem(
                        buf[i].VendorId,
                        buf[i].DeviceId,
                        buf[i].LuidLow,
                        buf[i].LuidHigh,
                        buf[i].IsIntegrated != 0,
                        buf[i].IsCurrent != 0,
                        buf[i].DedicatedVramBytes,
                        buf[i].GetName()));
                }
            }
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(EnumerateGpuAdapters));
        }
        return list;
    }

    internal static CaptureCore.WindowsProEnhancementConfigV1 CurrentProConfig
    {
        get
        {
            // Reading the field ties this getter to the static initializer that applies the saved
            // adapter preference.
            _ = _preferredLuidApplied;
            // The user state is loaded first because that load is what fills _proConfig from the
            // saved state.
            lock (Sync) { EnsureUserStateLoadedLocked(); return _proConfig; }
        }
    }

    /// <summary>
    /// Lazy loader, called under Sync. A stored JSON state is clamped before use; blank or
    /// unreadable JSON yields defaults. The result is cached even when it is the default, so a bad
    /// stored value is not parsed again until UpdateWave2State overwrites it.
    /// </summary>
    private static PreviewVideoEnhancementPolicy.Wave2EnhancementState LoadWave2StateLocked()
    {
        if (_wave2State is not null) return _wave2State;
        var state = new PreviewVideoEnhancementPolicy.Wave2EnhancementState();
        try
        {
            var raw = AppSettings.Instance.Get<string>(Wave2SettingsKey, string.Empty);
            if (!string.IsNullOrWhiteSpace(raw))
            {
                var parsed = System.Text.Json.JsonSerializer.Deserialize<PreviewVideoEnhancementPolicy.Wave2EnhancementState>(raw);
                if (parsed != null)
                {
                    parsed.ClampInPlace();
                    state = parsed;
                }
            }
        }
        catch
        {
            state = new PreviewVideoEnhancementPolicy.Wave2EnhancementState();
        }
        _wave2State = state;
        return state;
    }

    internal static PreviewVideoEnhancementPolicy.Wave2EnhancementState CurrentWave2State
    {
        get
        {
            // A clone is returned so callers cannot change the cached state without going through
            // UpdateWave2State.
            lock (Sync) { return LoadWave2StateLocked().Clone(); }
        }
    }

    /// <summary>
    /// Edits a clone, clamps it and stores it, with the callback running while Sync is held. JSON
    /// persistence follows outside the lock and its errors are ignored. The duplicate-frame removal
    /// mode is mirrored into the user state only where removal is already on: 0 stays 0, while 1
    /// becomes the wave-2 FgDupRemovalMode. The configs are then pushed to a live renderer and
    /// listeners told.
    /// </summary>
    internal static void UpdateWave2State(Action<PreviewVideoEnhancementPolicy.Wave2EnhancementState> edit)
    {
        PreviewVideoEnhancementPolicy.Wave2EnhancementState next;
        lock (Sync)
        {
            var cur = LoadWave2StateLocked().Clone();
            edit(cur);
            cur.ClampInPlace();
            _wave2State = cur;
            next = cur.Clone();
        }
        try
        {
            var json = System.Text.Json.JsonSerializer.Serialize(next);
            AppSettings.Instance.Set(Wave2SettingsKey, json);
        }
        catch { }
        MutateUserState(s => s with
        {
            DuplicateFrameRemoval = s.DuplicateFrameRemoval != 0
                ? (int)next.FgDupRemovalMode
                : 0,
        });
        PushProConfigIfRendererReady();
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Re-pushes so the current PerformanceAdvisor.NativeBudgetPolicy, which is read at push time,
    /// reaches a live renderer.
    /// </summary>
    internal static void RefreshNativeBudgetPolicy()
    {
        PushProConfigIfRendererReady();
    }

    /// <summary>
    /// Resets only the wave-2 fields listed to a fresh instance's values, then rebuilds the base
    /// user state from ConsoleCrisp while the master keeps its current value. Module switches,
    /// compare mode, split and rotation come through BuildPresetUserState from the current state.
    /// </summary>
    internal static void ResetEnhancementPageToDefaults()
    {
        UpdateWave2State(w =>
        {
            var d = new PreviewVideoEnhancementPolicy.Wave2EnhancementState();
            w.AaAlgorithm = d.AaAlgorithm;
            w.AaQuality = d.AaQuality;
            w.AaTemporalMode = d.AaTemporalMode;
            w.SrAlgorithm = d.SrAlgorithm;
            w.SrTargetTier = d.SrTargetTier;
            w.SrMotionSource = d.SrMotionSource;
            w.SrQualityTier = d.SrQualityTier;
            w.SrDownscaleBackTarget = d.SrDownscaleBackTarget;
            w.FgPerfMode = d.FgPerfMode;
            w.FgStrictPacing = d.FgStrictPacing;
            w.FgAutoMultiplier = d.FgAutoMultiplier;
            w.FgCadenceRepair = d.FgCadenceRepair;
            w.FgAutoHudLock = d.FgAutoHudLock;
            w.FgOfAlgorithm = d.FgOfAlgorithm;
            w.FgHaloGuard = d.FgHaloGuard;
            w.FgMotionQuality = d.FgMotionQuality;
            w.FgLowLatency = d.FgLowLatency;
            w.FgSceneCutGuard = d.FgSceneCutGuard;
            w.FgDupRemovalMode = d.FgDupRemovalMode;
        });
        // The base configuration resets to the Console Crisp preset; the master
        // switch keeps its current state.
        var cur = CurrentUserState;
        ApplyUserState(BuildPresetUserState(PresetKind.ConsoleCrisp, cur) with { GlobalEnabled = cur.GlobalEnabled, Preset = (int)PresetKind.ConsoleCrisp });
    }

    /// <summary>
    /// Converts the wave-2 state to the native struct: booleans become 0 or 1, enums their integer
    /// values. SrQualityTier is clamped to 0..3, DisplayRefreshHz is sent as 0 and Reserved0
    /// carries the base tier passed in.
    /// </summary>
    private static CaptureCore.VideoEnhancementWave2ConfigV1 ToCaptureCoreWave2(
        PreviewVideoEnhancementPolicy.Wave2EnhancementState s,
        int baseSrQualityTier)
    {
        return new CaptureCore.VideoEnhancementWave2ConfigV1
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementWave2ConfigV1>(),
            AaAlgorithm = (int)s.AaAlgorithm,
            AaQuality = (int)s.AaQuality,
            AaTemporalMode = (int)s.AaTemporalMode,
            SrTargetTier = (int)s.SrTargetTier,
            SrMotionSource = (int)s.SrMotionSource,
            SrQualityTier = Math.Clamp((int)s.SrQualityTier, 0, 3),
            SrDownscaleBackTarget = (int)s.SrDownscaleBackTarget,
            FgPerfMode = s.FgPerfMode ? 1 : 0,
            FgStrictPacing = s.FgStrictPacing ? 1 : 0,
            FgAutoMultiplier = s.FgAutoMultiplier ? 1 : 0,
            FgCadenceRepair = s.FgCadenceRepair ? 1 : 0,
            FgAutoHudLock = s.FgAutoHudLock ? 1 : 0,
            FgOfAlgorithm = (int)s.FgOfAlgorithm,
            FgHaloGuard = s.FgHaloGuard ? 1 : 0,
            FgMotionQuality = (int)s.FgMotionQuality,
            FgLowLatency = s.FgLowLatency ? 1 : 0,
            FgSceneCutGuard = s.FgSceneCutGuard ? 1 : 0,
            DisplayRefreshHz = 0,
            Reserved0 = baseSrQualityTier,
        };
    }

    /// <summary>
    /// Sends the Pro and wave-2 configs for one renderer epoch. Snapshots are taken under Sync; the
    /// budget policy and the effective SR engine are resolved afterwards, because the capability
    /// evaluation may call native code and settings. The SR engine resolution changes only the
    /// pushed copy, so _proConfig keeps the user's requested mode.
    /// </summary>
    private static void PushProConfigForEpoch(ulong epoch)
    {
        CaptureCore.WindowsProEnhancementConfigV1 p;
        PreviewVideoEnhancementPolicy.Wave2EnhancementState w;
        lock (Sync)
        {
            EnsureUserStateLoadedLocked();
            _proConfig.StructSize = (uint)Marshal.SizeOf<CaptureCore.WindowsProEnhancementConfigV1>();
            p = _proConfig;
            w = LoadWave2StateLocked().Clone();
        }
        p.BudgetPolicy = Helpers.PerformanceAdvisor.NativeBudgetPolicy;
        p.SrEngineMode = GpuCapabilityPolicy.ResolveEffectiveSrEngineMode(
            p.SrEngineMode,
            LastGpuCapabilityDecision ?? EvaluateGpuCapability());
        try
        {
            int hr = CaptureCore.cc_set_windows_pro_enhancement_v1(in p, epoch);
            // Not-valid-state results are not logged; other negative results are logged, and
            // neither is retried.
            if (hr < 0 && hr != HrNotValidState)
            {
                Logger.Log(LogTag, $"cc_set_windows_pro_enhancement_v1 returned hr=0x{hr:X8}");
            }
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, nameof(PushProConfigForEpoch));
        }

        // The wave-2 struct gets the stored RtxVsrQuality as its base tier, and is sent even when
        // the Pro push failed.
        CaptureCore.VideoEnhancementWave2ConfigV1 w2 = ToCaptureCoreWave2(w, p.RtxVsrQuality);
        try
        {
            CaptureCore.cc_set_video_enhancement_wave2_v1(in w2, epoch);
        }
        catch (DllNotFoundException) { }
        catch (EntryPointNotFoundException) { }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, "PushWave2ConfigForEpoch");
        }
    }

    /// <summary>
    /// Diagnostics readers share one shape: size stamped first, false on a negative code or when
    /// the native library or entry point cannot be loaded.
    /// </summary>
    internal static bool TryGetWave2Diagnostics(
        out CaptureCore.VideoEnhancementWave2DiagnosticsV1 diag)
    {
        diag = new CaptureCore.VideoEnhancementWave2DiagnosticsV1
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementWave2DiagnosticsV1>(),
        };
        try
        {
            return CaptureCore.cc_get_video_enhancement_wave2_diagnostics_v1(ref diag) >= 0;
        }
        catch (DllNotFoundException) { return false; }
        catch (EntryPointNotFoundException) { return false; }
    }

    internal static bool TryGetProDiagnostics(
        out CaptureCore.WindowsProEnhancementDiagnosticsV1 diag)
    {
        diag = new CaptureCore.WindowsProEnhancementDiagnosticsV1
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.WindowsProEnhancementDiagnosticsV1>(),
        };
        try
        {
            return CaptureCore.cc_get_windows_pro_enhancement_diagnostics_v1(ref diag) >= 0;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Hands the preview window handle to the native side; load failures are ignored.
    /// </summary>
    internal static void SetPreviewWindow(nint hwnd)
    {
        try
        {
            CaptureCore.cc_set_preview_window_v1(hwnd);
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
    }

    internal static bool TryGetHdrOutputStatus(out CaptureCore.HdrOutputStatusV1 status)
    {
        status = new CaptureCore.HdrOutputStatusV1
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.HdrOutputStatusV1>(),
        };
        try
        {
            return CaptureCore.cc_get_hdr_output_status_v1(ref status) >= 0;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }

    internal static int ActiveExclusionZoneIndex
    {
        get { lock (Sync) return _activeExclusionZoneIndex; }
        // Zones are listed before taking Sync because GetExclusionZones locks on its own. The
        // value is clamped to that list: with 3 zones, 7 becomes 2 and -1 becomes 0; with none, 0.
        set
        {
            var specs = GetExclusionZones();
            lock (Sync)
            {
                _activeExclusionZoneIndex = specs.Count == 0
                    ? 0
                    : Math.Clamp(value, 0, specs.Count - 1);
            }
            StateChanged?.Invoke();
        }
    }

    /// <summary>
    /// Lists zones in slot order: the primary zone from the base config, mirrored and resolved like
    /// EffectiveExclusionRect, then up to ExtraExclusionCount (at most 3) extra Pro slots. An extra
    /// slot whose width or height is not above 0.005 is skipped, so list positions can differ from
    /// slot numbers when an earlier slot is empty.
    /// </summary>
    internal static IReadOnlyList<V21WindowsProPolicy.ExclusionZoneSpec> GetExclusionZones()
    {
        CaptureCore.VideoEnhancementConfigV21 c;
        CaptureCore.WindowsProEnhancementConfigV1 p;
        lock (Sync)
        {
            c = _current;
            p = _proConfig;
        }

        var list = new List<V21WindowsProPolicy.ExclusionZoneSpec>(4);
        var (primaryX, primaryY, primaryW, primaryH) = PreviewVideoEnhancementPolicy.PresetForDisplayMirror(
            c.ExclusionZonePreset,
            c.CustomExclusionX,
            c.CustomExclusionY,
            c.CustomExclusionW,
            c.CustomExclusionH,
            DisplayMirrored);
        var primary = PreviewVideoEnhancementPolicy.ResolveEffectiveExclusionRect(
            c.ExclusionZonePreset,
            primaryX,
            primaryY,
            primaryW,
            primaryH);
        if (primary.Active)
        {
            list.Add(new V21WindowsProPolicy.ExclusionZoneSpec(
                primary.X,
                primary.Y,
                primary.W,
                primary.H,
                p.Zone0Shape,
                p.Zone0Feather));
        }
        int extras = Math.Clamp(p.ExtraExclusionCount, 0, 3);
        if (extras >= 1 && p.ExtraZone1W > 0.005f && p.ExtraZone1H > 0.005f)
        {
            list.Add(new V21WindowsProPolicy.ExclusionZoneSpec(
                p.ExtraZone1X,
                p.ExtraZone1Y,
                p.ExtraZone1W,
                p.ExtraZone1H,
                p.ExtraZone1Shape,
                p.ExtraZone1Feather));
        }

        if (extras >= 2 && p.ExtraZone2W > 0.005f && p.ExtraZone2H > 0.005f)
        {
            list.Add(new V21WindowsProPolicy.ExclusionZoneSpec(
                p.ExtraZone2X,
                p.ExtraZone2Y,
                p.ExtraZone2W,
                p.ExtraZone2H,
                p.ExtraZone2Shape,
                p.ExtraZone2Feather));
        }

        if (extras >= 3 && p.ExtraZone3W > 0.005f && p.ExtraZone3H > 0.005f)
        {
            list.Add(new V21WindowsProPolicy.ExclusionZoneSpec(
                p.ExtraZone3X,
                p.ExtraZone3Y,
                p.ExtraZone3W,
                p.ExtraZone3H,
                p.ExtraZone3Shape,
                p.ExtraZone3Feather));
        }
        return list;
    }

    /// <summary>Writes the zone list to the base and Pro configs and applies
    /// them once. Zone 0 uses the custom rect; zones 1..3 fill the extra
    /// slots.</summary>
    private static bool CommitExclusionZoneList(
        IReadOnlyList<V21WindowsProPolicy.ExclusionZoneSpec> zones,
        int preferredActiveIndex)
    {
        // Work starts from the live base and Pro configs; CurrentProConfig also loads the user
        // state if needed.
        var c = CurrentConfig;
        var p = CurrentProConfig;
        // An empty list switches the preset off and zeroes the primary rect and the size of every
        // extra slot.
        if (zones.Count == 0)
        {
            c.ExclusionZonePreset = (int)ExclusionZoneKind.Off;
            c.CustomExclusionX = 0;
            c.CustomExclusionY = 0;
            c.CustomExclusionW = 0;
            c.CustomExclusionH = 0;
            p.ExtraExclusionCount = 0;
            p.ExtraZone1W = p.ExtraZone1H = 0;
            p.ExtraZone2W = p.ExtraZone2H = 0;
            p.ExtraZone3W = p.ExtraZone3H = 0;
        }
        else
        {
            // The first zone becomes the custom primary rect and its shape and feather go to the
            // Zone0 Pro fields; a preset of 0 is replaced by BottomLeftMinimap so the zone counts
            // as present, while an existing preset is kept.
            var first = V21WindowsProPolicy.ClampZone(
                zones[0].X,
                zones[0].Y,
                zones[0].W,
                zones[0].H,
                zones[0].Shape,
                zones[0].Feather);
            if (c.ExclusionZonePreset == 0)
            {
                c.ExclusionZonePreset = (int)ExclusionZoneKind.BottomLeftMinimap;
            }
            c.CustomExclusionX = first.X;
            c.CustomExclusionY = first.Y;
            c.CustomExclusionW = first.W;
            c.CustomExclusionH = first.H;
            p.Zone0Shape = first.Shape;
            p.Zone0Feather = first.Feather;
            // Zones past the fourth are ignored: the extra count is clamped to 3, so six zones
            // give three extras.
            p.ExtraExclusionCount = Math.Clamp(zones.Count - 1, 0, 3);

            // All extra rects are cleared before refilling, so a removed zone leaves no stale
            // coordinates in a later slot.
            p.ExtraZone1X = p.ExtraZone1Y = p.ExtraZone1W = p.ExtraZone1H = 0;
            p.ExtraZone2X = p.ExtraZone2Y = p.ExtraZone2W = p.ExtraZone2H = 0;
            p.ExtraZone3X = p.ExtraZone3Y = p.ExtraZone3W = p.ExtraZone3H = 0;
            if (zones.Count >= 2)
            {
                var z = V21WindowsProPolicy.ClampZone(zones[1].X, zones[1].Y, zones[1].W, zones[1].H, zones[1].Shape, zones[1].Feather);
                p.ExtraZone1X = z.X; p.ExtraZone1Y = z.Y; p.ExtraZone1W = z.W; p.ExtraZone1H = z.H;
                p.ExtraZone1Shape = z.Shape; p.ExtraZone1Feather = z.Feather;
            }
            if (zones.Count >= 3)
            {
                var z = V21WindowsProPolicy.ClampZone(zones[2].X, zones[2].Y, zones[2].W, zones[2].H, zones[2].Shape, zones[2].Feather);
                p.ExtraZone2X = z.X; p.ExtraZone2Y = z.Y; p.ExtraZone2W = z.W; p.ExtraZone2H = z.H;
                p.ExtraZone2Shape = z.Shape; p.ExtraZone2Feather = z.Feather;
            }
            if (zones.Count >= 4)
            {
                var z = V21WindowsProPolicy.ClampZone(zones[3].X, zones[3].Y, zones[3].W, zones[3].H, zones[3].Shape, zones[3].Feather);
                p.ExtraZone3X = z.X; p.ExtraZone3Y = z.Y; p.ExtraZone3W = z.W; p.ExtraZone3H = z.H;
                p.ExtraZone3Shape = z.Shape; p.ExtraZone3Feather = z.Feather;
            }
        }
        // _proConfig is written directly; Apply then sends the base config and, on a live
        // renderer, pushes this Pro config. The active index is clamped to the new list.
        lock (Sync)
        {
            _activeExclusionZoneIndex = zones.Count == 0
                ? 0
                : Math.Clamp(preferredActiveIndex, 0, zones.Count - 1);
            _proConfig = p;
        }
        return Apply(in c);
    }

    /// <summary>Sets zone 0-3 with a single Apply. Index 0 on an empty list
    /// creates the primary zone.</summary>
    internal static bool SetExclusionZone(
        int index, float x, float y, float w, float h, int shape, float feather)
    {
        // Only an enabled engine accepts zone edits. Index 0 on an empty list creates the primary
        // zone; any other index must already exist, so appending is left to AddExclusionZone. The
        // edited zone becomes active.
        if (CurrentConfig.Enabled == 0)
        {
            return false;
        }
        var list = new List<V21WindowsProPolicy.ExclusionZoneSpec>(GetExclusionZones());
        var spec = V21WindowsProPolicy.ClampZone(x, y, w, h, shape, feather);
        if (index is < 0 or >= 4)
        {
            return false;
        }
        if (list.Count == 0 && index == 0)
        {
            list.Add(spec);
        }
        else if (index < list.Count)
        {
            list[index] = spec;
        }
        else
        {
            return false;
        }
        return CommitExclusionZoneList(list, index);
    }

    /// <summary>
    /// Appends a 0.22 × 0.22 zone with feather 0.012, its position chosen by how many zones exist:
    /// (0.04, 0.72), then (0.74, 0.04), then (0.04, 0.04), then (0.74, 0.72). A fifth zone is
    /// refused, and the new zone becomes active.
    /// </summary>
    internal static bool AddExclusionZone()
    {
        if (CurrentConfig.Enabled == 0)
        {
            return false;
        }
        var list = new List<V21WindowsProPolicy.ExclusionZoneSpec>(GetExclusionZones());
        if (list.Count >= 4)
        {
            return false;
        }
        var defaultRect = list.Count switch
        {
            0 => new V21WindowsProPolicy.ExclusionZoneSpec(0.04f, 0.72f, 0.22f, 0.22f, 0, 0.012f),
            1 => new V21WindowsProPolicy.ExclusionZoneSpec(0.74f, 0.04f, 0.22f, 0.22f, 0, 0.012f),
            2 => new V21WindowsProPolicy.ExclusionZoneSpec(0.04f, 0.04f, 0.22f, 0.22f, 0, 0.012f),
            _ => new V21WindowsProPolicy.ExclusionZoneSpec(0.74f, 0.72f, 0.22f, 0.22f, 0, 0.012f),
        };
        list.Add(defaultRect);
        return CommitExclusionZoneList(list, list.Count - 1);
    }

    /// <summary>
    /// After removal the zone before the removed one is selected: removing index 2 of 4 leaves
    /// three zones with index 1 active, and removing index 0 selects the new first zone.
    /// </summary>
    internal static bool RemoveExclusionZone(int index)
    {
        if (CurrentConfig.Enabled == 0)
        {
            return false;
        }
        var list = new List<V21WindowsProPolicy.ExclusionZoneSpec>(GetExclusionZones());
        if (index < 0 || index >= list.Count)
        {
            return false;
        }

        list.RemoveAt(index);
        int nextIndex = list.Count == 0 ? 0 : Math.Clamp(index - 1, 0, list.Count - 1);
        return CommitExclusionZoneList(list, nextIndex);
    }

    /// <summary>
    /// Builds a custom preset from the user state gated as if the master were on with hold off and
    /// HDR usable, so the export shows the user's full choices rather than what the current source
    /// allows. Zones are exported only while Exclusion is on; the primary rect is resolved without
    /// the display mirror, unlike GetExclusionZones, and extras come from the user state. A base
    /// preset of 0 is saved as Custom and the name is trimmed.
    /// </summary>
    internal static V21CustomPresetRecord ExportCustomPreset(string name)
    {
        var state = CurrentUserState;
        var gated = EnhancementUserStateMapper.Gate(state with { GlobalEnabled = true }, new EnhancementGateContext(false, true, true));
        var baseConfig = ToCaptureCoreBase(in gated.Base);
        var pro = ToCaptureCorePro(in gated.Pro, CurrentProConfig);
        var zones = new List<V21PresetExclusionZone>(4);
        if (state.Exclusion)
        {
            var primary = PreviewVideoEnhancementPolicy.ResolveEffectiveExclusionRect(
                baseConfig.ExclusionZonePreset,
                baseConfig.CustomExclusionX,
                baseConfig.CustomExclusionY,
                baseConfig.CustomExclusionW,
                baseConfig.CustomExclusionH);
            if (primary.Active)
            {
                zones.Add(new V21PresetExclusionZone(
                    primary.X,
                    primary.Y,
                    primary.W,
                    primary.H,
                    state.Zone0Shape,
                    state.Zone0Feather));
            }
            foreach (var extra in state.ExtraZones())
            {
                zones.Add(new V21PresetExclusionZone(
                    extra.X,
                    extra.Y,
                    extra.W,
                    extra.H,
                    extra.Shape,
                    extra.Feather));
            }
        }

        return new V21CustomPresetRecord
        {
            Name = name.Trim(),
            BasePresetKind = baseConfig.Preset == 0 ? (int)PresetKind.Custom : baseConfig.Preset,
            SrEngineMode = pro.SrEngineMode,
            RtxVsrQuality = pro.RtxVsrQuality,
            RtxTrueHdrEnabled = pro.RtxTrueHdrEnabled != 0,
            OutputResolutionOverride = pro.OutputResolutionOverride,
            DownscaleBackMode = pro.DownscaleBackMode,
            FrameGenMultiplier = pro.FrameGenMultiplier,
            FrameGenAlgorithm = pro.FrameGenAlgorithm,
            DuplicateFrameRemoval = pro.DuplicateFrameRemoval,
            OutputFpsCap = pro.OutputFpsCap,
            GpuPriorityLevel = pro.GpuPriorityLevel,
            DisplaySyncMode = pro.DisplaySyncMode,
            PauseFgDuringCompare = pro.PauseFgDuringCompare != 0,
            HdrInputMode = baseConfig.HdrInputMode,
            HdrPeakNits = pro.HdrPeakNits,
            HdrExposure = pro.HdrExposure,
            DetailSharpness = baseConfig.DetailSharpness,
            CleanDenoise = baseConfig.CleanDenoise,
            CleanDeband = baseConfig.CleanDeband,
            CleanFxaa = baseConfig.CleanFxaa != 0,
            // The zone set travels with the preset; ExclusionZonePreset is kept as well.
            ExclusionZonePreset = baseConfig.ExclusionZonePreset,
            ShowExclusionOutline = baseConfig.ShowExclusionOutline != 0,
            Zones = zones,
        };
    }

    /// <summary>
    /// Applies a saved preset. A null record gives false, and without entitlement the denial
    /// callback runs instead. The base kind falls back to Custom when undefined or Off. Record
    /// values are clamped, the frame-generation multiplier here to 0..4, and the base resolution
    /// and frame-generation modes are derived from the Pro output override and multiplier.
    /// </summary>
    internal static bool ApplyCustomPreset(V21CustomPresetRecord? record)
    {
        if (record is null)
        {
            return false;
        }

        if (!IsEntitled)
        {
            Action? cb;
            lock (Sync) cb = _onEntitlementDenied;
            cb?.Invoke();
            StateChanged?.Invoke();
            return false;
        }

        var baseKind = (PresetKind)(Enum.IsDefined(typeof(PresetKind), record.BasePresetKind) && record.BasePresetKind != (int)PresetKind.Off
            ? record.BasePresetKind
            : (int)PresetKind.Custom);
        var baseConfig = CreatePresetConfig(baseKind);
        baseConfig.HdrInputMode = Math.Clamp(record.HdrInputMode, (int)HdrInputKind.Bypass, (int)HdrInputKind.ToneMapProxy);
        baseConfig.DetailSharpness = Math.Clamp(record.DetailSharpness, 0.0f, 1.0f);
        baseConfig.CleanDenoise = Math.Clamp(record.CleanDenoise, 0.0f, 1.0f);
        baseConfig.CleanDeband = Math.Clamp(record.CleanDeband, 0.0f, 1.0f);
        baseConfig.CleanFxaa = record.CleanFxaa ? 1 : 0;
        baseConfig.ShowExclusionOutline = record.ShowExclusionOutline ? 1 : 0;

        var pro = CurrentProConfig;
        pro.SrEngineMode = Math.Clamp(record.SrEngineMode, 0, 2);
        pro.RtxVsrQuality = Math.Clamp(record.RtxVsrQuality, 1, 4);
        pro.RtxTrueHdrEnabled = record.RtxTrueHdrEnabled ? 1 : 0;
        pro.OutputResolutionOverride = Math.Clamp(record.OutputResolutionOverride, 0, 6);
        pro.DownscaleBackMode = Math.Clamp(record.DownscaleBackMode, 0, 2);
        pro.FrameGenMultiplier = Math.Clamp(record.FrameGenMultiplier, 0, 4);
        pro.FrameGenAlgorithm = Math.Clamp(record.FrameGenAlgorithm, 0, 1);
        pro.DuplicateFrameRemoval = Math.Clamp(record.DuplicateFrameRemoval, 0, 2);
        pro.OutputFpsCap = Math.Clamp(record.OutputFpsCap, 0, 240);
        pro.GpuPriorityLevel = Math.Clamp(record.GpuPriorityLevel, 0, 2);
        pro.DisplaySyncMode = Math.Clamp(record.DisplaySyncMode, 0, 1);
        pro.PauseFgDuringCompare = record.PauseFgDuringCompare ? 1 : 0;
        pro.HdrPeakNits = Math.Clamp(record.HdrPeakNits, 200.0f, 4000.0f);
        pro.HdrExposure = Math.Clamp(record.HdrExposure, -1.0f, 1.0f);
        baseConfig.ResolutionMode = V21WindowsProPolicy.ResolveBaseResolutionMode(pro.OutputResolutionOverride);
        baseConfig.FrameGenMode = V21WindowsProPolicy.ResolveBaseFrameGenMode(
            pro.FrameGenMultiplier,
            pro.FrameGenAlgorithm);

        // Commit the preset's own zone set in one Apply.
        CaptureCore.VideoEnhancementConfigV21 priorCurrent;
        CaptureCore.WindowsProEnhancementConfigV1 priorPro;
        // The new configs go into _current and _proConfig before the zone commit, because
        // CommitExclusionZoneList starts from CurrentConfig and CurrentProConfig. If the commit's
        // Apply fails, both are put back and listeners are told.
        lock (Sync)
        {
            priorCurrent = _current;
            priorPro = _proConfig;
            _proConfig = pro;
            _current = baseConfig;
        }
        // At most four zones are taken, each clamped; an absent or empty list commits no zones,
        // which switches exclusion off.
        var incoming = new List<V21WindowsProPolicy.ExclusionZoneSpec>();
        if (record.Zones is not null)
        {
            foreach (var z in record.Zones)
            {
                if (incoming.Count >= 4)
                {
                    break;
                }
                incoming.Add(V21WindowsProPolicy.ClampZone(z.X, z.Y, z.W, z.H, z.Shape, z.Feather));
            }
        }
        bool committed = CommitExclusionZoneList(incoming, 0);
        if (!committed)
        {
            lock (Sync)
            {
                _current = priorCurrent;
                _proConfig = priorPro;
            }
            StateChanged?.Invoke();
        }
        return committed;
    }

    // Console scenario dispatch and D3D11 backend truth.

    private static SignalTelemetry CreateDefaultTelemetryForScenario(ConsoleScenario scenario)
    {
        // Default telemetry when a scenario is applied without measurements: 1920×1080 unless
        // diagnostics report a positive working size, and a GPU p95 only when finite and positive.
        // HandheldClarity maps each dimension of 4K or more to 1280 or 720 on its own, so
        // 3840×2160 becomes 1280×720 and 2560×1440 stays. The other scenarios fix frame rates and
        // HDR, and EsportsZeroLatency also sets a 3 ms GPU budget.
        int w = 1920, h = 1080;
        bool hdr = CurrentConfig.HdrInputMode == (int)HdrInputKind.ToneMapProxy;
        double p95 = 0.0;
        if (TryGetDiagnostics(out var diag))
        {
            if (diag.WorkingWidth > 0 && diag.WorkingHeight > 0)
            {
                w = diag.WorkingWidth;
                h = diag.WorkingHeight;
            }
            if (double.IsFinite(diag.GpuP95Ms) && diag.GpuP95Ms > 0.0)
            {
                p95 = diag.GpuP95Ms;
            }
        }

        return scenario switch
        {
            ConsoleScenario.HandheldClarity => new SignalTelemetry
            {
                Width = w >= 3840 ? 1280 : w,
                Height = h >= 2160 ? 720 : h,
                TransportFps = 60.0,
                EffectiveContentFps = 60.0,
                IsHdr = false,
                GpuP95Ms = p95,
            },
            ConsoleScenario.ConsoleSmooth60 => new SignalTelemetry
            {
                Width = w,
                Height = h,
                TransportFps = 60.0,
                EffectiveContentFps = 30.0,
                IsHdr = false,
                GpuP95Ms = p95,
            },
            ConsoleScenario.EsportsZeroLatency => new SignalTelemetry
            {
                Width = w,
                Height = h,
                TransportFps = 120.0,
                EffectiveContentFps = 120.0,
                IsHdr = false,
                GpuP95Ms = p95,
                GpuBudgetMs = 3.0,
            },
            ConsoleScenario.CinemaHdr => new SignalTelemetry
            {
                Width = w,
                Height = h,
                TransportFps = 24.0,
                EffectiveContentFps = 24.0,
                IsHdr = true,
                GpuP95Ms = p95,
            },
            _ => new SignalTelemetry
            {
                Width = w,
                Height = h,
                IsHdr = hdr,
                GpuP95Ms = p95,
            },
        };
    }

    /// <summary>Builds the Windows driver probe from the runtime GPU
    /// capability and hardware probes.</summary>
    private static WindowsDriverProbe BuildRuntimeWindowsDriverProbe()
    {
        // Evaluation runs first so LastGpuCapabilityFacts reflects it. Vendor and hardware flag
        // prefer the capability probe, then the hardware probe, then 0 and false. The
        // feature-level gate compares against 0xB000 only when the probe has a render device;
        // otherwise it follows the hardware flag.
        var decision = EvaluateGpuCapability();
        var facts = LastGpuCapabilityFacts;
        bool hasHardware = TryGetGpuHardwareProbe(out var hardware);
        bool hasProbe = TryGetGpuCapabilityProbe(out var probe);
        uint vendorId = hasProbe ? probe.VendorId : (hasHardware ? hardware.VendorId : 0);
        bool isHardwareAdapter = hasProbe
            ? probe.IsHardwareDevice != 0
            : (hasHardware && hardware.IsHardwareAdapter != 0);
        bool d3d11FeatureLevel11 = hasProbe && probe.HasRenderDevice != 0
            ? probe.FeatureLevel >= 0xB000
            : isHardwareAdapter;

        var vendor = ConsoleScenarioPresetV22.ClassifyWindowsGpuVendor(
            vendorId,
            isHardwareAdapter,
            GpuCapabilityPolicy.IsNvidiaRtx(decision.Family)
                || (hasHardware && hardware.NvidiaRtxVsrProbeReady != 0));

        // Several readiness flags depend only on the hardware flag, and the DirectSr flags and
        // VerifiedOfflineWorker are always false. NvidiaDriverVsrSupported uses the
        // driver-reported value when Pro diagnostics supplied one, and probe readiness otherwise.
        return new WindowsDriverProbe
        {
            Gate = new D3D11DeviceGateState
            {
                FeatureLevel11_0OrHigher = d3d11FeatureLevel11,
                MultithreadProtected = isHardwareAdapter,
                BgraSupportEnabled = isHardwareAdapter,
                HardwareAdapter = isHardwareAdapter,
            },
            Vendor = vendor,
            DirectSrDllLoaded = false,
            DirectSrHardwareVariantReady = false,
            NvidiaDriverVsrSupported = facts?.RtxVsrDriverSupported
                ?? (facts?.RtxVsrProbeReady == true || (hasHardware && hardware.NvidiaRtxVsrProbeReady != 0)),
            NvidiaNvofDllLoaded = hasHardware && hardware.NvidiaNvofPresent != 0,
            AmdFsr2ComputeReady = hasHardware && hardware.AmdFsrRuntimePresent != 0,
            D3D11PyramidOpticalFlowReady = isHardwareAdapter && d3d11FeatureLevel11,
            HdrTrueHdrOrToneMapReady = isHardwareAdapter,
            TemporalNrReady = isHardwareAdapter,
            VerifiedOfflineWorker = false,
        };
    }

    private static ScenarioRecommendation BuildRecommendationForScenario(
        ConsoleScenario scenario,
        SignalTelemetry telemetry,
        PlatformCapabilities caps)
    {
        // When the classifier already picks this scenario, the policy's own recommendation is used
        // unchanged.
        if (ConsoleScenarioPresetV22.ClassifyConsoleScenario(telemetry) == scenario)
        {
            return ConsoleScenarioPresetV22.RecommendScenario(telemetry, caps);
        }

        // Otherwise an equivalent recommendation is built here. An invalid source extent yields SR
        // and FG off with zero target bounds.
        var src = new ScenarioExtent(telemetry.Width, telemetry.Height);
        if (!src.IsValid)
        {
            return ConsoleScenarioPresetV22.ApplyThermalDegradation(new ScenarioRecommendation
            {
                Scenario = scenario,
                Truth = ConsoleScenarioPresetV22.MakeBackendTruthDescriptor(
                    SuperResBackend.Off,
                    FrameGenBackend.Off),
                SourceExtent = src,
                TargetOutputBounds = ScenarioExtent.Zero,
            }, telemetry.Thermal);
        }

        var sr = SuperResBackend.Off;
        var fg = FrameGenBackend.Off;
        bool temporal = false;
        bool hdrToneMap = false;
        // HandheldClarity, ConsoleSmooth60 and CinemaHdr pick backends; any other scenario,
        // EsportsZeroLatency included, keeps everything off. HDR sources need tone-map support
        // before any backend is chosen, and 4K or larger sources get no super resolution.
        switch (scenario)
        {
            case ConsoleScenario.HandheldClarity:
                if (!telemetry.IsHdr || caps.HdrToneMap)
                {
                    sr = src.IsFourKOrAbove
                        ? SuperResBackend.Off
                        : ConsoleScenarioPresetV22.SelectBestSuperRes(caps);
                    temporal = caps.TemporalNr;
                    hdrToneMap = telemetry.IsHdr && caps.HdrToneMap;
                }
                break;

            case ConsoleScenario.ConsoleSmooth60:
                if (!telemetry.IsHdr || caps.HdrToneMap)
                {
                    sr = src.IsFourKOrAbove
                        ? SuperResBackend.Off
                        : ConsoleScenarioPresetV22.SelectBestSuperRes(caps);
                    fg = ConsoleScenarioPresetV22.SelectBestFrameGen(caps);
                    temporal = caps.TemporalNr;
                    hdrToneMap = telemetry.IsHdr && caps.HdrToneMap;
                }
                break;

            case ConsoleScenario.CinemaHdr:
                hdrToneMap = caps.HdrToneMap;
                if (caps.HdrToneMap)
                {
                    sr = src.IsFourKOrAbove
                        ? SuperResBackend.Off
                        : ConsoleScenarioPresetV22.SelectBestSuperRes(caps);
                    temporal = caps.TemporalNr;
                }
                break;
        }

        bool degradedByBudget = false;
        bool degradedFg = false;
        bool degradedSr = false;
        bool degradedTemporal = false;
        // Budget rules: a finite budget up to 3 ms drops frame generation. When p95 exceeds a
        // positive budget, frame generation goes, SR goes above 1.25× and temporal NR above 1.6×.
        // With budget 3 and p95 4.0, 4.0 > 3.75 drops SR while 4.0 < 4.8 keeps temporal NR.
        if (double.IsFinite(telemetry.GpuBudgetMs))
        {
            double b = telemetry.GpuBudgetMs;
            if (b > 0.0 && b <= 3.0 && fg != FrameGenBackend.Off)
            {
                fg = FrameGenBackend.Off;
                degradedByBudget = true;
                degradedFg = true;
            }
        }

        if (double.IsFinite(telemetry.GpuBudgetMs)
            && telemetry.GpuBudgetMs > 0.0
            && double.IsFinite(telemetry.GpuP95Ms)
            && telemetry.GpuP95Ms > telemetry.GpuBudgetMs)
        {
            degradedByBudget = true;
            if (fg != FrameGenBackend.Off)
            {
                fg = FrameGenBackend.Off;
                degradedFg = true;
            }
            if (telemetry.GpuP95Ms > telemetry.GpuBudgetMs * 1.25 && sr != SuperResBackend.Off)
            {
                sr = SuperResBackend.Off;
                degradedSr = true;
            }
            if (telemetry.GpuP95Ms > telemetry.GpuBudgetMs * 1.6 && temporal)
            {
                temporal = false;
                degradedTemporal = true;
            }
        }

        // Thermal degradation is applied last, on top of the budget results, starting from
        // AppliedThermal Nominal.
        return ConsoleScenarioPresetV22.ApplyThermalDegradation(new ScenarioRecommendation
        {
            Scenario = scenario,
            Truth = ConsoleScenarioPresetV22.MakeBackendTruthDescriptor(sr, fg),
            TemporalNrActive = temporal,
            HdrToneMapActive = hdrToneMap,
            DegradedByBudget = degradedByBudget,
            DegradedFrameGen = degradedFg,
            DegradedSuperRes = degradedSr,
            DegradedTemporalNr = degradedTemporal,
            AppliedThermal = ThermalLevel.Nominal,
            SourceExtent = src,
            TargetOutputBounds = ConsoleScenarioPresetV22.ComputeTargetOutputBounds(src, sr),
        }, telemetry.Thermal);
    }

    /// <summary>
    /// Resolves the dispatch decision, capabilities and backend truth. With no requested scenario,
    /// or when the classifier agrees with it, the policy dispatch is used directly. Otherwise the
    /// built recommendation is wrapped in an equivalent decision, with frame generation removed
    /// when the scope forbids real-time frame generation and flagged as suppressed for an admitted
    /// ConsoleSmooth60.
    /// </summary>
    private static (WindowsDispatchDecision Dispatch, PlatformCapabilities Caps, D3D11BackendTruth Truth) ResolveV22Dispatch(
        SignalTelemetry telemetry,
        EnhancementScope scope,
        ConsoleScenario? requestedScenario)
    {
        var probe = BuildRuntimeWindowsDriverProbe();
        if (requestedScenario is null
            || ConsoleScenarioPresetV22.ClassifyConsoleScenario(telemetry) == requestedScenario.Value)
        {
            var dispatch = ConsoleScenarioPresetV22.DispatchWindowsEnhancement(
                telemetry,
                probe,
                scope);
            var liveCaps = ConsoleScenarioPresetV22.ProbeWindowsCapabilities(probe, scope);
            var truth = D3D11BackendTruth.FromDecision(dispatch, liveCaps, telemetry);
            return (dispatch, liveCaps, truth);
        }

        var caps = ConsoleScenarioPresetV22.ProbeWindowsCapabilities(probe, scope);
        var recommendation = BuildRecommendationForScenario(
            requestedScenario.Value,
            telemetry,
            caps);
        // The scope test only removes frame generation; SR, temporal NR and HDR choices stay as
        // recommended.
        bool forbidden = !ConsoleScenarioPresetV22.IsWindowsRealTimeFrameGenScope(scope);
        bool scopeAdmitted = ConsoleScenarioPresetV22.IsWindowsScopeAdmitted(scope, probe);
        bool frameGenSuppressed = false;
        if (forbidden)
        {
            if (recommendation.Scenario == ConsoleScenario.ConsoleSmooth60 && scopeAdmitted)
            {
                frameGenSuppressed = true;
            }

            // Frame generation is forbidden in this scope: keep the recommendation without it.
            recommendation = recommendation with
            {
                Truth = ConsoleScenarioPresetV22.MakeBackendTruthDescriptor(
                    recommendation.Truth.SrBackend,
                    FrameGenBackend.Off),
            };
        }
        var eqDispatch = new WindowsDispatchDecision
        {
            Scope = scope,
            Vendor = probe.Vendor,
            D3D11GatePassed = ConsoleScenarioPresetV22.IsWindowsBaseD3D11Ready(probe),
            ScopeAdmitted = scopeAdmitted,
            FrameGenForbiddenByScope = forbidden,
            FrameGenSuppressedByScope = frameGenSuppressed,
            Recommendation = recommendation,
        };
        var equivTruth = D3D11BackendTruth.FromDecision(eqDispatch, caps, telemetry);
        return (eqDispatch, caps, equivTruth);
    }

    internal static D3D11BackendTruth EvaluateV22BackendTruth(
        SignalTelemetry telemetry,
        EnhancementScope scope = EnhancementScope.Preview,
        ConsoleScenario? requestedScenario = null)
    {
        return ResolveV22Dispatch(telemetry, scope, requestedScenario).Truth;
    }

    /// <summary>
    /// Applies a console scenario through the base engine. Entitlement is checked first and
    /// measured telemetry is optional. The recommendation is mapped onto the chosen preset's
    /// config; FXAA follows the AA placement (PreSr or Both), and clean layers are dropped when
    /// temporal NR is not active.
    /// </summary>
    internal static bool ApplyV22ConsoleScenario(
        ConsoleScenario scenario,
        SignalTelemetry? telemetry = null,
        EnhancementScope scope = EnhancementScope.Preview)
    {
        if (!IsEntitled)
        {
            Action? cb;
            lock (Sync) { cb = _onEntitlementDenied; }
            cb?.Invoke();
            StateChanged?.Invoke();
            return false;
        }

        var effectiveTelemetry = telemetry ?? CreateDefaultTelemetryForScenario(scenario);
        var (dispatch, _, truth) = ResolveV22Dispatch(effectiveTelemetry, scope, scenario);
        var recommendation = dispatch.Recommendation;

        var mapping = ConsoleScenarioPresetV22.ToEnhancementParameters(recommendation);
        var baseConfig = mapping.Preset == (int)PresetKind.Off
            ? CreateDefaultOffConfig()
            : CreatePresetConfig((PresetKind)mapping.Preset);
        baseConfig.Enabled = mapping.Preset != (int)PresetKind.Off ? 1 : 0;
        baseConfig.Preset = mapping.Preset;
        baseConfig.ResolutionMode = mapping.ResolutionMode;
        baseConfig.DualPassMode = mapping.DualPassMode;
        baseConfig.HdrInputMode = mapping.HdrInputMode;
        baseConfig.AaPlacement = mapping.AaPlacement;
        baseConfig.FrameGenMode = mapping.FrameGenMode;
        baseConfig.CleanDenoise = mapping.CleanDenoise;
        baseConfig.CleanDeband = mapping.CleanDeband;
        baseConfig.CleanFxaa = mapping.AaPlacement is (int)AaPlacementKind.PreSr or (int)AaPlacementKind.Both
            ? 1
            : 0;
        if (!recommendation.TemporalNrActive)
        {
            // Clean layers stay only while temporal noise reduction is active.
            baseConfig.CleanLayerCount = 0;
        }
        baseConfig.DetailSharpness = mapping.DetailSharpness;
        baseConfig.DetailAntiRinging = mapping.DetailAntiRinging;
        baseConfig.HudTextProtection = mapping.HudTextProtection;
        baseConfig.SkinProtection = mapping.SkinProtection;

        // The same bounds as Apply are checked before any Pro field or stored truth changes, so a
        // refused scenario leaves both untouched.
        bool strictOk = PreviewVideoEnhancementPolicy.ValidateParameters(
            baseConfig.Preset,
            baseConfig.ResolutionMode,
            baseConfig.DualPassMode,
            baseConfig.HdrInputMode,
            baseConfig.AaPlacement,
            baseConfig.CompareMode,
            baseConfig.RotationQuarterTurns,
            baseConfig.SplitPosition,
            baseConfig.CleanDenoise,
            baseConfig.CleanDeband,
            baseConfig.DetailSharpness,
            baseConfig.DetailAntiRinging,
            baseConfig.HudTextProtection,
            baseConfig.SkinProtection,
            baseConfig.PictureStrengthMix,
            baseConfig.CleanLayerCount,
            baseConfig.SecondPassDetailEnabled,
            baseConfig.SecondPassSharpness,
            baseConfig.SecondPassAntiRinging,
            baseConfig.FrameGenMode,
            baseConfig.ExclusionZonePreset,
            baseConfig.ShowExclusionOutline,
            baseConfig.CustomExclusionX,
            baseConfig.CustomExclusionY,
            baseConfig.CustomExclusionW,
            baseConfig.CustomExclusionH);
        if (!strictOk)
        {
            Logger.Log(
                LogTag,
                $"Refusing V2.2 scenario {ConsoleScenarioPresetV22.ToWireId(scenario)} outside contract bounds");
            return false;
        }

        // Pro fields follow what the truth says executed: SR engine mode 1 only for a
        // D3D11Lanczos2Cas fallback, multiplier 2 whenever any frame generation ran, algorithm 1
        // for CausalBlend30To60, and RtxTrueHdrEnabled only with executed tone mapping and driver
        // support in the cached facts.
        var wpc = CurrentProConfig;
        wpc.OutputResolutionOverride = 0;
        wpc.SrEngineMode = truth.ExecutedSrBackend == SuperResBackend.D3D11Lanczos2Cas
            && truth.FallbackOccurred
            ? 1
            : 0;
        wpc.FrameGenMultiplier = truth.ExecutedFgBackend == FrameGenBackend.Off
            ? 1
            : 2;
        wpc.FrameGenAlgorithm = truth.ExecutedFgBackend == FrameGenBackend.CausalBlend30To60
            ? 1
            : 0;
        wpc.RtxTrueHdrEnabled = truth.ExecutedHdrToneMap
            && LastGpuCapabilityFacts?.RtxTrueHdrDriverSupported == true
            ? 1
            : 0;
        // Pro config and truth are stored before Apply. Because Apply is called directly rather
        // than through ApplyUserState, SyncUserStateFromEngineLocked adopts the scenario into the
        // user state.
        lock (Sync) { _proConfig = wpc; _lastV22Truth = truth; }

        Logger.Log(
            LogTag,
            "V2.2 scenario applied: " + BuildV22BackendTruthSummary(truth));
        return Apply(in baseConfig);
    }

    /// <summary>
    /// One-line, pipe-separated summary using wire ids; a null truth throws ArgumentNullException
    /// and an absent fallback reason prints none.
    /// </summary>
    internal static string BuildV22BackendTruthSummary(D3D11BackendTruth truth)
    {
        ArgumentNullException.ThrowIfNull(truth);
        string scenario = ConsoleScenarioPresetV22.ToWireId(truth.Scenario);
        string sr = ConsoleScenarioPresetV22.ToWireId(truth.ExecutedSrBackend);
        string fg = ConsoleScenarioPresetV22.ToWireId(truth.ExecutedFgBackend);
        string scope = ConsoleScenarioPresetV22.ToWireId(truth.Scope);
        string fallback = truth.FallbackReason ?? "none";
        return
            $"scenario={scenario} | key={truth.Descriptor.HonestSummaryKey} | "
            + $"sr={sr}(ai={truth.Descriptor.IsTrueAiSuperRes}) | "
            + $"fg={fg}(motion={truth.Descriptor.IsTrueMotionInterpolation},+{truth.Descriptor.AddedLatencyFrames}f) | "
            + $"vendor={truth.Vendor} | scope={scope} | fallback={fallback}";
    }

    /// <summary>
    /// Truth source, in order: the given telemetry, then the last applied scenario's truth, then a
    /// scenario guessed from the current preset: StreamClean gives ConsoleSmooth60, LowLatency
    /// EsportsZeroLatency, otherwise CinemaHdr for tone-map HDR input and HandheldClarity for the
    /// rest.
    /// </summary>
    internal static string BuildV22BackendTruthSummary(
        SignalTelemetry? telemetry = null,
        EnhancementScope scope = EnhancementScope.Preview)
    {
        if (telemetry is not null)
        {
            return BuildV22BackendTruthSummary(EvaluateV22BackendTruth(telemetry, scope));
        }

        D3D11BackendTruth? last;
        lock (Sync) { last = _lastV22Truth; }
        if (last is not null)
        {
            return BuildV22BackendTruthSummary(last);
        }

        var cfg = CurrentConfig;
        ConsoleScenario guess;
        switch ((PresetKind)cfg.Preset)
        {
            case PresetKind.StreamClean:
                guess = ConsoleScenario.ConsoleSmooth60;
                break;
            case PresetKind.LowLatency:
                guess = ConsoleScenario.EsportsZeroLatency;
                break;
            default:
                guess = cfg.HdrInputMode == (int)HdrInputKind.ToneMapProxy
                    ? ConsoleScenario.CinemaHdr
                    : ConsoleScenario.HandheldClarity;
                break;
        }
        // The guess is passed as the requested scenario, so ResolveV22Dispatch builds an
        // equivalent recommendation when the classifier disagrees.
        var fallback = CreateDefaultTelemetryForScenario(guess);
        return BuildV22BackendTruthSummary(EvaluateV22BackendTruth(fallback, scope, guess));
    }

    /// <summary>
    /// Only a status of 0 with encoding 1 or 2 counts; any other result or exception reads as 0.
    /// </summary>
    internal static int ReadSourceColorEncoding()
    {
        try
        {
            int encoding;
            bool knownExplicit = CaptureCore.cc_get_source_color_encoding(out encoding) == 0
                && encoding is 1 or 2;
            return knownExplicit ? encoding : 0;
        }
        catch (DllNotFoundException) { return 0; }
        catch (EntryPointNotFoundException) { return 0; }
        catch { return 0; }
    }

    /// <summary>
    /// True when the source reports an encoding or the user forced HDR input.
    /// </summary>
    internal static bool SourceHdrSignalAvailable
        => ReadSourceColorEncoding() != 0 || HdrInputForced;

    internal const string HdrInputOverrideKey = "enhancement.hdr_input_override.v1";

    /// <summary>
    /// Stored as an int; only 1 means forced.
    /// </summary>
    internal static bool HdrInputForced
        => AppSettings.Instance.Get<int>(HdrInputOverrideKey, 0) == 1;

    /// <summary>
    /// Re-applies the current user state so the gate context sees the new override.
    /// </summary>
    internal static void SetHdrInputForced(bool forced)
    {
        AppSettings.Instance.Set(HdrInputOverrideKey, forced ? 1 : 0);
        ApplyUserState(CurrentUserState);
    }

    internal static bool HoldOriginalActive
    {
        get { lock (Sync) return _holdOriginal; }
    }

    internal static EnhancementUserState CurrentUserState
    {
        get { lock (Sync) return EnsureUserStateLoadedLocked(); }
    }

    /// <summary>
    /// Prefers live Pro diagnostics, requiring a non-zero StructSize, then the cached capability
    /// facts; false when neither reports support.
    /// </summary>
    internal static bool TrueHdrDriverSupported
    {
        get
        {
            if (TryGetProDiagnostics(out var pro)
                && pro.StructSize != 0
                && pro.RtxTrueHdrDriverSupported != 0)
            {
                return true;
            }
            return LastGpuCapabilityFacts?.RtxTrueHdrDriverSupported == true;
        }
    }

    /// <summary>
    /// Reports true until capability facts are cached, and the facts' hardware flag afterwards.
    /// </summary>
    internal static bool SdrToHdrOutputAvailable
        => LastGpuCapabilityFacts?.IsHardwareDevice ?? true;

    /// <summary>
    /// Captures hold-original, source HDR availability and HDR module usability for gating. Only
    /// the hold flag is read under Sync; the others call settings and native code.
    /// </summary>
    internal static EnhancementGateContext CurrentGateContext()
    {
        bool hold;
        lock (Sync) hold = _holdOriginal;
        bool sourceHdr = SourceHdrSignalAvailable;
        bool hdrUsable = EnhancementModuleStatusPolicy.HdrModuleUsable(
            sourceHdr,
            TrueHdrDriverSupported || SdrToHdrOutputAvailable);
        return new EnhancementGateContext(
            hold,
            sourceHdr,
            hdrUsable);
    }

    /// <summary>
    /// Must run under Sync. The first call loads the user state and derives _proConfig from it,
    /// gated with the master off and a default context, so Pro pushes start from the saved choice
    /// even before anything is enabled.
    /// </summary>
    private static EnhancementUserState EnsureUserStateLoadedLocked()
    {
        if (_userState is not null) return _userState;
        var loaded = LoadUserState();
        _userState = loaded;
        var gated = EnhancementUserStateMapper.Gate(loaded with { GlobalEnabled = false }, default);
        _proConfig = ToCaptureCorePro(gated.Pro, _proConfig);
        return loaded;
    }

    /// <summary>
    /// A saved state is loaded with the master and compare mode off, so the app starts disabled and
    /// not comparing. An absent or unparsable value, or a failing read, falls through to
    /// MigrateLegacyUserState.
    /// </summary>
    private static EnhancementUserState LoadUserState()
    {
        try
        {
            var raw = AppSettings.Instance.Get<string>("v23_enh_user_state", null);
            var parsed = EnhancementUserState.TryParse(raw);
            if (parsed is not null) return parsed with { GlobalEnabled = false, CompareMode = 0 };
        }
        catch { }
        return MigrateLegacyUserState();
    }

    /// <summary>
    /// Builds a first user state from the per-key Pro settings over the ConsoleCrisp preset. An
    /// output override of 3 to 6 becomes the base resolution mode and is cleared, so 4 maps through
    /// ResolveBaseResolutionMode(4) and leaves the override 0. An effective multiplier of 2 or more
    /// becomes Smooth30To60. The result has the master and compare mode off.
    /// </summary>
    private static EnhancementUserState MigrateLegacyUserState()
    {
        var pro = LoadProConfigFromSettings();
        var basePreset = CreatePresetConfig(PresetKind.ConsoleCrisp);
        if (pro.OutputResolutionOverride >= 3
            && pro.OutputResolutionOverride <= 6)
        {
            // Legacy output supersampling moves to the base resolution mode.
            basePreset.ResolutionMode = V21WindowsProPolicy.ResolveBaseResolutionMode(
                pro.OutputResolutionOverride);
            pro.OutputResolutionOverride = 0;
        }
        int mult = V21WindowsProPolicy.ResolveEffectiveFrameGenMultiplier(
            pro.FrameGenMultiplier,
            false);
        basePreset.FrameGenMode = mult >= 2 ? (int)FrameGenKind.Smooth30To60 : (int)FrameGenKind.Off;
        var engine = ToEngineBase(in basePreset);
        var engineP = ToEnginePro(in pro);
        return EnhancementUserStateMapper.FromEngine(
            in engine,
            in engineP,
            new EnhancementUserState(),
            new EnhancementGateContext(false, true, true)) with
        {
            GlobalEnabled = false,
            CompareMode = 0,
        };
    }

    /// <summary>
    /// Saves as JSON; write errors are ignored, so the in-memory state can run ahead of the stored
    /// one.
    /// </summary>
    private static void PersistUserState(EnhancementUserState state)
    {
        try
        {
            AppSettings.Instance.Set("v23_enh_user_state", state.ToJson());
        }
        catch { }
    }

    /// <summary>Rebuilds the user state for a preset. The module switches,
    /// compare mode, split position and rotation are kept from
    /// `previous`; the preset's own base config supplies the rest.</summary>
    internal static EnhancementUserState BuildPresetUserState(
        PresetKind preset, EnhancementUserState previous)
    {
        // Off is rebuilt as ConsoleCrisp. The Pro side comes from the previous state gated with a
        // default context.
        var basePreset = CreatePresetConfig(preset == PresetKind.Off ? PresetKind.ConsoleCrisp : preset);
        var engineP = EnhancementUserStateMapper.Gate(previous, default).Pro;
        var engine = ToEngineBase(in basePreset);
        // FrameGen, Hdr and Exclusion are cleared for the mapping so it builds the state from the
        // preset alone, then restored afterwards with compare, split and rotation.
        var reset = previous with { FrameGen = false, Hdr = false, Exclusion = false };
        return EnhancementUserStateMapper.FromEngine(in engine, in engineP, reset, new EnhancementGateContext(false, true, true)) with
        {
            FrameGen = previous.FrameGen,
            Hdr = previous.Hdr,
            Exclusion = previous.Exclusion,
            CompareMode = previous.CompareMode,
            SplitPosition = previous.SplitPosition,
            RotationQuarterTurns = previous.RotationQuarterTurns,
        };
    }

    /// <summary>True when the state has drifted from its preset's own
    /// defaults. Used only to label the live state; the stored Preset is
    /// never rewritten.</summary>
    internal static bool IsUserStatePresetModified(EnhancementUserState state)
    {
        // Only ConsoleCrisp through LowLatency can drift; Off, Custom and other values report
        // unmodified. The comparison is against the preset rebuilt with this state's own switches
        // and view settings.
        if (state.Preset is < (int)PresetKind.ConsoleCrisp or > (int)PresetKind.LowLatency)
        {
            return false;
        }
        var expected = BuildPresetUserState((PresetKind)state.Preset, state);
        return EnhancementUserStateMapper.IsModifiedFrom(state, expected);
    }

    /// <summary>
    /// Central path for user-level changes. The request is sanitized and gated with the current
    /// context, then stored with its Pro projection under Sync before the engine is touched. A
    /// master-on state sends either only the Pro config or the full base config, master off turns a
    /// running engine off, and with both off only listeners are told. The thread flag is restored
    /// in finally, so a nested call keeps the outer value.
    /// </summary>
    internal static bool ApplyUserState(EnhancementUserState requested)
    {
        var sanitized = requested.Sanitized();
        var ctx = CurrentGateContext();
        var gated = EnhancementUserStateMapper.Gate(sanitized, ctx);
        var engine = gated.Base;
        var pro = gated.Pro;

        bool applied;
        bool wasApplying = t_applyingUserState;
        t_applyingUserState = true;
        try
        {
            CaptureCore.VideoEnhancementConfigV21 priorCore;
            lock (Sync)
            {
                EnsureUserStateLoadedLocked();
                _userState = sanitized;
                _proConfig = ToCaptureCorePro(pro, _proConfig);
                priorCore = _current;
            }

            if (sanitized.GlobalEnabled)
            {
                var cfg = ToCaptureCoreBase(in engine);
                // The live engine already runs this exact base config, so only Pro fields can
                // differ. Pushing Pro alone avoids a base re-apply and the usage and status churn
                // it would cause. It is skipped while waiting for a renderer, because then no Pro
                // push could land, and when the renderer epoch changed since the last base apply.
                if (priorCore.Enabled != 0
                    && ToEngineBase(in priorCore) == engine
                    && !IsWaitingForRenderer
                    && RendererEpochCurrent())
                {
                    // Pro-only change on a live engine: push the Pro config
                    // without re-applying the base config.
                    PushProConfigIfRendererReady();
                    StateChanged?.Invoke();
                    applied = true;
                }
                else
                {
                    applied = Apply(in cfg);
                }
            }
            else if (priorCore.Enabled != 0)
            {
                var off = CreateDefaultOffConfig();
                applied = Apply(in off);
            }
            else
            {
                StateChanged?.Invoke();
                applied = true;
            }
            // When the engine refused, the stored state is rebuilt from the configs the engine
            // actually holds, with the sanitized request filling what they do not carry, so the
            // stored state matches the engine.
            if (!applied)
            {
                lock (Sync)
                {
                    _userState = EnhancementUserStateMapper.FromEngine(
                        ToEngineBase(in _current),
                        ToEnginePro(in _proConfig),
                        sanitized,
                        ctx);
                    sanitized = _userState;
                }
                StateChanged?.Invoke();
            }
        }
        finally
        {
            t_applyingUserState = wasApplying;
        }

        // Persisting happens on every path; after a refusal it is the reconciled state that is
        // saved.
        PersistUserState(sanitized);
        PersistMasterMemory(sanitized.GlobalEnabled);
        return applied;
    }

    /// <summary>
    /// True until the remembered master has been dealt with: cleared by the first master-on
    /// persist, by SetGlobalEnabled(false), by a restore, and when the remembered value is off.
    /// </summary>
    private static bool _masterRestorePending = true;
    private const string MasterMemoryKey = "enhancement.master_remembered_on.v1";

    /// <summary>
    /// Clears the pending flag on the first persist with the master on;
    /// EnhancementMasterMemoryPolicy then decides from the flag as it was before clearing whether
    /// this value is written. Write errors are ignored.
    /// </summary>
    private static void PersistMasterMemory(bool globalEnabled)
    {
        bool pending;
        lock (Sync)
        {
            pending = _masterRestorePending;
            if (pending && globalEnabled)
            {
                _masterRestorePending = false;
            }
        }
        if (!EnhancementMasterMemoryPolicy.ShouldPersist(pending, globalEnabled)) { return; }
        try { AppSettings.Instance.Set(MasterMemoryKey, globalEnabled); } catch { }
    }

    /// <summary>
    /// Off when nothing was saved or the read fails.
    /// </summary>
    private static bool RememberedMasterOn()
    {
        try { return AppSettings.Instance.Get<bool>(MasterMemoryKey, false); }
        catch { return false; }
    }

    /// <summary>Whether the host reports an actually captured preview
    /// picture.</summary>
    private static bool _pictureAvailable;

    /// <summary>
    /// Records whether a picture is captured and tries the remembered restore, which needs one.
    /// </summary>
    internal static void NotifyPictureAvailable(bool hasPicture)
    {
        lock (Sync) { _pictureAvailable = hasPicture; }
        TryRestoreRememberedMaster();
    }

    /// <summary>Entitlement and preview picture arrive independently;
    /// whichever arrives second restores the remembered master, and only
    /// with a captured picture.</summary>
    internal static void TryRestoreRememberedMaster()
    {
        // Leaves early unless a restore is pending and a picture exists; the policy also weighs
        // the remembered value, entitlement and the experimental switch. A remembered off drops
        // the pending flag; any other refusal, such as no entitlement yet, keeps it for a later
        // call from ConfigureEntitlement or NotifyPictureAvailable.
        bool pending;
        bool picture;
        lock (Sync)
        {
            pending = _masterRestorePending;
            picture = _pictureAvailable;
        }
        if (!pending || !picture) { return; }
        if (!EnhancementMasterMemoryPolicy.ShouldRestore(
            pending,
            RememberedMasterOn(),
            picture,
            IsEntitled,
            IsExperimentalEnabled))
        {
            if (!RememberedMasterOn())
            {
                lock (Sync) { _masterRestorePending = false; }
            }
            return;
        }
        // Re-checked under Sync so only one of two racing callers performs the restore.
        lock (Sync) { if (!_masterRestorePending) return; _masterRestorePending = false; }
        // Already on: switching again would turn the engine off.
        if (!CurrentUserState.GlobalEnabled)
        {
            SetGlobalEnabled(true);
        }
    }

    /// <summary>
    /// True only when a renderer took the last enabled config and is still the live one; false on
    /// epoch 0 or a load failure.
    /// </summary>
    private static bool RendererEpochCurrent()
    {
        ulong pushed;
        lock (Sync) pushed = _lastAppliedRendererEpoch;
        try
        {
            return pushed != 0 && CaptureCore.cc_get_lut_renderer_epoch() == pushed;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Pushes Pro and wave-2 configs when a renderer exists; with epoch 0 nothing is sent and a
    /// later push carries the values.
    /// </summary>
    private static void PushProConfigIfRendererReady()
    {
        try
        {
            ulong epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (epoch != 0)
            {
                PushProConfigForEpoch(epoch);
            }
        }
        catch (DllNotFoundException)
        {
        }
        catch (EntryPointNotFoundException)
        {
        }
    }

    /// <summary>Keeps the durable user state consistent with whatever another
    /// path wrote to the engines. Must run under Sync. Returns whether the
    /// gated projection differs from what was applied, so the caller can
    /// re-normalise once, outside the lock.</summary>
    private static bool SyncUserStateFromEngineLocked(
        in CaptureCore.VideoEnhancementConfigV21 applied, EnhancementGateContext ctx)
    {
        // Changes made by ApplyUserState on this thread are already in the user state and need no
        // adoption.
        if (t_applyingUserState)
        {
            return false;
        }
        // Adopt the engine config into the durable state without switching the master on.
        var before = EnsureUserStateLoadedLocked();
        var engine = ToEngineBase(in applied);
        var engP = ToEnginePro(in _proConfig);
        var adopted = EnhancementUserStateMapper.FromEngine(in engine, in engP, before, ctx);
        _userState = adopted;
        // An off engine needs no re-gating; the adopted state stands.
        if (applied.Enabled == 0)
        {
            return false;
        }
        // Re-gating the adopted state shows whether the current gates would send something other
        // than what was just applied.
        var regated = EnhancementUserStateMapper.Gate(adopted, ctx);
        var e2 = regated.Base;
        var p2 = regated.Pro;
        // GlobalEnabled is intentionally not in this comparison.
        return e2 != engine || p2 != engP;
    }

    /// <summary>Outside-the-lock tail of SyncUserStateFromEngineLocked:
    /// persist, then push the stricter gated view so engine state and
    /// persisted state cannot diverge.</summary>
    private static void AfterExternalEngineChange(bool needsNormalize)
    {
        // Skipped during ApplyUserState, which persists and normalises itself. Otherwise the
        // adopted state is saved and re-applied once when the gated view differed.
        if (t_applyingUserState)
        {
            return;
        }
        var state = CurrentUserState;
        PersistUserState(state);
        if (needsNormalize)
        {
            ApplyUserState(state);
        }
    }

    /// <summary>
    /// No-op when unchanged. The native hold flag is sent with errors ignored; a master-on state is
    /// re-applied so gating reflects the hold, otherwise only listeners are told.
    /// </summary>
    internal static void SetHoldOriginal(bool hold)
    {
        lock (Sync)
        {
            if (_holdOriginal == hold) { return; }
            _holdOriginal = hold;
        }
        try { CaptureCore.cc_set_preview_hold_original(hold ? 1 : 0); } catch { }
        var s = CurrentUserState;
        if (s.GlobalEnabled) { ApplyUserState(s); } else { StateChanged?.Invoke(); }
    }

    /// <summary>An entitlement refusal never erases the durable choice:
    /// surface the upgrade demand and refresh listeners only.</summary>
    internal static void NotifyEntitlementDenied()
    {
        // Runs the denial callback captured under Sync, then refreshes listeners; the user state
        // stays as it is.
        Action? cb;
        lock (Sync) { cb = _onEntitlementDenied; }
        cb?.Invoke();
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Switching off clears any pending master restore, so a remembered on is not applied
    /// afterwards, and applies the state with the master off. Switching on requires entitlement and
    /// uses the remembered preset, or ConsoleCrisp when it lies outside ConsoleCrisp..LowLatency.
    /// </summary>
    internal static bool SetGlobalEnabled(bool on)
    {
        var s = CurrentUserState;
        if (!on)
        {
            lock (Sync) { _masterRestorePending = false; }
            return ApplyUserState(s with { GlobalEnabled = false });
        }
        if (!IsEntitled)
        {
            NotifyEntitlementDenied();
            return false;
        }
        // On uses the remembered preset (Console Crisp when none) and keeps
        // the module switches the user chose.
        int remembered = s.Preset is >= (int)PresetKind.ConsoleCrisp
            and <= (int)PresetKind.LowLatency
            ? s.Preset
            : (int)PresetKind.ConsoleCrisp;
        var basePreset = CreatePresetConfig((PresetKind)remembered);
        var baseEngine = ToEngineBase(in basePreset);
        var basePro = ToEnginePro(in _proConfig);
        // The modules the preset itself turns on are passed to EnhancementPanelModules.SetGlobal
        // along with the current switches; a rejection returns false.
        var baseSwitches = EnhancementUserStateMapper.FromEngine(
            in baseEngine,
            in basePro,
            s with { GlobalEnabled = false },
            new EnhancementGateContext(false, true, true))
            .Switches();
        var alreadyOn = new List<string>();
        foreach (var (module, moduleOn) in baseSwitches.ToDictionary())
        {
            if (moduleOn)
            {
                alreadyOn.Add(module);
            }
        }
        var change = EnhancementPanelModules.SetGlobal(
            true,
            s.Switches().ToDictionary(),
            new EnhancementPanelContext(s.GlobalEnabled, true),
            alreadyOn);
        if (change.Rejected is not null)
        {
            return false;
        }
        var state = s;
        // Modules the panel change turns on are switched on one by one through the mapper; modules
        // already on stay on, and none is switched off here.
        foreach (var (module, mOn) in change.Switches)
        {
            if (mOn && !s.IsModuleOn(module))
            {
                state = EnhancementUserStateMapper.SetModule(state, module, true, CurrentGateContext());
            }
        }
        return ApplyUserState(state with { GlobalEnabled = true });
    }

    /// <summary>
    /// Toggles one module through the panel rules, reporting HDR as unavailable when the gate says
    /// it is unusable. A null change gives false; a tier_required rejection raises the upgrade
    /// demand, other rejections only refresh listeners. An accepted change also carries the master
    /// value the panel decided.
    /// </summary>
    internal static bool SetModuleEnabled(string module, bool on)
    {
        var state = CurrentUserState;
        var gateCtx = CurrentGateContext();
        var unavailable = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!gateCtx.HdrModuleUsable)
        {
            unavailable["hdr"] = "source_unsupported";
        }
        var change = EnhancementPanelModules.Toggle(
            module,
            on,
            state.Switches().ToDictionary(),
            new EnhancementPanelContext(
                state.GlobalEnabled,
                IsEntitled,
                unavailable));
        if (change is null)
        {
            return false;
        }
        if (change.Rejected is not null)
        {
            if (change.Rejected == "tier_required")
            {
                NotifyEntitlementDenied();
            }
            else
            {
                StateChanged?.Invoke();
            }
            return false;
        }

        return ApplyUserState(
            EnhancementUserStateMapper.SetModule(state, module, on, gateCtx) with
            {
                GlobalEnabled = change.GlobalEnabled,
            });
    }

    /// <summary>
    /// An edit that returns a state equal to the current one skips ApplyUserState and reports true.
    /// </summary>
    internal static bool MutateUserState(Func<EnhancementUserState, EnhancementUserState> edit)
    {
        var current = CurrentUserState;
        var next = edit(current);
        if (next == current) return true;
        return ApplyUserState(next);
    }

    /// <summary>
    /// Field-for-field projection to the engine view, leaving out StructSize. ApplyUserState
    /// compares these projections to decide on a Pro-only push.
    /// </summary>
    internal static EnhancementEngineBase ToEngineBase(in CaptureCore.VideoEnhancementConfigV21 c)
        => new()
        {
            Enabled = c.Enabled,
            Preset = c.Preset,
            ResolutionMode = c.ResolutionMode,
            DualPassMode = c.DualPassMode,
            HdrInputMode = c.HdrInputMode,
            AaPlacement = c.AaPlacement,
            CompareMode = c.CompareMode,
            RotationQuarterTurns = c.RotationQuarterTurns,
            ColorEncoding = c.ColorEncoding,
            SplitPosition = c.SplitPosition,
            CleanDenoise = c.CleanDenoise,
            CleanDeband = c.CleanDeband,
            CleanFxaa = c.CleanFxaa,
            DetailSharpness = c.DetailSharpness,
            DetailAntiRinging = c.DetailAntiRinging,
            HudTextProtection = c.HudTextProtection,
            SkinProtection = c.SkinProtection,
            PictureEnabled = c.PictureEnabled,
            PictureAutomatic = c.PictureAutomatic,
            PictureAutoAmount = c.PictureAutoAmount,
            PictureStrengthMix = c.PictureStrengthMix,
            ShadowLift = c.ShadowLift,
            HighlightProtect = c.HighlightProtect,
            Clarity = c.Clarity,
            Vibrance = c.Vibrance,
            ChromaKeep = c.ChromaKeep,
            HueShift = c.HueShift,
            NeutralBalance = c.NeutralBalance,
            LumaKeep = c.LumaKeep,
            LocalCompression = c.LocalCompression,
            TemporalStability = c.TemporalStability,
            CleanLayerCount = c.CleanLayerCount,
            CleanLayer0Denoise = c.CleanLayer0Denoise,
            CleanLayer0Deband = c.CleanLayer0Deband,
            CleanLayer0Weight = c.CleanLayer0Weight,
            CleanLayer1Denoise = c.CleanLayer1Denoise,
            CleanLayer1Deband = c.CleanLayer1Deband,
            CleanLayer1Weight = c.CleanLayer1Weight,
            CleanLayer2Denoise = c.CleanLayer2Denoise,
            CleanLayer2Deband = c.CleanLayer2Deband,
            CleanLayer2Weight = c.CleanLayer2Weight,
            SecondPassDetailEnabled = c.SecondPassDetailEnabled,
            SecondPassSharpness = c.SecondPassSharpness,
            SecondPassAntiRinging = c.SecondPassAntiRinging,
            FrameGenMode = c.FrameGenMode,
            ExclusionZonePreset = c.ExclusionZonePreset,
            ShowExclusionOutline = c.ShowExclusionOutline,
            CustomExclusionX = c.CustomExclusionX,
            CustomExclusionY = c.CustomExclusionY,
            CustomExclusionW = c.CustomExclusionW,
            CustomExclusionH = c.CustomExclusionH,
        };

    /// <summary>
    /// Inverse of ToEngineBase, stamping StructSize with the marshalled size.
    /// </summary>
    internal static CaptureCore.VideoEnhancementConfigV21 ToCaptureCoreBase(in EnhancementEngineBase e)
        => new()
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementConfigV21>(),
            Enabled = e.Enabled,
            Preset = e.Preset,
            ResolutionMode = e.ResolutionMode,
            DualPassMode = e.DualPassMode,
            HdrInputMode = e.HdrInputMode,
            AaPlacement = e.AaPlacement,
            CompareMode = e.CompareMode,
            RotationQuarterTurns = e.RotationQuarterTurns,
            ColorEncoding = e.ColorEncoding,
            SplitPosition = e.SplitPosition,
            CleanDenoise = e.CleanDenoise,
            CleanDeband = e.CleanDeband,
            CleanFxaa = e.CleanFxaa,
            DetailSharpness = e.DetailSharpness,
            DetailAntiRinging = e.DetailAntiRinging,
            HudTextProtection = e.HudTextProtection,
            SkinProtection = e.SkinProtection,
            PictureEnabled = e.PictureEnabled,
            PictureAutomatic = e.PictureAutomatic,
            PictureAutoAmount = e.PictureAutoAmount,
            PictureStrengthMix = e.PictureStrengthMix,
            ShadowLift = e.ShadowLift,
            HighlightProtect = e.HighlightProtect,
            Clarity = e.Clarity,
            Vibrance = e.Vibrance,
            ChromaKeep = e.ChromaKeep,
            HueShift = e.HueShift,
            NeutralBalance = e.NeutralBalance,
            LumaKeep = e.LumaKeep,
            LocalCompression = e.LocalCompression,
            TemporalStability = e.TemporalStability,
            CleanLayerCount = e.CleanLayerCount,
            CleanLayer0Denoise = e.CleanLayer0Denoise,
            CleanLayer0Deband = e.CleanLayer0Deband,
            CleanLayer0Weight = e.CleanLayer0Weight,
            CleanLayer1Denoise = e.CleanLayer1Denoise,
            CleanLayer1Deband = e.CleanLayer1Deband,
            CleanLayer1Weight = e.CleanLayer1Weight,
            CleanLayer2Denoise = e.CleanLayer2Denoise,
            CleanLayer2Deband = e.CleanLayer2Deband,
            CleanLayer2Weight = e.CleanLayer2Weight,
            SecondPassDetailEnabled = e.SecondPassDetailEnabled,
            SecondPassSharpness = e.SecondPassSharpness,
            SecondPassAntiRinging = e.SecondPassAntiRinging,
            FrameGenMode = e.FrameGenMode,
            ExclusionZonePreset = e.ExclusionZonePreset,
            ShowExclusionOutline = e.ShowExclusionOutline,
            CustomExclusionX = e.CustomExclusionX,
            CustomExclusionY = e.CustomExclusionY,
            CustomExclusionW = e.CustomExclusionW,
            CustomExclusionH = e.CustomExclusionH,
        };

    /// <summary>
    /// Projection of the Pro config that leaves out StructSize and BudgetPolicy, which is why
    /// ToCaptureCorePro overlays it on an existing config.
    /// </summary>
    internal static EnhancementEnginePro ToEnginePro(in CaptureCore.WindowsProEnhancementConfigV1 p)
        => new()
        {
            SrEngineMode = p.SrEngineMode,
            RtxVsrQuality = p.RtxVsrQuality,
            AiDetailLevel = p.AiDetailLevel,
            RtxTrueHdrEnabled = p.RtxTrueHdrEnabled,
            OutputResolutionOverride = p.OutputResolutionOverride,
            DownscaleBackMode = p.DownscaleBackMode,
            FrameGenMultiplier = p.FrameGenMultiplier,
            FrameGenAlgorithm = p.FrameGenAlgorithm,
            DuplicateFrameRemoval = p.DuplicateFrameRemoval,
            OutputFpsCap = p.OutputFpsCap,
            GpuPriorityLevel = p.GpuPriorityLevel,
            DisplaySyncMode = p.DisplaySyncMode,
            HdrPeakNits = p.HdrPeakNits,
            HdrExposure = p.HdrExposure,
            ExtraExclusionCount = p.ExtraExclusionCount,
            Zone0Shape = p.Zone0Shape,
            Zone0Feather = p.Zone0Feather,
            PauseFgDuringCompare = p.PauseFgDuringCompare,
            VendorFrameGen = p.VendorFrameGen,
            ExtraZone1X = p.ExtraZone1X,
            ExtraZone1Y = p.ExtraZone1Y,
            ExtraZone1W = p.ExtraZone1W,
            ExtraZone1H = p.ExtraZone1H,
            ExtraZone2X = p.ExtraZone2X,
            ExtraZone2Y = p.ExtraZone2Y,
            ExtraZone2W = p.ExtraZone2W,
            ExtraZone2H = p.ExtraZone2H,
            ExtraZone3X = p.ExtraZone3X,
            ExtraZone3Y = p.ExtraZone3Y,
            ExtraZone3W = p.ExtraZone3W,
            ExtraZone3H = p.ExtraZone3H,
            ExtraZone1Shape = p.ExtraZone1Shape,
            ExtraZone2Shape = p.ExtraZone2Shape,
            ExtraZone3Shape = p.ExtraZone3Shape,
            ExtraZone1Feather = p.ExtraZone1Feather,
            ExtraZone2Feather = p.ExtraZone2Feather,
            ExtraZone3Feather = p.ExtraZone3Feather,
        };

    /// <summary>
    /// Overlays the engine Pro view on current, so fields outside that view, such as BudgetPolicy,
    /// keep their values. VendorFrameGen is reduced to 0 or 1, so 3 becomes 1.
    /// </summary>
    internal static CaptureCore.WindowsProEnhancementConfigV1 ToCaptureCorePro(
        in EnhancementEnginePro e, in CaptureCore.WindowsProEnhancementConfigV1 current)
    {
        var p = current;
        p.StructSize = (uint)Marshal.SizeOf<CaptureCore.WindowsProEnhancementConfigV1>();
        p.SrEngineMode = e.SrEngineMode;
        p.RtxVsrQuality = e.RtxVsrQuality;
        // The AI detail level is clamped to 0..4 for the native side.
        p.AiDetailLevel = Math.Clamp(e.AiDetailLevel, 0, 4);
        p.RtxTrueHdrEnabled = e.RtxTrueHdrEnabled;
        p.OutputResolutionOverride = e.OutputResolutionOverride;
        p.DownscaleBackMode = e.DownscaleBackMode;
        p.FrameGenMultiplier = e.FrameGenMultiplier;
        p.FrameGenAlgorithm = e.FrameGenAlgorithm;
        p.DuplicateFrameRemoval = e.DuplicateFrameRemoval;
        p.OutputFpsCap = e.OutputFpsCap;
        p.GpuPriorityLevel = e.GpuPriorityLevel;
        p.DisplaySyncMode = e.DisplaySyncMode;
        p.HdrPeakNits = e.HdrPeakNits;
        p.HdrExposure = e.HdrExposure;
        p.ExtraExclusionCount = e.ExtraExclusionCount;
        p.Zone0Shape = e.Zone0Shape;
        p.Zone0Feather = e.Zone0Feather;
        p.PauseFgDuringCompare = e.PauseFgDuringCompare;
        p.VendorFrameGen = e.VendorFrameGen != 0 ? 1 : 0;
        p.ExtraZone1X = e.ExtraZone1X;
        p.ExtraZone1Y = e.ExtraZone1Y;
        p.ExtraZone1W = e.ExtraZone1W;
        p.ExtraZone1H = e.ExtraZone1H;
        p.ExtraZone2X = e.ExtraZone2X;
        p.ExtraZone2Y = e.ExtraZone2Y;
        p.ExtraZone2W = e.ExtraZone2W;
        p.ExtraZone2H = e.ExtraZone2H;
        p.ExtraZone3X = e.ExtraZone3X;
        p.ExtraZone3Y = e.ExtraZone3Y;
        p.ExtraZone3W = e.ExtraZone3W;
        p.ExtraZone3H = e.ExtraZone3H;
        p.ExtraZone1Shape = e.ExtraZone1Shape;
        p.ExtraZone2Shape = e.ExtraZone2Shape;
        p.ExtraZone3Shape = e.ExtraZone3Shape;
        p.ExtraZone1Feather = e.ExtraZone1Feather;
        p.ExtraZone2Feather = e.ExtraZone2Feather;
        p.ExtraZone3Feather = e.ExtraZone3Feather;
        return p;
    }

    /// <summary>
    /// Values are stored in settings and sent to the engine as ints; range checks such as
    /// ConsoleCrisp..LowLatency rely on this order, with Custom outside it.
    /// </summary>
    internal enum PresetKind
    {
        Off = 0,
        ConsoleCrisp = 1,
        StreamClean = 2,
        SupersampleAa = 3,
        LowLatency = 4,
        Custom = 5,
    }

    /// <summary>
    /// Base resolution modes; MigrateLegacyUserState and ApplyCustomPreset derive them from the Pro
    /// output override.
    /// </summary>
    internal enum ResolutionKind
    {
        AutoViewport = 0,
        Target1440P = 1,
        Target4K = 2,
        Supersample2X = 3,
        NativeClean = 4,
    }

    internal enum DualPassKind
    {
        SinglePass = 0,
        AutoCascade = 1,
        ForcedTwoStage = 2,
    }

    internal enum HdrInputKind
    {
        Bypass = 0,
        ToneMapProxy = 1,
    }

    /// <summary>
    /// AA placements; ApplyV22ConsoleScenario turns FXAA on for PreSr and Both.
    /// </summary>
    internal enum AaPlacementKind
    {
        Off = 0,
        PreSr = 1,
        PostSr = 2,
        Both = 3,
    }

    /// <summary>
    /// Compare modes; StatusResourceKey treats 0 as active, 1 as original and the rest as
    /// comparing.
    /// </summary>
    internal enum CompareKind
    {
        Off = 0,
        Original = 1,
        SplitVertical = 2,
        SplitHorizontal = 3,
        ResidualHeat = 4,
    }

    internal enum FrameGenKind
    {
        Off = 0,
        Smooth30To60 = 1,
    }

    /// <summary>
    /// Exclusion presets; 0 means no zone, and BottomLeftMinimap is the fallback when a custom rect
    /// is set without a preset.
    /// </summary>
    internal enum ExclusionZoneKind
    {
        Off = 0,
        BottomLeftMinimap = 1,
        TopLeftMinimap = 2,
        TopRightMinimap = 3,
        BottomSubtitleBar = 4,
    }

    /// <summary>
    /// Reason codes passed as ints to the native reset; Stop also clears the stored renderer epoch.
    /// </summary>
    internal enum ResetReasonKind
    {
        SourceSwitch = 1,
        Stop = 2,
        PauseResume = 4,
    }
}
