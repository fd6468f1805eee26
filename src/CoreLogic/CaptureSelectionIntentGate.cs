namespace SelvoNor.CoreLogic;

/// <summary>
/// Numbers the user's capture-device selections. Every explicit selection takes a new
/// generation, so work started for an older selection (or an automatic pick made before it)
/// can tell that it has been superseded. A lease is held while the explicit selection runs.
/// </summary>
public sealed class CaptureSelectionIntentGate
{
    private long _generation;
    private int _openExplicitSelections;

    public long CurrentGeneration => Interlocked.Read(ref _generation);

    public bool IsExplicitSelectionInProgress => Volatile.Read(ref _openExplicitSelections) > 0;

    public CaptureSelectionIntentLease BeginExplicitSelection()
    {
        Interlocked.Increment(ref _openExplicitSelections);
        return new CaptureSelectionIntentLease(this, Interlocked.Increment(ref _generation));
    }

    public bool IsCurrentExplicitIntent(long generation) =>
        generation > 0 && generation == CurrentGeneration;

    /// <summary>
    /// An automatic (recovery) publication may go ahead only while no explicit selection runs and
    /// none was made since <paramref name="observedGeneration"/> was read.
    /// </summary>
    public bool CanAutomaticRecoveryPublish(long observedGeneration) =>
        !IsExplicitSelectionInProgress && observedGeneration == CurrentGeneration;

    public bool IsCurrent(CaptureSelectionPublicationIntent intent) =>
        intent.SelectionGeneration == CurrentGeneration;

    public sealed class CaptureSelectionIntentLease : IDisposable
    {
        private CaptureSelectionIntentGate? _gate;

        internal CaptureSelectionIntentLease(CaptureSelectionIntentGate gate, long generation)
        {
            _gate = gate;
            Generation = generation;
        }

        public long Generation { get; }

        public void Dispose()
        {
            var gate = Interlocked.Exchange(ref _gate, null);
            if (gate != null) Interlocked.Decrement(ref gate._openExplicitSelections);
        }
    }
}
