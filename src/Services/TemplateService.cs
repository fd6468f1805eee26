/*
 * Enumerates highlight trigger types, covering audio, scene change, fused, manual and random, and
 * three sensitivity levels.
 */
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Models;

namespace SelvoNor.Services;

public enum HighlightType
{
    AudioSpike,
    SceneChange,
    AudioVisualFusion,
    Manual,
    Random
}

public enum HighlightSensitivity
{
    Low,
    Medium,
    High
}
