/*
 * Maps one user data change row from snake_case JSON onto a record and, when the row describes a
 * play session with every session field present, exposes it as an activity.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

/// <summary>Decoded user data change row.</summary>
public sealed record UserDataChange(
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("key")] string Key,
    [property: JsonPropertyName("value")] JsonElement Value,
    [property: JsonPropertyName("version")] int? Version,
    [property: JsonPropertyName("revision")] int Revision,
    [property: JsonPropertyName("operation_id")] Guid OperationId,
    [property: JsonPropertyName("session_id")] Guid? SessionId = null,
    [property: JsonPropertyName("started_at")] string? StartedAt = null,
    [property: JsonPropertyName("ended_at")] string? EndedAt = null,
    [property: JsonPropertyName("active_seconds")] int? ActiveSeconds = null,
    [property: JsonPropertyName("platform")] string? Platform = null
)
{
    /// <summary>
    /// Built only when Kind is exactly "play_session" and all five session fields are non-null,
    /// otherwise null; JsonIgnore keeps this derived value out of serialized output.
    /// </summary>
    [JsonIgnore]
    public UserDataActivity? Activity =>
        Kind == "play_session" && SessionId is { } validSessionId &&
        StartedAt is not null && EndedAt is not null && ActiveSeconds is { } validSeconds && Platform is not null
            ? new UserDataActivity(new UserDataPlayBody(OperationId, validSessionId, StartedAt, EndedAt, validSeconds), Platform)
            : null;
}
