/*
 * Validates a version 1 account trial status JSON object, turns it into a record, and decides
 * whether a trial may be claimed. Any mismatch in shape, state or consistency throws the same
 * JsonException, so callers get either a fully checked record or an exception.
 */
using System.Globalization;
using System.Text.Json;
using SelvoNor.Entitlement;
namespace SelvoNor.CoreLogic;
public sealed record AccountTrialStatus(bool Eligible,string Status,int?Days,DateTimeOffset?StartedAt,DateTimeOffset?ExpiresAt){
 /// <summary>
 /// A trial is claimable only when it is eligible and available, and the policy is enabled with the
 /// explicit_claim start event.
 /// </summary>
 public static bool CanClaim(AccountTrialStatus status,RegistrationTrialPolicy policy)=>status is{Eligible:true}&&status.Status=="available"&&policy is{Enabled:true,StartEvent:"explicit_claim"};
 public static AccountTrialStatus Decode(JsonElement value){
  JsonException Invalid()=>new("Invalid account trial status");
  if(value.ValueKind!=JsonValueKind.Object||!value.TryGetProperty("version",out var version)||version.ValueKind!=JsonValueKind.Number||!version.TryGetInt32(out var v)||v!=1||!value.TryGetProperty("eligible",out var eligible)||(eligible.ValueKind is not(JsonValueKind.True or JsonValueKind.False))||!value.TryGetProperty("status",out var raw)||raw.ValueKind!=JsonValueKind.String||!value.TryGetProperty("days",out var days)||!value.TryGetProperty("started_at",out var start)||!value.TryGetProperty("gift_expires_at",out var expire))throw Invalid();
  var state=raw.GetString();
  // Eligible must be true for available and false for every other state.
  if(state is not("available"or"active"or"expired"or"used"or"pending"or"unavailable")||eligible.GetBoolean()!=(state=="available"))throw Invalid();
  if(state is"active"or"expired"){
   // Days must equal the span rounded up to whole days, so a span of 29.5 days requires days to be
   // 30.
   if(days.ValueKind!=JsonValueKind.Number||!days.TryGetInt32(out var count)||count is<1 or>365||start.ValueKind!=JsonValueKind.String||expire.ValueKind!=JsonValueKind.String||!DateTimeOffset.TryParse(start.GetString(),CultureInfo.InvariantCulture,DateTimeStyles.RoundtripKind,out var started)||!DateTimeOffset.TryParse(expire.GetString(),CultureInfo.InvariantCulture,DateTimeStyles.RoundtripKind,out var ended)||ended<=started||Math.Ceiling((ended-started).TotalDays)!=count)throw Invalid();
   return new(false,state,count,started,ended);
  }
  // All other states must carry null for days and both timestamps.
  if(days.ValueKind!=JsonValueKind.Null||start.ValueKind!=JsonValueKind.Null||expire.ValueKind!=JsonValueKind.Null)throw Invalid();
  return new(eligible.GetBoolean(),state,null,null,null);
 }
}
