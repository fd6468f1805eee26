using System;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The one session-scoped owner of Studio's managed WASAPI graph resources. Cooperative UI or call-site
/// deadlines cannot prove that an unmanaged CLSID/MMDevice/pin/COM call returned, so an expired
/// generation poisons this domain and makes a new graph unreachable until the process exits.
/// </summary>
public sealed class StudioAudioOwnerDomain
{
    public static StudioAudioOwnerDomain Process { get; } = new();

    public static readonly TimeSpan DefaultOperationDeadline = TimeSpan.FromSeconds(3);

    private readonly object _gate = new();
    /// <summary>
    /// Generation starts at 1 and only Poison increments it, so every captured generation goes
    /// stale on poisoning.
    /// </summary>
    private long _generation = 1;
    private bool _poisoned;
    private string? _poisonReason;

    public bool IsPoisoned { get { lock (_gate) return _poisoned; } }
    /// <summary>
    /// Poisoning is never undone in this type, so recovery requires a new process.
    /// </summary>
    public bool RequiresProcessRestart => IsPoisoned;
    public string? PoisonReason { get { lock (_gate) return _poisonReason; } }

    public long CaptureGeneration()
    {
        lock (_gate)
        {
            ThrowIfPoisoned();
            return _generation;
        }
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
            if (generation != _generation)
                throw new ManagedAudioGraphPoisonedException("Studio audio owner generation was retired.");
        }
    }

    /// <summary>
    /// Runs the publication only while the captured generation is still current and the domain is not poisoned;
    /// otherwise returns false without running it.
    /// </summary>
    public bool TryPublish(long generation, Action publication)
    {
        ArgumentNullException.ThrowIfNull(publication);
        lock (_gate)
        {
            // Publication runs under the lock so poisoning cannot interleave between the check and
            // the publish; it must not call back into this domain in a way that needs another
            // thread to take the lock.
            if (_poisoned || generation != _generation)
                return false;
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
            // The host receives Poison as its callback, so a host deadline expiry poisons this
            // whole domain.
            return new ManagedAudioGraphHost(threadName, Poison, delay);
        }
    }

    /// <summary>
    /// Poisons the domain and retires whichever generation is current. Only the first reason is kept.
    /// </summary>
    public void Poison(string reason)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        lock (_gate)
        {
            // Repeated poisoning keeps the first reason and does not advance the generation again.
            if (_poisoned) return;
            _poisoned = true;
            _poisonReason = reason;
            _generation++;
        }
    }

    private void ThrowIfPoisoned()
    {
        // Callers hold _gate when calling this.
        if (_poisoned)
            throw new ManagedAudioGraphPoisonedException(_poisonReason ?? "Studio audio owner domain is poisoned.");
    }
}
