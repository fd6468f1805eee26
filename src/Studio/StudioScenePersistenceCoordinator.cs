/*
 * Holds unsaved scene audio snapshots by scene and runs write transactions one at a time through a
 * single-slot semaphore. Each remembered snapshot gets a new revision, so finishing the save of an
 * older snapshot cannot clear a newer one.
 */
namespace SelvoNor.Studio;

internal sealed class StudioScenePersistenceCoordinator
{
    private readonly SemaphoreSlim _writes=new(1,1);
    private readonly Dictionary<Guid,PendingAudio> _pending=[];
    private long _revision;
    internal bool HasPendingAudio=>_pending.Count!=0;
    internal void RememberAudio(Guid sceneId,StudioSceneAudio[] actualAudio)
    {
        if(sceneId==Guid.Empty || actualAudio.Any(audio=>!audio.IsValid))throw new ArgumentException("Invalid actual sound snapshot.");
        _pending[sceneId]=new(sceneId,++_revision,actualAudio.ToArray());
    }
    /// <summary>
    /// Each audio array is copied, so changes to a returned array do not reach the pending entry.
    /// </summary>
    internal PendingAudio[] SnapshotAudio()=>[.. _pending.Values.Select(value=>value with{Audio=value.Audio.ToArray()})];
    internal void DiscardDeletedAudio(IEnumerable<Guid> savedSceneIds)
    {
        HashSet<Guid>retained=[.. savedSceneIds];
        // ToArray takes the ids first, so entries can be removed while the keys are being walked.
        foreach(Guid id in _pending.Keys.Where(id=>!retained.Contains(id)).ToArray())_pending.Remove(id);
    }
    internal void CompleteAudio(PendingAudio saved)
    {
        // The entry is removed only if the revision still matches. If the scene's audio was
        // remembered again after SnapshotAudio, the newer entry stays pending.
        if(_pending.TryGetValue(saved.SceneId,out PendingAudio?current)&&current.Revision==saved.Revision)_pending.Remove(saved.SceneId);
    }
    internal async Task RunAsync(Func<Task> transaction){await _writes.WaitAsync();try{await transaction();}finally{_writes.Release();}}
    internal async Task<T> RunAsync<T>(Func<Task<T>> transaction){await _writes.WaitAsync();try{return await transaction();}finally{_writes.Release();}}
    internal sealed record PendingAudio(Guid SceneId,long Revision,StudioSceneAudio[] Audio);
}
