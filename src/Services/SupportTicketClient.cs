/*
 * Records that System.Text.Json fills from snake_case JSON, with each property bound by its
 * JsonPropertyName. A ticket list wraps summary rows. A ticket detail nests its messages, and each
 * message nests its attachments. A claim request reply carries a status and an optional time.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SelvoNor.Services;

/// <summary>One row of the list-my-tickets response.</summary>
public sealed record MyTicketSummary(
    [property: JsonPropertyName("ticket_id")]       string TicketId,
    [property: JsonPropertyName("submitted_at")]    string SubmittedAt,
    [property: JsonPropertyName("last_message_at")] string LastMessageAt,
    [property: JsonPropertyName("user_description")] string UserDescription,
    [property: JsonPropertyName("status")]          string Status,
    [property: JsonPropertyName("has_new_reply")]   bool HasNewReply,
    [property: JsonPropertyName("unread_count")]    int UnreadCount);

/// <summary>
/// Wraps the summary rows under the "tickets" key.
/// </summary>
public sealed record MyTicketListResponse(
    [property: JsonPropertyName("tickets")] List<MyTicketSummary> Tickets);

/// <summary>
/// Url and ContentType default to null, so a JSON object without them still deserializes; Size is a
/// long, so large byte counts fit.
/// </summary>
public sealed record ThreadAttachment(
    [property: JsonPropertyName("filename")]     string Filename,
    [property: JsonPropertyName("size")]         long Size,
    [property: JsonPropertyName("sha256")]       string Sha256,
    [property: JsonPropertyName("url")]          string? Url = null,
    [property: JsonPropertyName("content_type")] string? ContentType = null);

/// <summary>
/// Ts is read as a raw number and is not converted to a date here.
/// </summary>
public sealed record ThreadMessage(
    [property: JsonPropertyName("id")]           string Id,
    [property: JsonPropertyName("from")]         string From,
    [property: JsonPropertyName("via")]          string Via,
    [property: JsonPropertyName("staff_name")]   string StaffName,
    [property: JsonPropertyName("ts")]           long Ts,
    [property: JsonPropertyName("body")]         string Body,
    [property: JsonPropertyName("attachments")]  List<ThreadAttachment> Attachments);

/// <summary>
/// FixShippedVersion is nullable, so a JSON null binds to null.
/// </summary>
public sealed record TicketDetail(
    [property: JsonPropertyName("ticket_id")]             string TicketId,
    [property: JsonPropertyName("status")]                string Status,
    [property: JsonPropertyName("fix_shipped_version")]   string? FixShippedVersion,
    [property: JsonPropertyName("cohort_size")]           int CohortSize,
    [property: JsonPropertyName("messages")]              List<ThreadMessage> Messages);

/// <summary>
/// NextRequestAfter is a nullable long, so it is null when the JSON value is null or the key is
/// absent.
/// </summary>
public sealed record ClaimRequestResponse(
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("next_request_after")] long? NextRequestAfter);
