/*
 * Highlight detection sensitivity levels and the kinds of highlight produced.
 */
namespace SelvoNor.Services;

public enum HighlightSensitivity
{
    Low,
    Medium,
    High
}

public enum HighlightType
{
    AudioSpike,
    SceneChange,
    AudioVisualFusion,
    Manual,
    Random
}
