/*
 * Captures a display or window the user picked, through a private hardware Direct3D 11 device, and
 * hands its frames to StudioSession.OfferBitmap for one source slot. StartAsync builds the device,
 * a free-threaded frame pool of two buffers and the capture session. FrameArrived then drops any
 * frame that overlaps another or comes too soon. _status is shared under _gate, and DisposeAsync
 * runs only once, unhooking both events before it releases anything.
 */
using System.Runtime.InteropServices;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;

namespace SelvoNor.Studio;

/// <summary>
/// A display or window picked by the user, captured with Windows.Graphics.Capture and offered to
/// one studio source slot at the session frame rate. Status reports the desktop sender counters:
/// State 0 starting, 1 capturing, 2 lost (the item closed), 3 stopped, 4 failed.
/// </summary>
internal sealed class StudioDesktopSource : IAsyncDisposable
{
	private readonly object _gate = new();
	private int _source;
	private int _fps = 30;
	private ulong _epoch;
	private IDirect3DDevice? _device;
	private Direct3D11CaptureFramePool? _pool;
	private GraphicsCaptureSession? _session;
	private GraphicsCaptureItem? _item;
	private byte[] _scratch = Array.Empty<byte>();
	/// <summary>
	/// These are interlocked flags: _closed becomes 1 once, in DisposeAsync, and _processing is 1
	/// while one FrameArrived holds the frame path.
	/// </summary>
	private int _closed, _processing;
	private long _lastOffer;
	private StudioDesktopStatus _status;

	internal bool Closed => Volatile.Read(ref _closed) != 0;

	internal StudioDesktopStatus Status()
	{
		lock (_gate) return _status;
	}

	internal Task StartAsync(GraphicsCaptureItem item, int source, int fps, ulong epoch)
	{
		if (Closed || _session is not null) throw new InvalidOperationException("Desktop source is unavailable.");
		// Only slots 1 to 7 are accepted, so slot 0 is never fed from here; fps must be at least
		// 1.
		if (source is < 1 or >= 8 || fps < 1) throw new ArgumentOutOfRangeException(nameof(source));
		_source = source; _fps = fps; _epoch = epoch; _item = item;
		try
		{
			_device = CreateDevice();
			// The pool is free-threaded, so FrameArrived fires on a capture thread with no
			// dispatcher; the pool is sized from the item's size at start.
			_pool = Direct3D11CaptureFramePool.CreateFreeThreaded(_device, DirectXPixelFormat.B8G8R8A8UIntNormalized, 2, item.Size);
			_pool.FrameArrived += FrameArrived;
			item.Closed += ItemClosed;
			_session = _pool.CreateCaptureSession(item);
			lock (_gate)
			{
				_status.Width = item.Size.Width;
				_status.Height = item.Size.Height;
			}
			_session.StartCapture();
		}
		catch (Exception error)
		{
			// A failure is recorded as state 4 with its HResult before the rethrow; objects
			// already built stay in their fields for DisposeAsync.
			lock (_gate) { _status.State = 4; _status.LastError = error.HResult; }
			throw;
		}
		return Task.CompletedTask;
	}

	private static IDirect3DDevice CreateDevice()
	{
		D3D11.D3D11CreateDevice(null, DriverType.Hardware, DeviceCreationFlags.BgraSupport,
			[FeatureLevel.Level_11_0, FeatureLevel.Level_10_0], out ID3D11Device? device).CheckError();
		using (device)
		using (var dxgi = device!.QueryInterface<IDXGIDevice>())
		{
			Marshal.ThrowExceptionForHR(CreateDirect3D11DeviceFromDXGIDevice(dxgi.NativePointer, out nint inspectable));
			// The WinRT wrapper is built from the raw inspectable pointer, whose own reference is
			// released in finally; the D3D11 and DXGI references end with the using blocks.
			try { return WinRT.MarshalInterface<IDirect3DDevice>.FromAbi(inspectable); }
			finally { Marshal.Release(inspectable); }
		}
	}

	[DllImport("d3d11.dll", ExactSpelling = true)]
	private static extern int CreateDirect3D11DeviceFromDXGIDevice(nint dxgiDevice, out nint graphicsDevice);

	private bool IsCurrent() => !Closed;

	private void ItemClosed(GraphicsCaptureItem sender, object args)
	{
		lock (_gate) _status.State = 2;
	}

	private async void FrameArrived(Direct3D11CaptureFramePool sender, object args)
	{
		// Overlapping frames are dropped rather than queued; the pool keeps only two buffers.
		if (Closed || Interlocked.CompareExchange(ref _processing, 1, 0) != 0)
		{
			// The frame is still taken and disposed, so its buffer goes back to the pool.
			using var skipped = sender.TryGetNextFrame();
			lock (_gate) _status.Dropped++;
			return;
		}
		try
		{
			using var frame = sender.TryGetNextFrame();
			if (frame is null) return;
			var now = Environment.TickCount64;
			// The rate limit works in whole milliseconds: at 30 fps, 1000 / 30 = 33, so a frame
			// that comes 20 ms after the last offer is counted as dropped.
			if (now - _lastOffer < 1000 / _fps)
			{
				lock (_gate) _status.Dropped++;
				return;
			}
			using var bitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(frame.Surface, BitmapAlphaMode.Premultiplied);
			if (Closed) return;
			StudioSession.OfferBitmap(_source, bitmap, _epoch, IsCurrent, ref _scratch, false);
			_lastOffer = now;
			lock (_gate)
			{
				_status.Offered++;
				_status.Width = bitmap.PixelWidth;
				_status.Height = bitmap.PixelHeight;
				// Only the first successful offer moves the state from starting to capturing; a
				// lost or failed state is not overwritten.
				if (_status.State == 0) _status.State = 1;
			}
		}
		catch (Exception error)
		{
			lock (_gate) { _status.State = 4; _status.LastError = error.HResult; }
		}
		finally { Interlocked.Exchange(ref _processing, 0); }
	}

	public ValueTask DisposeAsync()
	{
		if (Interlocked.Exchange(ref _closed, 1) != 0) return ValueTask.CompletedTask;
		if (_item is not null) _item.Closed -= ItemClosed;
		if (_pool is not null) _pool.FrameArrived -= FrameArrived;
		_session?.Dispose();
		_pool?.Dispose();
		_device?.Dispose();
		// Stopped replaces only starting or capturing, so a lost or failed state stays visible.
		lock (_gate) if (_status.State is 0 or 1) _status.State = 3;
		return ValueTask.CompletedTask;
	}
}
