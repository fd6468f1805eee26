/*
 * A process-wide fence for Studio audio graphs, built from a generation number and a one-way
 * poisoned flag under a single lock. Callers capture a generation, then check it or publish
 * through TryPublish, whose callback runs inside the lock so poisoning cannot interleave.
 * Poisoning keeps the first reason and bumps the generation, so every captured generation goes
 * stale. After that, capture and host creation throw.
 */
using System;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Global owner of lifetime and generation fencing for every Studio audio graph.
/// Device publication callbacks must run while <see cref="TryPublish(long,Action)"/> holds the owner gate.
/// </summary>
public sealed class StudioAudioOwnerDomain
{
    public static readonly TimeSpan DefaultOperationDeadline = TimeSpan.FromSeconds(3);
    public static StudioAudioOwnerDomain Process { get; } = new();

    private readonly object _gate = new();
    private long _generation = 1;
    private bool _poisoned;
    private string? _poisonReason;

    public bool IsPoisoned { get { lock (_gate) return _poisoned; } }
    public bool RequiresProcessRestart => IsPoisoned;
    public string? PoisonReason { get { lock (_gate) return _poisonReason; } }

    public long CaptureGeneration()
    {
        lock (_gate) { ThrowIfPoisoned(); return _generation; }
    }

    public bool IsCurrent(long generation)
    {
        lock (_gate) return !_poisoned && generation == _generation;
    }

    public void ThrowIfNotCurrent(long generation)
    {
        lock (_gate)
        {
            ThrowIfPoisoned();
            if (generation != _generation) throw new ManagedAudioGraphPoisonedException("Studio audio owner generation was retired.");
        }
    }

    /// <summary>
    /// Returns false without running the callback when poisoned or stale. An exception from the
    /// callback propagates and the lock is released.
    /// </summary>
    public bool TryPublish(long generation, Action publication)
    {
        ArgumentNullException.ThrowIfNull(publication);
        lock (_gate)
        {
            if (_poisoned || generation != _generation) return false;
            publication();
            return true;
        }
    }

    public ManagedAudioGraphHost CreateHost(string threadName, Func<TimeSpan, Task>? delay = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(threadName);
        lock (_gate)
        {
            ThrowIfPoisoned();
            // Hosts receive Poison so that a failing host retires the whole domain.
            return new ManagedAudioGraphHost(threadName, Poison, delay);
        }
    }

    public void Poison(string reason)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        lock (_gate)
        {
            // Only the first reason is kept. Generation changes only here, so it stays 1 until
            // poisoning and is 2 afterwards.
            if (_poisoned) return;
            _poisoned = true;
            _poisonReason = reason;
            _generation++;
        }
    }

    private void ThrowIfPoisoned()
    {
        if (_poisoned) throw new ManagedAudioGraphPoisonedException(_poisonReason ?? "Studio audio owner domain is poisoned.");
    }
}
