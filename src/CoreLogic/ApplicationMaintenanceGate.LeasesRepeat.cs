/*
 * Lets one maintenance task at a time hold the application through a lease, and a queued restart
 * takes precedence over firmware and update work.
 */
using System.Threading;
namespace SelvoNor.CoreLogic;
public sealed class ApplicationMaintenanceGate{
 public static ApplicationMaintenanceGate Shared{get;}=new();
 public sealed class MaintenanceLease:IDisposable
 {
  private ApplicationMaintenanceGate? _gate;
  private bool _retained;
  internal MaintenanceLease(ApplicationMaintenanceGate gate)=>_gate=gate;
  public void RetainUntilExit()=>_retained=true;
  /// <summary>
  /// The exchange clears the gate, so a second Dispose does nothing, and a retained lease is never
  /// released.
  /// </summary>
  public void Dispose(){if(_retained)return;Interlocked.Exchange(ref _gate,null)?.Release(this);}
 }
 private readonly object _sync=new();
 private MaintenanceLease?_owner;
 private TaskCompletionSource<MaintenanceLease>?_restart;
 public MaintenanceLease?TryAcquireFirmware()=>TryAcquire();
 public MaintenanceLease?TryAcquireUpdate()=>TryAcquire();
 private MaintenanceLease?TryAcquire(){lock(_sync)return _owner is null&&_restart is null?_owner=new(this):null;}
 /// <summary>
 /// Repeated calls share one task, which completes at once if the gate is idle and otherwise when
 /// the current owner releases. The restart is never cleared, so from then on every TryAcquire
 /// returns null.
 /// </summary>
 public Task<MaintenanceLease> QueueRestart(){lock(_sync){if(_restart is not null)return _restart.Task;_restart=new(TaskCreationOptions.RunContinuationsAsynchronously);if(_owner is null){_owner=new(this);_restart.SetResult(_owner);}return _restart.Task;}}
 private void Release(MaintenanceLease lease){lock(_sync){if(!ReferenceEquals(_owner,lease))return;_owner=null;if(_restart is{Task.IsCompleted:false}){_owner=new(this);_restart.SetResult(_owner);}}}
}
