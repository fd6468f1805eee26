using System;
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

/// <summary>
/// Pushes the committed Match Preview choice to the native engine as the
/// recording source.
/// </summary>
internal static class RecordingSourceSync
{
	private static int _lastApplied = -1; // native source already pushed (any state)
	private static int _available = -1;   // engine exports the setter (-1 = unknown)

	/// <summary>
	/// The recording path supports the Match Preview source. The mapping
	/// lives in <see cref="RecordingSourcePolicy"/>.
	/// </summary>
	internal static bool NativeMatchPreviewSupported => true;

	/// <summary>
	/// Probes the engine once for the recording-source export and caches
	/// the result.
	/// </summary>
	internal static bool NativeAvailable
	{
		get
		{
			// The probe result is cached as 1 or 0, so the DLL load and export lookup run at most
			// once unless a failed call resets it.
			if (_available >= 0)
			{
				return _available == 1;
			}
			try
			{
				IntPtr module = NativeLibrary.Load("capture_core.dll");
				_available = NativeLibrary.TryGetExport(module, "cc_set_recording_source", out _) ? 1 : 0;
			}
			catch
			{
				// No engine in this build.
				_available = 0;
			}
			return _available == 1;
		}
	}

	/// <summary>
	/// Raised when the committed Match Preview choice changes. A failing
	/// handler is logged and ignored.
	/// </summary>
	internal static event Action? ChoiceChanged;

	internal static void NotifyChoiceChanged()
	{
		try
		{
			ChoiceChanged?.Invoke();
		}
		catch (Exception ex)
		{
			Logger.Log("RecordingSource", "ChoiceChanged handler failed: " + ex.Message);
		}
	}

	/// <summary>
	/// Pushes the stored Match Preview choice to the engine as the recording
	/// source when it changed. Skipped while recording or without an engine.
	/// </summary>
	internal static void Apply(bool recording)
	{
		if (recording || !NativeAvailable)
		{
			return;
		}

		int stored;
		try
		{
			// Falls back to 2 when the setting is missing or unreadable.
			stored = AppSettings.Instance.Get<int>("recording.source.v1", 2);
		}
		catch
		{
			stored = 2;
		}

		var decision = RecordingSourcePolicy.Decide(
			RecordingSourcePolicy.Parse(stored),
			NativeMatchPreviewSupported,
			recording);

		// Re-push only on change.
		if (decision.NativeSource == _lastApplied)
		{
			return;
		}
		try
		{
			if (Interop.CaptureCore.cc_set_recording_source(decision.NativeSource) >= 0)
			{
				// Recorded only when the engine accepts the value, so a rejected push is retried
				// on the next call.
				_lastApplied = decision.NativeSource;
			}
		}
		catch (EntryPointNotFoundException)
		{
			// A missing export marks the engine unavailable, so later calls return early.
			_available = 0;
		}
		catch (DllNotFoundException)
		{
			// No engine in this build.
		}
	}
}
