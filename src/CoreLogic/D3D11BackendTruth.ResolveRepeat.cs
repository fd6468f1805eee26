namespace SelvoNor.CoreLogic;

/// <summary>
/// Requested versus executed D3D11 enhancement backends for a console scenario,
/// together with the fallback reasons that explain any difference.
/// Scenario-to-descriptor truth must always agree with
/// <see cref="ConsoleScenarioCatalog"/> / <see cref="SignalTelemetry"/>.
/// </summary>
public sealed record D3D11BackendTruth
{
    public ConsoleScenario Scenario { get; init; }
    public EnhancementScope Scope { get; init; }
    public WindowsGpuVendor Vendor { get; init; }
    public bool D3D11GatePassed { get; init; }
    public bool ScopeAdmitted { get; init; }

    public SuperResBackend RequestedSrBackend { get; init; }
    public SuperResBackend ExecutedSrBackend { get; init; }
    public FrameGenBackend RequestedFgBackend { get; init; }
    public FrameGenBackend ExecutedFgBackend { get; init; }

    public bool RequestedTemporalNr { get; init; }
    public bool ExecutedTemporalNr { get; init; }
    public bool RequestedHdrToneMap { get; init; }
    public bool ExecutedHdrToneMap { get; init; }

    public BackendTruthDescriptor Descriptor { get; init; }

    /// <summary>
    /// Set by FromDecision from drift, degrades, scope suppression or any capability block.
    /// </summary>
    public bool FallbackOccurred { get; init; }
    /// <summary>
    /// FromDecision replaces these empty defaults with its own List instances.
    /// </summary>
    public IReadOnlyList<string> FallbackReasons { get; init; } = [];
    public IReadOnlyList<string> CapabilityBlockedReasons { get; init; } = [];

    public ThermalLevel AppliedThermal { get; init; }
    public bool DegradedByThermal { get; init; }
    public bool DegradedByBudget { get; init; }

    /// <summary>All fallback reasons joined by ';', or null when there are none.</summary>
    public string? FallbackReason =>
        FallbackReasons.Count > 0 ? string.Join(";", FallbackReasons) : null;

