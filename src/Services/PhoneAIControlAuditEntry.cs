/*
 * Immutable positional record pairing a timestamp with a tool name and an outcome string.
 */
namespace SelvoNor.Services;

public sealed record PhoneAIControlAuditEntry(DateTimeOffset Timestamp, string Tool, string Outcome);
