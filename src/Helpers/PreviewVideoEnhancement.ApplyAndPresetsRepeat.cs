/*
 * Keeps the UI-side record of the preview video enhancement configuration and sends it to the
 * native capture core. The factory methods build preset and automatic-picture values as plain
 * config values. Apply then checks them against the policy, reads the renderer epoch, and calls
 * the native setter. Under Sync it records the accepted config, the last non-off preset and the
 * latched epoch. ReapplyCurrentForActiveEpoch and NotifySessionBoundary reuse that shared state
 * when the renderer or session changes. StateChanged is raised after those updates, outside the
 * lock.
 */
using System;
using System.Runtime.InteropServices;
using SelvoNor.Interop;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

internal static class PreviewVideoEnhancement
{
    private const string LogTag = "VideoEnhancementV21";
    /// <summary>
    /// Apply matches this code only when the epoch it read before the call was 0; only then does it
    /// treat the result as "no renderer yet" rather than a rejection.
    /// </summary>
    private const int HrNotValidState = unchecked((int)0x8007139F); // HRESULT_FROM_WIN32(ERROR_INVALID_STATE)

    public const string ExperimentalEnvVar = "PRIRILIA_V21_VIDEO_ENHANCEMENT";

    /// <summary>
    /// The environment is read again on every access, so a change to the variable counts at the
    /// next check; PreviewVideoEnhancementPolicy decides which values mean opt-in.
    /// </summary>
    internal static bool IsExperimentalEnabled =>
        PreviewVideoEnhancementPolicy.IsExperimentalOptInValue(Environment.GetEnvironmentVariable(ExperimentalEnvVar));

    // ---- Settings reachability -------------------------------------------
    //
    // UI-side memory of the active enhancement config.
    //
    // Lock discipline: never fire StateChanged or call any cc_* P/Invoke
    // function while Monitor.Enter(Sync) is held — subscribers must always
    // see a stable snapshot and the static _current must not be mutated
    // behind their backs.

    private static readonly object Sync = new();

    /// <summary>
    /// Starting from the off config gives CurrentConfig and IsWaitingForRenderer a defined value
    /// before any Apply; only Apply replaces it, and only under Sync.
    /// </summary>
    private static CaptureCore.VideoEnhancementConfigV21 _current = CreateDefaultOffConfig();

    // Last preset that was on. Default is ConsoleCrisp when nothing has ever
    // been applied yet — matches "首次开启卷积增强时应选中 Console Crisp".
    private static PresetKind _lastNonOffPreset = PresetKind.ConsoleCrisp;

    // Renderer epoch captured at the last successful Apply. It is 0 while no
    // renderer has latched the config, after disabling, and after a Stop.
    private static ulong _lastAppliedRendererEpoch;

    internal static PresetKind LastNonOffPreset
    {
        get
        {
            lock (Sync)
            {
                // Callers never receive Off from this getter; an Off value reads as ConsoleCrisp.
                return _lastNonOffPreset == PresetKind.Off ? PresetKind.ConsoleCrisp : _lastNonOffPreset;
            }
        }
    }

    // True while enhancement is enabled but not yet latched to a renderer epoch.
    internal static bool IsWaitingForRenderer
    {
        get
        {
            lock (Sync)
            {
                // Example: a deferred Apply of an enabled config leaves the epoch at 0, so this
                // returns true; disabling sets Enabled to 0, so it returns false whatever the
                // epoch.
                return _current.Enabled != 0 && _lastAppliedRendererEpoch == 0u;
            }
        }
    }

    // Fires after a successful Apply and on session boundaries.
    // Subscribers must marshal to UI thread themselves.
    internal static event Action? StateChanged;

    internal static CaptureCore.VideoEnhancementConfigV21 CurrentConfig
    {
        get
        {
            // Read under Sync so the value returned matches one whole write made in Apply.
            lock (Sync) return _current;
        }
    }

    /// <summary>
    /// The numeric values are what the config's int Preset field carries to native code and what
    /// AdoptAutomaticPictureValues casts back.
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

    internal enum AaPlacementKind
    {
        Off = 0,
        PreSr = 1,
        PostSr = 2,
        Both = 3,
    }

