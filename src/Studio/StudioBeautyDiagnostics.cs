/*
 * Collects lock-free counters and running maxima for scheduling and inference activity over a
 * 30-second window. Any thread can record events through Interlocked operations. A periodic caller
 * uses TryDrain, which lets only one caller claim each elapsed window and moves every counter into
 * a snapshot while resetting it to zero.
 */
using System.Threading;

namespace SelvoNor.Studio;

internal readonly record struct StudioBeautyDiagnosticSnapshot(
	long WindowMs,
	long Scheduled,
	long Inferences,
	long QueueAgeMaxMs,
	long InferenceElapsedMaxMs,
	long BusyCoalesced,
	long FlightCoalesced)
{
	/// <summary>
	/// The maxima are not checked here because each is only raised in the same call that increments
	/// its matching count.
	/// </summary>
	internal bool HasActivity => Scheduled != 0 || Inferences != 0 || BusyCoalesced != 0 || FlightCoalesced != 0;
}

internal sealed class StudioBeautyDiagnostics
{
	internal const long WindowMs = 30_000;
	private long _windowStarted;
	private long _scheduled;
	private long _inferences;
	private long _queueAgeMaxMs;
	private long _inferenceElapsedMaxMs;
	private long _busyCoalesced;
	private long _flightCoalesced;

	public StudioBeautyDiagnostics(long now) => _windowStarted = now;

	internal void RecordScheduled(long queueAgeMs)
	{
		Interlocked.Increment(ref _scheduled);
		ObserveMax(ref _queueAgeMaxMs, queueAgeMs);
	}

	internal void RecordInference(long elapsedMs)
	{
		Interlocked.Increment(ref _inferences);
		ObserveMax(ref _inferenceElapsedMaxMs, elapsedMs);
	}

	internal void RecordBusyCoalesced() => Interlocked.Increment(ref _busyCoalesced);

	internal void RecordFlightCoalesced() => Interlocked.Increment(ref _flightCoalesced);

	internal bool TryDrain(long now, out StudioBeautyDiagnosticSnapshot snapshot)
	{
		snapshot = default;
		var started = Volatile.Read(ref _windowStarted);
		// A clock reading earlier than the window start, a window shorter than WindowMs, or losing
		// the compare-exchange to a concurrent drain all return false. For example, started 1000
		// and now 31000 give 30000, which drains.
		if (now < started || now - started < WindowMs ||
			Interlocked.CompareExchange(ref _windowStarted, now, started) != started)
			return false;
		// Each field is exchanged separately, so an event recorded during this sequence may land
		// partly in this snapshot and partly in the next.
		snapshot = new(
			now - started,
			Interlocked.Exchange(ref _scheduled, 0),
			Interlocked.Exchange(ref _inferences, 0),
			Interlocked.Exchange(ref _queueAgeMaxMs, 0),
			Interlocked.Exchange(ref _inferenceElapsedMaxMs, 0),
			Interlocked.Exchange(ref _busyCoalesced, 0),
			Interlocked.Exchange(ref _flightCoalesced, 0));
		return true;
	}

	private static void ObserveMax(ref long target, long value)
	{
		// Negative inputs are clamped to zero, and the loop retries until the stored maximum is at
		// least the value.
		value = Math.Max(0, value);
		var observed = Volatile.Read(ref target);
		while (value > observed)
		{
			var previous = Interlocked.CompareExchange(ref target, value, observed);
			if (previous == observed)
				return;
			observed = previous;
		}
	}
}
