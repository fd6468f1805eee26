using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>One clip listed in a highlight clip manifest.</summary>
public sealed record HighlightClipManifestClip(string EventId,string Path,double InSec,double OutSec,int Rank);

/// <summary>
/// V is the manifest format version. Pruned and the reel fields are optional and may be null.
/// </summary>
public sealed record HighlightClipManifest(string State,string SourcePath,string LibraryPath,int Planned,IReadOnlyList<HighlightClipManifestClip>Clips,string Signature,string? ReelPath=null,string? ReelAspect=null,int? Pruned=null,int V=1)
{
    /// <summary>
    /// These are the allowed values of State.
    /// </summary>
    public const string WaitingSource="waiting_source",Slicing="slicing",Ready="ready",Failed="failed";

    /// <summary>Only a clip that belongs to this event and whose file still
    /// exists resolves.</summary>
    public HighlightClipManifestClip? ClipFor(string eventId,Func<string,bool>fileExists)
        =>Clips.FirstOrDefault(clip=>clip.EventId==eventId&&fileExists(clip.Path));
}
