/*
 * Models a signed-looking membership record that is read from JSON, checked for shape, queried at
 * a given instant, and written back out in a fixed key order. MembershipQuotas holds per-grant
 * limits, and each MembershipSourceV2 grant carries its own tier, cohort, features, looks and
 * validity window. CommercialMembershipV2 aggregates the grants: the IsValid properties on all
 * three classes check structure, and Allows, AllowsLook, EffectiveTier, Quota and CreationQuota
 * answer from whichever sources are active at the given time. The WriteCanonical methods nest in
 * the same order as the data, so the output depends only on field values and array order.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using SelvoNor.CoreLogic;
using SelvoNor.Lut;

namespace SelvoNor.Entitlement;

public sealed class MembershipQuotas {
  /// <summary>
  /// JsonRequired makes deserialization fail when the key is absent; only link_ingress_sources may
  /// be omitted and then stays null.
  /// </summary>
  [JsonRequired][JsonPropertyName("builtin_luts")] public int BuiltinLuts { get; init; }
  [JsonRequired][JsonPropertyName("studio_inputs")] public int StudioInputs { get; init; }
  [JsonRequired][JsonPropertyName("link_receivers")] public int LinkReceivers { get; init; }
  [JsonPropertyName("link_ingress_sources")] public int? LinkIngressSources { get; init; }
  [JsonRequired][JsonPropertyName("link_senders")] public int LinkSenders { get; init; }
  [JsonRequired][JsonPropertyName("active_workstations")] public int ActiveWorkstations { get; init; }
  /// <summary>
  /// Because pattern "and" binds tighter than "or", the ingress check reads as null or 1..8.
  /// Senders must be exactly 1, while built-in LUTs may reach 62.
  /// </summary>
  public bool IsValid => BuiltinLuts is >= 1 and <= 62 && StudioInputs is >= 1 and <= 8 && LinkReceivers is >= 1 and <= 8 && LinkIngressSources is null or >= 1 and <= 8 && LinkSenders == 1 && ActiveWorkstations is >= 1 and <= 8;
  internal void WriteCanonical(Utf8JsonWriter w) {
    w.WriteStartObject(); w.WriteNumber("builtin_luts", BuiltinLuts); w.WriteNumber("studio_inputs", StudioInputs); w.WriteNumber("link_receivers", LinkReceivers);
    // A null ingress quota is left out of the output rather than written as zero, so a missing key
    // survives a round trip.
    if (LinkIngressSources is { } ingress) w.WriteNumber("link_ingress_sources", ingress);
    w.WriteNumber("link_senders", LinkSenders); w.WriteNumber("active_workstations", ActiveWorkstations); w.WriteEndObject();
  }
}

public sealed class MembershipSourceV2 {
  [JsonRequired][JsonPropertyName("grant_id")] public string GrantId { get; init; } = "";
  [JsonRequired][JsonPropertyName("tier")] public string Tier { get; init; } = "";
  [JsonRequired][JsonPropertyName("cohort")] public string Cohort { get; init; } = "";
  [JsonRequired][JsonPropertyName("source")] public string Source { get; init; } = "";
  [JsonRequired][JsonPropertyName("source_id")] public string SourceId { get; init; } = "";
  [JsonRequired][JsonPropertyName("valid_from")] public string ValidFrom { get; init; } = "";
  [JsonRequired][JsonPropertyName("valid_until")] public string ValidUntil { get; init; }
  [JsonRequired][JsonPropertyName("features")] public ImmutableArray<string> Features { get; init; } = [];
  [JsonRequired][JsonPropertyName("quotas")] public MembershipQuotas Quotas { get; init; } = new();
  [JsonRequired][JsonPropertyName("look_ids")] public ImmutableArray<string> LookIds { get; init; } = [];
  /// <summary>
  /// A grant with no end time is accepted only for the free tier or the legacy_full_pro cohort.
  /// Otherwise valid_until must parse and fall strictly after valid_from. The look list must
  /// contain exactly as many ids as the grant's builtin_luts quota.
  /// </summary>
  internal bool IsValid => CommercialMembershipV2.ValidTier(Tier) && CommercialMembershipV2.ValidCohort(Cohort) && CommercialMembershipV2.ValidText(GrantId, 128) && CommercialMembershipV2.ValidText(Source, 64) && CommercialMembershipV2.ValidText(SourceId, 128) && Quotas?.IsValid == true && CommercialMembershipV2.IngressMatchesContract(Quotas.LinkIngressSources, Tier, Cohort, Quotas.StudioInputs) && CommercialMembershipV2.ValidFeatures(Features) && CommercialMembershipV2.ValidLooks(LookIds, Quotas.BuiltinLuts) && CommercialMembershipV2.Time(ValidFrom, out var from) && (ValidUntil is null ? Tier == "free" || Cohort == "legacy_full_pro" : CommercialMembershipV2.Time(ValidUntil, out var until) && until > from);
  /// <summary>
  /// The window is half-open, from &lt;= now &lt; until, so a grant ending at 12:00:00Z is already
  /// inactive at that instant.
  /// </summary>
  internal bool Active(DateTimeOffset now) => CommercialMembershipV2.Time(ValidFrom, out var from) && from <= now && (ValidUntil is null ? Tier == "free" || Cohort == "legacy_full_pro" : CommercialMembershipV2.Time(ValidUntil, out var until) && now < until);
  /// <summary>
  /// Features and look ids are written in stored order, not sorted, so reordering either array
  /// changes the output.
  /// </summary>
  internal void WriteCanonical(Utf8JsonWriter w) { w.WriteStartObject(); w.WriteString("grant_id", GrantId); w.WriteString("tier", Tier); w.WriteString("cohort", Cohort); w.WriteString("source", Source); w.WriteString("source_id", SourceId); w.WriteString("valid_from", ValidFrom); w.WriteString("valid_until", ValidUntil); CommercialMembershipV2.WriteArray(w, "features", Features); w.WritePropertyName("quotas"); Quotas.WriteCanonical(w); CommercialMembershipV2.WriteArray(w, "look_ids", LookIds); w.WriteEndObject(); }
}

public sealed class CommercialMembershipV2 {
  [JsonRequired][JsonPropertyName("policy_id")] public string PolicyId { get; init; } = "";
  [JsonRequired][JsonPropertyName("policy_revision")] public int PolicyRevision { get; init; }
  [JsonRequired][JsonPropertyName("policy_sha256")] public string PolicySha256 { get; init; } = "";
  [JsonRequired][JsonPropertyName("tier")] public string Tier { get; init; } = "";
  [JsonRequired][JsonPropertyName("cohort")] public string Cohort { get; init; } = "";
  [JsonRequired][JsonPropertyName("features")] public ImmutableArray<string> Features { get; init; } = [];
  [JsonRequired][JsonPropertyName("quotas")] public MembershipQuotas Quotas { get; init; } = new();
  [JsonRequired][JsonPropertyName("look_ids")] public ImmutableArray<string> LookIds { get; init; } = [];
  [JsonRequired][JsonPropertyName("sources")] public ImmutableArray<MembershipSourceV2> Sources { get; init; } = [];
  internal static readonly IReadOnlySet<string> KnownFeatures = new HashSet<string>(StringComparer.Ordinal) {
    "capture.preview","capture.reconnect","capture.signal_validation","capture.hardware_formats","capture.fullscreen","capture.mirror_rotation","audio.passthrough","audio.basic_controls","capture.recording","capture.screenshot","capture.watermark_removal","capture.unlimited_recording","capture.instant_replay","capture.silent_replay_mode","capture.highlight_detection","capture.gif_export","image.basic_adjustment","capture.image_adjustment","capture.filter_presets","capture.console_presets","image.builtin_luts","image.custom_lut","image.lut_strength","image.enhancement","image.online_luts","image.lut_favorites","monitor.composition","monitor.exposure_color","studio.fixed_template_preview","studio.input_quota","studio.program_recording","studio.rtmps_single_destination","studio.concurrent_outputs","studio.independent_audio_tracks","studio.virtual_camera","link.pairing","link.security","link.local_cast_basic","link.receiver_quota","link.ingress_source_quota","link.ultra_1080p60","link.sender_quota","link.android_usb_control","link.android_wireless_control","link.apple_control","link.relay","link.internet_control","link.account_invitation","account.login_recovery","account.entitlement_recovery","account.profile","account.appearance_preferences","account.creation_sync","account.workstation_quota","support.basic_diagnostics","support.extended_diagnostics","support.standard_queue","support.priority_queue","support.remote_appointment","account.team_audit","support.hardware_service","account.capture_activity","account.switch_protection","account.hud_preferences","account.devices","account.diagnostic_consent","support.personal_tickets"};
  /// <summary>
  /// Look ids are taken from LutContractGenerated.BuiltinLooks and compared ordinally, so case
  /// differences count as unknown ids.
  /// </summary>
  internal static readonly IReadOnlySet<string> KnownLooks = new HashSet<string>(LutContractGenerated.BuiltinLooks.Select(look => look.Id), StringComparer.Ordinal);
  /// <summary>
  /// The hash must be exactly 64 lowercase hex characters, and \z rejects a trailing newline that $
  /// would allow. There must be 1 to 64 sources, and their grant ids must be pairwise distinct
  /// under ordinal comparison.
  /// </summary>
  public bool IsValid => PolicyId == "pririlia.membership.v2" && PolicyRevision is > 0 and <= int.MaxValue - 1 && PolicySha256 is not null && Regex.IsMatch(PolicySha256, @"\A[a-f0-9]{64}\z") && ValidTier(Tier) && ValidCohort(Cohort) && Quotas?.IsValid == true && IngressMatchesContract(Quotas.LinkIngressSources, Tier, Cohort, Quotas.StudioInputs) && ValidFeatures(Features) && ValidLooks(LookIds, Quotas.BuiltinLuts) && !Sources.IsDefault && Sources.Length is >= 1 and <= 64 && Sources.All(s => s?.IsValid == true) && Sources.Select(s => s.GrantId).Distinct(StringComparer.Ordinal).Count() == Sources.Length;
  internal static bool ValidTier(string value) => value is "free" or "pro" or "ultra";
  internal static bool ValidCohort(string value) => value is "v2" or "legacy_free" or "legacy_full_pro";
  /// <summary>
  /// The byte limit is counted in UTF-8, so a 64-byte limit holds fewer characters when they are
  /// non-ASCII.
  /// </summary>
  internal static bool ValidText(string value, int max) => !string.IsNullOrWhiteSpace(value) && Encoding.UTF8.GetByteCount(value) <= max;
  /// <summary>
  /// Only UTC timestamps ending in a literal Z are accepted, either in whole seconds or with a
  /// fraction of up to seven digits; offsets such as +02:00 fail.
  /// </summary>
  internal static bool Time(string value, out DateTimeOffset time) => DateTimeOffset.TryParseExact(value, ["yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time);
  /// <summary>
  /// A default (uninitialized) array fails outright. For example, ["a","a"] fails the distinct
  /// count even if "a" is known, and every entry must also be non-blank text of at most 128 bytes.
  /// </summary>
  static bool ValidSet(ImmutableArray<string> values, int max, IReadOnlySet<string> known) => !values.IsDefault && values.Length <= max && values.Distinct(StringComparer.Ordinal).Count() == values.Length && values.All(value => ValidText(value, 128) && known.Contains(value));
  internal static bool ValidFeatures(ImmutableArray<string> values) => ValidSet(values, KnownFeatures.Count, KnownFeatures);
  /// <summary>
  /// Unlike features, the look count must match the quota exactly, and it is capped at 62 in line
  /// with the built-in LUT quota range.
  /// </summary>
  internal static bool ValidLooks(ImmutableArray<string> values, int count) => !values.IsDefault && values.Length == count && ValidSet(values, 62, KnownLooks);
  /// <summary>
  /// Null always passes, as does any value equal to studio_inputs. Otherwise the value must match
  /// the fixed table: for v2/pro, 2 passes, while 3 with studio_inputs 4 fails. Any cohort/tier
  /// pair outside the table fails.
  /// </summary>
  internal static bool IngressMatchesContract(int? quota, string tier, string cohort, int? studioInputs = null) => quota is null || quota == studioInputs || (cohort, tier) switch { ("legacy_free", "free") => quota == 1, ("legacy_full_pro", "pro") => quota == 1, ("v2", "free") => quota == 1, ("v2", "pro") => quota == 2, ("v2", "ultra") => quota == 4, _ => false };
  public IEnumerable<MembershipSourceV2> ActiveSources(DateTimeOffset now) => Sources.Where(s => s.Active(now));
  /// <summary>
  /// The top-level Features list is not consulted; a feature is granted only when some currently
  /// active source lists it.
  /// </summary>
  public bool Allows(string feature, DateTimeOffset now) => KnownFeatures.Contains(feature) && ActiveSources(now).Any(s => s.Features.Contains(feature, StringComparer.Ordinal));
  public bool AllowsLook(string id, DateTimeOffset now) => KnownLooks.Contains(id) && ActiveSources(now).Any(s => s.LookIds.Contains(id, StringComparer.Ordinal));
  /// <summary>
  /// Each active source is mapped to an enum value and the highest by the enum's ordering wins;
  /// with no active source the result is Free.
  /// </summary>
  public WindowsMembershipTier EffectiveTier(DateTimeOffset now) => ActiveSources(now).Select(s => s.Tier == "ultra" ? WindowsMembershipTier.Ultra : s.Tier == "pro" ? WindowsMembershipTier.Pro : WindowsMembershipTier.Free).DefaultIfEmpty(WindowsMembershipTier.Free).Max();
  /// <summary>
  /// This is the largest value among active sources. With builtin_luts of 10 and 30 the result is
  /// 30. A null ingress counts as 0, and an unknown key or no active source gives 0, which becomes
  /// null.
  /// </summary>
  public int? Quota(string key, DateTimeOffset now) => ActiveSources(now).Select(s => key switch { "builtin_luts" => s.Quotas.BuiltinLuts, "studio_inputs" => s.Quotas.StudioInputs, "link_receivers" => s.Quotas.LinkReceivers, "link_senders" => s.Quotas.LinkSenders, "link_ingress_sources" => s.Quotas.LinkIngressSources ?? 0, "active_workstations" => s.Quotas.ActiveWorkstations, _ => 0 }).DefaultIfEmpty().Max() is > 0 and var m ? m : null;
  /// <summary>
  /// Only per-source values in 1..8 count, so a builtin_luts quota of 30 is dropped, and
  /// link_senders always maps to 0. Non-v2 sources are capped at table. With table 4, a legacy
  /// source with 8 gives 4 and a v2 source with 6 gives 6, so the result is 6. If no source
  /// qualifies, the result is table.
  /// </summary>
  public int CreationQuota(string key, int table, DateTimeOffset now) => ActiveSources(now).Select(s => (quota: key switch { "builtin_luts" => s.Quotas.BuiltinLuts, "studio_inputs" => s.Quotas.StudioInputs, "link_receivers" => s.Quotas.LinkReceivers, "link_ingress_sources" => s.Quotas.LinkIngressSources ?? 0, "active_workstations" => s.Quotas.ActiveWorkstations, _ => 0 }, cohort: s.Cohort)).Where(q => q.quota is >= 1 and <= 8).Select(q => q.cohort == "v2" ? q.quota : Math.Min(q.quota, table)).DefaultIfEmpty(table).Max();
  internal static void WriteArray(Utf8JsonWriter w, string key, IEnumerable<string> values) { w.WriteStartArray(key); foreach (var value in values) w.WriteStringValue(value); w.WriteEndArray(); }
  /// <summary>
  /// Top-level fields come first and the sources follow in their array order, each written through
  /// its own WriteCanonical.
  /// </summary>
  internal void WriteCanonical(Utf8JsonWriter w) { w.WriteStartObject(); w.WriteString("policy_id", PolicyId); w.WriteNumber("policy_revision", PolicyRevision); w.WriteString("policy_sha256", PolicySha256); w.WriteString("tier", Tier); w.WriteString("cohort", Cohort); WriteArray(w, "features", Features); w.WritePropertyName("quotas"); Quotas.WriteCanonical(w); WriteArray(w, "look_ids", LookIds); w.WriteStartArray("sources"); foreach (var s in Sources) s.WriteCanonical(w); w.WriteEndArray(); w.WriteEndObject(); }
}

/// <summary>
/// The code string doubles as the exception message, so callers can read it from either Code or
/// Message.
/// </summary>
public sealed class CreationReservationException : Exception { public CreationReservationException(string code) : base(code) => Code = code; public string Code { get; } }
