/*
 * Keeps a UI state snapshot in step with a user-data replica for one account binding at a time,
 * and drives background synchronization. Each bind bumps a revision counter under one lock. Every
 * async operation captures that revision first and, after each await, goes through Current, so
 * work started under an older binding is dropped without touching state. Mutations, conflict
 * resolution and preview activity go to the replica, then Publish rebuilds the view and
 * RequestSync starts or extends one sync loop per revision. SetState hands each snapshot to the
 * dispatcher, which drops snapshots that have since been replaced.
 */
using System.Collections.Frozen;
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public sealed class UserDataCoordinator : IDisposable
{
    private readonly UserDataReplica _replica;
    private readonly object _gate = new();
    private readonly bool _enabled;
    private readonly Func<UserDataReplicaContext, bool> _isCurrent;
    private readonly Action<Action> _dispatch;
    private UserDataUiState _state = new();
    private UserDataReplicaContext _requestedContext;
    /// <summary>
    /// _epoch starts at -1 so the first bind at epoch 0 or above is accepted; _revision only grows
    /// and is the token every captured operation is checked against.
    /// </summary>
    private long _epoch = -1, _revision;
    /// <summary>
    /// Replaced on every bind and cancelled on dispose; its token is handed to the running sync
    /// loop, so rotating it stops the loop.
    /// </summary>
    private CancellationTokenSource _owner = new();
    private Task _syncTask;
    /// <summary>
    /// Set when a sync is asked for while one is already running; the loop clears it before each
    /// pass and runs again if it was set during the pass.
    /// </summary>
    private bool _syncRequested;
    private volatile bool _disposed;
    /// <summary>
    /// Guards Dispose through Interlocked.Exchange, so a second call, such as one from
    /// DisposeForShutdownAsync, does nothing.
    /// </summary>
    private int _disposeStarted;
    private readonly UserDataPreviewActivityDriver _previewActivity;
    /// <summary>
    /// Pairs the published context with the revision it was written under; read by the dispatcher
    /// and by FinishPreviewActivityAsync to spot superseded state.
    /// </summary>
    private UserDataActivityFinishIntent _activityFinishIntent = new(null, 0);
    public UserDataCoordinator(UserDataReplica replica, Func<UserDataReplicaContext, bool> isCurrent,
        Action<Action> dispatch, bool? enabled = null)
    {
        _replica = replica;
        _isCurrent = isCurrent;
        _dispatch = dispatch;
        _enabled = enabled ?? UserDataSyncFeature.ProductionEnabled;
        _previewActivity = new UserDataPreviewActivityDriver(EnqueueActivityAsync);
    }
    public UserDataUiState State => Volatile.Read(ref _state);
    public event Action<UserDataUiState> StateChanged;
    /// <summary>
    /// Older epochs are ignored. A repeat of the same epoch and context is also ignored once that
    /// context is published, or at any time when sync is disabled. Otherwise the binding is
    /// replaced and the replica rebound outside the lock.
    /// </summary>
    public async Task BindAsync(UserDataBinding binding, long epoch)
    {
        var next = binding is null ? null : new UserDataReplicaContext(binding, epoch);
        long captured;
        lock (_gate)
        {
            if (_disposed || epoch < _epoch)
            {
                return;
            }
            // Example: after BindAsync(b, 5) has published context C, calling BindAsync(b, 5)
            // again returns here. BindAsync(b, 6) goes on and bumps the revision.
            if (epoch == _epoch && next == _requestedContext && (!_enabled || _state.Context == next))
            {
                return;
            }
            _epoch = epoch;
            _requestedContext = next;
            // Bumping the revision before rotating the owner makes every in-flight operation from
            // the old binding fail its Current check.
            captured = ++_revision;
            _previewActivity.Cancel();
            _owner.Cancel();
            _owner.Dispose();
            _owner = new();
            _syncTask = null;
            _syncRequested = false;
            // Busy is cleared only after the replica bind finishes, or by the catch below.
            SetState(new() { AccountScoped = _enabled && binding is not null,
                Busy = _enabled && binding is not null });
        }
        try
        {
            // When sync is disabled the replica is bound to null, so it holds no account data.
            await _replica.BindAsync(_enabled ? binding : null, epoch).ConfigureAwait(false);
            lock (_gate)
            {
                // The state stays in the unscoped shape set above when disabled or unbinding; a
                // newer bind that took over owns the state instead.
                if (!_enabled || next is null || !Current(next, captured))
                {
                    return;
                }
                Publish(next, captured);
                SetState(_state with { Busy = false });
            }
            // Called outside the lock after a fresh publish, so the first sync starts right away.
            RequestSync();
        }
        catch (Exception)
        {
            lock (_gate)
            {
                // Checks the revision only, not the full Current test, so a failed bind of a
                // context still marks the error unless another bind or dispose has run since.
                if (!_disposed && _revision == captured)
                {
                    SetState(_state with { Busy = false, Error = "INVALID_CACHE" });
                }
            }
        }
    }
    public Task SetFavoriteAsync(UserDataReplicaContext context, string id, bool selected)
        => EnqueueAsync(context, "favorites", id, JsonSerializer.SerializeToElement(selected));
    public Task ToggleFavoriteAsync(UserDataReplicaContext context, string id)
        => MutateAsync(context, () => _replica.ToggleFavoriteAsync(context, id));

    public Task SetPreferenceAsync(UserDataReplicaContext context, string key, JsonElement value)
        => EnqueueAsync(context, "preferences", key, value.Clone());

    /// <summary>
    /// Unlike MutateAsync, this rethrows replica failures after reporting them, so the preview
    /// activity driver sees the failure.
    /// </summary>
    public async Task EnqueueActivityAsync(UserDataReplicaContext context, UserDataActivity activity)
    {
        long captured;
        lock (_gate)
        {
            captured = _revision;
            RequireCurrent(context, captured);
        }
        try
        {
            await _replica.EnqueueActivityAsync(context, activity).ConfigureAwait(false);
            lock (_gate)
            {
                if (!Current(context, captured))
                {
                    return;
                }
                Publish(context, captured);
                RequestSync();
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception e)
        {
            lock (_gate)
            {
                Publish(context, captured);
                Report(context, captured, e);
            }
            throw;
        }
    }
    /// <summary>
    /// A stale or missing published context reaches the driver as null, so it cannot record
    /// activity against a replaced binding.
    /// </summary>
    public void ObservePreviewActivity(bool eligible, DateTimeOffset wall, double monotonicSeconds)
    {
        lock (_gate)
        {
            var context = _state.Context;
            var cx = context is not null && Current(context, _revision) ? context : null;
            _previewActivity.Observe(cx, eligible, wall, monotonicSeconds);
        }
    }

    public UserDataActivityFinishIntent CapturePreviewActivityFinish() => Volatile.Read(ref _activityFinishIntent);

    public Task<bool> FinishPreviewActivityAsync(UserDataActivityFinishIntent intent, DateTimeOffset wall, double monotonicSeconds)
        => _disposed ? Task.FromResult(false) : Task.Run(() => FinishPreviewActivityCoreAsync(intent, wall, monotonicSeconds));

    private async Task<bool> FinishPreviewActivityCoreAsync(UserDataActivityFinishIntent intent, DateTimeOffset wall, double monotonicSeconds)
    {
        Task<bool> checkpoint;
        // Waits for the gate; this runs on a pool thread, so waiting here blocks no caller.
        Monitor.Enter(_gate);
        try
        {
            // An intent captured under an older revision is refused, even if the context looks the
            // same.
            if (_revision != intent.Revision || _disposed)
            {
                return false;
            }
            if (!_enabled)
            {
                return true;
            }
            var context = intent.Context;
            if (context is null)
            {
                // With no context to finish against, success means the UI is still unscoped.
                return _state.Context is null;
            }
            if (_state.Context != context || !Current(context, intent.Revision))
            {
                return false;
            }
            // The checkpoint is awaited outside the lock so replica work does not hold the gate.
            checkpoint = _previewActivity.FinishAsync(context, wall, monotonicSeconds);
        }
        finally
        {
            Monitor.Exit(_gate);
        }
        var worked = await checkpoint.ConfigureAwait(false);
        lock (_gate)
        {
            // Re-checks after the await: a bind or dispose during the checkpoint turns a
            // successful finish into false.
            return worked && intent.Context is { } ctx && Current(ctx, intent.Revision);
        }
    }

    private Task EnqueueAsync(UserDataReplicaContext context, string kind, string key, JsonElement value)
        => MutateAsync(context, () => _replica.EnqueueAsync(context, kind, key, value));
    /// <summary>
    /// Shared by the favorite and preference setters. RequireCurrent throws STALE_SESSION to the
    /// caller, but failures after that are only reported in state and not rethrown.
    /// </summary>
    private async Task MutateAsync(UserDataReplicaContext context, Func<Task> mutation)
    {
        long captured;
        lock (_gate)
        {
            captured = _revision;
            RequireCurrent(context, captured);
        }
        try
        {
            await mutation().ConfigureAwait(false);
            lock (_gate)
            {
                if (!Current(context, captured))
                {
                    return;
                }
                Publish(context, captured);
                RequestSync();
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception e)
        {
            lock (_gate)
            {
                Publish(context, captured);
                Report(context, captured, e);
            }
        }
    }
    public async Task DecideLegacyFavoritesAsync(UserDataReplicaContext context, IReadOnlyCollection<string> ids, bool importFavorites)
    {
        // At most 513 ids reach the replica; when not importing, an empty set is sent.
        var boundedIds = importFavorites ? ids.Take(513).ToArray() : [];
        long captured;
        lock (_gate)
        {
            captured = _revision;
            RequireCurrent(context, captured);
            // The decision needs the first cloud pull, so the replica can compare legacy favorites
            // against it.
            if (!_state.InitialPullComplete)
            {
                throw new UserDataSyncException("INITIAL_PULL_REQUIRED");
            }
        }
        try
        {
            await _replica.DecideLegacyFavoritesAsync(context, boundedIds, importFavorites).ConfigureAwait(false);
            lock (_gate)
            {
                if (!Current(context, captured))
                {
                    return;
                }
                Publish(context, captured);
                RequestSync();
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception e)
        {
            lock (_gate)
            {
                Publish(context, captured);
                Report(context, captured, e);
            }
        }
    }
    public async Task ResolveAsync(UserDataReplicaContext context, IReadOnlyList<UserDataConflict> conflicts, bool keepLocal)
    {
        // Copies each conflict's operation id list, so changes the caller makes to it later do not
        // reach the replica while the loop awaits.
        var safeConflicts = conflicts
            .Select(x => x with { OperationIds = Array.AsReadOnly(x.OperationIds.ToArray()) })
            .ToArray();
        long captured;
        lock (_gate)
        {
            captured = _revision;
            RequireCurrent(context, captured);
        }
        try
        {
            foreach (var conflict in safeConflicts)
            {
                lock (_gate)
                {
                    // Checked before each conflict, so a rebind midway stops the loop with
                    // STALE_SESSION. Conflicts already resolved stay resolved, and the error goes
                    // through Report.
                    RequireCurrent(context, captured);
                }
                await _replica.ResolveAsync(context, conflict.Kind, conflict.Key, keepLocal,
                    conflict.OperationIds, conflict.CloudVersion).ConfigureAwait(false);
            }
            lock (_gate)
            {
                if (!Current(context, captured))
                {
                    return;
                }
                Publish(context, captured);
                RequestSync();
            }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception e)
        {
            lock (_gate)
            {
                Publish(context, captured);
                Report(context, captured, e);
            }
        }
    }
    public void RequestSync()
    {
        lock (_gate)
        {
            var context = _state.Context;
            // No published context yet means the last bind failed or is still running. If it is
            // still current and not busy, the bind is retried on the pool.
            if (context is null)
            {
                var bindContext = _requestedContext;
                if (bindContext is null || !Current(bindContext, _revision) || _state.Busy)
                {
                    return;
                }
                var captured = _revision;
                SetState(_state with { Busy = true });
                _ = Task.Run(async () =>
                {
                    lock (_gate)
                    {
                        // A rapid binding replacement owns the next revision; this starter
                        // deliberately publishes no state and relies on that bind itself.
                        if (!Current(bindContext, captured))
                        {
                            return;
                        }
                    }
                    await BindAsync(bindContext.Binding, bindContext.Epoch).ConfigureAwait(false);
                });
                return;
            }
            var revision = _revision;
            // Sync waits while conflicts are pending; resolving them calls RequestSync again.
            if (!Current(context, revision) || _state.Conflicts.Count > 0)
            {
                return;
            }
            _syncRequested = true;
            // A running loop will see _syncRequested and run another pass, so requests merge into
            // at most one extra pass.
            if (_syncTask is not null)
            {
                return;
            }
            SetState(_state with { Busy = true, Error = null });
            var token = _owner.Token;
            // The context and revision are captured here, so a loop started for one binding never
            // publishes into the next.
            _syncTask = Task.Run(() => SynchronizeAsync(context, revision, token));
        }
    }
    private async Task SynchronizeAsync(UserDataReplicaContext context, long captured, CancellationToken token)
    {
        try
        {
            for (;;)
            {
                lock (_gate)
                {
                    if (!Current(context, captured))
                    {
                        return;
                    }
                    _syncRequested = false;
                    SetState(_state with { Busy = true, Error = null });
                }
                // A rotated owner token cancels this await; that case lands in the empty catch
                // below with no error shown.
                await _replica.SynchronizeAsync(token).ConfigureAwait(false);
                lock (_gate)
                {
                    if (!Current(context, captured))
                    {
                        return;
                    }
                    Publish(context, captured);
                    if (!_syncRequested)
                    {
                        return;
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Only owner rotation cancels; leave its replacement in control.
        }
        catch (Exception e)
        {
            lock (_gate)
            {
                Publish(context, captured);
                Report(context, captured, e);
            }
        }
        finally
        {
            lock (_gate)
            {
                // When stale, the newer bind has already cleared _syncTask and set its own Busy,
                // so this must not touch them.
                if (Current(context, captured))
                {
                    _syncTask = null;
                    SetState(_state with { Busy = false });
                }
            }
        }
    }
    private bool Current(UserDataReplicaContext context, long captured)
        => !_disposed && _enabled && captured == _revision && context == _requestedContext && _isCurrent(context);
    private void RequireCurrent(UserDataReplicaContext context, long captured)
    {
        if (!Current(context, captured) || _state.Context != context)
        {
            throw new UserDataSyncException("STALE_SESSION");
        }
    }
    private void Publish(UserDataReplicaContext context, long captured)
    {
        if (!Current(context, captured)) return;
        var view = _replica.ViewSnapshot;
        // The view is checked against the context, and Current is tested again after reading the
        // snapshot.
        if (view is null || view.Context != context || !Current(context, captured)) return;
        var snapshot = view.State;
        // Confirmed items form the base. Pending outbox values then overwrite them, so the UI
        // shows local edits before they are acknowledged.
        var values = snapshot.Items.ToDictionary(x => x.Key, x => x.Value.Value, StringComparer.Ordinal);
        foreach (var op in snapshot.Outbox)
        {
            values[$"{op.Kind}:{op.Key}"] = op.Value;
        }
        // A key is in conflict when the cloud version is newer than the version its first queued
        // op expected. Example: item favorites:a at version 3 with an op expecting 2 gives a
        // conflict whose CloudVersion is 3; a missing item counts as version 0. Ordinal ordering
        // keeps the list stable between publishes.
        var conflicts = snapshot.Outbox.GroupBy(x => $"{x.Kind}:{x.Key}", StringComparer.Ordinal)
            .OrderBy(x => x.Key, StringComparer.Ordinal)
            .Where(x => (snapshot.Items.GetValueOrDefault(x.Key)?.Version ?? 0) > x.First().ExpectedVersion)
            .Select(x => new UserDataConflict(x.First().Kind, x.First().Key,
                Array.AsReadOnly(x.Select(op => op.OperationId).ToArray()),
                snapshot.Items[x.Key].Version))
            .ToArray();
        SetState(_state with
        {
            AccountScoped = true,
            Context = context,
            Favorites = values.Where(x => x.Key.StartsWith("favorites:", StringComparison.Ordinal) && x.Value.ValueKind == JsonValueKind.True)
                .Select(x => x.Key["favorites:".Length..]).ToFrozenSet(StringComparer.Ordinal),
            Preferences = values.Where(x => x.Key.StartsWith("preferences:", StringComparison.Ordinal))
                .ToFrozenDictionary(x => x.Key["preferences:".Length..], x => x.Value, StringComparer.Ordinal),
            Conflicts = Array.AsReadOnly(conflicts),
            ImportChoice = snapshot.LegacyFavoritesChoice,
            InitialPullComplete = view.InitialPullComplete,
            Error = null
        });
    }
    private void Report(UserDataReplicaContext context, long captured, Exception error)
    {
        if (Current(context, captured))
        {
            // Only UserDataSyncException carries a code for the UI; any other failure shows as
            // SYNC_FAILED.
            SetState(_state with { Error = (error as UserDataSyncException)?.Code ?? "SYNC_FAILED", Busy = false });
        }
    }
    private void SetState(UserDataUiState next)
    {
        Volatile.Write(ref _state, next);
        // Written together with the state, so the dispatcher and finish callers see the revision
        // that produced this context.
        Volatile.Write(ref _activityFinishIntent, new(next.Context, _revision));
        // When the callback runs later, it drops snapshots that were replaced or whose context is
        // stale, so listeners never see an older state after a newer one.
        _dispatch(() => { if (!_disposed && ReferenceEquals(State, next)) {
            var finish = CapturePreviewActivityFinish();
            var uiContext = next.Context;
            if (uiContext is not null && (finish.Context != uiContext || !Current(uiContext, finish.Revision))) return;
            StateChanged?.Invoke(next);
        } });
    }
    public Task DisposeForShutdownAsync()
    {
        _disposed = true;
        // _disposed is set at once so new calls fail fast, while the blocking lock in Dispose runs
        // on the pool.
        return Task.Run(Dispose);
    }
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposeStarted, 1) != 0) return;
        // Set before taking the lock, so operations that check Current on other threads stop as
        // early as possible.
        _disposed = true;
        lock (_gate)
        {
            _revision++;
            _requestedContext = null;
            _previewActivity.Cancel();
            _owner.Cancel();
            _owner.Dispose();
            _syncTask = null;
            _syncRequested = false;
            // Written directly rather than through SetState, so no StateChanged is raised during
            // disposal.
            Volatile.Write(ref _state, new UserDataUiState());
            _replica.Dispose();
        }
    }
}
