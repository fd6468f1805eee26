/*
 * Checks play-activity records, each made of a JSON body and a platform name. The body holds an
 * operation id, a session id, start and end timestamps as strict ISO 8601 strings, and a count of
 * active seconds. Instant turns each timestamp into an instant, and Validate checks one record on
 * its own. ValidateReceipt checks the activity carried by a returned change against the record
 * that was sent, comparing timestamps as instants so that "Z" and "+00:00" forms of the same time
 * still match.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

public sealed record UserDataPlayBody(
    [property: JsonPropertyName("operation_id")] Guid OperationId,
    [property: JsonPropertyName("session_id")] Guid SessionId,
    [property: JsonPropertyName("started_at")] string StartedAt,
    [property: JsonPropertyName("ended_at")] string EndedAt,
    [property: JsonPropertyName("active_seconds")] int ActiveSeconds)
{
    public static DateTimeOffset Instant(string text)
    {
        // The pattern fixes the layout: date, "T", time, up to six fraction digits, then Z or an
        // offset. TryParse then rejects values that match the layout but are not real dates, such
        // as month 13.
        if (!Regex.IsMatch(text, @"\A[0-9]{4}-[0-9]{2}-[0-9]{2}T[0-9]{2}:[0-9]{2}:[0-9]{2}(?:\.[0-9]{1,6})?(?:Z|[+-][0-9]{2}:[0-9]{2})\z") ||
            !DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
        {
            throw new InvalidDataException("INVALID_ACTIVITY_TIME");
        }

        return value;
    }
}

public sealed record UserDataActivity(UserDataPlayBody Body, string Platform)
{
    public void Validate()
    {
        var elapsed = UserDataPlayBody.Instant(Body.EndedAt) - UserDataPlayBody.Instant(Body.StartedAt);
        // Wall time must cover the active seconds and stay within 24 hours. For example, 10:00:00Z
        // to 10:00:30Z with 45 active seconds fails.
        if (Body.OperationId == Guid.Empty ||
            Body.SessionId == Guid.Empty ||
            Platform is not ("macos" or "ipados" or "android" or "windows") ||
            Body.ActiveSeconds is < 1 or > 86_400 ||
            elapsed < TimeSpan.FromSeconds(Body.ActiveSeconds) ||
            elapsed > TimeSpan.FromHours(24))
        {
            throw new InvalidDataException("INVALID_ACTIVITY");
        }
    }

    public void ValidateReceipt(UserDataChange change)
    {
        var activity = change.Activity ?? throw new InvalidDataException("RECEIPT_MISMATCH");
        // The receipt's own activity must pass validation first, so a malformed receipt fails with
        // Validate's errors rather than as a mismatch.
        activity.Validate();
        if (change.OperationId != Body.OperationId ||
            activity.Platform != Platform ||
            activity.Body.SessionId != Body.SessionId ||
            activity.Body.ActiveSeconds != Body.ActiveSeconds ||
            UserDataPlayBody.Instant(activity.Body.StartedAt) != UserDataPlayBody.Instant(Body.StartedAt) ||
            UserDataPlayBody.Instant(activity.Body.EndedAt) != UserDataPlayBody.Instant(Body.EndedAt))
        {
            throw new InvalidDataException("RECEIPT_MISMATCH");
        }
    }
}
