using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// §4.2.3 presentation policy that maps a <see cref="EnhancementUserState"/>
/// and <see cref="EnhancementLiveFacts"/> snapshot onto a
/// <see cref="EnhancementPanelContext"/>, then delegates to
/// <see cref="EnhancementPanelModules.Resolve"/>.
/// </summary>
public static class EnhancementModuleStatusPolicy
{
    /// <summary>
    /// These are the bare reason names stored in the context dictionaries; the localization keys
    /// built in BudgetReasonKey carry a "reason/" prefix instead.
    /// </summary>
    public const string DeviceUnsupported = "device_unsupported";
    public const string SourceUnsupported = "source_unsupported";
    public const string FilterConflict = "filter_conflict";
    public const string RequiresOtherModule = "requires_other_module";
    public const string OverBudgetPaused = "over_budget_paused";
    public const string PausedForCompare = "paused_for_compare";
    public const string NotNeeded = "not_needed";
    public const string Degraded = "degraded";

    // §4.2.3 budget degradation ladder steps. Declared once so the adoption
    // layer and the degraded-note policy agree on the same contract values.
    public const int DegradeNone = 0;
    /// <summary>
    /// Ladder steps are cumulative: a higher step implies every lower one, so callers compare with
    /// &gt;= rather than ==.
    /// </summary>
    public const int DegradeSecondPassOff = 1;
    public const int DegradeSuperResolutionOff = 2;
    public const int DegradeFrameGenOff = 3;
    public const int DegradeSuspended = 4;

    /// <summary>
    /// §3.1.2: the strength sliders stay adjustable while the Enhancement
    /// switch is on and at least one pipeline switch is on.
    /// </summary>
    public static bool StrengthAdjustable(EnhancementUserState s)
    {
        return s.GlobalEnabled &&
               (s.SuperResolution || s.Clean || s.Detail || s.Picture || s.Hdr);
    }

    /// <summary>
    /// The localization key for a module's budget degradation at the given
    /// ladder step, or <c>null</c> when the step does not touch that module.
    /// </summary>
    public static string? BudgetReasonKey(string module, int level, bool budgetPaused)
    {
        // A budget pause overrides the per-module ladder. Every module gets the same paused key
        // regardless of which step was reached.
        if (budgetPaused || level >= DegradeSuspended)
        {
            return "reason/over_budget_paused";
        }

        // Super Resolution reports the second-pass note only at step 1 exactly. From step 2 upward
        // the whole module is off, so the stronger key wins.
        return module switch
        {
            "frameGen" when level >= DegradeFrameGenOff => "reason/over_budget/frame_gen",
            "superResolution" when level >= DegradeSuperResolutionOff => "reason/over_budget/super_resolution",
            "superResolution" when level == DegradeSecondPassOff => "reason/over_budget/second_pass",
            _ => null
        };
    }

    /// <summary>
    /// Fact 16: the truth usability check for the HDR module. The fixed
    /// §3.2 classifications already decide device/source vs running-context
    /// unavailability; this adds the adapter's own conditions, where either
    /// a true HDR source or a genuinely supported driver route keeps the
    /// module usable.
    /// </summary>
    public static bool HdrModuleUsable(bool hdrSourceAvailable, bool trueHdrDriverSupported)
    {
        return hdrSourceAvailable || trueHdrDriverSupported;
    }

