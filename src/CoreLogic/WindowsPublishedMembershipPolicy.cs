/*
 * Parses and validates a published membership policy JSON document into an immutable record, then
 * answers per-tier questions from it. Decode checks the outer envelope, the bound inner policy,
 * the feature list, each tier's quotas and look catalog, and the per-feature rows. It then
 * cross-checks quota-bearing features against the tier quotas before building the record. Any
 * failed check throws JsonException, so a returned policy has passed every rule in Decode.
 */
using System.Text.Json;
using SelvoNor.Entitlement;
namespace SelvoNor.CoreLogic;
public sealed record WindowsPublishedMembershipPolicy(int Revision,string Sha256,IReadOnlyDictionary<string,int>TierBits,IReadOnlyDictionary<WindowsMembershipTier,int>SceneLimits,IReadOnlyDictionary<WindowsMembershipTier,IReadOnlyDictionary<string,int>>Quotas){
 public IReadOnlyList<WindowsPublishedMembershipFeature>Features{get;init;}=[];
 public IReadOnlyDictionary<string,WindowsMembershipTier>LookTiers{get;init;}=new Dictionary<string,WindowsMembershipTier>(StringComparer.Ordinal);
 /// <summary>
 /// Returns the lowest tier that lists the look, or null when no tier lists it.
 /// </summary>
 public WindowsMembershipTier?MinimumLookTier(string id)=>LookTiers.TryGetValue(id,out var t)?t:null;
 /// <summary>
 /// Reads the feature's bit mask: bit 1 yields an empty string, otherwise bit 2 yields "PRO",
 /// otherwise bit 4 yields "ULTRA". An unknown key or a mask with none of these bits also yields an
 /// empty string. Example: mask 6 has bit 1 clear and bit 2 set, giving "PRO"; mask 4 gives
 /// "ULTRA".
 /// </summary>
 public string MinimumTier(string key)=>!TierBits.TryGetValue(key,out var v)?"":(v&1)!=0?"":(v&2)!=0?"PRO":(v&4)!=0?"ULTRA":"";
 /// <summary>
 /// Takes the smaller of the built-in allowance and the published limit; a tier absent from
 /// SceneLimits contributes 0 through GetValueOrDefault.
 /// </summary>
 public int RestrictScenes(WindowsMembershipTier verifiedTier,bool legacyFullPro)=>Math.Min(WindowsCreationAllowance.SceneLimit(verifiedTier,false),SceneLimits.GetValueOrDefault(verifiedTier));
 public static WindowsPublishedMembershipPolicy Decode(JsonElement root){
  // GetProperty and GetInt32 throw their own exceptions on missing or mistyped members, so not
  // every failure here surfaces as JsonException.
  if(root.ValueKind!=JsonValueKind.Object||root.GetProperty("schema_version").GetInt32()!=2)throw new JsonException("Unsupported membership policy");
  var revision=root.GetProperty("revision").GetInt32();var hash=root.GetProperty("sha256").GetString()??"";var p=root.GetProperty("policy");
  // The revision must be at least 1 and repeated inside the policy, and the hash must be exactly
  // 64 lowercase hex characters.
  if(revision<1||revision!=p.GetProperty("revision").GetInt32()||hash.Length!=64||hash.Any(c=>!char.IsAsciiHexDigit(c)||char.IsUpper(c))||p.GetProperty("schema_version").GetInt32()!=2||p.GetProperty("policy_id").GetString()!="pririlia.membership.v2")throw new JsonException("Unbound membership policy");
  var features=p.GetProperty("features");if(features.ValueKind!=JsonValueKind.Array||features.GetArrayLength() is <1 or >128)throw new JsonException("Invalid policy features");
  // Duplicate ids collapse in this set; they are rejected later by matrix.TryAdd and the count
  // check after the feature loop.
  var identifiers=features.EnumerateArray().Select(row=>row.GetProperty("id").GetString()??"").ToHashSet(StringComparer.Ordinal);
  var compatibleIdentifiers=CommercialMembershipV2.KnownFeatures.Where(id=>id!="link.ingress_source_quota").ToHashSet(StringComparer.Ordinal);
  // The id set must match the known features either with or without the ingress quota feature;
  // this choice decides whether tiers must publish link_ingress_sources.
  var hasLegacyIngressUniverse=identifiers.SetEquals(CommercialMembershipV2.KnownFeatures);
  if(!hasLegacyIngressUniverse&&!identifiers.SetEquals(compatibleIdentifiers))throw new JsonException("Unsupported membership feature contract");
  var matrix=new Dictionary<string,int>(StringComparer.Ordinal);var definitions=new List<WindowsPublishedMembershipFeature>();var rows=new HashSet<string>(StringComparer.Ordinal);
  var platforms=new HashSet<string>(["macos","ipados","android","windows"],StringComparer.Ordinal);var allowedStatuses=new HashSet<string>(["implemented","integration_required","planned"],StringComparer.Ordinal);var scenes=new Dictionary<WindowsMembershipTier,int>();var tierQuotas=new Dictionary<WindowsMembershipTier,IReadOnlyDictionary<string,int>>();
  var tierPayload=p.GetProperty("tiers");var lookTiers=new Dictionary<string,WindowsMembershipTier>(StringComparer.Ordinal);
  foreach(var tier in Enum.GetValues<WindowsMembershipTier>()){
   var t=tierPayload.GetProperty(tier.ToString().ToLowerInvariant());var q=t.GetProperty("quotas");
   // Each of the five quotas must lie between 1 and its cap, e.g. studio_inputs in 1..8.
   var quotas=new Dictionary<string,int>();foreach(var(key,limit)in new[]{("builtin_luts",62),("studio_inputs",8),("link_receivers",8),("link_senders",1),("active_workstations",8)}){var value=q.GetProperty(key).GetInt32();if(value<1||value>limit)throw new JsonException("Invalid published quota");quotas[key]=value;}
   if(hasLegacyIngressUniverse){
    // The ingress quota is accepted only if it equals the allowance limit for this tier or this
    // tier's studio_inputs value.
    if(!q.TryGetProperty("link_ingress_sources",out var ingress))throw new JsonException("Missing published Link ingress quota");var ingressValue=ingress.GetInt32();if(ingressValue!=WindowsCreationAllowance.R10LinkIngressLimit(tier)&&ingressValue!=quotas["studio_inputs"])throw new JsonException("Invalid published Link ingress quota");quotas["link_ingress_sources"]=ingressValue;
   }else if(q.TryGetProperty("link_ingress_sources",out _))throw new JsonException("Legacy policy cannot publish Link ingress quota");
   tierQuotas[tier]=quotas;
   if(t.TryGetProperty("look_ids",out var looks)){
    if(looks.ValueKind!=JsonValueKind.Array||looks.GetArrayLength() is < 1 or >62)throw new JsonException("Invalid published look catalog");
    // A look repeated within one tier is rejected; across tiers, the lowest tier by enum order
    // that lists the look is kept.
    var localLooks=new HashSet<string>(StringComparer.Ordinal);foreach(var current in looks.EnumerateArray()){if(current.ValueKind!=JsonValueKind.String||current.GetString() is not {} id||id.Length is <1 or >128||!localLooks.Add(id))throw new JsonException("Invalid published look identity");if(!lookTiers.TryGetValue(id,out var existing)||tier<existing)lookTiers[id]=tier;}
   }
  }
  // A row id is one of the letters a, s, c, i, l or r followed by two digits, e.g. "s07". The name
  // is limited to 256 UTF-8 bytes. Availability must name exactly the four platforms with a
  // permitted status, and an optional quota holds three values in 0..62.
  foreach(var feature in features.EnumerateArray()){var id=feature.GetProperty("id").GetString()??"";var row=feature.GetProperty("row_id").GetString()??"";var name=feature.GetProperty("name_zh").GetString()??"";var mask=feature.GetProperty("tier_bits").GetInt32();var avail=feature.GetProperty("availability");if(avail.ValueKind!=JsonValueKind.Object)throw new JsonException("Invalid policy availability");var availability=avail.EnumerateObject().ToDictionary(item=>item.Name,item=>item.Value.GetString()??"",StringComparer.Ordinal);IReadOnlyList<int>? quota=null;if(feature.TryGetProperty("quota",out var q)&&q.ValueKind!=JsonValueKind.Null){if(q.ValueKind!=JsonValueKind.Array||q.GetArrayLength()!=3)throw new JsonException("Invalid policy feature quota");var values=q.EnumerateArray().Select(value=>value.GetInt32()).ToArray();if(values.Any(value=>value<0||value>62))throw new JsonException("Invalid policy feature quota");quota=values;}if(id.Length is <1 or >128||mask is <0 or >7||!matrix.TryAdd(id,mask)||row.Length!=3||(row[0] is not ('a' or 's' or 'c' or 'i' or 'l' or 'r'))||!char.IsAsciiDigit(row[1])||!char.IsAsciiDigit(row[2])||!rows.Add(row)||string.IsNullOrWhiteSpace(name)||System.Text.Encoding.UTF8.GetByteCount(name)>256||!platforms.SetEquals(availability.Keys)||availability.Values.Any(status=>!allowedStatuses.Contains(status)))throw new JsonException("Invalid policy feature");definitions.Add(new(id,row,name,mask,quota,availability));
   // The three scene quotas, each 1..8, are assigned by position to the tiers cast from indexes 0,
   // 1 and 2.
   if(id=="studio.fixed_template_preview"){var scenePayload=feature.GetProperty("quota");if(scenePayload.ValueKind!=JsonValueKind.Array||scenePayload.GetArrayLength()!=3)throw new JsonException("Invalid scene policy");var index=0;foreach(var n in scenePayload.EnumerateArray()){var scene=n.GetInt32();if(scene is <1 or >8)throw new JsonException("Invalid scene quota");scenes[(WindowsMembershipTier)index++]=scene;}}
 }
 // Fails when the scene feature is absent, because scenes stays empty.
 if(definitions.Count!=identifiers.Count||scenes.Count!=3)throw new JsonException("Incomplete membership policy");
 var quotaFeatures=new Dictionary<string,string>(StringComparer.Ordinal){["image.builtin_luts"]="builtin_luts",["studio.input_quota"]="studio_inputs",["link.receiver_quota"]="link_receivers",["link.ingress_source_quota"]="link_ingress_sources",["link.sender_quota"]="link_senders",["account.workstation_quota"]="active_workstations"};
 foreach(var definition in definitions){
  if(!quotaFeatures.TryGetValue(definition.Id,out var quotaKey))continue;
  if(definition.Id=="link.ingress_source_quota"&&definition.TierBits!=7)throw new JsonException("Published Link ingress quota must be included in every tier");
  // Builds the tier quotas for this key in enum order; a missing key reads as 0.
  var expected=Enum.GetValues<WindowsMembershipTier>().Select(tier=>tierQuotas[tier].GetValueOrDefault(quotaKey)).ToArray();
  // Each quota feature's three-value array must equal the tier quotas element for element.
  if(definition.Quota is not {Count:3} actual||!actual.SequenceEqual(expected))throw new JsonException("Published feature quota does not match tier quotas");
 }
 return new WindowsPublishedMembershipPolicy(revision,hash,matrix,scenes,tierQuotas){LookTiers=lookTiers,Features=definitions};
}
}
