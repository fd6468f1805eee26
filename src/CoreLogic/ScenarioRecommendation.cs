namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Immutable recommended processing setup: scenario, backend truth descriptor,
    /// active stages, degradation flags and the source and output extents.
    /// </summary>
    public sealed record ScenarioRecommendation
    {
        public ConsoleScenario Scenario { init; get; }
        /// <summary>
        /// Defaults to a descriptor with both super-resolution and frame generation off, so an
        /// unset recommendation does no processing.
        /// </summary>
        public BackendTruthDescriptor Truth { init; get; } =
            ConsoleScenarioPresetV22.MakeBackendTruthDescriptor(
                SuperResBackend.Off,
                FrameGenBackend.Off);
        public bool TemporalNrActive { init; get; }
        public bool HdrToneMapActive { init; get; }
        /// <summary>
        /// These flags record why stages were dropped; AppliedThermal holds the thermal level they
        /// were based on.
        /// </summary>
        public bool DegradedByThermal { init; get; }
        public bool DegradedByBudget { init; get; }
        public bool DegradedFrameGen { init; get; }
        public bool DegradedSuperRes { init; get; }
        public bool DegradedTemporalNr { init; get; }
        public ThermalLevel AppliedThermal { init; get; }
        /// <summary>Source (decoder) extent.</summary>
        public ScenarioExtent SourceExtent { init; get; } = ScenarioExtent.Zero;
        /// <summary>Final post-SR output bounds.</summary>
        public ScenarioExtent TargetOutputBounds { init; get; } = ScenarioExtent.Zero;
    }
}