    /// <summary>
    /// Whether the declared descriptor agrees with the executed backends and
    /// every drift or degrade is backed by an explicit fallback reason.
    /// </summary>
    public bool IsTruthful
    {
        get
        {
            // Descriptor honesty is checked first, so a dishonest descriptor fails even when every
            // drift has a reason.
            if (!Descriptor.IsHonest)
            {
                return false;
            }

            // Descriptor must reflect what we actually executed, never what we wish.
            if (ExecutedSrBackend != Descriptor.SrBackend)
            {
                return false;
            }

            if (ExecutedFgBackend != Descriptor.FgBackend)
            {
                return false;
            }

            // Preview/rehearsal must carry zero fake frame-gen work.
            if (Scope != EnhancementScope.Publish)
            {
                // Non-Publish scopes are truthful only when the descriptor reports no frame
                // generation, no true-motion interpolation and zero added latency. Requested FG
                // may still be non-Off if the drift has a reason.
                if (ExecutedFgBackend != FrameGenBackend.Off ||
                    Descriptor.IsTrueMotionInterpolation ||
                    Descriptor.AddedLatencyFrames != 0)
                {
                    return false;
                }
            }

            // Requested != executed without an explicit fallback/degrade reason is forbidden.
            bool srDrift = ExecutedSrBackend != RequestedSrBackend;
            bool fgDrift = ExecutedFgBackend != RequestedFgBackend;
            bool temporalDrift = RequestedTemporalNr && !ExecutedTemporalNr;
            bool hdrDrift = RequestedHdrToneMap && !ExecutedHdrToneMap;
            if (srDrift || fgDrift || temporalDrift || hdrDrift || DegradedByThermal || DegradedByBudget)
            {
                // Only a non-empty reason list is checked here, not which reason it is. The
                // "backend_policy_fallback" catch-all in FromDecision keeps any truth it builds
                // from failing at this step.
                if (!FallbackOccurred || FallbackReasons.Count == 0)
                {
                    return false;
                }
            }

            // Capability blocks must always leave an explicit fallback reason.
            if (CapabilityBlockedReasons.Count > 0 && (!FallbackOccurred || FallbackReasons.Count == 0))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Resolves truth from live telemetry plus capabilities as an ungated
    /// preview-scope decision. Requested backends are derived from the
    /// preset catalog expectations unless explicitly overridden; capability gaps
    /// and degrades are recorded as fallbacks — the resolver never invents backends/HDR.
    /// </summary>
    public static D3D11BackendTruth Resolve(
        SignalTelemetry telemetry,
        PlatformCapabilities capabilities,
        SuperResBackend? requestedSr = null,
        FrameGenBackend? requestedFg = null,
        bool? requestedTemporalNr = null,
        bool? requestedHdrToneMap = null)
    {
        ArgumentNullException.ThrowIfNull(telemetry);
        ArgumentNullException.ThrowIfNull(capabilities);

        // The recommendation here sees only telemetry and capabilities. No probe narrows it; the
        // Preview scope below carries no frame generation (IsTruthful), so it is taken out here.
        ScenarioRecommendation recommendation =
            ConsoleScenarioPresetV22.RecommendScenario(telemetry, capabilities);
        recommendation = recommendation with
        {
            Truth = ConsoleScenarioPresetV22.MakeBackendTruthDescriptor(recommendation.Truth.SrBackend, FrameGenBackend.Off),
        };

        // No gate result: treat as a generic preview-scope dispatch decision.
        var unconstrainedDecision = new WindowsDispatchDecision
        {
            Scope = EnhancementScope.Preview,
            Vendor = WindowsGpuVendor.Unknown,
            D3D11GatePassed = true,
            ScopeAdmitted = true,
            FrameGenForbiddenByScope = false,
            FrameGenSuppressedByScope = false,
            Recommendation = recommendation,
        };

        // The gate and scope are forced to pass; FG requested but taken out above falls to the
        // catch-all when no other reason is given.
        return FromDecision(unconstrainedDecision, capabilities, telemetry, requestedSr, requestedFg, requestedTemporalNr, requestedHdrToneMap);
    }

    /// <summary>
    /// Resolves truth through a Windows driver probe and dispatch decision.
    /// </summary>
    public static D3D11BackendTruth Resolve(
        SignalTelemetry telemetry,
        WindowsDriverProbe probe,
        EnhancementScope scope = EnhancementScope.Preview,
        SuperResBackend? requestedSr = null,
        FrameGenBackend? requestedFg = null,
        bool? requestedTemporalNr = null,
        bool? requestedHdrToneMap = null)
    {
        ArgumentNullException.ThrowIfNull(telemetry);
        ArgumentNullException.ThrowIfNull(probe);

        // The decision and the capabilities come from the same probe and scope.
        WindowsDispatchDecision decision = ConsoleScenarioPresetV22.DispatchWindowsEnhancement(telemetry, probe, scope);
        PlatformCapabilities capabilities = ConsoleScenarioPresetV22.ProbeWindowsCapabilities(probe, scope);
        return FromDecision(decision, capabilities, telemetry, requestedSr, requestedFg, requestedTemporalNr, requestedHdrToneMap);
    }

    /// <summary>
    /// Builds truth from a precomputed dispatch decision + capabilities.
    /// Requested values default to the scenario-catalog expectation; explicit
    /// overrides are honored but any mismatch with reachable capabilities is
    /// recorded as a fallback rather than fabricated.
    /// </summary>
    public static D3D11BackendTruth FromDecision(
        WindowsDispatchDecision decision,
        PlatformCapabilities capabilities,
        SignalTelemetry telemetry,
        SuperResBackend? requestedSr = null,
        FrameGenBackend? requestedFg = null,
        bool? requestedTemporalNr = null,
        bool? requestedHdrToneMap = null)
    {
        ArgumentNullException.ThrowIfNull(decision);
        ArgumentNullException.ThrowIfNull(capabilities);
        ArgumentNullException.ThrowIfNull(telemetry);

        ScenarioRecommendation recommendation = decision.Recommendation;
        var entry = ConsoleScenarioCatalog.EntryFor(recommendation.Scenario);
        var extent = new ScenarioExtent(telemetry.Width, telemetry.Height);

        // Requested: catalog expectation, unless the caller explicitly overrides.
        // Invalid/missing extent forbids SR/HDR/NR promotion (never fabricated).
        SuperResBackend requestedSrResolved = requestedSr
            ?? (!extent.IsValid || !entry.PrefersSuperRes || extent.IsFourKOrAbove
                ? SuperResBackend.Off
                : ConsoleScenarioPresetV22.SelectBestSuperRes(capabilities));
        FrameGenBackend requestedFgResolved = requestedFg
            ?? (!extent.IsValid || !entry.PrefersFrameGen
                ? FrameGenBackend.Off
                : ConsoleScenarioPresetV22.SelectBestFrameGen(capabilities));
        // The default already requires capabilities.TemporalNr, so the temporal-unavailable reason
        // needs an explicit override.
        bool requestedTemporalResolved = requestedTemporalNr ??
            (extent.IsValid && entry.PrefersTemporalNr && capabilities.TemporalNr);
        // The HDR default ignores capabilities, so an HDR source without tone-mapping support is
        // recorded as blocked.
        bool requestedHdrResolved = requestedHdrToneMap ??
            (extent.IsValid && (telemetry.IsHdr || entry.PrefersHdrToneMap));

        var fallbackReasons = new List<string>();
        var capabilityBlockedReasons = new List<string>();

        // Gate / scope rejections.
        if (!decision.D3D11GatePassed)
        {
            const string gateReason = "d3d11_gate_failed";
            capabilityBlockedReasons.Add(gateReason);
            fallbackReasons.Add(gateReason);
        }
        else if (!decision.ScopeAdmitted)
        {
            string scopeReason = $"scope_rejected:{ConsoleScenarioPresetV22.ToWireId(decision.Scope)}";
            capabilityBlockedReasons.Add(scopeReason);
            fallbackReasons.Add(scopeReason);
        }

        // When the gate or scope fails, the per-feature checks are skipped and drift rests on the
        // gate or scope reason and degrades.
        if (decision.D3D11GatePassed && decision.ScopeAdmitted)
        {
            // Unknown/zero/negative geometry is NOT valid: record an
            // invalid-extent fallback when SR/FG/HDR/NR were requested but
            // cannot be promoted. Never fabricate a token.
            if (!extent.IsValid)
            {
                bool srWasRequested = requestedSrResolved != SuperResBackend.Off;
                bool fgWasRequested = requestedFgResolved != FrameGenBackend.Off;
                if (srWasRequested || fgWasRequested || requestedTemporalResolved || requestedHdrResolved)
                {
                    fallbackReasons.Add("invalid_source_extent");
                }
            }
            else
            {
                // SR capability mismatch (explicit override or topology downgrade).
                if (requestedSrResolved != SuperResBackend.Off && !capabilities.Supports(requestedSrResolved))
                {
                    string reason = $"sr_capability_unavailable:{ConsoleScenarioPresetV22.ToWireId(requestedSrResolved)}";
                    capabilityBlockedReasons.Add(reason);
                    // The blocked list always gets the plain reason. The fallback list gets
                    // "from->to" only while some SR backend still runs.
                    if (recommendation.Truth.SrBackend != SuperResBackend.Off)
                    {
                        fallbackReasons.Add(
                            $"sr_capability_fallback:{ConsoleScenarioPresetV22.ToWireId(requestedSrResolved)}->{ConsoleScenarioPresetV22.ToWireId(recommendation.Truth.SrBackend)}");
                    }
                    else
                    {
                        fallbackReasons.Add(reason);
                    }
                }

                // FG policy/capability mismatch.
                if (decision.FrameGenForbiddenByScope && (requestedFgResolved != FrameGenBackend.Off || decision.FrameGenSuppressedByScope))
                {
                    fallbackReasons.Add($"scope_forbids_realtime_framegen:{ConsoleScenarioPresetV22.ToWireId(decision.Scope)}");
                }
                else if (requestedFgResolved != FrameGenBackend.Off && !capabilities.Supports(requestedFgResolved))
                {
                    string reason = $"fg_capability_unavailable:{ConsoleScenarioPresetV22.ToWireId(requestedFgResolved)}";
                    capabilityBlockedReasons.Add(reason);
                    if (recommendation.Truth.FgBackend != FrameGenBackend.Off)
                    {
                        fallbackReasons.Add(
                            $"fg_capability_fallback:{ConsoleScenarioPresetV22.ToWireId(requestedFgResolved)}->{ConsoleScenarioPresetV22.ToWireId(recommendation.Truth.FgBackend)}");
                    }
                    else
                    {
                        fallbackReasons.Add(reason);
                    }
                }

                if (requestedTemporalResolved && !capabilities.TemporalNr)
                {
                    const string temporalReason = "temporal_nr_capability_unavailable";
                    capabilityBlockedReasons.Add(temporalReason);
                    fallbackReasons.Add(temporalReason);
                }

                if (requestedHdrResolved && !capabilities.HdrToneMap)
                {
                    const string hdrReason = "hdr_tonemap_unavailable";
                    capabilityBlockedReasons.Add(hdrReason);
                    // The blocked and fallback lists carry different HDR strings here.
                    fallbackReasons.Add("hdr_tonemap_unavailable_fail_closed");
                }

                // Esports zero-latency forbids any fake FG; SR may be off by design
                // when it would add latency. Native 4K forbids redundant SR work.
                if (recommendation.Scenario == ConsoleScenario.EsportsZeroLatency)
                {
                    if (requestedSrResolved != SuperResBackend.Off && recommendation.Truth.SrBackend == SuperResBackend.Off)
                    {
                        fallbackReasons.Add("esports_zero_latency_bypasses_superres");
                    }

                    if (requestedFgResolved != FrameGenBackend.Off && recommendation.Truth.FgBackend == FrameGenBackend.Off)
                    {
                        fallbackReasons.Add("esports_zero_latency_forbids_framegen");
                    }
                }
                else if (extent.IsFourKOrAbove && requestedSrResolved != SuperResBackend.Off)
                {
                    if (recommendation.Truth.SrBackend == SuperResBackend.Off)
                    {
                        fallbackReasons.Add("native_4k_redundant_superres_bypassed");
                    }
                }
            }
        }

        // Recorded budget / thermal degrades (also applied in recommendation.Truth).
        if (recommendation.DegradedByBudget)
        {
            if (recommendation.DegradedFrameGen)
            {
                fallbackReasons.Add("budget_overrun_shed_framegen");
            }

            if (recommendation.DegradedSuperRes)
            {
                fallbackReasons.Add("budget_overrun_shed_superres");
            }

            if (recommendation.DegradedTemporalNr)
            {
                fallbackReasons.Add("budget_overrun_shed_temporal_nr");
            }
        }

        if (recommendation.DegradedByThermal)
        {
            string wire = ConsoleScenarioPresetV22.ToWireId(recommendation.AppliedThermal);
            if (recommendation.DegradedFrameGen)
            {
                fallbackReasons.Add($"thermal_{wire}_shed_framegen");
            }

            if (recommendation.DegradedSuperRes)
            {
                fallbackReasons.Add($"thermal_{wire}_shed_superres");
            }

            if (recommendation.DegradedTemporalNr)
            {
                fallbackReasons.Add($"thermal_{wire}_shed_temporal_nr");
            }
        }

        // Executed: recommendation.Truth already folds thermal downgrades in.
        SuperResBackend executedSr = recommendation.Truth.SrBackend;
        FrameGenBackend executedFg = recommendation.Truth.FgBackend;
        bool executedTemporal = recommendation.TemporalNrActive;
        bool executedHdr = recommendation.HdrToneMapActive;

        // Scope suppression alone counts as a fallback, even with matching FG.
        bool fallbackOccurred =
            executedSr != requestedSrResolved ||
            executedFg != requestedFgResolved ||
            (requestedTemporalResolved && !executedTemporal) ||
            (requestedHdrResolved && !executedHdr) ||
            recommendation.DegradedByThermal ||
            recommendation.DegradedByBudget ||
            decision.FrameGenSuppressedByScope ||
            capabilityBlockedReasons.Count > 0;

        // The catch-all guarantees a reason whenever fallbackOccurred is true, which IsTruthful
        // relies on.
        if (fallbackOccurred && fallbackReasons.Count == 0)
        {
            fallbackReasons.Add("backend_policy_fallback");
        }

        return new D3D11BackendTruth
        {
            Scenario = recommendation.Scenario,
            Scope = decision.Scope,
            Vendor = decision.Vendor,
            D3D11GatePassed = decision.D3D11GatePassed,
            ScopeAdmitted = decision.ScopeAdmitted,
            RequestedSrBackend = requestedSrResolved,
            ExecutedSrBackend = executedSr,
            RequestedFgBackend = requestedFgResolved,
            ExecutedFgBackend = executedFg,
            RequestedTemporalNr = requestedTemporalResolved,
            ExecutedTemporalNr = executedTemporal,
            RequestedHdrToneMap = requestedHdrResolved,
            ExecutedHdrToneMap = executedHdr,
            Descriptor = recommendation.Truth,
            FallbackOccurred = fallbackOccurred,
            FallbackReasons = fallbackReasons,
            CapabilityBlockedReasons = capabilityBlockedReasons,
            AppliedThermal = recommendation.AppliedThermal,
            DegradedByThermal = recommendation.DegradedByThermal,
            DegradedByBudget = recommendation.DegradedByBudget,
        };
    }
}
