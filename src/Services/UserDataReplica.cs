/*
 * Keeps a per-account copy of user data on disk under a root directory and syncs it with a server
 * through the injected Send delegate. Every replica on the same root shares one static lease, and
 * that lease's lock serializes all state changes. The first bind claims the lease, and a replica
 * created earlier than the current owner cannot claim it. BindAsync must run first: it resets the
 * session and loads replica.json for the binding. SynchronizeAsync runs one flight at a time,
 * pulling all change pages and then pushing outbox operations before activities.
 */
using System.IO;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;


public sealed class UserDataReplica : IDisposable
{
    /// <summary>
    /// Keys are normalized roots, compared case-insensitively on Windows so paths differing only in
    /// case share one lease.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, RootLease> RootLeases =
        new(OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
    /// <summary>
    /// Created counts replicas built for the root, OwnerSequence holds the creation number of the
    /// current owner, and Gate is the lock every replica on the root uses.
    /// </summary>
    private sealed class RootLease { internal Guid Owner; internal long Created; internal long OwnerSequence; internal readonly object Gate = new(); }
    private readonly RootLease _lease;
    private readonly Guid _owner = Guid.NewGuid();
    private readonly object _gate;
    private readonly long _creationSequence;
    private bool _claimed;
    private bool _closed;
    /// <summary>
    /// Starts at -1 so a first bind with epoch 0 or more always resets the session.
    /// </summary>
    private long _epoch = -1;
    private bool _initialPullComplete;
    private readonly string _root;
    private readonly Send _send;
    private readonly bool _enabled;
    private UserDataState? _state;
    /// <summary>
    /// Bumped on each rebind and on Dispose; background work captures it, and Require rejects work
    /// whose captured value is older.
    /// </summary>
    private long _generation;
    private CancellationTokenSource _session = new();
    /// <summary>
    /// The in-progress sync, shared by concurrent callers; the Id lets the finishing task clear
    /// only its own entry.
    /// </summary>
    private (Guid Id, Task Task)? _flight;

    public delegate Task<UserDataHttpReply> Send(
        UserDataBinding binding,
        string method,
        string path,
        byte[]? body,
        CancellationToken ct);

    public UserDataReplica(string root, Send send, bool? enabled = null)
    {
        // The path is normalized and the trailing separator trimmed so that both spellings of a
        // directory map to the same lease.
        if (!Path.IsPathFullyQualified(root)) throw new ArgumentException("replica root must be absolute");
        _root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        _lease = RootLeases.GetOrAdd(_root, _ => new RootLease());
        _gate = _lease.Gate;
        // Interlocked because replicas on the same root may be constructed concurrently, outside
        // the gate.
        _creationSequence = Interlocked.Increment(ref _lease.Created);
        _send = send;
        _enabled = enabled ?? UserDataSyncFeature.ProductionEnabled;
    }
    public UserDataState? Snapshot { get { lock (_gate) return _state; } }
    public UserDataReplicaContext? Context
    {
        get { lock (_gate) return _state is null ? null : new(_state.Binding, _epoch); }
    }

    public UserDataReplicaSnapshot? ViewSnapshot
    {
        get
        {
            // Unlike Snapshot and Context, this returns null once the replica is closed or another
            // replica owns the lease.
            lock (_gate)
                return _closed || _state is null || _lease.Owner != _owner
                    ? null
                    : new(_state, new(_state.Binding, _epoch), _initialPullComplete);
        }
    }

    public async Task BindAsync(UserDataBinding? binding, long epoch)
    {
        binding?.Validate();
        long generation;
        lock (_gate)
        {
            if (_closed) throw new UserDataSyncException("CLOSED");
            if (_enabled)
            {
                // The claim happens once, on the first enabled bind. Example: A has sequence 1 and
                // B has 2. If B claims first, OwnerSequence is 2 and A's first bind throws. If A
                // claimed first, B takes over and A fails the owner check.
                if (!_claimed)
                {
                    if (_lease.OwnerSequence > _creationSequence) throw new UserDataSyncException("STALE_SESSION");
                    _lease.Owner = _owner;
                    _lease.OwnerSequence = _creationSequence;
                    _claimed = true;
                }
                if (_lease.Owner != _owner) throw new UserDataSyncException("STALE_SESSION");
            }
            // Older epochs are ignored. The same epoch with the same binding is a no-op, so a
            // repeated bind neither drops state nor cancels a running sync.
            if (epoch < _epoch) return;
            if (epoch == _epoch && _state?.Binding == binding) return;
            _epoch = epoch;
            generation = ++_generation;
            // Cancelling the old token aborts in-flight sync and persists; clearing _flight lets
            // the next SynchronizeAsync start fresh under the new generation.
            _session.Cancel();
            _session.Dispose();
            _session = new();
            _flight = null;
            _state = null;
            _initialPullComplete = false;
        }
        // A disabled or signed-out bind leaves _state null, so later calls fail with SIGNED_OUT or
        // STALE_SESSION.
        if (!_enabled || binding is null) return;
        await Task.Run(() =>
        {
            lock (_gate)
            {
                // The load runs on the thread pool, so it rechecks the generation in case another
                // bind or Dispose happened in between.
                if (_closed || _lease.Owner != _owner || _generation != generation)
                    throw new UserDataSyncException("STALE_SESSION");
                var path = FilePath(binding);
                if (!File.Exists(path))
                {
                    _state = UserDataState.Empty(binding);
                    return;
                }
                var info = new FileInfo(path);
                // A symlinked file or one over 2 MiB is rejected, the same limit Persist enforces
                // on writes.
                if (info.LinkTarget is not null || info.Length > 2097152L)
                    throw new UserDataSyncException("INVALID_CACHE");
                var text = File.ReadAllText(path);
                var loaded = JsonSerializer.Deserialize<UserDataState>(text)
                    ?? throw new UserDataSyncException("INVALID_CACHE");
                if (loaded.Binding != binding)
                    throw new UserDataSyncException("ACCOUNT_BINDING_MISMATCH");
                loaded.ValidateStoredState();
                _state = loaded;
            }
        }).ConfigureAwait(false);
    }

    public Task EnqueueAsync(UserDataReplicaContext context, string kind, string key, JsonElement value) =>
        Task.Run(() =>
        {
            lock (_gate)
            {
                if (!_enabled) throw new UserDataSyncException("DISABLED");
                var state = RequireContext(context);
                Persist(state.Enqueue(kind, key, value, Guid.NewGuid()), _generation, _session.Token);
            }
        });

    public Task ToggleFavoriteAsync(UserDataReplicaContext context, string id) => Task.Run(() => 
    {
        lock (_gate)
        {
            if (!_enabled) throw new UserDataSyncException("DISABLED");
            var state = RequireContext(context);
            // The current value is the last pending favorites operation for the id, or else the
            // stored item. The new value is true unless the current one is JSON true. With neither
            // present, default has no value kind, so true is enqueued.
            var captured = state.Outbox.LastOrDefault(x =>
                x.Kind == "favorites" && x.Key == id);
            var value = captured is null
                ? state.Items.GetValueOrDefault($"favorites:{id}") is { } stored ? stored.Value : default
                : captured.Value;
            Persist(state.Enqueue("favorites", id, JsonSerializer.SerializeToElement(
                value.ValueKind != JsonValueKind.True), Guid.NewGuid()), _generation, _session.Token);
        }
    });

    public Task DecideLegacyFavoritesAsync(
        UserDataReplicaContext context, IReadOnlyCollection<string> ids, bool importFavorites)
    {
        // At most 513 ids are taken, which is enough to detect more than 512 without copying a
        // huge input. The copy is made before the background task runs.
        var captured = importFavorites ? ids.Take(513).ToArray() : [];
        return Task.Run(() =>
        {
        lock (_gate)
        {
            if (!_enabled) throw new UserDataSyncException("DISABLED");
            var state = RequireContext(context);
            // When the choice is no longer pending this returns quietly, even for oversized input.
            if (state.LegacyFavoritesChoice != "pending") return;
            if (captured.Length > 512) throw new InvalidDataException("QUEUE_FULL");
            // Duplicate ids collapse to one entry, each with its own operation id.
            var operationIds = captured.Distinct(StringComparer.Ordinal)
                .ToDictionary(x => x, _ => Guid.NewGuid(), StringComparer.Ordinal);
            Persist(state.DecideLegacyFavorites(importFavorites, operationIds),
                _generation, _session.Token);
        }
        });
    }

    public Task ResolveAsync(
        UserDataReplicaContext context,
        string kind,
        string key,
        bool keepLocal,
        IReadOnlyList<Guid>? expectedOperationIds = null,
        int? expectedCloudVersion = null)
    {
        var capturedIds = expectedOperationIds?.ToArray();
        return Task.Run(() =>
        {
            lock (_gate)
            {
                if (!_enabled) throw new UserDataSyncException("DISABLED");
                var state = RequireContext(context);
                // The caller's expected operation ids must match the outbox operations for this
                // kind and key exactly and in order.
                if (capturedIds is not null && !state.Outbox.Where(x => x.Kind == kind && x.Key == key)
                    .Select(x => x.OperationId).SequenceEqual(capturedIds))
                    throw new UserDataSyncException("STALE_CHOICE");
                // A missing item counts as version 0.
                if (expectedCloudVersion is not null
                    && (state.Items.GetValueOrDefault($"{kind}:{key}")?.Version ?? 0)
                        != expectedCloudVersion)
                    throw new UserDataSyncException("STALE_CHOICE");
                Persist(state.Resolve(kind, key, keepLocal, Guid.NewGuid()),
                    _generation, _session.Token);
            }
        });
    }

    public Task EnqueueActivityAsync(UserDataReplicaContext context, UserDataActivity activity) =>
        Task.Run(() =>
        {
            lock (_gate)
            {
                if (!_enabled) throw new UserDataSyncException("DISABLED");
                if (activity.Platform != "windows") throw new UserDataSyncException("INVALID_PLATFORM");
                Persist(RequireContext(context).EnqueueActivity(activity), _generation, _session.Token);
            }
        });

    public Task SynchronizeAsync(CancellationToken ownerCancellation = default)
    {
        long generation;
        CancellationToken ct;
        Guid id;
        CancellationTokenSource linked;
        lock (_gate)
        {
            // Failures are returned as faulted tasks instead of being thrown synchronously.
            if (!_enabled) return Task.FromException(new UserDataSyncException("DISABLED"));
            if (_closed || _lease.Owner != _owner) return Task.FromException(new UserDataSyncException("STALE_SESSION"));
            if (_state is null) return Task.FromException(new UserDataSyncException("SIGNED_OUT"));
            // A caller joining an existing flight gets its task, so that caller's
            // ownerCancellation has no effect.
            if (_flight is { } flight) return flight.Task;
            id = Guid.NewGuid();
            generation = _generation;
            // The linked token cancels on rebind, on Dispose, or when the owner cancels.
            linked = CancellationTokenSource.CreateLinkedTokenSource(_session.Token, ownerCancellation);
            ct = linked.Token;
            var task = Task.Run(async () =>
            {
                try { await PerformAsync(generation, ct).ConfigureAwait(false); }
                finally
                {
                    // Clears the entry only if it is still this flight, since a rebind may already
                    // have replaced it.
                    lock (_gate) if (_flight?.Id == id) _flight = null;
                    linked.Dispose();
                }
            });
            _flight = (id, task);
            return task;
        }
    }

    /// <summary>
    /// Closing bumps the generation and cancels the session, so running work fails its next
    /// Require. The lease owner is left as it is.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_closed) return;
            _closed = true;
            _generation++;
            _session.Cancel();
            _session.Dispose();
            _state = null;
            _flight = null;
        }
    }
    /// <summary>
    /// Callers must hold the gate. This is the single check that the captured generation still
    /// matches and the replica is still owned and bound.
    /// </summary>
    private UserDataState Require(long generation, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        if (_closed || _lease.Owner != _owner || _generation != generation || _state is null)
            throw new UserDataSyncException("STALE_SESSION");
        return _state;
    }

    /// <summary>
    /// Also checks that the caller's context carries the current epoch and binding, so calls made
    /// against an older bind fail.
    /// </summary>
    private UserDataState RequireContext(UserDataReplicaContext context)
    {
        var state = Require(_generation, _session.Token);
        if (context.Epoch != _epoch || context.Binding != state.Binding)
            throw new UserDataSyncException("STALE_SESSION");
        return state;
    }

    private static byte[] Checked(UserDataHttpReply reply)
    {
        // Any status other than 200 becomes an error code with the retry hint, for example 503
        // gives "HTTP_503".
        if (reply.Status != 200) throw new UserDataSyncException($"HTTP_{reply.Status}", reply.RetryAfter);
        return reply.Data;
    }

    private async Task PullAsync(long generation, CancellationToken ct)
    {
        // At most 1000 pages of 100 changes. The cursor is reread from the persisted state on each
        // page, after the previous page was applied.
        for (var pageCount = 0; pageCount < 1000; pageCount++)
        {
            UserDataState current;
            lock (_gate) current = Require(generation, ct);
            // The request is sent outside the lock, so state is revalidated afterward before it is
            // applied.
            var reply = await _send(current.Binding, "GET",
                $"changes?after={current.Cursor}&limit=100", null, ct).ConfigureAwait(false);
            bool hasMore;
            lock (_gate)
            {
                var state = Require(generation, ct);
                var page = JsonSerializer.Deserialize<UserDataPage>(Checked(reply))
                    ?? throw new UserDataSyncException("INVALID_RESPONSE");
                Persist(state.Apply(page), generation, ct);
                hasMore = page.HasMore;
            }
            if (!hasMore) return;
        }
        throw new UserDataSyncException("PAGE_LIMIT");
    }

    private async Task PerformAsync(long generation, CancellationToken ct)
    {
        // The initial pull must finish before _initialPullComplete is set and before any push.
        await PullAsync(generation, ct).ConfigureAwait(false);
        lock (_gate)
        {
            Require(generation, ct);
            _initialPullComplete = true;
        }
        while (true)
        {
            UserDataState state;
            lock (_gate) state = Require(generation, ct);
            // Outbox operations drain first; activities are sent only when the outbox is empty.
            var operation = state.Outbox.FirstOrDefault();
            var activity = operation is null ? state.Activities.FirstOrDefault() : null;
            if (operation is null && activity is null) return;
            var method = operation is null ? "POST" : "PUT";
            var path = operation is null ? "play-sessions"
                : $"{operation.Kind}/{operation.Key}";
            var body = operation is null
                ? JsonSerializer.SerializeToUtf8Bytes(activity!.Body)
                : JsonSerializer.SerializeToUtf8Bytes(operation.Body);
            var reply = await _send(state.Binding, method, path, body, ct).ConfigureAwait(false);
            lock (_gate) Require(generation, ct);
            // On a conflict the state is refreshed by a pull, and then the sync fails with a
            // conflict code.
            if (reply.Status == 409)
            {
                await PullAsync(generation, ct).ConfigureAwait(false);
                throw new UserDataSyncException(operation is null
                    ? "ACTIVITY_CONFLICT" : "CONFLICT");
            }
            var receipt = JsonSerializer.Deserialize<UserDataChange>(Checked(reply))
                ?? throw new UserDataSyncException("INVALID_RECEIPT");
            operation?.ValidateReceipt(receipt);
            activity?.ValidateReceipt(receipt);
            // The pull after a push must bring back the change that removes the operation. If it
            // is still queued, MISSING_RECEIPT stops the loop from resending it.
            await PullAsync(generation, ct).ConfigureAwait(false);
            lock (_gate)
            {
                var current = Require(generation, ct);
                if (operation is not null &&
                    current.Outbox.Any(x => x.OperationId == operation.OperationId))
                    throw new UserDataSyncException("MISSING_RECEIPT");
                // An activity is acknowledged locally only if it is still queued after the pull.
                if (activity is not null && current.Activities.Contains(activity))
                    Persist(current.AcknowledgeActivity(activity, receipt), generation, ct);
            }
        }
    }

    /// <summary>
    /// The account id uses the hyphenated "D" format, giving root/region/id/replica.json.
    /// </summary>
    private string FilePath(UserDataBinding b) =>
        Path.Combine(_root, b.HomeRegion, b.AccountId.ToString("D"), "replica.json");

    /// <summary>
    /// Callers must hold the gate. The file is written before _state is replaced, so a failed check
    /// or write leaves memory unchanged. The size limit is 2097152 bytes, which is 2 MiB.
    /// </summary>
    private void Persist(UserDataState state, long generation, CancellationToken ct)
    {
        if (Require(generation, ct).Binding != state.Binding)
            throw new UserDataSyncException("ACCOUNT_BINDING_MISMATCH");
        state.ValidateStoredState();
        var json = JsonSerializer.Serialize(state);
        if (System.Text.Encoding.UTF8.GetByteCount(json) > 2097152)
            throw new UserDataSyncException("CACHE_LIMIT");
        if (!AtomicSettingsFile.Write(FilePath(state.Binding), json))
            throw new UserDataSyncException("CACHE_WRITE_FAILED");
        _state = state;
    }
}
