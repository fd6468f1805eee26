/*
 * Records for a named scene and its per-scene audio settings, each with an IsValid check on its
 * values.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace SelvoNor.Studio;

internal sealed record StudioSceneAudio
{
    public StudioSceneAudioRole Role { get; init; }
    public Guid SourceId { get; init; }
    public float Gain { get; init; } = 1;
    public bool Muted { get; init; }

    /// <summary>
    /// Local monitor preference.
    /// </summary>
    public bool? Listen { get; init; }

    /// <summary>
    /// Gain must be finite and within 0 to 4; only the Source role carries a non-empty SourceId.
    /// </summary>
    internal bool IsValid =>
        Enum.IsDefined(Role) &&
        float.IsFinite(Gain) &&
        Gain is >= 0 and <= 4 &&
        (Role == StudioSceneAudioRole.Source
            ? SourceId != Guid.Empty
            : SourceId == Guid.Empty);
}

internal sealed record StudioNamedScene
{
    /// <summary>
    /// Each new instance gets a fresh id unless one is supplied.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Name { get; init; } = "Scene";

    public StudioScene Scene { get; init; } = new();

    public StudioSceneAudio[]? Audio { get; init; }

    /// <summary>
    /// Names are 1 to 64 characters, not blank and without control characters; null Audio is valid.
    /// </summary>
    internal bool IsValid =>
        Id != Guid.Empty &&
        !string.IsNullOrWhiteSpace(Name) &&
        Name.Length <= 64 &&
        !Name.Any(char.IsControl) &&
        Scene is not null &&
        Scene.IsValid &&
        (Audio is null || (
            Audio.Length <= 10 &&
            Array.TrueForAll(Audio, audio => audio is not null && audio.IsValid &&
                (audio.Role != StudioSceneAudioRole.Source ||
                    Array.Exists(Scene.Layers, layer =>
                        StudioSceneAudioPolicy.HasAudio(layer) &&
                        layer.RuntimeId == audio.SourceId))) &&
            Audio.Select(audio => (audio.Role, audio.SourceId)).Distinct().Count() == Audio.Length));
}