    internal enum CompareKind
    {
        Off = 0,
        Original = 1,
        SplitVertical = 2,
        SplitHorizontal = 3,
        ResidualHeat = 4,
    }

    /// <summary>
    /// The value is passed as an int to the native reset call; NotifySessionBoundary also clears
    /// the latched epoch for Stop.
    /// </summary>
    internal enum ResetReasonKind
    {
        SourceSwitch = 1,
        Stop = 2,
        PauseResume = 4,
    }

    /// <summary>
    /// Fields not named here keep their default, so CleanDenoise, DetailSharpness, PictureEnabled
    /// and the Reserved fields are zero. StructSize carries the marshalled size the native side
    /// expects. PictureAutomatic stays 1 even while Enabled is 0.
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
    /// Each preset starts from the off config and overrides only the fields listed in its case.
    /// Example: ConsoleCrisp yields Enabled 1 and Preset 1, keeps DualPassMode AutoCascade and sets
    /// DetailSharpness 0.42.
    /// </summary>
    internal static CaptureCore.VideoEnhancementConfigV21 CreatePresetConfig(PresetKind preset)
    {
        var c = CreateDefaultOffConfig();
        // Off returns the default config unchanged, with Enabled 0.
        if (preset == PresetKind.Off) return c;
        c.Enabled = 1;
        c.Preset = (int)preset;
        switch (preset)
        {
            case PresetKind.ConsoleCrisp:
                c.CleanDeband = 0.18f;
                c.DetailSharpness = 0.42f;
                c.DetailAntiRinging = 0.82f;
                c.SecondPassDetailEnabled = 1;
                c.SecondPassSharpness = 0.24f;
                c.SecondPassAntiRinging = 0.88f;
                c.HudTextProtection = 0.60f;
                c.SkinProtection = 0.35f;
                c.PictureEnabled = 1;
                c.PictureAutoAmount = 0.50f;
                break;
            case PresetKind.StreamClean:
                c.AaPlacement = (int)AaPlacementKind.PreSr;
                c.CleanDenoise = 0.38f;
                c.CleanDeband = 0.45f;
                c.CleanFxaa = 1;
                c.CleanLayerCount = 2;
                c.CleanLayer0Denoise = 0.40f; c.CleanLayer0Deband = 0.25f; c.CleanLayer0Weight = 0.85f;
                c.CleanLayer1Denoise = 0.14f; c.CleanLayer1Deband = 0.50f; c.CleanLayer1Weight = 0.75f;
                c.DetailSharpness = 0.34f;
                c.DetailAntiRinging = 0.85f;
                c.HudTextProtection = 0.65f;
                c.SkinProtection = 0.55f;
                c.PictureEnabled = 1;
                c.PictureAutoAmount = 0.65f;
                break;
            case PresetKind.SupersampleAa:
                c.ResolutionMode = (int)ResolutionKind.Supersample2X;
                c.AaPlacement = (int)AaPlacementKind.Both;
                c.CleanDenoise = 0.10f;
                c.CleanDeband = 0.20f;
                c.CleanFxaa = 1;
                c.DetailSharpness = 0.28f;
                c.DetailAntiRinging = 0.90f;
                c.HudTextProtection = 0.55f;
                c.SkinProtection = 0.40f;
                c.PictureEnabled = 1;
                c.PictureAutoAmount = 0.45f;
                break;
            case PresetKind.LowLatency:
                // LowLatency turns off the dual pass and picture stage and zeroes both
                // protections; its DetailAntiRinging equals the default 0.75.
                c.DualPassMode = (int)DualPassKind.SinglePass;
                c.DetailAntiRinging = 0.75f;
                c.HudTextProtection = 0.0f;
                c.SkinProtection = 0.0f;
                c.PictureEnabled = 0;
                break;
            case PresetKind.Custom:
                c.CleanDenoise = 0.15f;
                c.CleanDeband = 0.25f;
                c.DetailSharpness = 0.35f;
                c.DetailAntiRinging = 0.80f;
                c.PictureEnabled = 1;
                // Custom is the only preset that starts with manual picture values, since
                // PictureAutomatic is cleared here.
                c.PictureAutomatic = 0;
                break;
        }
        return c;
    }