    public static EnhancementPanelContext BuildContext(EnhancementUserState s, EnhancementLiveFacts f)
    {
        var blocked = new Dictionary<string, string>(StringComparer.Ordinal);
        var standby = new Dictionary<string, string>(StringComparer.Ordinal);
        var notes = new Dictionary<string, string>(StringComparer.Ordinal);

        // §4.2.1 fixed classifications are resolved first and are never
        // overwritten by the runtime reasons below.
        foreach (var module in EnhancementPanelContract.Default.ModuleOrder)
        {
            // Device support is checked before the filter conflict, so a module that has both
            // reports only device_unsupported.
            if (f.DeviceUnsupported)
            {
                blocked[module] = DeviceUnsupported;
            }
            else if (f.FilterConflict)
            {
                blocked[module] = FilterConflict;
            }
        }

        // HDR gets its own source check only when nothing blocked it already. This keeps fixed
        // classifications from being overwritten. The SDR-to-HDR output route counts the same as a
        // supported driver route.
        if (!blocked.ContainsKey("hdr") &&
            !HdrModuleUsable(f.HdrSourceAvailable, f.TrueHdrDriverSupported || f.SdrToHdrOutputAvailable))
        {
            blocked["hdr"] = SourceUnsupported;
        }

        if (f.Running)
        {
            foreach (var module in EnhancementPanelContract.Default.ModuleOrder)
            {
                // The loop does the same test for every module. Either condition parks all of them
                // on standby, and the single-module entries below then just rewrite the same
                // reason.
                if (f.BudgetPaused || f.BudgetDegradeLevel >= DegradeSuspended)
                {
                    standby[module] = OverBudgetPaused;
                }
            }

            // Step 3 or higher parks Frame Generation. Step 2 parks Super Resolution. Step 1 only
            // adds a degraded note, so Super Resolution stays active.
            if (f.BudgetDegradeLevel >= DegradeFrameGenOff)
            {
                standby["frameGen"] = OverBudgetPaused;
            }

            if (f.BudgetDegradeLevel >= DegradeSuperResolutionOff)
            {
                standby["superResolution"] = OverBudgetPaused;
            }
            else if (f.BudgetDegradeLevel == DegradeSecondPassOff)
            {
                notes["superResolution"] = Degraded;
            }

            // Frame Generation blockers, §4.2.3 priority: a compare pause
            // first, then the advisor's not-needed verdict.
            if (!standby.ContainsKey("frameGen"))
            {
                // A compare pause applies only when the user opted in. It can be triggered by
                // holding the original or by any non-zero compare mode.
                if ((f.HoldOriginal || s.CompareMode != 0) && s.PauseFrameGenDuringCompare)
                {
                    standby["frameGen"] = PausedForCompare;
                }
                else
                {
                    // The advisor is consulted only when no budget or compare standby already
                    // claimed Frame Generation.
                    var advice = FrameGenAdvisor.Evaluate(
                        f.SourceFps,
                        f.RefreshHz,
                        s.IsOpticalFlow,
                        s.FrameGenMultiplier,
                        s.OutputFpsCap);
                    // A source rate of 1 fps or less is treated as unmeasured, so the advisor's
                    // verdict is ignored rather than shown as not needed.
                    if (f.SourceFps > 1f && !advice.Useful)
                    {
                        standby["frameGen"] = NotNeeded;
                    }
                }
            }

            // Super Resolution does not upscale: working resolution has not
            // outgrown the window, or no second pass has screens to run on.
            if (!standby.ContainsKey("superResolution") && SrNotNeeded(f))
            {
                standby["superResolution"] = NotNeeded;
            }

            // HDR passthrough: the module cannot act on this source, Windows
            // HDR is the passthrough path.
            if (!standby.ContainsKey("hdr"))
            {
                // HDR can act only with an HDR source and a non-zero input mode. An enabled RTX
                // True HDR route keeps the module active either way.
                var hdrCanAct = f.HdrSourceAvailable && s.HdrInputMode != 0;
                if (!s.RtxTrueHdrEnabled && !hdrCanAct)
                {
                    standby["hdr"] = NotNeeded;
                }
            }
        }

        // Standby entries are produced only while running. When stopped, only blocked reasons
        // reach the context.
        return new EnhancementPanelContext(s.GlobalEnabled, f.Entitled, blocked, standby, notes);
    }

    /// <summary>
    /// Super Resolution has nothing to upscale: the window is not larger than
    /// the source, or no pass is scheduled and the working frame fits within
    /// the source.
    /// </summary>
    public static bool SrNotNeeded(EnhancementLiveFacts f)
    {
        if (f.WindowNotLarger)
        {
            return true;
        }

        // Zero widths mean the sizes are unknown, and then the module is not declared unneeded.
        // Example: working 1920x1080, source 1920x1080, no passes gives true.
        return f.SrPassCount == 0 && f.WorkingWidth > 0 && f.SourceWidth > 0
               && f.WorkingWidth <= f.SourceWidth && f.WorkingHeight <= f.SourceHeight;
    }

