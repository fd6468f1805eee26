using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json.Nodes;
using NAudio.Wave;
using Windows.Graphics.Imaging;

namespace SelvoNor.Studio;

/// <summary>
/// The studio's native program session (capture_core): the process-wide primary binding that the
/// capture and audio services feed, the monotonic clock every source timestamps on, and the
/// output ownership that keeps single-view recording and capture changes out while the studio
/// records, streams or buffers replay.
/// </summary>
internal sealed partial class StudioSession
{
    /// <summary>Stop attempts after the first unconfirmed replay cleanup, and the pause between them.</summary>
    internal const int MaxReplayCleanupRetries = 3;
    internal const int ReplayCleanupRetryDelayMilliseconds = 250;

    private const int PrimaryManagedDomain = 0;
    private const int PrimaryNativeDomain = 1;

    private static readonly object PrimaryGate = new();
    private static StudioSession? _current;
    private static int _outputOwners;
    private static long _bitmapFallbacks;
    private static object? _primaryOwner;
    private static long _primaryGeneration;
    private static bool _primaryNative;
    private static ulong _primaryEpoch;
    private static ulong _audioEpoch;
    private static object? _audioOwner;
    private static long _audioGeneration;
    private static byte[] _primaryScratch = [];
    private static byte[] _audioScratch = [];

    /// <summary>True while a studio session is started.</summary>
    internal static bool IsActive => Volatile.Read(ref _current) is not null;

    /// <summary>True while any studio output (recording, live, replay, virtual camera) holds the encoder.</summary>
    internal static bool HasOutputOwnership => Volatile.Read(ref _outputOwners) != 0;

    /// <summary>Primary frames that reached the program through a bitmap copy rather than the native path.</summary>
    internal static long BitmapFallbacks => Interlocked.Read(ref _bitmapFallbacks);

    /// <summary>Now on the studio clock, in 100 ns units (QueryPerformanceCounter based).</summary>
    internal static long Monotonic100ns() =>
        (long)((Int128)Stopwatch.GetTimestamp() * 10_000_000 / Stopwatch.Frequency);

    /// <summary>
    /// Makes <paramref name="owner"/> the managed primary. A nonzero generation admits only frames
    /// of that capture generation; zero binds the owner while its session is being admitted.
    /// </summary>
    internal static void BindManagedPrimary(object owner, long expectedGeneration)
    {
        lock (PrimaryGate)
        {
            bool changed = !ReferenceEquals(_primaryOwner, owner) || _primaryNative ||
                _primaryGeneration != expectedGeneration;
            _primaryOwner = owner;
            _primaryGeneration = expectedGeneration;
            _primaryNative = false;
            if (changed) PublishPrimaryGeneration(PrimaryManagedDomain);
        }
    }

    /// <summary>Makes <paramref name="owner"/> the primary whose frames reach capture_core natively.</summary>
    internal static void BindNativePrimary(object owner)
    {
        lock (PrimaryGate)
        {
            _primaryOwner = owner;
            _primaryGeneration = 0;
            _primaryNative = true;
            PublishPrimaryGeneration(PrimaryNativeDomain);
        }
    }

    /// <summary>Retires a native presentation generation, only while its owner still holds the primary.</summary>
    internal static void RetireNativePrimary(object owner, ulong sourceGeneration)
    {
        lock (PrimaryGate)
        {
            if (!ReferenceEquals(_primaryOwner, owner) || !_primaryNative || !IsActive) return;
            try { StudioNative.cc_studio_retire_primary_generation(sourceGeneration, PrimaryNativeDomain); }
            catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
        }
    }

    private static void PublishPrimaryGeneration(int domain)
    {
        _primaryEpoch++;
        if (!IsActive) return;
        try { StudioNative.cc_studio_primary_generation(_primaryEpoch, domain); }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
    }

    /// <summary>A managed capture frame for the primary slot, admitted by owner, generation and the caller's check.</summary>
    internal static void OfferPrimary(object owner, SoftwareBitmap bitmap, long generation, Func<bool> admit)
    {
        ulong epoch;
        lock (PrimaryGate)
        {
            if (!IsActive || !ReferenceEquals(_primaryOwner, owner) || _primaryNative ||
                (_primaryGeneration != 0 && _primaryGeneration != generation)) return;
            epoch = _primaryEpoch;
        }
        CountPrimaryIncoming();
        OfferPrimaryBitmap(bitmap, epoch, admit);
    }

    /// <summary>A frame for the primary slot from the capture pipeline's own publication step.</summary>
    internal static void SubmitFrame(SoftwareBitmap bitmap)
    {
        ulong epoch;
        lock (PrimaryGate)
        {
            if (!IsActive || _primaryNative) return;
            epoch = _primaryEpoch;
        }
        OfferPrimaryBitmap(bitmap, epoch, static () => true);
    }

    private static void OfferPrimaryBitmap(SoftwareBitmap bitmap, ulong epoch, Func<bool> admit)
    {
        lock (PrimaryGate)
        {
            OfferBitmap(StudioSceneSource.Camera, bitmap, epoch, admit, ref _primaryScratch, false);
        }
        Interlocked.Increment(ref _bitmapFallbacks);
    }

