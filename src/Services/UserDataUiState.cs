/*
 * Immutable snapshot of user-data state for the UI; changes go through `with` copies, and
 * collection defaults start empty rather than null.
 */
using System.Collections.Frozen;
using System.Text.Json;

namespace SelvoNor.Services;

public sealed record UserDataUiState
{
    public bool AccountScoped { get; init; }
    public UserDataReplicaContext? Context { get; init; }
    /// <summary>
    /// Ordinal comparer makes favorite lookups case-sensitive.
    /// </summary>
    public IReadOnlySet<string> Favorites { get; init; } = FrozenSet.ToFrozenSet(Array.Empty<string>(), StringComparer.Ordinal);
    /// <summary>
    /// Preference keys also compare ordinally.
    /// </summary>
    public IReadOnlyDictionary<string, JsonElement> Preferences { get; init; } = FrozenDictionary.ToFrozenDictionary(new Dictionary<string, JsonElement>(), StringComparer.Ordinal);
    /// <summary>
    /// Starts as "pending" until a choice is set.
    /// </summary>
    public string ImportChoice { get; init; } = "pending";
    public bool InitialPullComplete { get; init; }
    public bool Busy { get; init; }
    public string? Error { get; init; }
    public IReadOnlyList<UserDataConflict> Conflicts { get; init; } = Array.Empty<UserDataConflict>();
}
