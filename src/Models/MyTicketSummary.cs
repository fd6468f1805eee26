using System.Text.Json.Serialization;

namespace SelvoNor.Models;

// No PropertyNamingPolicy is set in this app, so explicit JsonPropertyName
// maps the server's snake_case fields.
public sealed record MyTicketSummary(
    [property: JsonPropertyName("ticket_id")] string TicketId,
    [property: JsonPropertyName("submitted_at")] string SubmittedAt,
    [property: JsonPropertyName("last_message_at")] string LastMessageAt,
    [property: JsonPropertyName("user_description")] string UserDescription,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("has_new_reply")] bool HasNewReply,
    [property: JsonPropertyName("unread_count")] int UnreadCount);

/// <summary>
/// The list envelope wraps the tickets in a "tickets" field rather than sending a bare array.
/// </summary>
public sealed record MyTicketListResponse(
    [property: JsonPropertyName("tickets")] List<MyTicketSummary> Tickets);
