/*
 * Records for a paged change feed of account data and for versioned writes: a mutation sends only
 * its Body fields and checks the returned change against its own operation id, kind, key, value
 * and the next version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

public sealed record UserDataPage(
    [property: JsonPropertyName("account_id")] Guid AccountId,
    [property: JsonPropertyName("home_region")] string HomeRegion,
    [property: JsonPropertyName("head_revision")] int HeadRevision,
    [property: JsonPropertyName("next_cursor")] int NextCursor,
    [property: JsonPropertyName("has_more")] bool HasMore,
    [property: JsonPropertyName("changes")] IReadOnlyList<UserDataChange> Changes);

public sealed record UserDataItem(JsonElement Value, int Version);

public sealed record UserDataMutation(
    string Kind,
    string Key,
    Guid OperationId,
    int ExpectedVersion,
    JsonElement Value)
{
    /// <summary>
    /// JsonIgnore keeps Body out of the mutation's own JSON; each read builds a new body record.
    /// </summary>
    [JsonIgnore]
    public UserDataMutationBody Body => new(OperationId, ExpectedVersion, Value);

    public void ValidateReceipt(UserDataChange change)
    {
        // Example: ExpectedVersion 4 accepts only change.Version 5. Values compare by raw JSON
        // text, so equal data with different spacing or key order fails.
        if (change.OperationId != OperationId || change.Kind != Kind || change.Key != Key || change.Version != ExpectedVersion + 1 ||
            change.Value.GetRawText() != Value.GetRawText())
        {
            throw new InvalidDataException("RECEIPT_MISMATCH");
        }
    }
}

public sealed record UserDataMutationBody(
    [property: JsonPropertyName("operation_id")] Guid OperationId,
    [property: JsonPropertyName("expected_version")] int ExpectedVersion,
    [property: JsonPropertyName("value")] JsonElement Value);
