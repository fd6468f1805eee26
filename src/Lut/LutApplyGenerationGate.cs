/*
 * Issues ordered leases for LUT work. LutApplyGenerationGate pairs a caller's nonzero renderer
 * epoch with a generation that strictly increases across calls on one gate instance.
 * LutOutputTransitionGate admits one holder at a time until that holder disposes its lease.
 */
namespace SelvoNor.Lut;

internal sealed class LutApplyGenerationGate
{
    private readonly object _sync = new();
    private ulong _generation;

    internal LutApplyLease Next(ulong rendererEpoch)
    {
        // Zero is refused, so a lease never carries the zero epoch that LutNativeApplyResult uses
        // as its default.
        if (rendererEpoch == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(rendererEpoch));
        }

        lock (_sync)
        {
            // The check runs under the lock before the pre-increment, so the counter never wraps
            // to zero; once it reaches the maximum, every later call throws.
            if (_generation == ulong.MaxValue)
            {
                throw new InvalidOperationException("lut_generation_exhausted");
            }

            return new LutApplyLease(rendererEpoch, ++_generation);
        }
    }
}

internal readonly record struct LutApplyLease(
    ulong RendererEpoch,
    ulong Generation);

internal static class LutPreviewOutputPolicy
{
    internal static bool RequiresNeutralPreview(
        bool isRecording,
        bool isReplayRunning) =>
        // UI previews and recording/replay render independent pipelines; LUT coexistence is allowed.
        false;
}

internal sealed class LutOutputTransitionGate
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    internal async ValueTask<LutOutputTransitionLease> EnterAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        return new LutOutputTransitionLease(this);
    }

    private void Exit() => _gate.Release();

    internal sealed class LutOutputTransitionLease : IDisposable
    {
        private LutOutputTransitionGate? _owner;

        internal LutOutputTransitionLease(LutOutputTransitionGate owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Exchange with null means only the first Dispose gets the owner and releases the
        /// semaphore, so disposing twice cannot release it twice.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _owner, null)?.Exit();
    }
}
