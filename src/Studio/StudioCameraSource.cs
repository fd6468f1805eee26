/*
 * Opens an auxiliary camera through MediaCapture, picks a color stream and a bounded format, and
 * forwards throttled BGRA frames to StudioSession.OfferBitmap. StartAsync reserves camera
 * ownership and then runs the asynchronous start once. IsCurrent combines the closed flag with the
 * caller's delegate and is checked after each await, so a start that has gone stale aborts.
 * DisposeAsync marks the source closed, clears the native source, waits for the start to finish,
 * and then releases the reader, capture and ownership in that order.
 */
using System.Linq;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;

namespace SelvoNor.Studio;

internal sealed class StudioCameraSource : IAsyncDisposable
{
	private readonly int _source;
	private readonly int _fps;
	private readonly ulong _epoch;
	private readonly Func<bool> _current;
	private MediaCapture? _capture;
	private MediaFrameReader? _reader;
	private Task? _start;
	private IDisposable? _cameraOwnership;
	private int _closed, _processing;
	private long _lastOffer, _lastFrame;
	private long _startedAt;

	internal string DeviceId { get; }
	internal long LastFrame => Interlocked.Read(ref _lastFrame);

	internal bool Closed => Volatile.Read(ref _closed) != 0;
	/// <summary>
	/// Once a frame has arrived, the camera counts as missing after 1500 ms without another. Before
	/// the first frame, it counts as missing only once 2000 ms have passed since startup completed,
	/// and never before startup completes.
	/// </summary>
	internal bool IsMissing =>
		LastFrame != 0 ? Environment.TickCount64 - LastFrame > 1500 :
		_startedAt != 0 && Environment.TickCount64 - _startedAt > 2000;

	private byte[] _scratch = Array.Empty<byte>();

	internal StudioCameraSource(int source, Windows.Devices.Enumeration.DeviceInformation device,
		int fps, ulong epoch, Func<bool> current)
	{
		_source = source; DeviceId = device.Id; _fps = fps; _epoch = epoch; _current = current;
	}

	internal Task StartAsync()
	{
		// Each instance can be started once and never after disposal.
		if (_start is not null || Volatile.Read(ref _closed) != 0)
			throw new InvalidOperationException("Camera owner is unavailable.");
		_cameraOwnership = StudioCameraOwnership.ReserveAuxiliary(DeviceId);
		return _start = StartOwnedAsync();
	}

	private async Task StartOwnedAsync()
	{
		_capture = new MediaCapture();
		await _capture.InitializeAsync(new()
		{
			VideoDeviceId = DeviceId, StreamingCaptureMode = StreamingCaptureMode.Video,
			SharingMode = MediaCaptureSharingMode.ExclusiveControl,
			MemoryPreference = MediaCaptureMemoryPreference.Cpu,
		});
		if (!IsCurrent()) throw new OperationCanceledException();
		// A color VideoRecord stream is preferred, with any color stream as the fallback.
		var source = _capture.FrameSources.Values.FirstOrDefault(s =>
			s.Info.SourceKind == MediaFrameSourceKind.Color &&
			s.Info.MediaStreamType == MediaStreamType.VideoRecord) ??
			_capture.FrameSources.Values.FirstOrDefault(s =>
				s.Info.SourceKind == MediaFrameSourceKind.Color);
		if (source is null) throw new InvalidOperationException("Auxiliary camera has no color source.");
		// Accepts modes up to 1280x720 whose frame rate is at most _fps + 1, so with _fps 30 a 30
		// fps mode passes and a 60 fps mode does not. The largest area wins, and ties go to the
		// higher rate.
		bool Scalar(MediaFrameFormat f) =>
			f.VideoFormat is not null && f.VideoFormat.Width <= 1280 && f.VideoFormat.Height <= 720 &&
			f.FrameRate.Denominator != 0 &&
			(double)f.FrameRate.Numerator / f.FrameRate.Denominator <= _fps + 1;
		var format = source.SupportedFormats.Where(Scalar)
			.OrderByDescending(f => (long)f.VideoFormat.Width * f.VideoFormat.Height)
			.ThenByDescending(f => (double)f.FrameRate.Numerator / f.FrameRate.Denominator)
			.FirstOrDefault();
		if (format is null)
		{
			// A camera whose smallest mode is slightly larger than the bounded
			// preview request must still publish.
			bool Fallback(MediaFrameFormat f) =>
				f.VideoFormat is not null && f.VideoFormat.Width <= 1920 &&
				f.VideoFormat.Height <= 1080 && f.FrameRate.Denominator != 0 &&
				(double)f.FrameRate.Numerator / f.FrameRate.Denominator <= _fps + 1;
			format = source.SupportedFormats.Where(Fallback)
				.OrderByDescending(f => (long)f.VideoFormat.Width * f.VideoFormat.Height)
				.FirstOrDefault();
		}
		if (format is null) throw new InvalidOperationException("Auxiliary camera has no bounded preview format.");
		await source.SetFormatAsync(format);
		if (!IsCurrent()) throw new OperationCanceledException();
		var reader = _reader = await _capture.CreateFrameReaderAsync(
			source, MediaEncodingSubtypes.Bgra8);
		reader.AcquisitionMode = MediaFrameReaderAcquisitionMode.Realtime;
		reader.FrameArrived += FrameArrived;
		if (await reader.StartAsync() != MediaFrameReaderStartStatus.Success || !IsCurrent())
			throw new InvalidOperationException("Auxiliary camera could not start.");
		_startedAt = Environment.TickCount64;
	}

	private bool IsCurrent() => Volatile.Read(ref _closed) == 0 && _current();

	private void FrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
	{
		// The _processing flag drops frames that arrive while one is still being handled, and the
		// sender check ignores events from a reader that is no longer current.
		if (!IsCurrent() || !ReferenceEquals(sender, _reader) ||
			Interlocked.CompareExchange(ref _processing, 1, 0) != 0) return;
		try
		{
			using var reference = sender.TryAcquireLatestFrame();
			using var bitmap = reference?.VideoMediaFrame?.SoftwareBitmap;
			if (bitmap is null || bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
				bitmap.PixelWidth is < 1 or > 1920 || bitmap.PixelHeight is < 1 or > 1080) return;
			var now = Environment.TickCount64;
			// This timestamp is updated before throttling, so IsMissing tracks frame arrival
			// rather than how often frames are offered.
			Interlocked.Exchange(ref _lastFrame, now);
			// Integer throttle interval: with _fps 30, 1000 / 30 = 33 ms between offers.
			if (now - _lastOffer < 1000 / _fps) return;
			StudioSession.OfferBitmap(_source, bitmap, _epoch, IsCurrent, ref _scratch, false);
			_lastOffer = now;
		}
		catch { } finally { Interlocked.Exchange(ref _processing, 0); }
	}

	public async ValueTask DisposeAsync()
	{
		if (Interlocked.Exchange(ref _closed, 1) != 0) return;
		// This runs before waiting on the start, using the next epoch.
		StudioNative.cc_studio_clear_source(_source, _epoch + 1);
		if (_start is not null) try { await _start; } catch { }
		// The exchange means only one caller tears the reader down, and the handler is removed
		// before the reader is stopped.
		var reader = Interlocked.Exchange(ref _reader, null);
		if (reader is not null)
		{
			reader.FrameArrived -= FrameArrived;
			try { await reader.StopAsync(); } catch { }
			reader.Dispose();
		}
		Interlocked.Exchange(ref _capture, null)?.Dispose();
		Interlocked.Exchange(ref _cameraOwnership, null)?.Dispose();
	}
}
