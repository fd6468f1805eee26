/*
 * Keeps a rolling window of timestamped kind 0 (video) and kind 1 (audio) packets for replay
 * clips, plus the latest kind 2 and kind 3 payloads, which lead every clip. Offer feeds packets
 * under one lock. A changed payload, a backwards step or a timestamp jump clears the window and
 * advances a media generation. A caller captures a lease on an event time, can check it with
 * IsCurrent, and cuts a clip with SnapshotWindow once post-roll has arrived; a changed generation
 * makes that cut throw. The static slot and the record structs below decide which replay task owns
 * the buffer and whether a replay target still matches its session and source runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SelvoNor.Studio;
internal sealed class StudioReplayBuffer {
    private readonly long _durationUs; private readonly int _maximumBytes;
    /// <summary>
    /// _diagnosticUsage packs the packet count in the high 32 bits and the byte total in the low
    /// 32, so both are published in one atomic write.
    /// </summary>
    private byte[] _video, _audio; private int _bytes; private long _diagnosticUsage, _diagnosticDurationUs;
    private readonly object _gate = new();
    private readonly LinkedList<StudioPacket> _packets = new();
    /// <summary>
    /// -1 means no packet of that kind has arrived since the last clear; the smaller of the two
    /// times is how far both streams have reached.
    /// </summary>
    private long _videoTime = -1; private long _audioTime = -1;
    // Zero is never live: the cold generation makes the invalid default lease
    // falsifiable.
    private ulong _mediaGeneration = 1;
    internal StudioReplayBuffer(int seconds=32,int maximumBytes=64*1024*1024){
        // seconds bounds the span that Offer trims to (1 to 120); maximumBytes must be at least
        // 1024.
        if(seconds<1||seconds>120||maximumBytes<1024)throw new ArgumentOutOfRangeException();
        _durationUs=seconds*1_000_000L;_maximumBytes=maximumBytes;
    }
    internal bool Offer(StudioPacket packet){lock(_gate){
        if(packet.Kind is 2 or 3){
            // An empty payload, or one over 64 KiB for kind 2 or over 64 bytes for kind 3, drops
            // that payload and the whole window, so no media is buffered until a valid one
            // arrives.
            if(packet.Bytes.Length==0||packet.Bytes.Length>(packet.Kind==2?64*1024:64)){ClearMedia();if(packet.Kind==2)_video=null;else _audio=null;return false;}
            var current=packet.Kind==2?_video:_audio;
            // Only a payload that differs from the held one restarts the window and moves the
            // generation on; an identical repeat keeps everything.
            if(current!=null&&!current.AsSpan().SequenceEqual(packet.Bytes))ClearMedia();
            if(packet.Kind==2)_video=packet.Bytes;else _audio=packet.Bytes;return true;
        }
        if(packet.Kind is not 0 and not 1||packet.Microseconds<0||packet.Bytes.Length is < 1 or > 2*1024*1024){return false;}
        long previous=packet.Kind==0?_videoTime:_audioTime;
        // A timestamp that does not advance, or that lands more than 2 s after the same stream's
        // last one, clears the window; e.g. video at 10_000_000 then 12_500_000 clears it.
        if(previous>=0&&(packet.Microseconds<=previous||packet.Microseconds-previous>2_000_000))ClearMedia();
        if(packet.Kind==0)_videoTime=packet.Microseconds;else _audioTime=packet.Microseconds;
        // The timestamp is recorded before this check, so both streams are tracked even while a
        // payload is missing.
        if(_video==null||_audio==null)return false;
        // The window must begin on a video keyframe, and nothing older than its first packet is
        // accepted, which keeps the front of the list the oldest packet.
        if((_packets.Count==0&&(packet.Kind!=0||!packet.KeyFrame))||(_packets.First!=null&&packet.Microseconds<_packets.First.Value.Microseconds))return false;
        _packets.AddLast(packet);_bytes+=packet.Bytes.Length;
        // Age uses the newer stream's time: with a 32 s limit and the first packet at 0, a packet
        // at 32_000_001 starts trimming.
        while(_packets.First is not null&&(_bytes>_maximumBytes||_packets.Count>8192||Math.Max(_videoTime,_audioTime)-_packets.First.Value.Microseconds>_durationUs)){
            // After dropping the head, drop more until a video keyframe leads again, so one trim
            // can remove a whole run of frames.
            RemoveFirst();while(_packets.First?.Value is { Kind: 0, KeyFrame: true } is not true&&_packets.First is not null)RemoveFirst();}
        PublishDiagnostics();return _packets.Count>0;}}
    private void RemoveFirst(){_bytes-=_packets.First!.Value.Bytes.Length;_packets.RemoveFirst();}
    private void ClearMedia(){_packets.Clear();_bytes=0;_videoTime=_audioTime=-1;
        // Wrapping from ulong.MaxValue gives zero, a generation that TryCaptureMediaLease refuses.
        _mediaGeneration=_mediaGeneration==ulong.MaxValue?0:_mediaGeneration+1;PublishDiagnostics();}
    internal void Clear(){lock(_gate){ClearMedia();_video=_audio=null;}}
    /// <summary>
    /// Span from the first packet to the slower stream; e.g. first at 5_000_000, video at 9_000_000
    /// and audio at 8_500_000 give 3.5.
    /// </summary>
    internal double Seconds{get{lock(_gate)return _packets.First is null?0:Math.Max(0,Math.Min(_videoTime,_audioTime)- _packets.First.Value.Microseconds)/1_000_000.0;}}
    internal long LatestMediaTime{get{lock(_gate)return Math.Min(_videoTime,_audioTime);}}
    /// <summary>
    /// Succeeds only when the event time lies between the first buffered packet and the point both
    /// streams have reached; the lease records the current generation.
    /// </summary>
    internal bool TryCaptureMediaLease(long eventMediaTimeUs,out StudioReplayMediaLease lease){
        lease=default;if(eventMediaTimeUs<0)return false;
        lock(_gate){
            long available=Math.Min(_videoTime,_audioTime);
            if(_mediaGeneration==0||_video is null||_audio is null||_packets.First is null||
               eventMediaTimeUs<_packets.First.Value.Microseconds||eventMediaTimeUs>available)return false;
            lease=new StudioReplayMediaLease(_mediaGeneration,eventMediaTimeUs);return true;}
    }
    internal bool IsCurrent(StudioReplayMediaLease lease){lock(_gate)return lease.IsValid&&lease.Generation==_mediaGeneration;}
    /// <summary>
    /// latest is set even when false is returned.
    /// </summary>
    internal bool TryGetLatestMediaTime(StudioReplayMediaLease lease,out long latest){lock(_gate){latest=Math.Min(_videoTime,_audioTime);
        return lease.IsValid&&lease.Generation==_mediaGeneration;}}
    /// <summary>
    /// Reads without _gate; each field is read atomically on its own, so the two values may come
    /// from different publishes.
    /// </summary>
    internal (int packets,int bytes,double seconds) DiagnosticSnapshot(){
        long packed=Interlocked.Read(ref _diagnosticUsage);
        return((int)(packed>>32),(int)packed,Math.Max(0,Interlocked.Read(ref _diagnosticDurationUs))/1_000_000.0);}
    /// <summary>
    /// Runs with _gate held, after each change to the window.
    /// </summary>
    private void PublishDiagnostics(){
        long media=_packets.First is null?0:Math.Max(0,Math.Min(_videoTime,_audioTime)-_packets.First.Value.Microseconds);
        Interlocked.Exchange(ref _diagnosticUsage,((long)_packets.Count<<32)|(uint)_bytes);
        Interlocked.Exchange(ref _diagnosticDurationUs,media);}
    internal StudioPacket[] Snapshot(int seconds=30){if(seconds is < 1 or > 120)throw new ArgumentOutOfRangeException(nameof(seconds));lock(_gate){
        long end=Math.Min(_videoTime,_audioTime);return SnapshotAtLocked(end,seconds);}}
    internal StudioPacket[] SnapshotWindow(StudioReplayMediaLease lease,long postrollUs=3_000_000,int targetSeconds=30){
        if(!lease.IsValid)throw new ArgumentOutOfRangeException(nameof(lease));
        if(postrollUs is < 0 or > 30_000_000)throw new ArgumentOutOfRangeException(nameof(postrollUs));
        if(targetSeconds is < 1 or > 120)throw new ArgumentOutOfRangeException(nameof(targetSeconds));
        // checked makes an overflowing end throw OverflowException before the lock is taken.
        long end=checked(lease.EventMediaTimeUs+postrollUs);
        lock(_gate){
            if(lease.Generation!=_mediaGeneration)throw new InvalidOperationException("Program replay media generation changed.");
            long available=Math.Min(_videoTime,_audioTime);
            // Throws rather than cutting short while the slower stream has not reached event time
            // plus post-roll.
            if(available<end)throw new InvalidOperationException("Program highlight post-roll is not complete.");
            return SnapshotAtLocked(end,targetSeconds);}
    }
    private StudioPacket[] SnapshotAtLocked(long end,int seconds){long available=Math.Min(_videoTime,_audioTime);
        // Requires both payloads, at least 1 s buffered, streams within 250 ms of each other, and
        // end inside the window.
        if(_video is null||_audio is null||_packets.First is null||available<0||available-_packets.First.Value.Microseconds<1_000_000||
           Math.Abs(_videoTime-_audioTime)>250_000||end<_packets.First.Value.Microseconds||end>available)
                throw new InvalidOperationException("Program replay is still buffering or audio/video stalled.");
            long desiredStart=end-seconds*1_000_000L;
            // Takes the last keyframe at or before desiredStart, so the clip can run long: end 40
            // s with 30 s gives 10 s, and keyframes at 8 s and 10.5 s pick 8 s. With none, the
            // default packet has null Bytes, and the clip starts at the first packet, a keyframe
            // by Offer's rule.
            var video=_packets.LastOrDefault(p=>p.Kind==0&&p.KeyFrame&&p.Microseconds<=desiredStart);
            long start=video.Bytes is null?_packets.First.Value.Microseconds:video.Microseconds;
            var packets=_packets.Where(p=>p.Microseconds>=start&&p.Microseconds<=end).ToArray();
            if(!packets.Any(p=>p.Kind==1)||!packets.Any(p=>p.Kind==0&&p.KeyFrame))throw new InvalidOperationException("Program replay has incomplete audio/video.");
            // The held kind 2 and 3 payloads lead the array with time 0.
            StudioPacket savedVideo=new(_video,2,0,false),savedAudio=new(_audio,3,0,false);return[savedVideo,savedAudio,..packets];}
}
/// <summary>
/// One process-wide slot holding the task of the current replay owner.
/// </summary>
internal static class StudioReplayLifetime{
    private static System.Threading.Tasks.Task _owner;
    internal static bool HasOwner=>System.Threading.Volatile.Read(ref _owner)?.IsCompleted==false;
    internal static bool CanStart=>System.Threading.Volatile.Read(ref _owner)?.IsCompleted ?? true;
    internal static bool TryReserve(System.Threading.Tasks.Task completion){var old=System.Threading.Volatile.Read(ref _owner);return old?.IsCompleted ?? true
        ?System.Threading.Interlocked.CompareExchange(ref _owner,completion,old)==old:false;}
    internal static async System.Threading.Tasks.Task WaitForCompletionAsync(TimeSpan timeout){
        var task=System.Threading.Volatile.Read(ref _owner);
        // WaitAsync throws TimeoutException on timeout and rethrows the owner task's fault; an
        // empty slot returns at once.
        if(task!=null)await task.WaitAsync(timeout);}
}
internal readonly record struct StudioReplayTargetGeneration(long Session,ulong Replay,long AppliedRevision){
    internal bool IsValid=>Session>0&&Replay>0&&AppliedRevision>0;
}
internal readonly record struct StudioReplaySourceOwner(int Source,StudioSourceKind Kind,string Identity,Guid RuntimeId,ulong Epoch){
    internal bool IsValid=>Source is >=0 and < 8&&Enum.IsDefined(Kind)&&RuntimeId!=Guid.Empty&&Epoch!=0&&Identity!=null;
    /// <summary>
    /// Epoch is not compared with the layer; only source, kind, runtime id and ordinal identity
    /// are.
    /// </summary>
    internal bool Matches(StudioSceneLayer layer)=>IsValid&&layer.Source==Source&&layer.Kind==Kind&&
        layer.RuntimeId==RuntimeId&&string.Equals(layer.Identity,Identity,StringComparison.Ordinal);
}
internal readonly record struct StudioReplayTargetOwner(long Session,ulong Replay,StudioReplayTarget Target,long AppliedRevision,
    int Source,Guid RuntimeId,ulong SourceEpoch,int AudioTrack){
    /// <summary>
    /// -1 is the lowest AudioTrack that IsValid accepts.
    /// </summary>
    internal const int ClockedSilenceTrack=-1;
    internal bool IsValid=>Session>0&&Replay>0&&AppliedRevision>0&&Target==StudioReplayTarget.MainPicture&&
        Source is >=0 and < 8&&RuntimeId!=Guid.Empty&&SourceEpoch!=0&&AudioTrack is >=-1 and < 10;
    /// <summary>
    /// Session, replay and revision are matched against generation, and source, runtime id and
    /// epoch against runtime; Target, AudioTrack and runtime's Kind and Identity are not compared
    /// here.
    /// </summary>
    internal bool IsCurrent(StudioReplayTargetGeneration generation,StudioReplaySourceOwner runtime)=>
        IsValid&&generation.IsValid&&runtime.IsValid&&Session==generation.Session&&Replay==generation.Replay&&
        AppliedRevision==generation.AppliedRevision&&Source==runtime.Source&&RuntimeId==runtime.RuntimeId&&SourceEpoch==runtime.Epoch;
}
