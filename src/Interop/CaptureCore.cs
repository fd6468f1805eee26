/*
 * Declares the managed side of the calls into the native capture_core library, covering camera,
 * phone and desktop sources, audio, recording and replay buffers, screenshots, GPU budgeting,
 * video enhancement and diagnostics. Each export is a static partial or extern method. The structs
 * beside the exports use sequential layout so their field order and sizes match what the native
 * side reads or fills. The only managed state is a counter of GPU devices not yet covered by the
 * native budget, changed with Interlocked and read with Volatile, so any thread may touch it.
 * Callbacks reach managed code through delegates that native code is given as function pointers.
 */
using System.Collections.Concurrent;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace SelvoNor.Interop
{
    internal static partial class CaptureCore
    {

        // ============================================================
        // DLL name
        // ============================================================
        private const string DLL = "capture_core";

        /// <summary>
        /// Byte size the GpuCapabilityProbeV1 layout below produces. Five uints take 20 bytes, and
        /// three low/high LUID pairs bring that to 44. Seven ints bring it to 72, which is already
        /// 8-aligned, so DriverUmdVersion needs no padding. Four more ulongs end at 112. Adding,
        /// removing or reordering a field changes this sum, so the constant has to be updated with
        /// the struct.
        /// </summary>
        internal const uint ExpectedGpuCapabilityProbeStructBytes = 112;

        /// <summary>
        /// Shared across threads and never written directly. Each change goes through Interlocked,
        /// and reads go through Volatile.Read, so a reader on another thread sees the latest count.
        /// </summary>
        private static int _uncoveredManagedGpuDevices;

        /// <summary>
        /// True only when the count is exactly zero. The counter is not clamped, so a decrement
        /// with no matching increment leaves it at -1 and this property stays false.
        /// </summary>
        internal static bool ManagedGpuBudgetCoverageComplete =>
            Volatile.Read(ref _uncoveredManagedGpuDevices) == 0;

        /// <summary>
        /// Must be balanced by exactly one RemoveUncoveredManagedGpuDevice for the same device, or
        /// coverage never reads as complete again.
        /// </summary>
        internal static void AddUncoveredManagedGpuDevice() =>
            Interlocked.Increment(ref _uncoveredManagedGpuDevices);

        /// <summary>
        /// Counterpart of AddUncoveredManagedGpuDevice. Calling it more often than Add drives the
        /// count below zero rather than stopping at zero.
        /// </summary>
        internal static void RemoveUncoveredManagedGpuDevice() =>
            Interlocked.Decrement(ref _uncoveredManagedGpuDevices);

        /// <summary>
        /// The native side fills the struct passed by reference. Its StructSize field and
        /// ExpectedGpuCapabilityProbeStructBytes both describe the 112-byte layout, so the three
        /// must agree.
        /// </summary>
        [LibraryImport("capture_core", EntryPoint = "cc_get_gpu_capability_probe_v1")]
        internal static partial int cc_get_gpu_capability_probe_v1(ref GpuCapabilityProbeV1 outProbe);

        /// <summary>
        /// Sequential layout with only uint, int and ulong fields makes the struct blittable, so
        /// the generated marshaller passes a pointer to the caller's copy without converting
        /// fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GpuCapabilityProbeV1
        {
            public uint StructSize, VendorId, DeviceId, SubSysId, Revision;
            /// <summary>
            /// Each LUID is split into an unsigned low part and a signed high part, matching the
            /// Windows LUID layout. The 64-bit value is ((long)high &lt;&lt; 32) | low. For
            /// example, high 0 and low 0x1A2B gives 0x1A2B.
            /// </summary>
            public uint RenderLuidLow; public int RenderLuidHigh;
            public uint HighPerformanceLuidLow; public int HighPerformanceLuidHigh;
            public uint PrimaryDisplayLuidLow; public int PrimaryDisplayLuidHigh;
            public int IsHardwareDevice, HasRenderDevice, FeatureLevel;
            public int VideoDeviceSupported, RenderAdapterOutputCount, HardwareAdapterCount;
            /// <summary>
            /// The int at offset 68 pads the following ulong out to offset 72. Removing it or
            /// swapping its type would shift every later field.
            /// </summary>
            public int CrossAdapterPresentLikely; public ulong DriverUmdVersion;
            /// <summary>
            /// Reserved0 and Reserved1 still count toward the 112 bytes, so they must stay even
            /// when unused.
            /// </summary>
            public ulong DedicatedVideoMemoryBytes, SharedSystemMemoryBytes, Reserved0, Reserved1;
        }

        // ============================================================
        // P/Invoke declarations (blittable; no strings passed by value)
        //
        // Lifetime model: the capture context is intentionally process-lived. It owns borrowed WinUI swap-chain
        // bindings, worker threads, capture sessions, recorders, and encoder/output resources. Repeated init,
        // window teardown, resize, and shutdown calls are safe no-ops while the ABI is initialized. Final release
        // happens in cc_shutdown; there is no borrowed-native-resource handoff to WinUI.
        // ============================================================
        [LibraryImport("capture_core")]
        internal static partial void cc_set_director_audio_owned(int owned);

        // -------- Software/CUDA frozen style VM export --------
        [LibraryImport("capture_core")]
        internal static partial void cc_software_output_destroy(nint context);
        /// <summary>
        /// Writes an opaque native context handle through the out parameter. The read, recipe and
        /// frame exports take that handle, and cc_software_output_destroy accepts it.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_software_output_create(ulong session, out nint context);
        /// <summary>
        /// The byte pointer and length describe a caller-owned buffer. It has to stay pinned, for
        /// example in a fixed block or stackalloc, for the duration of the call.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_output_recipe(nint context, byte* bytes, int length, float strength, float smoothing, ulong revision);
        /// <summary>
        /// Takes only a session id. cc_software_style_end takes the same id, and the set, clear,
        /// strength and frame calls carry a session argument too.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_software_style_begin(ulong session);
        [LibraryImport("capture_core")]
        internal static partial void cc_software_style_end(ulong session);
        /// <summary>
        /// Carries both a generation and a session. Callers can tag each style payload with an
        /// increasing generation, and the clear call takes a generation the same way.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_style_set(byte* bytes, int length, float strength, float smoothing, ulong generation, ulong session);
        [LibraryImport("capture_core")]
        internal static partial int cc_software_style_clear(ulong generation, ulong session);
        [LibraryImport("capture_core")]
        internal static partial int cc_software_style_strength(float strength, ulong session);
        /// <summary>
        /// The buffer size is passed as an unsigned capacity alongside start, stride, width and
        /// height. The pointer must cover at least capacity bytes. The three float adjustments use
        /// the same brightness, contrast and saturation trio as cc_set_bcs.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_style_frame(byte* bytes, uint capacity, int start, int stride, int width, int height, float brightness, float contrast, float saturation, ulong session);
        /// <summary>
        /// Copies into the caller's buffer up to capacity bytes. It also reports a timestamp and a
        /// pending count through out parameters, so a caller can loop while pending stays nonzero.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_output_read(nint context, byte* output, uint capacity, out long timestamp, out int pending);
        /// <summary>
        /// Single-float beauty form. The rects pointer and count describe a float array, and the
        /// output buffer and capacity bound what native code may write back.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_output_frame(nint context, ulong session, byte* input, uint length, int width, int height, long timestamp, float brightness, float contrast, float saturation, float beauty, float* rects, int count, ulong sampleTime, byte* output, uint capacity, out long outputTimestamp);
        /// <summary>
        /// Identical to cc_software_output_frame except that the beauty float becomes a pointer to
        /// PortraitBeautyRecipeNative. The recipe struct has to stay pinned or live on the stack
        /// during the call.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_output_frame_v2(nint context, ulong session, byte* input, uint length, int width, int height, long timestamp, float brightness, float contrast, float saturation, PortraitBeautyRecipeNative* beauty, float* rects, int count, ulong sampleTime, byte* output, uint capacity, out long outputTimestamp);
        [LibraryImport("capture_core")]
        internal static partial void cc_set_face_analysis_enabled(int enabled);
        /// <summary>
        /// Scalar-amount form, tagged with a source generation, a renderer epoch and a sample time.
        /// cc_set_portrait_beauty_v2 replaces the amount with a recipe pointer.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_portrait_beauty(float amount, float* rects, int count, ulong sourceGeneration, ulong rendererEpoch, ulong sampleTime);
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_portrait_beauty_v2(PortraitBeautyRecipeNative* recipe, float* rects, int count, ulong sourceGeneration, ulong rendererEpoch, ulong sampleTime);

        /// <summary>
        /// One int followed by eight floats, 36 bytes with no padding. Version leads the layout, so
        /// any new fields belong after EyeSize to keep existing offsets stable.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PortraitBeautyRecipeNative
        {
            internal int Version;
            internal float Smoothing;
            internal float Lift;
            internal float Warmth;
            internal float Contrast;
            internal float Rosiness;
            internal float SlimFace;
            internal float Jaw;
            internal float EyeSize;
        }
        /// <summary>
        /// Per-session counterpart of cc_set_portrait_beauty. It takes a session id instead of the
        /// source generation and renderer epoch pair.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_beauty_set(float amount,
            float* rects, int count, ulong session, ulong sampleTime);
        /// <summary>
        /// Recipe-pointer form of cc_software_beauty_set. The pointer must address a valid
        /// PortraitBeautyRecipeNative for the whole call.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_software_beauty_set_v2(PortraitBeautyRecipeNative* recipe,
            float* rects, int count, ulong session, ulong sampleTime);

        /// <summary>
        /// Receives the swap chain's native interface pointer as a raw nint. No reference counting
        /// happens on the managed side, so the caller keeps its own reference alive.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_init(nint swapChainNativePtr);

        [LibraryImport("capture_core")]
        internal static partial void cc_shutdown();

        [LibraryImport("capture_core")]
        internal static partial void cc_clear_callbacks();

        /// <summary>
        /// Takes physical pixel sizes plus composition scale. For example, a panel laid out at 800
        /// by 600 with a 1.5 scale is 1200 by 900 physical pixels, passed with scales 1.5 and 1.5.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_resize_swapchain(int physicalWidth, int physicalHeight, float compositionScaleX, float compositionScaleY);

        /// <summary>
        /// Strings are marshalled as UTF-16 pointers. preferDirectShow is an int flag, because
        /// LibraryImport cannot marshal bool without an explicit MarshalAs, and an int keeps the
        /// call blittable.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_capture(
            string deviceName, string devicePath, string winrtDeviceId,
            int width, int height, double fps,
            string preferredPixelFormat,
            int preferDirectShow);

        /// <summary>
        /// Takes no arguments, so it cannot target one particular start request. Compare
        /// cc_abandon_phone_source_start, which takes a request id.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_cancel_capture_start();

        [LibraryImport("capture_core")]
        internal static partial void cc_stop_capture();

        /// <summary>
        /// Returns an int rather than a bool. Callers test for nonzero.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_is_capture_quarantined();

        /// <summary>
        /// Takes a size and a floating-point frame rate. The configuration and access-unit exports
        /// below then feed Annex B byte streams into the same source.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_start_phone_source(int width, int height, double fps);
        /// <summary>
        /// Takes Annex B bytes through a pointer and length. The buffer must stay pinned only for
        /// the duration of the call.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_phone_set_configuration(byte* annexB, int length);
        /// <summary>
        /// Passes the presentation timestamp in microseconds, for example 33,333 for the second
        /// frame at 30 fps. keyFrame is an int flag.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_phone_push_access_unit(byte* annexB, int length, long presentationTimestampUs, int keyFrame);
        [LibraryImport("capture_core")]
        internal static partial void cc_stop_phone_source();

        // Desktop streaming sender export
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static unsafe partial int cc_desktop_sender_start_monitor(
            nint monitorHandle, int maximumWidth, int maximumHeight,
            int fps, int bitrate, nint callback,
            int* outputWidth, int* outputHeight
        );

        /// <summary>
        /// Overload of the export above. It takes a managed delegate and out ints instead of a raw
        /// function pointer and int pointers. Whatever form is used, the delegate must stay
        /// referenced from managed code while native code may call it, because the garbage
        /// collector cannot see native copies of the pointer.
        /// </summary>
        [LibraryImport(DLL)]
        internal static partial int cc_desktop_sender_start_monitor(nint monitorHandle, int maximumWidth,
            int maximumHeight, int fps, int bitrate, DesktopEncodedFrameCallback callback,
            out int outputWidth, out int outputHeight);

        /// <summary>
        /// Returns an int status and takes no arguments, so it acts on the single current desktop
        /// sender.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_desktop_sender_request_keyframe();

        /// <summary>
        /// Returns microseconds as a long, the same unit as the presentationTimestampUs argument of
        /// DesktopEncodedFrameCallback.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial long cc_desktop_sender_monotonic_time_us();

        [LibraryImport("capture_core")]
        internal static partial void cc_desktop_sender_stop();

        [LibraryImport("capture_core")]
        internal static partial double cc_get_measured_fps();

        [LibraryImport("capture_core")]
        internal static partial int cc_get_frame_width();

        [LibraryImport("capture_core")]
        internal static partial int cc_get_frame_height();

        /// <summary>
        /// The result code and the encoding are separate values. The encoding arrives through the
        /// out parameter, so callers check the return value before trusting it.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_source_color_encoding(out int encoding);

        [LibraryImport("capture_core")]
        internal static partial int cc_is_capturing();

        [LibraryImport("capture_core")]
        internal static partial int cc_is_capture_blocked();

        // Native-owned GPU topology and accounting. Every successful register has one release;
        // budget recovery is mandatory and never demotes color/render correctness.

        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_read_gpu_budget_snapshot(
            ref GpuBudgetSnapshotNative snapshot, int resultSize);

        /// <summary>
        /// Writes a registration handle through the out parameter for a raw Direct3D 11 device
        /// pointer. That handle is what cc_gpu_budget_release_device takes.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_gpu_budget_register_device(
            nint d3d11Device, out nint registration);

        /// <summary>
        /// Takes the handle from a successful cc_gpu_budget_register_device.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_gpu_budget_release_device(nint registration);

        /// <summary>
        /// Two uints, then seven ulongs ending at offset 64, then six 4-byte fields, 88 bytes in
        /// total. cc_read_gpu_budget_snapshot also takes a resultSize int, so the native side
        /// receives the caller's size separately from the Size field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GpuBudgetSnapshotNative
        {
            internal uint Size;
            internal uint Version;
            internal ulong ConfigurationGeneration;
            internal ulong SampleSequence;
            internal ulong SampleTimeMilliseconds;
            internal ulong BudgetBytes;
            internal ulong CurrentUsageBytes;
            internal ulong AvailableForReservationBytes;
            internal ulong CurrentReservationBytes;
            /// <summary>
            /// Same split LUID encoding as the capability probe: unsigned low part, signed high
            /// part.
            /// </summary>
            internal uint AdapterLuidLow;
            internal int AdapterLuidHigh;
            internal uint ActiveAdapterCount;
            internal uint CoveredAdapterCount;
            internal int LastResult;
            internal uint Flags;
        }

        /// <summary>
        /// Extends cc_start_phone_source with a long request id. cc_abandon_phone_source_start
        /// takes the same kind of id.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_start_phone_source_ex(int width, int height, double fps, long requestId);

        [LibraryImport("capture_core")]
        internal static partial void cc_abandon_phone_source_start(long requestId);

        /// <summary>
        /// Uses classic DllImport because a StringBuilder [Out] buffer needs runtime marshalling.
        /// bufferLength should equal the builder's Capacity in UTF-16 chars so native writes stay
        /// inside it.
        /// </summary>
        [DllImport("capture_core", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static extern void cc_get_pixel_format([Out] StringBuilder buffer, int bufferLength);

        /// <summary>
        /// Same StringBuilder pattern as cc_get_pixel_format, with the length counted in UTF-16
        /// chars because of CharSet.Unicode.
        /// </summary>
        [DllImport("capture_core", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static extern void cc_get_output_pixel_format([Out] StringBuilder buffer, int bufferLength);

        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_capture_ex(
            string deviceName, string devicePath, string winrtDeviceId,
            int width, int height, double fps,
            string requestedSubtype,
            int preferDirectShow);

        /// <summary>
        /// Adds a rational frame rate next to the double. For example, 60000 over 1001 expresses
        /// about 59.94 fps exactly, where the double alone would be rounded. It also splits the
        /// subtype into input and output strings.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_capture_ex2(
            string deviceName, string devicePath, string winrtDeviceId,
            int width, int height, double fps, int fpsNumerator, int fpsDenominator,
            string requestedInputSubtype, string requestedOutputSubtype, int preferDirectShow);

        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_audio(string deviceId, int isCaptureCard);

        /// <summary>
        /// Takes an expected generation, a device id and a delay in milliseconds. The uint delay
        /// cannot be negative.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_restart_audio_if_generation(
            ulong expectedGeneration,
            string deviceId,
            int isCaptureCard,
            uint delayMs);

        [LibraryImport("capture_core")]
        internal static partial void cc_stop_audio();

        /// <summary>
        /// Returns the format through three out ints. The int result is a separate status code.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_get_audio_format(out int sampleRate, out int bitsPerSample, out int channels);

        /// <summary>
        /// Blittable out struct. Five longs take 40 bytes, then one float and three ints give 56
        /// bytes with no padding.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_get_audio_metrics(out AudioMetrics metrics);

        [LibraryImport("capture_core")]
        internal static partial float cc_get_audio_level();

        [LibraryImport("capture_core")]
        internal static partial long cc_get_audio_render_write_count();

        [StructLayout(LayoutKind.Sequential)]
        internal struct AudioMetrics
        {
            internal long CallbackCount;
            internal long CapturedFrames;
            internal long NonSilentFrames;
            internal long RenderWriteCount;
            internal long RenderedFrames;
            internal float MaxRms;
            internal int SampleRate;
            internal int Channels;
            internal int BitsPerSample;
        }

        /// <summary>
        /// A blittable float array marked [Out] is pinned and written in place. capacity should not
        /// exceed values.Length, or native writes can run past the array.
        /// </summary>
        [DllImport("capture_core", CallingConvention = CallingConvention.StdCall)]
        internal static extern int cc_get_audio_channel_rms(
            [Out] float[] values,
            int capacity,
            out int activeStereoPair);

        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial void cc_set_audio_render_device(string deviceId);

        /// <summary>
        /// The device struct holds ByValTStr strings and is not blittable. The runtime copies each
        /// element back after the call, so maxCount should not exceed the array length.
        /// </summary>
        [DllImport("capture_core", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static extern int cc_enumerate_audio_render_devices(
            [Out] CC_AudioRenderDevice[] outDevices,
            int maxCount);

        /// <summary>
        /// StringBuilder buffer sized by capacity, in UTF-16 chars.
        /// </summary>
        [DllImport("capture_core", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static extern int cc_get_audio_render_endpoint(
            [Out] StringBuilder destination,
            int capacity);

        /// <summary>
        /// Four out floats, filled in the order left, right, left peak, right peak.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_get_audio_stereo_levels(out float outLeft, out float outRight,
                                                             out float outPeakL, out float outPeakR);

        /// <summary>
        /// Int flag, so 0 and nonzero stand in for false and true without bool marshalling.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_set_muted(int muted);

        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_gain(float gain);

        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_input_gain(float gain);

        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_volume(float scalar);

        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_limiter_enabled(int enabled);

        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_channel_mode(int mode);

        /// <summary>
        /// Takes the threshold in decibels. Because it is a float in dB, -60 is a valid value.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_noise_gate_db(float thresholdDb);

        /// <summary>
        /// Signed milliseconds, so a negative offset can be passed. The monitor delay setter below
        /// takes an int as well.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_record_delay_ms(int offsetMs);

        [LibraryImport("capture_core")]
        internal static partial void cc_set_audio_monitor_delay_ms(int delayMs);

        /// <summary>
        /// Oldest recording start form. It takes only bitrate and audio format, and has no owner
        /// id.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_recording(
            string outputPath, uint videoBitrate,
            int audioSampleRate, int audioBitsPerSample, int audioChannels);

        /// <summary>
        /// Adds an out ownerId to the basic start. cc_stop_recording_checked takes a ulong of the
        /// same name, and cc_get_recording_owner_id returns one.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_recording_checked(
            string outputPath, uint videoBitrate,
            int audioSampleRate, int audioBitsPerSample, int audioChannels,
            out ulong ownerId);

        /// <summary>
        /// The checked start plus a sourceGeneration ulong, the same kind of value the
        /// presentation-generation exports take.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_recording_for_presentation_checked(
            string outputPath, uint videoBitrate,
            int audioSampleRate, int audioBitsPerSample, int audioChannels,
            ulong sourceGeneration,
            out ulong ownerId);

        /// <summary>
        /// Extended form with codec, rate-control mode, target size, maximum output fps, audio
        /// bitrate and an audio delay. All of these are plain ints or doubles, so the call stays
        /// blittable apart from the path string.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_recording_ex(
            string outputPath, uint videoBitrate,
            int codec, int rateControlMode,
            int targetWidth, int targetHeight, double maxOutputFps,
            int audioSampleRate, int audioBitsPerSample, int audioChannels,
            uint audioBitrateBps, int audioDelayMs,
            out ulong ownerId);

        /// <summary>
        /// The extended start with an added sourceGeneration, placed just before ownerId.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_start_recording_for_presentation_ex(
            string outputPath, uint videoBitrate,
            int codec, int rateControlMode,
            int targetWidth, int targetHeight, double maxOutputFps,
            int audioSampleRate, int audioBitsPerSample, int audioChannels,
            uint audioBitrateBps, int audioDelayMs,
            ulong sourceGeneration,
            out ulong ownerId);

        /// <summary>
        /// Returns two int flags through out parameters and a vendor string through a
        /// StringBuilder. vendorCap bounds the builder in UTF-16 chars.
        /// </summary>
        [DllImport("capture_core", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        internal static extern int cc_probe_video_encoders(
            out int outHevcHw, out int outAv1Hw,
            [Out] StringBuilder outVendor, int vendorCap);

        [LibraryImport("capture_core")]
        internal static partial void cc_stop_recording();

        /// <summary>
        /// Checked stop keyed by the owner id from a checked start. It returns an int status, where
        /// cc_stop_recording returns nothing.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_stop_recording_checked(ulong ownerId);

        [LibraryImport("capture_core")]
        internal static partial ulong cc_get_recording_owner_id();

        [LibraryImport("capture_core")]
        internal static partial void cc_pause_recording();

        [LibraryImport("capture_core")]
        internal static partial void cc_resume_recording();

        [LibraryImport("capture_core")]
        internal static partial int cc_is_recording();

        [LibraryImport("capture_core")]
        internal static partial int cc_get_capture_backend();

        /// <summary>
        /// Int flag for holding the unprocessed frame in preview.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_set_preview_hold_original(int hold);

        /// <summary>Recording-source selector: 0=Enhanced, 1=Standard, 2=Raw.</summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_set_recording_source(int source);

        /// <summary>
        /// Getter for the same 0, 1, 2 selector set by cc_set_recording_source.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_get_recording_source();

        /// <summary>Production diagnostic toggle for the built-in NV12 test pattern.</summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_debug_set_test_pattern(int enabled);

        /// <summary>Bounded BGRA peek of the latest captured frame (for the
        /// production capture probes + frame-invariant guard). Returns 1 + fills the buffer
        /// on success; 0 when no frame / genuinely undersized; 2 with required dims in
        /// out params when the caller's buffer was too small (snapshot never exposed).</summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_peek_latest_bgra(
            byte* dst, int dstCapacity,
            int* outWidth, int* outHeight, int* outLength);

        /// <summary>Bounded LUMA8 peek of the latest captured frame.</summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_peek_latest_luma(
            byte* dst, int dstCapacity,
            int* outWidth, int* outHeight, int* outLength);

        // Monitor feed. Disabled by default. A monotonic generation counter is
        // published only after the staging mapping has finished its bounded copy. Normal
        // capture no longer retains a second COPY_DEST texture merely to satisfy probes.
        [LibraryImport("capture_core")]
        internal static partial void cc_set_monitor_analysis_enabled(int enabled);

        /// <summary>
        /// Ulong counter. It can be polled cheaply before paying for cc_copy_monitor_sample.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial ulong cc_get_monitor_generation();

        /// <summary>
        /// All outputs are raw pointers, so the caller supplies stack or pinned storage for width,
        /// height, generation and sample time, along with a uint pixel buffer bounded by capacity.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_copy_monitor_sample(
            uint* pixels, int capacity,
            int* width, int* height,
            ulong* generation, ulong* sampleTime);

        /// <summary>
        /// Admit, retire and is-current all take one generation ulong and return int, so the
        /// current state is tested for nonzero.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_admit_presentation_generation(ulong generation);

        [LibraryImport("capture_core")]
        internal static partial int cc_retire_presentation_generation(ulong generation);

        [LibraryImport("capture_core")]
        internal static partial int cc_is_presentation_generation_current(ulong generation);

        /// <summary>
        /// Presentation-scoped form of cc_set_external_output. The generation comes first, then the
        /// same panel, size and scale arguments.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_set_external_output_for_presentation(
            ulong generation, nint panel, int width, int height,
            float scaleX, float scaleY);

        [LibraryImport("capture_core")]
        internal static partial int cc_has_external_output_for_presentation(ulong generation);

        /// <summary>
        /// Returns a ulong age for the given generation. cc_external_frame_age is the same without
        /// a generation.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial ulong cc_external_frame_age_for_presentation(ulong generation);

        /// <summary>
        /// The panel is a raw nint. Size and scale follow the physical-pixel and composition-scale
        /// convention of cc_resize_swapchain.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_set_external_output(nint panel, int width, int height, float scaleX, float scaleY);

        [LibraryImport("capture_core")]
        internal static partial int cc_has_external_output();

        [LibraryImport("capture_core")]
        internal static partial ulong cc_external_frame_age();

        /// <summary>Capture/process BCS (preview + recording). All start neutral 0/1/1.</summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_set_bcs(float brightness, float contrast, float saturation);

        /// <summary>Preview scale mode: 0 = stretch-to-fill (16×16, default), 1 =
        /// aspect-fit (programmatic viewport + matched cursor transform, exact GPU scale floor).</summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_set_scale_mode(int mode);

        // CRT-agnostic color pipeline version. The enhanced-graphs build and the
        // main app are DIFFERENT DLLs — the libraries define their own globals and never see the
        // same value. Each side reads the native process-global back and resyncs when the
        // GENERATION changes. First writes the agreed production pipeline version: 1=rec709, 2=rec2020
        // (SetColorPipelineVersion(1) initialized the native value but did NOT bump the generation,
        // so the main app — which only adopted the native value when the generation changed —
        // kept the default 2 while enhanced-graphs resynced to 1 for the SAME user action).
        [LibraryImport("capture_core")]
        internal static partial void cc_set_color_pipeline_version(int version);
        /// <summary>
        /// Read side of the process-global version described above. It returns the int last set
        /// through cc_set_color_pipeline_version.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_get_color_pipeline_version();

        /// <summary>Production audio bridge: every WASAPI source converts to canonical 48 kHz
        /// stereo float and feeds this native recorder. Owned-pointer contract — deterministic
        /// around start/stop. NativeAudioFeeder forwards here.</summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_feed_audio_sample(byte* pcmData, int length, long timestamp100ns);

        /// <summary>
        /// Unchecked replay start. Like cc_start_recording it returns no owner id.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static unsafe partial int cc_replay_start(
            string outputPath, uint videoBitrate,
            int audioSampleRate, int audioBits, int audioChannels);

        /// <summary>
        /// Checked replay start. The ownerId it writes is the kind of value cc_replay_stop_checked
        /// takes.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_replay_start_checked(
            string outputPath, uint videoBitrate,
            int audioSampleRate, int audioBits, int audioChannels,
            out ulong ownerId);

        /// <summary>
        /// Checked replay start tied to a sourceGeneration, parallel to the presentation form of
        /// recording.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_replay_start_for_presentation_checked(
            string outputPath, uint videoBitrate,
            int audioSampleRate, int audioBits, int audioChannels,
            ulong sourceGeneration,
            out ulong ownerId);

        /// <summary>
        /// Extended replay start, with arguments in the same order as cc_start_recording_ex.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_replay_start_ex(
            string outputPath, uint videoBitrate,
            int codec, int rateControlMode,
            int targetWidth, int targetHeight, double maxOutputFps,
            int audioSampleRate, int audioBits, int audioChannels,
            uint audioBitrateBps, int audioDelayMs,
            out ulong ownerId);

        /// <summary>
        /// Extended replay start with sourceGeneration, mirroring
        /// cc_start_recording_for_presentation_ex.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_replay_start_for_presentation_ex(
            string outputPath, uint videoBitrate,
            int codec, int rateControlMode,
            int targetWidth, int targetHeight, double maxOutputFps,
            int audioSampleRate, int audioBits, int audioChannels,
            uint audioBitrateBps, int audioDelayMs,
            ulong sourceGeneration,
            out ulong ownerId);

        [LibraryImport("capture_core")]
        internal static partial void cc_replay_stop();

        /// <summary>
        /// Returns an int status for a stop keyed by owner id.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_replay_stop_checked(ulong ownerId);

        [LibraryImport("capture_core")]
        internal static partial ulong cc_get_replay_owner_id();

        [LibraryImport("capture_core")]
        internal static partial int cc_replay_is_recording();

        // --- Highlight Recorder (native C++) ---
        [LibraryImport("capture_core")]
        internal static partial void cc_highlight_enable(int enabled);

        /// <summary>
        /// Audio and visual sensitivity are separate floats.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_highlight_set_sensitivity(float audioSensitivity, float visualSensitivity);

        [LibraryImport("capture_core")]
        internal static partial void cc_highlight_trigger_manual();

        /// <summary>
        /// Feeds one RMS value per call as a float.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_highlight_feed_audio_rms(float rms);

        /// <summary>
        /// Cooldown is in whole seconds.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial void cc_highlight_set_cooldown(int seconds);

        // ============================================================
        // P/Invoke declarations — effective NV12 preview format (Reliability V1)
        // ============================================================
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_effective_preview_output_format(
            out int outWidth, out int outHeight, out double outFps);

        // ============================================================
        // P/Invoke declarations — screenshots (native C++)
        // ============================================================
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_capture_screenshot(string outputPath);

        /// <summary>
        /// Writes the saved image's size through out ints. The CcEEnhancedScreenshot constants
        /// below are negative ints of the same type this export returns.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_capture_enhanced_screenshot(string outputPath,
                                                         out int outWidth, out int outHeight);

        /// <summary>
        /// Same shape as the enhanced screenshot call: a UTF-16 path and out width and height.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int cc_capture_raw_screenshot(string outputPath,
                                                              out int outWidth, out int outHeight);

        // Active-source content evidence. It identifies the captured FG+NR output timeline,
        // not the swapchain: present/vsync cadence deliberately cannot redefine source freshness.
        internal const int CcEEnhancedScreenshotInactive = unchecked((int)0x80041E01);
        /// <summary>
        /// Like the constant above it, the unchecked cast keeps the 32-bit pattern and yields a
        /// negative int, which is the type the screenshot exports return.
        /// </summary>
        internal const int CcEEnhancedScreenshotTimeout = unchecked((int)0x80041E02);
        /// <summary>
        /// The struct is passed by reference together with an int size, the same pattern as
        /// cc_read_gpu_budget_snapshot.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_frame_content_evidence(
            ref FrameContentEvidenceNative evidence, int resultSize);

        [LibraryImport("capture_core")]
        internal static partial void cc_preview_virtual_camera_set_enhanced(int enhancedOutput);

        /// <summary>
        /// Takes a raw window handle as nint.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_set_preview_window_v1(nint hwnd);

        /// <summary>
        /// Takes a LUID in the same split form the probes report, an unsigned low part and a signed
        /// high part.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_set_preferred_gpu_adapter_luid_v1(uint luidLow, int luidHigh);

        /// <summary>
        /// The caller supplies the dump buffer and its size. outBytesRead reports how much was
        /// written, and isMs213xs is an int flag.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static unsafe partial int cc_read_firmware_dump(
            string devicePath, int isMs213xs, byte* dumpBuffer, int bufferSize, out int outBytesRead);

        // ============================================================
        // P/Invoke declarations — V2.1 video enhancement
        // ============================================================
        [StructLayout(LayoutKind.Sequential)]
        internal struct VideoEnhancementConfigV21
        {
            /// <summary>
            /// All 52 fields are 4 bytes, giving 128 bytes up to TemporalStability and 208 bytes in
            /// total. Appending after CustomExclusionH keeps every earlier offset unchanged, while
            /// inserting in the middle would shift them.
            /// </summary>
            public uint StructSize;
            public int Enabled;
            public int Preset;
            public int ResolutionMode;
            public int DualPassMode;
            public int HdrInputMode;
            public int AaPlacement;
            /// <summary>
            /// Existing values for CompareMode are only 0 and 1.
            /// </summary>
            public int CompareMode;       // 0 Graph | 1 Original
            public int RotationQuarterTurns;
            public int ColorEncoding;
            public float SplitPosition;
            public float CleanDenoise;
            public float CleanDeband;
            public int CleanFxaa;
            public float DetailSharpness;
            public float DetailAntiRinging;
            public float HudTextProtection;
            public float SkinProtection;
            public int PictureEnabled;
            public int PictureAutomatic;
            public float PictureAutoAmount;
            public float PictureStrengthMix;
            public float ShadowLift;
            public float HighlightProtect;
            public float Clarity;
            public float Vibrance;
            public float ChromaKeep;
            public float HueShift;
            public float NeutralBalance;
            public float LumaKeep;
            public float LocalCompression;
            public float TemporalStability;

            // Additions
            public int CleanLayerCount;
            public float CleanLayer0Denoise;
            public float CleanLayer0Deband;
            public float CleanLayer0Weight;
            public float CleanLayer1Denoise;
            public float CleanLayer1Deband;
            public float CleanLayer1Weight;
            public float CleanLayer2Denoise;
            public float CleanLayer2Deband;
            public float CleanLayer2Weight;
            public int SecondPassDetailEnabled;
            public float SecondPassSharpness;
            public float SecondPassAntiRinging;
            public int FrameGenMode;
            public int ExclusionZonePreset;
            public int ShowExclusionOutline;
            public float CustomExclusionX;
            public float CustomExclusionY;
            public float CustomExclusionW;
            public float CustomExclusionH;
        }

        // Wave-2 AA / SR / FG modes and settings.
        [StructLayout(LayoutKind.Sequential)]
        internal struct VideoEnhancementWave2ConfigV1
        {
            /// <summary>
            /// Twenty 4-byte fields, 80 bytes. Reserved0 keeps the size even if the last setting is
            /// unused.
            /// </summary>
            public uint StructSize;
            public int AaAlgorithm;
            public int AaQuality;
            public int AaTemporalMode;
            public int SrTargetTier;
            public int SrMotionSource;
            public int SrQualityTier;
            public int SrDownscaleBackTarget;
            public int FgPerfMode;
            public int FgStrictPacing;
            public int FgAutoMultiplier;
            public int FgCadenceRepair;
            public int FgAutoHudLock;
            public int FgOfAlgorithm;
            public int FgHaloGuard;
            public int FgMotionQuality;
            public int FgLowLatency;
            public int FgSceneCutGuard;
            public int DisplayRefreshHz;
            public int Reserved0;
        }

        // Read-only mode/cost actually activated by SetVideoEnhancementWave2. Defaults intentionally
        // remain conservative; MTGA Performance + Guaranteed is a cap, not a promise of 2x.
        [StructLayout(LayoutKind.Sequential)]
        internal struct VideoEnhancementWave2DiagnosticsV1
        {
            /// <summary>
            /// Fourteen 4-byte fields end at offset 56, which is 8-aligned, so the three doubles
            /// follow without padding. The total is 80 bytes.
            /// </summary>
            public uint StructSize;
            public int EffectiveSrWidth;
            public int EffectiveSrHeight;
            public int EffectiveDownscaleWidth;
            public int EffectiveDownscaleHeight;
            public int EffectiveMultiplier;
            public int DisplayRefreshHz;
            public int ActiveAaAlgorithm;
            public int ActiveAaTemporal;
            public int ActiveOfAlgorithm;
            public int CadenceRepairActive;
            public int SceneCutBypassCount;
            public int WhipPanBypassCount;
            public uint MaxTextureExtent;
            public double BaseRenderMs;
            public double NrMs;
            public double FgMs;
        }


        /// <summary>
        /// The config is passed with `in`, so managed code sends a read-only reference and does not
        /// copy the 208 bytes. The renderer epoch travels with it as a separate argument.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_preview_video_enhancement_v21(
            in VideoEnhancementConfigV21 config, ulong rendererEpoch);

        /// <summary>
        /// StructSize is not the first field here. Six ulongs and six doubles fill the first 96
        /// bytes, StructSize sits at offset 96, and eight ints follow, giving 132 bytes padded to
        /// 136.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct VideoEnhancementDiagnosticsV21
        {
            public ulong ActiveEpoch;
            public ulong TotalResets;
            public ulong EnhancedPresents;
            public ulong BypassedFrames;
            public ulong OccludedSkips;
            public ulong BusySkips;
            public ulong StyleYieldFrames;
            public double SubmittedFps;
            public double Low1PercentFps;
            public double GpuMeanMs;
            public double GpuP95Ms;
            public double EstimatedWorkingMiB;
            public uint StructSize;
            public int HardwareSupported;
            public int ActiveMode;
            public int LastResetReason;
            public int BudgetSuspended;
            public int SrPassCount;
            public int WorkingWidth;
            public int WorkingHeight;
        }

        /// <summary>
        /// Twelve 4-byte fields, then three ulongs, three doubles, two ints and three ulongs, 128
        /// bytes with no interior padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WindowsProEnhancementDiagnosticsV1
        {
            public uint StructSize;
            public int ActiveSrEngine;
            public int RtxVsrDriverSupported;
            public int RtxTrueHdrDriverSupported;
            public int RtxTrueHdrActive;
            public int ActiveFrameGenMultiplier;
            public int ActiveFrameGenAlgorithm;
            public int FrameGenPausedByCompare;
            public int ActiveGpuPriority;
            public int ActiveDisplaySyncMode;
            public int EffectiveOutputWidth;
            public int EffectiveOutputHeight;
            public ulong DuplicateFramesRemoved;
            public ulong SyntheticFramesPresented;
            public ulong UniqueSourceFrames;
            public double SourceUniqueFps;
            public double OpticalFlowGpuMs;
            public double RtxVsrGpuMs;
            public int ActiveExclusionZoneCount;
            public int BudgetDegradeLevel;
            /// <summary>
            /// Packs independent flags into one ulong. Test with masks, for example (status &amp;
            /// 0b100) != 0 for bit2, rather than comparing the whole value.
            /// </summary>
            public ulong AiDetailStatus;     // bit0 runtime, bit1 model-present, bit2 capability-OK
            public ulong RtxVideoSdkFlags;   // bit0 RtxVSR-V2, bit1 EnhancedCompression-V2
            public ulong AmdFrcFramesUsed;
        }

        /// <summary>
        /// The native side fills the struct through ref. Callers read the fields after a call whose
        /// int result they have checked.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_preview_video_enhancement_diagnostics_v21(
            ref VideoEnhancementDiagnosticsV21 outDiag);

        /// <summary>
        /// Fills GpuHardwareProbeV21 by reference. Only GetAdapterName turns its fixed name bytes
        /// into a string.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_gpu_hardware_probe_v21(
            ref GpuHardwareProbeV21 outProbe);

        /// <summary>
        /// The ulong comes first at offset 0. Eleven ints and three uints follow, then the 128-byte
        /// name, ending at 192, which keeps the 8-byte alignment without tail padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct GpuHardwareProbeV21
        {
            public ulong DedicatedVideoMemoryBytes;
            public uint StructSize;
            public uint VendorId;
            public uint DeviceId;
            public int IsHardwareAdapter;
            public int IsIntegratedAdapter;
            public int HasDiscreteAdapterOnSystem;
            public int RunningOnIntegratedWithDiscrete;
            public int AllowTearingSupported;
            public int NvidiaNvapiPresent;
            public int NvidiaRtxVsrProbeReady;
            public int NvidiaNvofPresent;
            public int AmdAmfPresent;
            public int AmdFsrRuntimePresent;
            public int Reserved0;
            public unsafe fixed byte AdapterNameUtf8[128];

            /// <summary>
            /// Finds the name's length by scanning for the first zero byte, stopping at 128 if none
            /// appears. For example, bytes 'G','P','U',0 give n = 3 and the string "GPU". A zero
            /// first byte returns string.Empty. A multibyte character cut at 128 decodes as a
            /// replacement character.
            /// </summary>
            public readonly unsafe string GetAdapterName()
            {
                fixed (byte* name = AdapterNameUtf8)
                {
                    int n = 0;
                    while (n < 128 && name[n] != 0)
                    {
                        n++;
                    }

                    return n > 0 ? Encoding.UTF8.GetString(name, n) : string.Empty;
                }
            }
        }

        /// <summary>
        /// Takes a pipe name as UTF-16 and an int flag. cc_preview_virtual_camera_set_enhanced
        /// changes the same flag later.
        /// </summary>
        [LibraryImport("capture_core", StringMarshalling = StringMarshalling.Utf16)]
        internal static unsafe partial int cc_preview_virtual_camera_start(
            string pipe, int enhancedOutput);

        /// <summary>
        /// Fills a caller buffer bounded by capacity and returns a long time through out.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_preview_virtual_camera_read(
            byte* bytes, int capacity, out long time);

        [LibraryImport("capture_core")]
        internal static partial int cc_preview_virtual_camera_stop();
        /// <summary>
        /// The wave-2 config is passed with `in`, read-only and uncopied, and tagged with the
        /// renderer epoch, the same way as the V2.1 call.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_video_enhancement_wave2_v1(
            in VideoEnhancementWave2ConfigV1 config, ulong rendererEpoch);

        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_video_enhancement_wave2_diagnostics_v1(
            ref VideoEnhancementWave2DiagnosticsV1 outDiag);
        /// <summary>
        /// The LUT bytes and length describe a pinned buffer. Generation and renderer epoch tag the
        /// upload, and cc_get_lut_renderer_epoch reads the current epoch.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_lut_canonical(byte* bytes, int length, float strength, ulong generation, ulong rendererEpoch);

        /// <summary>
        /// Same as cc_set_lut_canonical with an extra skin smoothing float before the generation.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_lut_portrait_canonical(byte* bytes, int length, float strength, float skinSmoothingAmount, ulong generation, ulong rendererEpoch);

        /// <summary>
        /// Takes the same generation and epoch pair as the set calls, so a clear can be matched to
        /// an upload.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_clear_lut(ulong generation, ulong rendererEpoch);

        [LibraryImport("capture_core")]
        internal static partial int cc_set_lut_strength(float strength, ulong rendererEpoch);

        [LibraryImport("capture_core")]
        internal static partial int cc_set_preview_fxaa(int enabled, ulong rendererEpoch);

        [LibraryImport("capture_core")]
        internal static partial int cc_set_preview_cas(float amount, ulong rendererEpoch);

        /// <summary>
        /// Returns the epoch value that the set, clear, FXAA and CAS calls take as rendererEpoch.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial ulong cc_get_lut_renderer_epoch();

        [LibraryImport("capture_core")]
        internal static partial int cc_is_lut_hardware_supported();

        /// <summary>
        /// Takes an int reason code and an epoch. The diagnostics struct reports LastResetReason
        /// and TotalResets.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static partial int cc_reset_preview_video_enhancement_v21(int resetReason, ulong rendererEpoch);

        // ============================================================
        // Windows Pro renderer-topology controls
        [StructLayout(LayoutKind.Sequential)]
        internal struct WindowsProEnhancementConfigV1
        {
            /// <summary>
            /// Forty 4-byte fields, 160 bytes. Zone 0 keeps only shape and feather, while extra
            /// zones 1 to 3 each carry x, y, width, height, shape and feather.
            /// </summary>
            public uint StructSize;
            public int SrEngineMode;
            public int RtxVsrQuality;
            public int RtxTrueHdrEnabled;
            public int OutputResolutionOverride;
            public int DownscaleBackMode;
            public int FrameGenMultiplier;
            public int FrameGenAlgorithm;
            public int DuplicateFrameRemoval;
            public int OutputFpsCap;
            public int GpuPriorityLevel;
            public int DisplaySyncMode;
            public float HdrPeakNits;
            public float HdrExposure;
            public int ExtraExclusionCount;
            public int Zone0Shape;
            public float Zone0Feather;
            public int PauseFgDuringCompare;
            public float ExtraZone1X;
            public float ExtraZone1Y;
            public float ExtraZone1W;
            public float ExtraZone1H;
            public float ExtraZone2X;
            public float ExtraZone2Y;
            public float ExtraZone2W;
            public float ExtraZone2H;
            public float ExtraZone3X;
            public float ExtraZone3Y;
            public float ExtraZone3W;
            public float ExtraZone3H;
            public int ExtraZone1Shape;
            public int ExtraZone2Shape;
            public int ExtraZone3Shape;
            public float ExtraZone1Feather;
            public float ExtraZone2Feather;
            public float ExtraZone3Feather;

            /// <summary>AI raw-detail preset level — hard 0..100 clamp,
            /// 0=off, mapped to Qualcomm's 0..4.0 display scale. AI Detail ALSO has
            /// its own distinct state, validator, renderer and runtime diagnosis; when
            /// wave-4 Specular Detail is also on, wave-4 governs that one renderer.</summary>
            public int AiDetailLevel;

            /// <summary>Vendor frame generation selector: 0=auto, 1=Qualcomm,
            /// 2=NVIDIA, 3=AMD. Auto selects the validated vendor in probe priority order.</summary>
            public int VendorFrameGen;

            /// <summary>Vendor GPU budget policy: 0=cap load/bounded VRAM/no idle work,
            /// 1=guaranteed throughput up to 2x. Native code still degrades when clocks
            /// or VRAM cannot sustain the selected output and reports that cause.</summary>
            public int BudgetPolicy;

            /// <summary>Required zero for ABI 1.x init compatibility. Vendor reserved-flag
            /// probing remains future work; unknown values/layouts fail closed.</summary>
            public int Reserved3;
        }

        /// <summary>
        /// The Windows Pro config is passed with `in`, tagged with the renderer epoch, and read
        /// back through cc_get_windows_pro_enhancement_diagnostics_v1.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_set_windows_pro_enhancement_v1(
            in WindowsProEnhancementConfigV1 config, ulong rendererEpoch);

        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_windows_pro_enhancement_diagnostics_v1(
            ref WindowsProEnhancementDiagnosticsV1 outDiag);

        // ============================================================
        // P/Invoke declarations — GPU → RAM callback (rolling buffer)
        // ============================================================
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal unsafe delegate void DesktopEncodedFrameCallback(
            byte* data,
            int length,
            long presentationTimestampUs,
            int keyFrame);

        /// <summary>
        /// Receives size, timestamp and source generation for each frame. No pixel data is passed
        /// through the callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void FrameCallback(int width, int height, long timestamp,
                                              ulong sourceGeneration);

        /// <summary>
        /// Same arguments as FrameCallback plus an int present result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void FrameHeartbeatCallback(int width, int height, long timestamp,
                                                      ulong sourceGeneration, int presentResult);

        /// <summary>
        /// The parameter is nullable. A non-null delegate must remain referenced from a managed
        /// field for as long as native code may call it.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_set_frame_callback(FrameCallback? cb);

        /// <summary>
        /// Same lifetime rule as the frame callback: keep the delegate rooted while it is
        /// installed.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_set_frame_heartbeat_callback(FrameHeartbeatCallback? cb);

        // ============================================================
        // P/Invoke declarations — Highlight Recorder callback
        // ============================================================
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void HighlightCallback(int type, long timestamp100ns);

        /// <summary>
        /// The LPWStr message is turned into a managed string on each call. It may arrive as null,
        /// which is why the type is string?.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void StateCallback(
            int state,
            [MarshalAs(UnmanagedType.LPWStr)] string? message);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void AudioLevelCallback(float level);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void ErrorCallback(
            int code,
            [MarshalAs(UnmanagedType.LPWStr)] string? message);

        /// <summary>
        /// Installs HighlightCallback, whose timestamp uses 100-nanosecond units, where 10,000,000
        /// equals one second.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_set_highlight_callback(HighlightCallback? cb);

        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_set_state_callback(StateCallback? cb);

        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_set_audio_level_callback(AudioLevelCallback? cb);

        /// <summary>
        /// The nullable ErrorCallback follows the same keep-alive rule as the other callback
        /// setters.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial void cc_set_error_callback(ErrorCallback? cb);

        // ============================================================
        // PART 2 SECTION A.5.2: struct for audio render device enumeration
        // ============================================================
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CC_AudioRenderDevice
        {
            /// <summary>
            /// ByValTStr with SizeConst 256 and Unicode embeds 256 UTF-16 chars, 512 bytes, inline.
            /// The last slot holds the terminator, so at most 255 chars survive.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Id;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Name;

            /// <summary>
            /// Follows the two inline 512-byte strings, so the whole element is 1,028 bytes on the
            /// native side.
            /// </summary>
            public int IsDefault;
        }

        // -----------------------------------------------------------------------
        // DXGI adapter topology: ONE authoritative listing for the
        // main app.
        // -----------------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        internal struct DxgiAdapterInfoV1
        {
            /// <summary>
            /// Eight 4-byte fields end at offset 32, so the ulong needs no padding. The 120-byte
            /// name then brings the struct to 160 bytes.
            /// </summary>
            public uint StructSize;
            public uint VendorId;
            public uint DeviceId;
            public uint LuidLow;
            public int LuidHigh;
            public int IsIntegrated;
            public int IsCurrent;
            public int Reserved0;
            public ulong DedicatedVramBytes;
            public unsafe fixed byte NameUtf8[120];

            /// <summary>
            /// Same zero-terminated scan as GetAdapterName, but capped at 120 bytes to match
            /// NameUtf8.
            /// </summary>
            public readonly unsafe string GetName()
            {
                fixed (byte* name = NameUtf8)
                {
                    int n = 0;
                    while (n < 120 && name[n] != 0) n++;
                    return n > 0 ? Encoding.UTF8.GetString(name, n) : string.Empty;
                }
            }
        }

        /// <summary>
        /// Writes into a caller array of DxgiAdapterInfoV1 limited by capacity and reports a count
        /// through out. For example, eight entries on the stack take 8 × 160 = 1,280 bytes.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_enum_dxgi_adapters_v1(
            DxgiAdapterInfoV1* outAdapters,
            int capacity,
            out int outCount);

        /// <summary>
        /// A uint and eight ints take 36 bytes, and two floats plus an int bring that to 48. The
        /// double then sits aligned at 48, and two ulongs end the struct at 72 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct HdrOutputStatusV1
        {
            public uint StructSize;
            public int TrueHdrRequested;
            public int TrueHdrDriverSupported;
            public int WindowKnown;
            public int DisplayHdrActive;
            public int SwapChainHdr;
            public int TrueHdrPresenting;
            public int InactiveReason;
            public int LastFailureHr;
            public float SdrWhiteNits;
            public float DisplayMaxNits;
            public int ExpansionEngine;      // 0=None, 1=RtxHdr, 2=AmdAutoHdr
            public double LastComposeMs;
            public ulong HdrFramesPresented;
            public ulong ModeSwitches;
        }

        /// <summary>
        /// The struct is filled by reference. Callers read the fields only after checking the int
        /// result.
        /// </summary>
        [LibraryImport("capture_core")]
        internal static unsafe partial int cc_get_hdr_output_status_v1(ref HdrOutputStatusV1 outStatus);
    }
}