    /// <summary>
    /// Copies a BGRA8 picture into <paramref name="scratch"/> (grown as needed) and hands it to
    /// capture_core for one source: a still image when <paramref name="still"/>, else a video frame
    /// stamped now. Nothing is offered once <paramref name="current"/> says the offer is stale.
    /// </summary>
    internal static unsafe void OfferBitmap(int source, SoftwareBitmap bitmap, ulong epoch, Func<bool> current,
        ref byte[] scratch, bool still = true)
    {
        if (source is < 0 or >= 8 || bitmap.PixelWidth < 1 || bitmap.PixelHeight < 1) return;
        SoftwareBitmap? converted = null;
        try
        {
            var picture = bitmap;
            if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8)
                picture = converted = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            int length = picture.PixelWidth * picture.PixelHeight * 4;
            if (scratch.Length != length) scratch = new byte[length];
            picture.CopyToBuffer(scratch.AsBuffer());
            if (!current()) return;
            ReadOnlySpan<byte> format = "BGRA\0"u8;
            fixed (byte* data = scratch)
            fixed (byte* name = format)
            {
                if (still)
                    StudioNative.cc_studio_offer_image(source, data, length, picture.PixelWidth, picture.PixelHeight,
                        name, Monotonic100ns(), epoch);
                else
                    StudioNative.cc_studio_offer_video(source, data, length, picture.PixelWidth, picture.PixelHeight,
                        name, Monotonic100ns(), epoch);
            }
        }
        finally
        {
            converted?.Dispose();
        }
    }

    /// <summary>
    /// PCM of the single-view audio graph for the program mix. 16-bit PCM passes as is and 32-bit
    /// float is turned into 16-bit; the block is stamped on the studio clock at its start. A new
    /// owner or feed generation starts a new audio epoch.
    /// </summary>
    internal static unsafe void OfferManagedAudio(object owner, byte[] data, int offset, int count, WaveFormat? format,
        long feedGeneration, Func<bool> current)
    {
        if (format is null || count <= 0 || offset < 0 || count > data.Length - offset || !IsActive) return;
        bool isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat ||
            (format.Encoding == WaveFormatEncoding.Extensible && format.BitsPerSample == 32);
        if (!(isFloat && format.BitsPerSample == 32) && format.BitsPerSample != 16) return;
        lock (PrimaryGate)
        {
            if (!ReferenceEquals(_audioOwner, owner) || _audioGeneration != feedGeneration)
            {
                _audioOwner = owner;
                _audioGeneration = feedGeneration;
                _audioEpoch++;
            }
            int frames = count / format.BlockAlign;
            if (frames == 0) return;
            int bytes = frames * format.Channels * sizeof(short);
            if (_audioScratch.Length < bytes) _audioScratch = new byte[bytes];
            var pcm = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, short>(_audioScratch.AsSpan(0, bytes));
            if (format.BitsPerSample == 16)
                data.AsSpan(offset, bytes).CopyTo(_audioScratch);
            else
            {
                var samples = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, float>(data.AsSpan(offset, frames * format.BlockAlign));
                for (int index = 0; index < pcm.Length; index++)
                    pcm[index] = float.IsFinite(samples[index])
                        ? (short)Math.Clamp((int)(samples[index] * 32767f), short.MinValue, short.MaxValue) : (short)0;
            }
            long start = Monotonic100ns() - frames * 10_000_000L / format.SampleRate;
            if (!current()) return;
            fixed (byte* pointer = _audioScratch)
                StudioNative.cc_studio_offer_audio(pointer, bytes, format.SampleRate, format.Channels, start, _audioEpoch);
        }
    }

    /// <summary>Turns the primary feed of the running session on or off.</summary>
    internal static void SetPrimaryIngest(bool enabled)
    {
        if (!IsActive) return;
        try { StudioNative.cc_studio_set_primary_ingest(enabled ? 1 : 0); }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { }
    }

    /// <summary>The studio outputs' part of the capture diagnostics snapshot.</summary>
    internal static JsonObject CaptureOutputDiagnostics(object vm)
    {
        var snapshot = new JsonObject
        {
            ["studio_active"] = IsActive,
            ["output_ownership"] = HasOutputOwnership,
            ["bitmap_fallbacks"] = BitmapFallbacks,
            ["recording_slot_free"] = StudioRecordingLifetime.CanStart,
            ["replay_slot_free"] = StudioReplayLifetime.CanStart,
        };
        lock (PrimaryGate)
        {
            snapshot["primary_native"] = _primaryNative;
            snapshot["primary_bound"] = _primaryOwner is not null;
            snapshot["primary_epoch"] = _primaryEpoch;
        }
        return snapshot;
    }
}

/// <summary>One studio recording in the process-wide recording slot; done when its file is finished.</summary>
internal sealed class StudioRecordOutput(Task completion)
{
    internal Task Completion { get; } = completion;
}
