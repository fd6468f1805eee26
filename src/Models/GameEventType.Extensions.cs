/*
 * Converts GameEventType values to localized labels, parses them back from text regardless of
 * case, and marks which events count as highlights. OcrKeywordEntry pairs search terms with the
 * event they indicate and a confidence.
 */
using SelvoNor.Helpers;

namespace SelvoNor.Models;

public static class GameEventTypeExtensions
{
    /// <summary>
    /// The discard arm covers Unknown and any value without its own case, giving the
    /// game_event/unknown label.
    /// </summary>
    public static string Label(this GameEventType type) => type switch
    {
        GameEventType.Kill => L10n.L("game_event/kill"),
        GameEventType.Death => L10n.L("game_event/death"),
        GameEventType.Goal => L10n.L("game_event/goal"),
        GameEventType.Victory => L10n.L("game_event/victory"),
        GameEventType.Defeat => L10n.L("game_event/defeat"),
        GameEventType.Menu => L10n.L("game_event/menu"),
        GameEventType.Loading => L10n.L("game_event/loading"),
        GameEventType.Gameplay => L10n.L("game_event/gameplay"),
        _ => L10n.L("game_event/unknown"),
    };

    /// <summary>
    /// Kill, Death, Goal and Victory qualify; Defeat, Menu, Loading and Gameplay do not.
    /// </summary>
    public static bool IsHighlightWorthy(this GameEventType type) =>
        type is GameEventType.Kill or GameEventType.Death or GameEventType.Goal or GameEventType.Victory;

    /// <summary>
    /// Because of ToLowerInvariant, "KILL" parses as Kill; unrecognized text returns Unknown
    /// instead of throwing, while a null value throws.
    /// </summary>
    public static GameEventType Parse(string value) => value.ToLowerInvariant() switch
    {
        "kill" => GameEventType.Kill,
        "death" => GameEventType.Death,
        "goal" => GameEventType.Goal,
        "victory" => GameEventType.Victory,
        "defeat" => GameEventType.Defeat,
        "menu" => GameEventType.Menu,
        "loading" => GameEventType.Loading,
        "gameplay" => GameEventType.Gameplay,
        _ => GameEventType.Unknown,
    };
}

/// <summary>
/// OCR keyword entry mapping terms to a game event type.
/// </summary>
public sealed class OcrKeywordEntry
{
    public required string[] Terms { get; init; }
    public required GameEventType Event { get; init; }
    public required double Confidence { get; init; }
}
