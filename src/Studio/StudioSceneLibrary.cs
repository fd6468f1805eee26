/*
 * Holds a bounded, versioned set of named scenes, with one selected scene and a replay target, and
 * stores it as JSON. Decode reads the JSON, upgrades libraries of schema versions 1 to 3 and then
 * validates the result. Encode refuses to write a library that is invalid or too large. The
 * migration methods and Remap build new records with with-expressions and check the result's
 * IsValid, throwing ArgumentException instead of returning a broken library or scene.
 * CanonicalizeCameras and Remap both take the applied scene and the live runtimes, so the sources
 * already in use keep their ids and slots.
 */
namespace SelvoNor.Studio;

using System.Text.Json;

internal sealed record StudioSceneLibrary{
 public int Version{get;init;}=4;
 public StudioReplayTarget ReplayTarget{get;init;}
 public Guid SelectedId{get;init;}
 public StudioNamedScene[] Scenes{get;init;}=[];
 /// <summary>
 /// The library needs version 4, a defined replay target, 1 to 8 valid scenes with distinct ids,
 /// and a selected id that is among them. Across all scenes, each runtime id other than PrimaryId
 /// must always mean the same kind and identity. Camera identities compare case-insensitively and
 /// other identities compare ordinally.
 /// </summary>
 internal bool IsValid=>Version==4&&
  Enum.IsDefined(ReplayTarget)&&
  Scenes is{Length:>=1 and <=8}s&&s.All(scene=>scene is not null&&scene.IsValid)&&
  s.Select(scene=>scene.Id).Distinct().Count()==s.Length&&s.Any(scene=>scene.Id==SelectedId)&&
  s.SelectMany(scene=>scene.Scene.Layers).GroupBy(layer=>layer.RuntimeId).All(group=>group.Key==StudioSceneLayer.PrimaryId||
   group.All(layer=>layer.Kind==group.First().Kind&&string.Equals(layer.Identity,group.First().Identity,
    layer.Kind==StudioSourceKind.Camera?StringComparison.OrdinalIgnoreCase:StringComparison.Ordinal)));
 /// <summary>
 /// The one scene becomes the only entry and is selected; Version keeps its default of 4 and
 /// ReplayTarget takes its default value.
 /// </summary>
 internal static StudioSceneLibrary FromLegacy(StudioScene scene,string name){
  var named=new StudioNamedScene{Name=CleanName(name),Scene=scene.Copy()};
  return new(){SelectedId=named.Id,Scenes=[named]};
 }
 /// <summary>
 /// The name is trimmed first, then control characters are dropped and at most 64 characters are
 /// kept; for example, " Live\nShow " becomes "LiveShow".
 /// </summary>
 internal static string CleanName(string name)=>new(name.Trim()
  .Where(character=>!char.IsControl(character)).Take(64).ToArray());
 /// <summary>The selected scene renamed to <paramref name="name"/> (cleaned); an empty name keeps the old one.</summary>
 internal StudioSceneLibrary WithSelectedName(string name){
  var clean=CleanName(name);
  if(clean.Length==0)return this;
  return this with{Scenes=Scenes.Select(entry=>entry.Id==SelectedId?entry with{Name=clean}:entry).ToArray()};
 }
 internal string NextSceneName(string prefix){
  // The root is capped at 60 characters so that root, space and a number up to 10 stay within 63
  // characters.
  string root=new(CleanName(prefix).Take(60).ToArray());
  var names=Scenes.Select(scene=>scene.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
  // Only the suffixes 2 to 10 are tried, and names match case-insensitively; for example, if
  // "scene 2" exists, the prefix "Scene" gives "Scene 3".
  for(int number=2;number<=10;number++){
   string candidate=root+" "+number;
   if(!names.Contains(candidate))return candidate;
  }
  throw new ArgumentException("Scene names exceed the bounded scene library.");
 }
 internal static StudioSceneLibrary Decode(string value){
  // The length is checked before parsing, and Encode applies the same limit.
  if(value.Length>262144)
   throw new ArgumentException("Scene library exceeds its bounded schema.");
  StudioSceneLibrary library=JsonSerializer.Deserialize<StudioSceneLibrary>(value)
   ?? throw new ArgumentException("Invalid scene library.");
  // Each legacy entry must hold a scene of version 1 to 3, which Upgrade lifts; a library version
  // of 0 or above 4 skips this step and fails IsValid.
  if(library.Version is>=1 and<=3){
   if(library.Scenes is null||library.Scenes.Any(entry=>entry?.Scene is null||entry.Scene.Version is<1 or>3))
    throw new ArgumentException("Invalid legacy scene library.");
   library=library with{Version=4,Scenes=[.. library.Scenes.Select(entry=>entry with{Scene=entry.Scene.Upgrade()})]};
  }
  // An unknown replay target falls back to Program instead of rejecting the library.
  if(!Enum.IsDefined(library.ReplayTarget))library=library with{ReplayTarget=StudioReplayTarget.Program};
  return library.IsValid?library:throw new ArgumentException("Invalid scene library.");
 }
 internal string Encode(){
  if(!IsValid)throw new ArgumentException("Invalid scene library.");
  string value=JsonSerializer.Serialize(this);
  return value.Length<=262144
   ?value:throw new ArgumentException("Scene library exceeds its bounded schema.");
 }
 internal StudioSceneLibrary AlignLegacyPrimaryMirror(string identity,bool mirrored){
  if(string.IsNullOrWhiteSpace(identity))return this;
  var upgraded=this with{Scenes=[.. Scenes.Select(entry=>entry with{
   Scene=entry.Scene.AlignLegacyPrimaryMirror(identity,mirrored)})]};
  return upgraded.IsValid?upgraded:
   throw new ArgumentException("Legacy primary mirror migration produced an invalid scene library.");
 }
 internal StudioSceneLibrary CanonicalizeCameras(StudioScene applied,
  IEnumerable<(int Slot,StudioSourceRuntime Runtime)> runtimes){
  if(!IsValid||!applied.IsValid)throw new ArgumentException("Invalid scene library.");
  // The cameras map is keyed case-insensitively, and TryAdd keeps the first id seen. Precedence
  // therefore goes to applied layers, then live runtimes with a nonzero epoch, then library
  // references.
  var cameras=new Dictionary<string,(Guid Id,string Identity)>(StringComparer.OrdinalIgnoreCase);
  void Add(Guid id,string identity){if(id==Guid.Empty||string.IsNullOrWhiteSpace(identity))
   throw new ArgumentException("Invalid camera identity.");cameras.TryAdd(identity,(id,identity));}
  foreach(var layer in applied.Layers.Where(layer=>layer.Kind==StudioSourceKind.Camera))Add(layer.RuntimeId,layer.Identity);
  foreach(var(_,runtime)in runtimes.Where(value=>value.Runtime.Kind==StudioSourceKind.Camera&&value.Runtime.Epoch!=0)){
   if(cameras.TryGetValue(runtime.Identity,out var owner)&&owner.Id!=runtime.SourceId)
    throw new ArgumentException("Camera has conflicting live owners.");Add(runtime.SourceId,runtime.Identity);
  }
  var references=Scenes.SelectMany(entry=>entry.Scene.Layers)
   .Where(layer=>layer.Kind==StudioSourceKind.Camera).ToArray();
  foreach(var layer in references)Add(layer.RuntimeId,layer.Identity);
  // Each old camera runtime id maps to the canonical id of its identity. For example, if library
  // id X and applied id Y share "cam a", then the layers take Y and Source-role audio that points
  // at X moves to Y.
  var aliases=references.GroupBy(layer=>layer.RuntimeId).ToDictionary(group=>group.Key,
   group=>cameras[group.First().Identity].Id);
  var migrated=this with{Scenes=[.. Scenes.Select(entry=>entry with{
   Scene=entry.Scene with{Layers=[.. entry.Scene.Layers.Select(layer=>layer.Kind==StudioSourceKind.Camera
    ?layer with{Id=cameras[layer.Identity].Id,Identity=cameras[layer.Identity].Identity}:layer)]},
   Audio=entry.Audio is null?null:[.. entry.Audio.Select(audio=>audio.Role==StudioSceneAudioRole.Source&&
    aliases.TryGetValue(audio.SourceId,out var mapped)?audio with{SourceId=mapped}:audio)]})]};
  return migrated.IsValid?migrated:throw new ArgumentException("Camera identity migration exceeds scene ownership bounds.");
 }
 internal static StudioScene Remap(StudioScene selected,StudioScene applied,
  IEnumerable<(int Slot,StudioSourceRuntime Runtime)> runtimes,IEnumerable<int>? retainedSlots=null){
  if(!selected.IsValid||!applied.IsValid)throw new ArgumentException("Invalid scene.");
  var owners=new Dictionary<int,Guid>();var slots=new Dictionary<Guid,int>();
  // Grouping both scenes' layers by runtime id lets one check reject a non-primary id that names
  // two different inputs.
  var identities=applied.Layers.Concat(selected.Layers).GroupBy(layer=>layer.RuntimeId)
   .ToDictionary(group=>group.Key,group=>group.ToArray());
  if(identities.Any(pair=>pair.Key!=StudioSceneLayer.PrimaryId&&
   pair.Value.Select(layer=>(layer.Kind,layer.Identity)).Distinct().Count()!=1))
   throw new ArgumentException("Source UUID refers to different inputs.");
  // Applied layers seed both directions of the mapping, so their sources keep the slots they
  // already have.
  foreach(var layer in applied.Layers){owners[layer.Source]=layer.RuntimeId;slots[layer.RuntimeId]=layer.Source;}
  // Only live runtimes in slots 1 to 7 whose ids appear in either scene can claim slots, and any
  // mismatch or double ownership throws.
  foreach(var(slot,runtime)in runtimes)
   if(slot is>=1 and<8&&
     runtime.SourceId!=Guid.Empty&&runtime.Epoch!=0&&identities.TryGetValue(runtime.SourceId,out var existing)){
    if(existing[0].Kind!=runtime.Kind||!string.Equals(existing[0].Identity,runtime.Identity,StringComparison.Ordinal))
     throw new ArgumentException("Runtime identity does not match its source UUID.");
    if(owners.TryGetValue(slot,out var owner)&&owner!=runtime.SourceId)
     throw new ArgumentException("Source slot ownership conflict.");
    if(slots.TryGetValue(runtime.SourceId,out var existingSlot)&&existingSlot!=slot)
     throw new ArgumentException("Source UUID owns two slots.");
    owners[slot]=runtime.SourceId;slots[runtime.SourceId]=slot;
   }
  foreach(var slot in(retainedSlots??[]).Distinct()){
   if(slot is<1 or>=8)
    throw new ArgumentException("Retained source slot is outside the auxiliary range.");
   // A retained slot is reserved with an empty owner, so no new layer is placed there; TryAdd
   // keeps any real owner.
   owners.TryAdd(slot,Guid.Empty);
  }
  var layers=new List<StudioSceneLayer>();
  foreach(var layer in selected.Layers){
    if(!slots.TryGetValue(layer.RuntimeId,out int slot)){
     // FirstOrDefault gives 0 when slots 1 to 7 are all owned. For example, if 1, 2 and 4 are
     // taken, the layer gets slot 3.
     slot=Enumerable.Range(1,7).FirstOrDefault(candidate=>!owners.ContainsKey(candidate));
     if(slot==0)throw new ArgumentException("Draft and output exceed the eight-source runtime budget.");
     owners[slot]=layer.RuntimeId;slots[layer.RuntimeId]=slot;
    }
    layers.Add(layer with{Source=slot});
   }
  var scene=selected with{Layers=[.. layers]};
  return scene.IsValid?scene:throw new ArgumentException("Invalid remapped scene.");
 }
}
