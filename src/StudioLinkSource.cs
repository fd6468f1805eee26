/*
 * Bridges one PRIRILIA Link phone connection into a studio source. It feeds decoded video into a
 * native decoder slot and converted audio into a native mix track, and can copy both into an
 * optional mirror tee. StartAsync or StartSecureAsync launches a long-running transport task and
 * returns once the phone is admitted, and then a watchdog polls decoder health. Transport statuses
 * are filtered before being republished: Streaming is held back until a frame decodes, and after a
 * failure only errors get through. The video and audio sinks share one timeline, guarded by one
 * lock, to map phone timestamps to host time. DisposeAsync tears all of this down in a fixed
 * order.
 */
using System.Collections.Concurrent; using System.Globalization; using SelvoNor.CoreLogic; using SelvoNor.Helpers; using SelvoNor.Services; namespace SelvoNor.Studio; internal sealed class StudioLinkSource:IAsyncDisposable
{
 private readonly LinkVideoSink _video; private readonly LinkAudioSink _audio; private readonly AndroidPhoneSourceService _service; private CancellationTokenSource? _cancellation; private Task? _transport,_watchdog;
 private AndroidPhoneSourceStatus? _publishedStatus; private int _closed,_started,_failed; private LinkMirrorTee? _mirrorTee;
 private readonly AndroidPhonePairingCredentialStore _pairingCredentialStore=new(DistributionChannel.LocalDataRoot);
 internal AndroidPhoneSourceService PhoneSource=>_service;
 /// <summary>
 /// Before anything is published this falls back to the raw transport status, which starts as
 /// Stopped.
 /// </summary>
 internal AndroidPhoneSourceStatus CurrentStatus=>Volatile.Read(ref _publishedStatus)??Volatile.Read(ref _transportStatus);
 internal PhoneAIControlService PhoneControl{get;}
 internal long RouteRevision=>Interlocked.Read(ref _routeRevision);
 /// <summary>
 /// True only while the source is open, has not failed, has a cancellation source that is not yet
 /// cancelled, and its transport task is still running.
 /// </summary>
 internal bool RetainsDestination=>Volatile.Read(ref _closed)==0 && Volatile.Read(ref _failed)==0 && _cancellation?.IsCancellationRequested==false && _transport is {IsCompleted:false};
 internal bool ControlReady=>Volatile.Read(ref _closed)==0 && Volatile.Read(ref _failed)==0 && Volatile.Read(ref _publishedStatus)?.State==AndroidPhoneSourceState.Streaming && _service.PririliaLinkControlEligible;
 private readonly object _clockGate=new();
 private readonly StudioLinkTimeline _timeline=new();
 private AndroidPhoneSourceStatus _transportStatus=new(AndroidPhoneSourceState.Stopped,null,null,AndroidPhoneSourceTransport.None,AndroidPhoneAudioState.Unknown,false,null,null);
 private long _routeRevision=1;
 internal StudioLinkSource(int source,ulong epoch,Func<bool> access,PririliaLinkIngressAdmissionRegistry ingressRegistry,Func<int> ingressLimit)
 {
  // Source must be 1 to 7. Because epoch cannot be ulong.MaxValue, the epoch+1 passed when the
  // audio sink closes cannot wrap to zero.
  if(source<1 || source>=8 || epoch==0 || epoch==ulong.MaxValue)throw new ArgumentOutOfRangeException();
  ArgumentNullException.ThrowIfNull(access);ArgumentNullException.ThrowIfNull(ingressRegistry);ArgumentNullException.ThrowIfNull(ingressLimit);
  // Audio goes to track source+1, while video uses the source number itself. Both carry the same
  // epoch.
  _audio=new(this,source+1,epoch);_video=new(this,source,epoch);
  _service=new(_video,nativeStartPublicationBarrier:null,nativeReconnectBarrier:null,audioSink:_audio,staleVideoTimeout:null,requireSigningCertificateMatch:false,pairingCredentialRemember:endpoint=>_pairingCredentialStore.Remember(endpoint))
  {LinkAccessProvider=access,LinkIngressLimitProvider=ingressLimit,LinkIngressRegistry=ingressRegistry};
  // Each instance gets a fresh Guid for its control service.
  PhoneControl=new(_service,Guid.NewGuid());
  // The subscription is removed during DisposeAsync, before the service is disposed.
  _service.StatusChanged+=TransportStatusChanged;
 }
 internal event EventHandler<AndroidPhoneSourceStatus>? StatusChanged;
 internal IReadOnlyList<PririliaLinkDiscoveredDevice> DiscoveredDevices=>_service.DiscoveredPririliaLinkDevices;
 internal async Task StartAsync(string host,int port,string pairingCode,PririliaLinkPendingProfile? profile=null,CancellationToken cancellationToken=default)
 {
  // The compare-exchange on _started means only one call to StartAsync or StartSecureAsync can
  // ever succeed per instance, even if two race.
  if(Volatile.Read(ref _closed)!=0 || Interlocked.CompareExchange(ref _started,1,0)!=0)throw new InvalidOperationException("Link source is already started or closed.");
  // The host must parse as an IP address and pass the private-IPv4 policy, the port must be 1 to
  // 65535, and the pairing code must validate. Otherwise nothing is started.
  if(!System.Net.IPAddress.TryParse(host,out var address) || !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(address) || port is < 1 or > 65535 || !AndroidPhoneSourceService.IsValidPairingCode(pairingCode))
   throw new ArgumentException("Link requires a private IPv4 address, port and six-digit pairing code.");
  _cancellation=CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);var token=_cancellation.Token;
  Publish(new(AndroidPhoneSourceState.Connecting,null,null,AndroidPhoneSourceTransport.PririliaLink,AndroidPhoneAudioState.Unknown,false,null,null));
  // Continuations run asynchronously, so completing this from the service's accept callback never
  // runs the caller's code inline on the transport thread.
  var admitted=new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
  // The transport task runs for the whole life of the link. StartAsync only waits for admission,
  // not for the task to finish.
  _transport=RunTransportAsync();
  async Task RunTransportAsync()
  {
   try
   {
    await _service.StartPririliaLinkWithProfileAsync(address.ToString(),port,pairingCode,profile,token,onAccepted:()=>admitted.TrySetResult(),disclosureSecurity:"manual").ConfigureAwait(false);
    // If the service returns normally without ever accepting, the waiting caller gets an error
    // instead of hanging.
    if(!admitted.Task.IsCompleted)admitted.TrySetException(new InvalidOperationException("PRIRILIA Link ended before receiving-source admission."));
   }
   catch(OperationCanceledException) when(token.IsCancellationRequested){admitted.TrySetCanceled(token);}
   catch(Exception exception){admitted.TrySetException(exception);Fail("pririlia_link.source_unavailable");}
   finally{_video.Stop();_audio.Suspend();EndMirror(MirrorEndReason.SourceEnded);}
  }
  // Any failure or cancellation while waiting cancels the linked token, so the transport task
  // stops, and then the exception is rethrown. The watchdog is only created after admission.
  try{await admitted.Task.WaitAsync(token).ConfigureAwait(false);}catch{try{_cancellation.Cancel();}catch(ObjectDisposedException){}throw;}
  _watchdog=Task.Run(()=>WatchDecoderAsync(token));
 }
 internal async Task StartSecureAsync(PririliaLinkSecureInvitation invitation,PririliaLinkQuickPairResolvedIdentity identity,CancellationToken cancellationToken=default)
 {
  ArgumentNullException.ThrowIfNull(invitation);ArgumentNullException.ThrowIfNull(identity);PririliaLinkSecurityV2FeatureGate.RequireEnabled();
  // The invitation is validated before the started flag is taken, so a bad invitation leaves the
  // instance startable.
  invitation.Validate();
  if(Volatile.Read(ref _closed)!=0 || Interlocked.CompareExchange(ref _started,1,0)!=0)throw new InvalidOperationException("Link source is already started or closed.");
  _cancellation=CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);var token=_cancellation.Token;
  Publish(new(AndroidPhoneSourceState.Connecting,null,null,AndroidPhoneSourceTransport.PririliaLink,AndroidPhoneAudioState.Unknown,false,null,null));
  var admitted=new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
  _transport=RunTransportAsync();
  async Task RunTransportAsync()
  {
   try
   {
    // The secure path passes an empty pairing code and no profile. Host, port and credentials come
    // from the invitation and identity.
    await _service.StartPririliaLinkWithProfileAsync(invitation.Host,invitation.Port,"",null,token,onAccepted:()=>admitted.TrySetResult(),disclosureSecurity:"secure_qr",secureInvitation:invitation,secureIdentity:identity).ConfigureAwait(false);
    if(!admitted.Task.IsCompleted)admitted.TrySetException(new InvalidOperationException("PRIRILIA Link ended before receiving-source admission."));
   }
   catch(OperationCanceledException) when(token.IsCancellationRequested){admitted.TrySetCanceled(token);}
   catch(Exception exception){admitted.TrySetException(exception);Fail("pririlia_link.source_unavailable");}
   finally{_video.Stop();_audio.Suspend();EndMirror(MirrorEndReason.SourceEnded);}
  }
  try{await admitted.Task.WaitAsync(token).ConfigureAwait(false);}catch{try{_cancellation.Cancel();}catch(ObjectDisposedException){}throw;}
  _watchdog=Task.Run(()=>WatchDecoderAsync(token));
 }
 private void TransportStatusChanged(object? sender,AndroidPhoneSourceStatus status)
 {
  // The raw status is always stored, even after failure or close, because the watchdog reads it
  // later to promote the state to Streaming.
  Volatile.Write(ref _transportStatus,status);
  if(Volatile.Read(ref _failed)!=0 || Volatile.Read(ref _closed)!=0)return;
  // Streaming is reported as WaitingForVideo until the video sink has decoded at least one frame.
  // WatchDecoderAsync promotes it afterwards.
  if(status.State==AndroidPhoneSourceState.Streaming && !_video.HasDecodedFrame)status=status with{State=AndroidPhoneSourceState.WaitingForVideo};
  Publish(status with{Detail=null});
 }
 private void Publish(AndroidPhoneSourceStatus status)
 {
  // Once closed, nothing is published. Once failed, only Error statuses get through, so a late
  // transport status cannot hide the failure.
  if(Volatile.Read(ref _closed)!=0 || (Volatile.Read(ref _failed)!=0 && status.State!=AndroidPhoneSourceState.Error))return;
  // The status is a record, so != compares values. Re-publishing an equal status stores it but
  // does not raise StatusChanged again.
  if(Interlocked.Exchange(ref _publishedStatus,status)!=status)StatusChanged?.Invoke(this,status);
 }
 private void Fail(string reason)
 {
  // Only the first Fail call has effect. It is ignored after close.
  if(Volatile.Read(ref _closed)!=0 || Interlocked.Exchange(ref _failed,1)!=0)return;
  // The revision also rises on dispose. Holders of an older RouteRevision can compare values to
  // notice that this source's route changed.
  Interlocked.Increment(ref _routeRevision);
  Publish(new(AndroidPhoneSourceState.Error,null,reason,AndroidPhoneSourceTransport.PririliaLink,AndroidPhoneAudioState.Unknown,false,null,null));
  // Cancelling stops both the transport and the watchdog. The catch allows Fail to race with
  // DisposeAsync disposing the source.
  try{_cancellation?.Cancel();}catch(ObjectDisposedException){}
 }
 private async Task WatchDecoderAsync(CancellationToken cancellationToken)
 {
  try
  {
   while(!cancellationToken.IsCancellationRequested)
   {
    // The decoder is checked every 500 ms.
    await Task.Delay(500,cancellationToken).ConfigureAwait(false);
    var decoder=_video.Health();
    if(decoder.Active)
    {
     var sampleTime=StudioSession.Monotonic100ns();
     // Times are in 100 ns units, so 50_000_000 is 5 s. If the decoder was started 6 s ago and has
     // produced no frame, LastFrame is 0, Max picks StartedAt, and the source fails. A negative
     // status result also fails it at once.
     if(decoder.InitializationResult<0 || sampleTime-Math.Max(decoder.StartedAt,decoder.LastFrame)>50_000_000){Fail("pririlia_link.decoder_unavailable");return;}
     if(decoder.LastFrame>0)
     {
      var transport=Volatile.Read(ref _transportStatus);
      // This turns a held-back WaitingForVideo into Streaming once frames exist. It only applies
      // while the transport is itself waiting for video or streaming.
      if(transport.State is AndroidPhoneSourceState.WaitingForVideo or AndroidPhoneSourceState.Streaming)Publish(transport with{State=AndroidPhoneSourceState.Streaming,Detail=null});
     }
    }
   }
  }
  catch(OperationCanceledException) when(cancellationToken.IsCancellationRequested){}
  catch{Fail("pririlia_link.decoder_unavailable");}
 }
 /// <summary>Every audio track must observe this clock while holding its own mutex. Sharing one guard also serializes the video decoder wallclock mapping.</summary>
 private bool TryMap(long remoteUs,out long host100ns){lock(_clockGate)return _timeline.TryMap(remoteUs,StudioSession.Monotonic100ns(),out host100ns);}
 /// <summary>
 /// Taking the same lock as TryMap means a reset can never interleave with a timestamp mapping from
 /// either sink.
 /// </summary>
 private void ResetTimeline(){lock(_clockGate)_timeline.Reset();}
 public async ValueTask DisposeAsync()
 {
  // Only the first call does any work. Later calls return at once.
  if(Interlocked.Exchange(ref _closed,1)!=0)return;
  Interlocked.Increment(ref _routeRevision);List<Exception>? failures=null;
  // Each cleanup step is wrapped so that one failure does not skip the rest. All failures are
  // reported together at the end.
  void Try(Action cleanup){try{cleanup();}catch(Exception exception){(failures??=[]).Add(exception);}}
  async Task TryAsync(Func<Task> cleanup){try{await cleanup().ConfigureAwait(false);}catch(Exception exception){(failures??=[]).Add(exception);}}
  Try(()=>EndMirror(MirrorEndReason.SourceEnded));
  Try(()=>PhoneControl.SetWorkspaceScope(null,-1));
  await TryAsync(()=>PhoneControl.DisposeAsync().AsTask()).ConfigureAwait(false);
  // The handler is detached before cancellation, so statuses raised while the service shuts down
  // no longer reach this object.
  Try(()=>_service.StatusChanged-=TransportStatusChanged);Try(()=>_cancellation?.Cancel());
  Try(_audio.Close);
  // Closing the video decoder and disposing the service run together on the thread pool.
  await TryAsync(() => Task.Run(async () =>
  {
   _video.Close();
   await _service.DisposeAsync().ConfigureAwait(false);
  })).ConfigureAwait(false);
  // The transport and watchdog are awaited only after the service is disposed, so their finally
  // and catch paths see a closed source.
  if(_transport is {} transport)await TryAsync(()=>transport).ConfigureAwait(false);
  if(_watchdog is {} watchdog)await TryAsync(()=>watchdog).ConfigureAwait(false);
  // The token source is disposed last, after every task that might still cancel it has finished.
  Try(()=>_cancellation?.Dispose());
  if(failures?.Count>0)throw new AggregateException("Studio link source shutdown failed.",failures);
 }
 internal enum MirrorEndReason
 {
  Requested,
  SourceEnded,
  Failed
 }
 /// <summary>
 /// The mirror tee is created on first use by any mirror member, including EndMirror in the
 /// transport's finally block. Its end reasons are translated back to this class's enum.
 /// </summary>
 internal event Action<StudioLinkSource,MirrorEndReason>? MirrorEnded;private LinkMirrorTee? Mirror=>LazyInitializer.EnsureInitialized(ref _mirrorTee,CreateMirror);private LinkMirrorTee CreateMirror()
 {
  var mirror=new LinkMirrorTee{Log=static line=>Logger.Log("LinkMirror",line)};
  mirror.Ended+=reason=>MirrorEnded?.Invoke(this,reason switch
  {
   LinkMirrorTee.EndReason.SourceEnded=>MirrorEndReason.SourceEnded,
   LinkMirrorTee.EndReason.Failed=>MirrorEndReason.Failed,
   _=>MirrorEndReason.Requested
  });
  return mirror;
 }
 internal bool IsMirroring=>Mirror!.IsActive;
 internal bool CanMirror=>Mirror!.CanAttach;
 internal Task AttachMirrorAsync(IAndroidVideoSink video,IAndroidAudioSink audio,CancellationToken cancellationToken)=>Mirror!.AttachAsync(video,audio,cancellationToken);
 /// <summary>
 /// SourceEnded and Failed map directly, and any other value is sent as Requested.
 /// </summary>
 internal void EndMirror(MirrorEndReason reason)=>Mirror!.End(reason switch
 {
  MirrorEndReason.SourceEnded=>LinkMirrorTee.EndReason.SourceEnded,
  MirrorEndReason.Failed=>LinkMirrorTee.EndReason.Failed,
  _=>LinkMirrorTee.EndReason.Requested
 });
 internal void OnMirrorVideoFormat(int width,int height,double fps)=>Mirror!.OnVideoFormat(width,height,fps);
 internal void OnMirrorConfiguration(ReadOnlySpan<byte> annexB)=>Mirror!.OnConfiguration(annexB);
 internal void OnMirrorAccessUnit(ReadOnlySpan<byte> annexB,long ptsUs,bool keyFrame)=>Mirror!.OnAccessUnit(annexB,ptsUs,keyFrame);
 internal void OnMirrorAudioFormat(int sampleRate,int bitsPerSample,int channels)=>Mirror!.OnAudioFormat(sampleRate,bitsPerSample,channels);
 internal void OnMirrorPcm(ReadOnlySpan<byte> pcm,long ptsUs)=>Mirror!.OnPcm(pcm,ptsUs);
 /// <summary>
 /// Owns at most one native decoder handle at a time. _generation counts starts and stops, so a
 /// start that finishes after a later Stop or restart knows its handle is stale.
 /// </summary>
 private sealed class LinkVideoSink(StudioLinkSource owner,int source,ulong epoch):IAndroidVideoSink
 {
  private readonly object _gate=new();
  private ulong _handle;private long _generation,_startedAt;private bool _closed;
  internal bool HasDecodedFrame=>Health().LastFrame>0;
  public Task StartAsync(int width,int height,double fps,CancellationToken cancellationToken)=>Task.Run(()=>
  {
   // A restart first tears down the previous decoder, silences audio and clears the shared
   // timeline, so no timestamps from the old stream are reused.
   cancellationToken.ThrowIfCancellationRequested();Stop();owner._audio.Suspend();owner.ResetTimeline();
   // Taking the generation under the lock lets the native start run outside it without blocking
   // pushes or Stop.
   long generation;ulong created;lock(_gate){if(_closed)throw new ObjectDisposedException(nameof(LinkVideoSink));generation=++_generation;}
   if(StudioLinkNative.cc_studio_link_start(source,width,height,fps,epoch,out created)<0)throw new InvalidDataException("Link decoder did not initialize.");
   // The new handle is bound only if no Stop, Close or newer start happened during native
   // initialization and the token is still live.
   bool bound;lock(_gate)
   {bound=!_closed && generation==_generation && !cancellationToken.IsCancellationRequested;if(bound){_handle=created;_startedAt=StudioSession.Monotonic100ns();}}
   if(bound)owner.OnMirrorVideoFormat(width,height,fps);
   if(!bound)
   {
    // Stop/Close can race a decoder whose initializer has already
    // returned. Destroy the token-bound object before reporting failure.
    if(StudioLinkNative.cc_studio_link_stop(created)<0)throw new InvalidOperationException("Link decoder cleanup failed after rejected start.");
    cancellationToken.ThrowIfCancellationRequested();
    throw new ObjectDisposedException(nameof(LinkVideoSink));
   }
  },cancellationToken);
  public unsafe void SetConfiguration(ReadOnlySpan<byte> annexB)
  {
   lock(_gate)
   {
    // Configuration that arrives before a decoder is bound, or after it stops, is dropped without
    // error.
    if(_closed || _handle==0)return;
    fixed(byte*pointer=&annexB.GetPinnableReference())
     if(StudioLinkNative.cc_studio_link_config(_handle,pointer,annexB.Length)<0)throw new InvalidDataException("Link configuration exceeds the decoder resource budget.");
   }
   owner.OnMirrorConfiguration(annexB);
  }
  public unsafe void PushAccessUnit(ReadOnlySpan<byte> annexB,long presentationTimestampUs,bool keyFrame)
  {
   lock(_gate)
   {
    if(_closed || _handle==0)return;
    // The mapping runs while holding the video lock and then the clock lock. A mapping failure
    // aborts the packet before it reaches the decoder.
    if(!owner.TryMap(presentationTimestampUs,out var host100ns))throw new InvalidDataException("Link timestamp discontinuity.");
    fixed(byte*pointer=&annexB.GetPinnableReference())
     if(StudioLinkNative.cc_studio_link_push(_handle,pointer,annexB.Length,presentationTimestampUs,host100ns,keyFrame?1:0)<0)throw new InvalidDataException("Link video packet is invalid.");
   }
   // The mirror gets the access unit outside the lock, and only after the decoder accepted it.
   owner.OnMirrorAccessUnit(annexB,presentationTimestampUs,keyFrame);
  }
  /// <summary>
  /// Succeeds only when the decoder reports a frame newer than the one seen at entry, checking
  /// every 25 ms. It returns false if the handle is replaced or closed, or if status fails.
  /// Cancellation during the delay throws OperationCanceledException.
  /// </summary>
  public async Task<bool> WaitForDecodedFrameAsync(CancellationToken cancellationToken)
  {
   ulong handle;long generation;lock(_gate)
   {if(_closed || _handle==0)return false;handle=_handle;generation=_generation;}
   var baselineResult=StudioLinkNative.cc_studio_link_status(handle,out var baselineLastFrame);
   lock(_gate)
   {
    if(_closed || handle!=_handle || generation!=_generation)return false;
   }
   if(baselineResult<0)return false;
   while(!cancellationToken.IsCancellationRequested)
   {
    var result=StudioLinkNative.cc_studio_link_status(handle,out var lastFrame);
    lock(_gate)
    {
     if(_closed || handle!=_handle || generation!=_generation)return false;
    }
    if(result<0)return false;
    if(lastFrame>baselineLastFrame)return true;
    await Task.Delay(25,cancellationToken).ConfigureAwait(false);
   }
   return false;
  }
  /// <summary>
  /// Status is queried outside the lock and then rechecked. A handle stopped in between reports
  /// inactive rather than reading a destroyed decoder.
  /// </summary>
  internal (bool Active,int InitializationResult,long StartedAt,long LastFrame) Health()
  {
   ulong handle;long startedAt;
   lock(_gate){handle=_handle;startedAt=_startedAt;}
   if(handle==0)return(false,0,0,0);
   var result=StudioLinkNative.cc_studio_link_status(handle,out var lastFrame);
   lock(_gate){if(_closed || _handle!=handle)return(false,0,0,0);}// Disposed before inspection.
   return(true,result,startedAt,lastFrame);
  }
  /// <summary>
  /// Bumping the generation makes any in-flight StartAsync reject its new handle. The handle is
  /// cleared under the lock, so only one caller destroys it.
  /// </summary>
  public void Stop(){ulong handle;lock(_gate){_generation++;handle=_handle;_handle=0;_startedAt=0;}if(handle!=0 && StudioLinkNative.cc_studio_link_stop(handle)<0)throw new InvalidOperationException("Link decoder stop failed.");}
  internal void Close(){lock(_gate)_closed=true;Stop();}
 }
 /// <summary>
 /// Converts incoming PCM and offers it to one native mix track in 20 ms chunks. Host timestamps
 /// are derived from a running frame count, anchored to the first mapped timestamp.
 /// </summary>
 private sealed class LinkAudioSink(StudioLinkSource owner,int track,ulong epoch):IAndroidAudioSink
 {
  private readonly object _gate=new();
  private readonly StudioLinkPcmConverter _converter=new();private bool _active,_closed;private long _origin,_frames;
  public Task StartAsync(int sampleRate,int bitsPerSample,int channels,CancellationToken cancellationToken)
  {
   cancellationToken.ThrowIfCancellationRequested();
   lock(_gate)
   {
    if(_closed)throw new ObjectDisposedException(nameof(LinkAudioSink));
    // Only 16-bit input is accepted. Anything else fails the start while the sink stays inactive.
    if(bitsPerSample!=16)throw new InvalidDataException("Link audio requires signed 16-bit PCM.");
    _converter.Configure(sampleRate,channels);_origin=_frames=0;_active=true;
    // Stopping the track on a new format drops anything queued from the previous stream.
    StudioNative.cc_studio_audio_track_stop(track,epoch);
   }
   owner.OnMirrorAudioFormat(sampleRate,bitsPerSample,channels);
   return Task.CompletedTask;
  }
  public unsafe void PushPcm(ReadOnlySpan<byte> pcmS16Le,long presentationTimestampUs)
  {
   // The mirror receives the raw phone PCM first, even while the sink is inactive or closed.
   owner.OnMirrorPcm(pcmS16Le,presentationTimestampUs);
   lock(_gate)
   {
    if(_closed || !_active)return;
    // The converter output is offered as 48 kHz stereo 16-bit below, so each frame is two shorts.
    var pcm=_converter.Convert(pcmS16Le,presentationTimestampUs);
    if(pcm.Length==0)return;
    if(!owner.TryMap(presentationTimestampUs,out var host100ns))throw new InvalidDataException("Link audio timestamp discontinuity.");
    // Zero marks an unset origin. Both Suspend and a fresh format clear it, so the next packet
    // re-anchors.
    if(_origin==0)_origin=host100ns;
    // Replace the origin only for a discontinuity of more than 250 ms.
    var expected=_origin+_frames*10_000_000L/48_000;
    // 2_500_000 is 250 ms. Larger drift drops queued audio and restarts the count at the mapped
    // time.
    if(Math.Abs(expected-host100ns)>2_500_000)
    {
     _origin=host100ns;_frames=0;
     expected=host100ns;StudioNative.cc_studio_audio_track_stop(track,epoch);
    }
    // 1920 shorts is 960 stereo frames, or 20 ms. At 96_000 shorts per second, the chunk at offset
    // 1920 is stamped 200_000 (20 ms) after expected.
    fixed(short*samples=pcm)for(int offset=0;offset<pcm.Length;offset+=1920)
    {
     var count=Math.Min(1920,pcm.Length-offset);
     if(StudioNative.cc_studio_offer_audio_track(track,(byte*)(samples+offset),count*sizeof(short),48000,2,expected+offset*10_000_000L/96_000,epoch)<0)throw new InvalidDataException("Link mix input is unavailable.");
    }
    // Halving the short count gives stereo frames, which keeps the next packet's expected time
    // continuous.
    _frames+=pcm.Length/2;
   }
  }
  /// <summary>
  /// Audio stays off until the next StartAsync, which happens when the transport ends or the video
  /// decoder restarts.
  /// </summary>
  public void Suspend(){lock(_gate){_active=false;_origin=_frames=0;StudioNative.cc_studio_audio_track_stop(track,epoch);}}
  public void Stop(){Suspend();}
  internal void Close(){lock(_gate){_closed=true;_active=false;StudioNative.cc_studio_audio_track_stop(track,epoch+1);}}
 }
}