    /// <summary>
    /// Writes the picture tuning fields as per-preset coefficients times the clamped
    /// PictureAutoAmount. The fields are overwritten whatever PictureAutomatic holds. ConsoleCrisp,
    /// LowLatency, Custom, Off and any unknown Preset value take the default branch. Example:
    /// StreamClean with amount 0.65 gives HighlightProtect 0.45 × 0.65 = 0.2925 and Clarity 0.091.
    /// </summary>
    internal static void AdoptAutomaticPictureValues(ref CaptureCore.VideoEnhancementConfigV21 cfg)
    {
        // The amount is clamped to 0..1, so a stored 1.4 scales like 1.0 and a negative value
        // zeroes every scaled field.
        float amount = Math.Clamp(cfg.PictureAutoAmount, 0.0f, 1.0f);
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
        // Clearing the flag marks the fields just written as manual values, and PictureAutoAmount
        // is left as it was.
        cfg.PictureAutomatic = 0;
    }

    /// <summary>
    /// Three checks run first: the experiment opt-in, the parameter bounds and the zero reserved
    /// fields. If any fails, Apply logs it and returns false with no state change. Otherwise the
    /// native call decides the result. A success returns true and records the config. The
    /// no-renderer case also returns true and records the config, with the epoch left at 0. A
    /// native rejection or exception returns false.
    /// </summary>
    internal static bool Apply(in CaptureCore.VideoEnhancementConfigV21 requested)
    {
        if (!PreviewVideoEnhancementPolicy.CanDispatchEnable(IsExperimentalEnabled, requested.Enabled != 0))
        {
            Logger.Log(LogTag, "Refusing V2.1 enhancement enable because PRIRILIA_V21_VIDEO_ENHANCEMENT=0");
            return false;
        }

        // Only these fields are bound-checked; the picture tuning values such as Clarity or
        // ShadowLift are not passed to the policy.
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
            requested.SecondPassAntiRinging))
        {
            Logger.Log(LogTag, "Refusing V2.1 enhancement config outside contract bounds");
            return false;
        }

        // The Reserved fields must be zero for the native contract, so a config with any of them
        // set is refused before any native call.
        if (requested.Reserved0 != 0 || requested.Reserved1 != 0 || requested.Reserved2 != 0)
        {
            Logger.Log(LogTag, "Refusing V2.1 enhancement config with non-zero reserved ABI fields");
            return false;
        }

        var cfg = requested;
        // StructSize is overwritten, so callers need not set it and a stale value in the request
        // has no effect.
        cfg.StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementConfigV21>();

        try
        {
            // Query the current epoch BEFORE the P/Invoke so a HrNotValidState
            // with no renderer yet can be told apart from a real rejection. In
            // that case the request is kept and IsWaitingForRenderer stays true
            // until a renderer latches it.
            var rendererEpochForCall = CaptureCore.cc_get_lut_renderer_epoch();
            int hr = CaptureCore.cc_set_preview_video_enhancement_v21(cfg, rendererEpochForCall);
            // Both conditions are required: the same HRESULT while a renderer epoch already exists
            // falls through to the rejection branch below.
            if (hr == HrNotValidState && rendererEpochForCall == 0UL)
            {
                // No renderer yet — defer; remember the request so it can be
                // re-applied once a renderer epoch exists.
                lock (Sync)
                {
                    // Stash the non-off preset we're about to queue, but do
                    // NOT promote the epoch (last applied is still 0).
                    if (cfg.Enabled != 0 && cfg.Preset != (int)PresetKind.Off)
                        _lastNonOffPreset = (PresetKind)cfg.Preset;
                    else if (_current.Preset != (int)PresetKind.Off)
                        _lastNonOffPreset = (PresetKind)_current.Preset;
                    // The deferred request becomes the current config, so
                    // ReapplyCurrentForActiveEpoch can send it later from this snapshot.
                    _current = cfg;
                    _lastAppliedRendererEpoch = 0u;
                }
                StateChanged?.Invoke();
                return true;
            }
            // A negative HRESULT means failure; _current, the preset memory and the epoch stay as
            // they were.
            if (hr < 0)
            {
                Logger.Log(LogTag, $"cc_set_preview_video_enhancement_v21 rejected hr=0x{hr:X8}");
                return false;
            }

            lock (Sync)
            {
                // Enabling a real preset remembers it. Applying an off or disabled config keeps
                // the preset that was current. Example: current StreamClean, then applying the Off
                // config leaves _lastNonOffPreset at StreamClean.
                if (cfg.Enabled != 0 && cfg.Preset != (int)PresetKind.Off)
                    _lastNonOffPreset = (PresetKind)cfg.Preset;
                else if (_current.Preset != (int)PresetKind.Off)
                    _lastNonOffPreset = (PresetKind)_current.Preset;
                _current = cfg;
                // The epoch is latched only for an enabled config; disabling stores 0.
                _lastAppliedRendererEpoch = cfg.Enabled != 0 ? rendererEpochForCall : 0u;
            }
            StateChanged?.Invoke();
            return true;
        }
        catch (DllNotFoundException)
        {
            // A missing native library or entry point returns false without logging.
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
        catch (Exception ex)
        {
            Logger.Error(LogTag, ex, "Apply");
            return false;
        }
    }

    // Re-apply the current parameters when the renderer epoch has moved on
    // since the last successful apply.
    internal static bool ReapplyCurrentForActiveEpoch()
    {
        // The config and epoch are copied together under Sync, and the native calls below run
        // outside the lock.
        CaptureCore.VideoEnhancementConfigV21 snapshot;
        ulong lastAppliedEpoch;
        lock (Sync)
        {
            snapshot = _current;
            lastAppliedEpoch = _lastAppliedRendererEpoch;
        }
        // A disabled config has nothing to reapply, so the method reports success.
        if (snapshot.Enabled == 0) return true;

        try
        {
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            // The policy compares the stored epoch with the live one and returns true here when no
            // reapply is needed.
            if (!PreviewVideoEnhancementPolicy.ShouldReapplyOnRendererEpoch(
                IsExperimentalEnabled,
                snapshot.Enabled != 0,
                lastAppliedEpoch,
                epoch))
                return true;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }

        // Apply runs every check again. On success it stores the new epoch and raises
        // StateChanged; if no renderer exists yet, its deferred branch keeps the epoch at 0.
        return Apply(snapshot);
    }

    // Tells the renderer that a source/session boundary occurred.
    internal static bool NotifySessionBoundary(ResetReasonKind reason)
    {
        // Without the experimental opt-in there is no native state to reset, so the call is a
        // successful no-op.
        if (!IsExperimentalEnabled) return true;
        bool wasEnabled;
        lock (Sync)
        {
            wasEnabled = _current.Enabled != 0;
            // Stop clears the latched epoch but keeps _current, so afterwards an enabled config
            // reports IsWaitingForRenderer as true.
            if (reason == ResetReasonKind.Stop)
                _lastAppliedRendererEpoch = 0u;
        }

        if (!wasEnabled)
        {
            // Nothing was enabled, but a Stop still raises the event so idle
            // UI can refresh its state.
            if (reason == ResetReasonKind.Stop)
                StateChanged?.Invoke();
            return true;
        }
        try
        {
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            // The reset reason goes to native code together with the live renderer epoch.
            int hr = CaptureCore.cc_reset_preview_video_enhancement_v21((int)reason, epoch);
            var ok = hr >= 0;
            // The event fires whether or not the reset HRESULT signals success.
            StateChanged?.Invoke();
            return ok;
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
            Logger.Error(LogTag, ex, "NotifySessionBoundary");
            return false;
        }
    }

    /// <summary>
    /// StructSize is set before the native call so the native side knows the caller's struct
    /// layout. diag is assigned on every path that returns, including the false ones.
    /// </summary>
    internal static bool TryGetDiagnostics(out CaptureCore.VideoEnhancementDiagnosticsV21 diag)
    {
        diag = new CaptureCore.VideoEnhancementDiagnosticsV21
        {
            StructSize = (uint)Marshal.SizeOf<CaptureCore.VideoEnhancementDiagnosticsV21>()
        };
        try
        {
            int hr = CaptureCore.cc_get_preview_video_enhancement_diagnostics_v21(ref diag);
            return hr >= 0;
        }
        catch (DllNotFoundException) { return false; }
        catch (EntryPointNotFoundException) { return false; }
    }
}