    /// <summary>
    /// Convenience atom: the user state switches plus the facts context. The
    /// ordering and active-first half of §4.2.3 still apply unchanged once
    /// the context is built.
    /// </summary>
    public static IReadOnlyList<EnhancementModuleState> Resolve(EnhancementUserState s, EnhancementLiveFacts f)
    {
        // The switch map and the context are built from the same snapshot, so switches and reasons
        // always describe one moment.
        return EnhancementPanelModules.Resolve(s.Switches().ToDictionary(), BuildContext(s, f));
    }

    /// <summary>
    /// The estimated Enhancement-added native frame cost in milliseconds:
    /// none while disabled, 2.5 ms for preset 4 without frame generation,
    /// 8 ms for dual-pass mode or when any auxiliary pass runs, otherwise 3 ms.
    /// </summary>
    public static double NativeFrameBudgetMs(in EnhancementEngineBase b)
    {
        if (b.Enabled == 0)
        {
            return 0.0;
        }

        // This check runs before the dual-pass and auxiliary checks, so it takes precedence.
        // Preset 4 without frame generation costs 2.5 ms even with DualPassMode 2 or active
        // auxiliary passes.
        if (b.Preset == 4 && b.FrameGenMode == 0)
        {
            return 2.5;
        }

        // Dual-pass mode costs the same 8 ms as auxiliary passes, without inspecting them.
        if (b.DualPassMode == 2)
        {
            return 8.0;
        }

        if (!HasAuxiliaryPasses(b))
        {
            return 3.0;
        }

        return 8.0;
    }

    private static bool HasAuxiliaryPasses(in EnhancementEngineBase b)
    {
        // When layers are declared, only the first CleanLayerCount layers count and the flat
        // denoise/deband values are ignored. With no layers, the flat values decide.
        var cleanActive = b.CleanLayerCount > 0
            ? Layer(b.CleanLayer0Denoise, b.CleanLayer0Deband, b.CleanLayer0Weight) ||
              (b.CleanLayerCount >= 2 && Layer(b.CleanLayer1Denoise, b.CleanLayer1Deband, b.CleanLayer1Weight)) ||
              (b.CleanLayerCount >= 3 && Layer(b.CleanLayer2Denoise, b.CleanLayer2Deband, b.CleanLayer2Weight))
            : b.CleanDenoise > 0.0001f || b.CleanDeband > 0.0001f;

        // AaPlacement 3 counts both as AA and as a second pass. Placement 1 is AA only, and
        // placement 2 is a second pass only.
        var aaActive = b.CleanFxaa != 0 || b.AaPlacement is 1 or 3;
        var secondPassActive = b.AaPlacement is 2 or 3;
        var detailActive = b.DetailSharpness > 0.0001f;
        var secondPassDetailActive = b.SecondPassDetailEnabled != 0 && b.SecondPassSharpness > 0.0001f;
        return cleanActive || aaActive || secondPassActive || detailActive || secondPassDetailActive ||
               PictureActive(in b) || b.HdrInputMode == 1 || b.FrameGenMode != 0;

        // A layer needs a positive weight and at least one positive effect. A zero-weight layer
        // costs nothing even with strong settings.
        static bool Layer(float l, float db, float w) => w > 0.0001f && (l > 0.0001f || db > 0.0001f);
    }

    private static bool PictureActive(in EnhancementEngineBase b)
    {
        // A strength mix away from 1 counts as active even when Picture is switched off, so this
        // test must stay ahead of the enabled check.
        if (System.Math.Abs(b.PictureStrengthMix - 1f) > 0.0001f)
        {
            return true;
        }

        if (b.PictureEnabled == 0)
        {
            return false;
        }

        // Automatic mode looks only at its amount. Manual mode is active if any control leaves
        // neutral, with signed controls compared by magnitude.
        return b.PictureAutomatic != 0
            ? b.PictureAutoAmount > 0.0001f
            : System.Math.Abs(b.ShadowLift) > 0.0001f ||
              b.HighlightProtect > 0.0001f ||
              System.Math.Abs(b.Clarity) > 0.0001f ||
              System.Math.Abs(b.Vibrance) > 0.0001f ||
              b.ChromaKeep > 0.0001f ||
              System.Math.Abs(b.HueShift) > 0.0001f ||
              b.NeutralBalance > 0.0001f ||
              b.LumaKeep > 0.0001f ||
              b.LocalCompression > 0.0001f ||
              b.TemporalStability > 0.0001f;
    }
}
