/*
 * Declares the managed entry points into the native capture_core library: device, phone and
 * desktop capture, audio, LUT and preview, recording, replay, highlight, presentation and external
 * output, and preview video enhancement. It also holds one thread-safe counter used to judge GPU
 * budget coverage. Most entry points use source-generated LibraryImport stubs, and three use
 * classic DllImport for StringBuilder and array output. Data crosses the boundary as raw pointers
 * plus lengths, as out parameters, or as blittable structs passed by reference, so each struct's
 * field order and width make up the binary contract. The native side can also call back into
 * managed code through the delegate types declared near the end.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Text;
using System.Threading;

namespace SelvoNor.Interop;

/// <summary>
/// capture_core.dll P/Invoke 바인딩.
/// Native 계약의 문자열 인자는 UTF-16으로 전달한다.
/// </summary>
internal static partial class CaptureCore
{
    /// <summary>
    /// The runtime's native library probing adds the platform extension, so the same name resolves
    /// to capture_core.dll on Windows.
    /// </summary>
    private const string DLL = "capture_core"; // capture_core.dll

    // managed wrapper를 우회해 coverage 밖에서 등록된 GPU 장치 수.
    // 0일 때만 managed GPU budget coverage가 완전하다고 본다.
    private static int _uncoveredManagedGpuDevices;

    /// <summary>
    /// Volatile.Read pairs with the Interlocked writes below, so a reader on another thread sees
    /// the latest count. Example: two Add calls and one Remove leave 1, and this returns false
    /// until a second Remove brings the count back to 0.
    /// </summary>
    internal static bool ManagedGpuBudgetCoverageComplete =>
        Volatile.Read(ref _uncoveredManagedGpuDevices) == 0;

    /// <summary>
    /// Each Add needs exactly one matching Remove. The counter is a plain int changed atomically,
    /// and no other lock guards it.
    /// </summary>
    internal static void AddUncoveredManagedGpuDevice() =>
        Interlocked.Increment(ref _uncoveredManagedGpuDevices);

    /// <summary>
    /// The decrement is not clamped. A Remove without a matching Add takes the count below zero,
    /// and the property above then also reports incomplete coverage because it tests only for
    /// exactly zero.
    /// </summary>
    internal static void RemoveUncoveredManagedGpuDevice() =>
        Interlocked.Decrement(ref _uncoveredManagedGpuDevices);

    [LibraryImport(DLL)]
    internal static partial void cc_set_director_audio_owned(int owned);

    [LibraryImport(DLL)]
    internal static partial void cc_software_output_destroy(nint context);

    /// <summary>
    /// bytes must point to at least length readable bytes and stay fixed or pinned for the whole
    /// call. The native return code is passed through unchanged as an int.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_output_recipe(nint context, byte* bytes, int length,
        float strength, float smoothing, ulong revision);

    [LibraryImport(DLL)]
    internal static partial int cc_software_style_begin(ulong session);

    [LibraryImport(DLL)]
    internal static partial void cc_software_style_end(ulong session);

    /// <summary>
    /// This takes the same recipe bytes, strength and smoothing as cc_software_output_recipe, but
    /// it is keyed by a generation and a session instead of an output context.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_style_set(byte* bytes, int length, float strength,
        float smoothing, ulong generation, ulong session);

    [LibraryImport(DLL)]
    internal static partial int cc_software_style_clear(ulong generation, ulong session);

    [LibraryImport(DLL)]
    internal static partial int cc_software_style_strength(float strength, ulong session);

    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_style_frame(byte* bytes, uint capacity, int start,
        int stride, int width, int height, float brightness, float contrast, float saturation, ulong session);

    [LibraryImport(DLL)]
    internal static partial void cc_set_face_analysis_enabled(int enabled);

    /// <summary>
    /// rects and count describe a float buffer the caller owns for the duration of the call. The
    /// three trailing ulongs are forwarded as they are, so values from different sources must not
    /// be swapped by position.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_set_portrait_beauty(float amount, float* rects, int count,
        ulong sourceGeneration, ulong rendererEpoch, ulong sampleTime);

    /// <summary>
    /// This v2 form replaces the single float amount with a pointer to PortraitBeautyRecipeNative.
    /// The recipe's Version field lets the receiver tell which layout it was given.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_set_portrait_beauty_v2(PortraitBeautyRecipeNative* recipe,
        float* rects, int count, ulong sourceGeneration, ulong rendererEpoch, ulong sampleTime);

    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_beauty_set(float amount, float* rects, int count,
        ulong session, ulong sampleTime);

    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_beauty_set_v2(PortraitBeautyRecipeNative* recipe,
        float* rects, int count, ulong session, ulong sampleTime);

    /// <summary>
    /// The out nint context is the handle that cc_software_output_read, cc_software_output_frame
    /// and cc_software_output_destroy take as their first argument.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_software_output_create(ulong session, out nint context);

    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_output_read(nint context, byte* output, uint capacity,
        out long timestamp, out int pending);

    /// <summary>
    /// Input and output are separate buffers with separate sizes, length and capacity, both uint.
    /// The resulting timestamp comes back through outputTimestamp rather than the return value,
    /// which carries the status.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_output_frame(nint context, ulong session, byte* input,
        uint length, int width, int height, long timestamp, float brightness, float contrast,
        float saturation, float beauty, float* rects, int count, ulong sampleTime, byte* output,
        uint capacity, out long outputTimestamp);

    /// <summary>
    /// This is the same call shape as cc_software_output_frame, except that the float beauty amount
    /// is replaced by a PortraitBeautyRecipeNative pointer.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_software_output_frame_v2(nint context, ulong session, byte* input,
        uint length, int width, int height, long timestamp, float brightness, float contrast,
        float saturation, PortraitBeautyRecipeNative* beauty, float* rects, int count, ulong sampleTime,
        byte* output, uint capacity, out long outputTimestamp);

    // ---- 라이프사이클 ----
    [LibraryImport(DLL)]
    internal static partial int cc_init(nint swapChainNativePtr);

    [LibraryImport(DLL)]
    internal static partial void cc_shutdown();

    /// <summary>
    /// If the native side keeps the function pointers from the callback setters, the matching
    /// delegates must stay referenced in managed code until this call or cc_shutdown. Otherwise the
    /// GC can collect them while native code still holds their pointers.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial void cc_clear_callbacks();

    [LibraryImport(DLL)]
    internal static partial int cc_resize_swapchain(int physicalWidth, int physicalHeight,
        float compositionScaleX, float compositionScaleY);

    /// <summary>
    /// With StringMarshalling.Utf16, each string reaches native code as a null-terminated UTF-16
    /// pointer, and a null string is passed as a null pointer.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_capture(string deviceName, string devicePath, string winrtDeviceId,
        int width, int height, double fps, string preferredPixelFormat, int preferDirectShow);

    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_capture_ex(string deviceName, string devicePath, string winrtDeviceId,
        int width, int height, double fps, string requestedSubtype, int preferDirectShow);

    /// <summary>
    /// Unlike the earlier start calls, ex2 takes the frame rate both as a double and as a rational
    /// number. For example, 60000/1001 states about 59.94 fps exactly, which the double cannot.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_capture_ex2(string deviceName, string devicePath, string winrtDeviceId,
        int width, int height, double fps, int fpsNumerator, int fpsDenominator,
        string requestedInputSubtype, string requestedOutputSubtype, int preferDirectShow);

    [LibraryImport(DLL)]
    internal static partial void cc_cancel_capture_start();

    [LibraryImport(DLL)]
    internal static partial void cc_stop_capture();

    [LibraryImport(DLL)]
    internal static partial int cc_is_capture_quarantined();

    [LibraryImport(DLL)]
    internal static partial int cc_start_phone_source(int width, int height, double fps);

    [LibraryImport(DLL)]
    internal static unsafe partial int cc_phone_set_configuration(byte* annexB, int length);

    /// <summary>
    /// The Annex B buffer is read only during the call, so it need stay pinned only until the call
    /// returns. keyFrame is an int flag, not a bool.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_phone_push_access_unit(byte* annexB, int length,
        long presentationTimestampUs, int keyFrame);

    [LibraryImport(DLL)]
    internal static partial void cc_stop_phone_source();

    /// <summary>
    /// The callback delegate is marshalled to a function pointer. If frames keep arriving after
    /// this call returns, the delegate instance must stay referenced until cc_desktop_sender_stop,
    /// or the GC may collect it.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_desktop_sender_start_monitor(nint monitorHandle, int maximumWidth,
        int maximumHeight, int fps, int bitrate, DesktopEncodedFrameCallback callback,
        out int outputWidth, out int outputHeight);

    [LibraryImport(DLL)]
    internal static partial int cc_desktop_sender_request_keyframe();

    [LibraryImport(DLL)]
    internal static partial long cc_desktop_sender_monotonic_time_us();

    [LibraryImport(DLL)]
    internal static partial void cc_desktop_sender_stop();

    [LibraryImport(DLL)]
    internal static partial double cc_get_measured_fps();

    [LibraryImport(DLL)]
    internal static partial int cc_get_frame_width();

    [LibraryImport(DLL)]
    internal static partial int cc_get_frame_height();

    [LibraryImport(DLL)]
    internal static partial int cc_is_capturing();

    [LibraryImport(DLL)]
    internal static partial int cc_is_capture_blocked();

    // ---- GPU budget snapshot FFI ----
    [LibraryImport(DLL)]
    internal static partial int cc_read_gpu_budget_snapshot(ref GpuBudgetSnapshotNative snapshot, int resultSize);

    /// <summary>
    /// Each registration handle returned here is released through cc_gpu_budget_release_device. The
    /// handle is an opaque nint and is not interpreted in managed code.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_gpu_budget_register_device(nint d3d11Device, out nint registration);

    [LibraryImport(DLL)]
    internal static partial void cc_gpu_budget_release_device(nint registration);

    /// <summary>
    /// The caller supplies requestId, and cc_abandon_phone_source_start takes the same value to
    /// withdraw that particular start request.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_start_phone_source_ex(int width, int height, double fps, long requestId);

    [LibraryImport(DLL)]
    internal static partial void cc_abandon_phone_source_start(long requestId);

    /// <summary>
    /// With CharSet.Unicode, the marshaller hands native code a UTF-16 buffer sized from the
    /// StringBuilder's capacity and copies the text back up to the first null. bufferLength should
    /// not exceed that capacity.
    /// </summary>
    [DllImport(DLL, EntryPoint = "cc_get_pixel_format", CharSet = CharSet.Unicode,
        CallingConvention = CallingConvention.StdCall)]
    internal static extern void cc_get_pixel_format([Out] StringBuilder buffer, int bufferLength);

    /// <summary>
    /// This follows the same StringBuilder and bufferLength rules as cc_get_pixel_format.
    /// </summary>
    [DllImport(DLL, EntryPoint = "cc_get_output_pixel_format", CharSet = CharSet.Unicode,
        CallingConvention = CallingConvention.StdCall)]
    internal static extern void cc_get_output_pixel_format([Out] StringBuilder buffer, int bufferLength);

    // ---- 오디오 ----
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_audio(string deviceId, int isCaptureCard);

    /// <summary>
    /// The restart is conditional on expectedGeneration. The int result reports whether it went
    /// ahead, and delayMs is a uint, so negative delays cannot be expressed.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_restart_audio_if_generation(ulong expectedGeneration, string deviceId,
        int isCaptureCard, uint delayMs);

    [LibraryImport(DLL)]
    internal static partial void cc_stop_audio();

    [LibraryImport(DLL)]
    internal static partial float cc_get_audio_level();

    /// <summary>
    /// All three values come back as separate out ints alongside an int status. They should be read
    /// only when the status indicates success.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_get_audio_format(out int sampleRate, out int bitsPerSample, out int channels);

    /// <summary>
    /// AudioMetrics is blittable, so the marshaller passes a pointer to it and native code fills it
    /// in place.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_get_audio_metrics(out AudioMetrics metrics);

    [LibraryImport(DLL)]
    internal static partial long cc_get_audio_render_write_count();

    /// <summary>
    /// A float[] is blittable and is pinned for the call rather than copied element by element.
    /// capacity should not exceed values.Length.
    /// </summary>
    [DllImport(DLL, EntryPoint = "cc_get_audio_channel_rms", CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_get_audio_channel_rms([Out] float[] values, int capacity, out int activeStereoPair);

    [LibraryImport(DLL)]
    internal static partial void cc_set_muted(int muted);

    [LibraryImport(DLL)]
    internal static partial void cc_set_audio_gain(float gain);

    [LibraryImport(DLL)]
    internal static partial void cc_set_audio_volume(float scalar);

    // ---- LUT / 프리뷰 ----
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_set_lut_canonical(byte* bytes, int length, float strength,
        ulong generation, ulong rendererEpoch);

    /// <summary>
    /// This is the portrait variant of cc_set_lut_canonical. It adds skinSmoothingAmount but keeps
    /// the same generation and rendererEpoch pair.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_set_lut_portrait_canonical(byte* bytes, int length, float strength,
        float skinSmoothingAmount, ulong generation, ulong rendererEpoch);

    [LibraryImport(DLL)]
    internal static partial int cc_clear_lut(ulong generation, ulong rendererEpoch);

    [LibraryImport(DLL)]
    internal static partial int cc_set_lut_strength(float strength, ulong rendererEpoch);

    [LibraryImport(DLL)]
    internal static partial int cc_set_preview_fxaa(int enabled, ulong rendererEpoch);

    [LibraryImport(DLL)]
    internal static partial int cc_set_preview_cas(float amount, ulong rendererEpoch);

    /// <summary>
    /// This returns a ulong of the same kind as the rendererEpoch argument that the LUT and preview
    /// setters take.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial ulong cc_get_lut_renderer_epoch();

    [LibraryImport(DLL)]
    internal static partial int cc_is_lut_hardware_supported();

    // ---- 녹화 ----
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_recording(string outputPath, uint videoBitrate, int audioSampleRate,
        int audioBitsPerSample, int audioChannels);

    /// <summary>
    /// The checked form returns ownerId, and cc_stop_recording_checked takes an ownerId of the same
    /// kind. The unchecked cc_stop_recording takes no owner at all.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_recording_checked(string outputPath, uint videoBitrate,
        int audioSampleRate, int audioBitsPerSample, int audioChannels, out ulong ownerId);

    /// <summary>
    /// This is the same as cc_start_recording_checked plus a sourceGeneration, tying the recording
    /// to one presentation generation.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_start_recording_for_presentation_checked(string outputPath, uint videoBitrate,
        int audioSampleRate, int audioBitsPerSample, int audioChannels, ulong sourceGeneration, out ulong ownerId);

    [LibraryImport(DLL)]
    internal static partial void cc_stop_recording();

    [LibraryImport(DLL)]
    internal static partial int cc_stop_recording_checked(ulong ownerId);

    [LibraryImport(DLL)]
    internal static partial ulong cc_get_recording_owner_id();

    [LibraryImport(DLL)]
    internal static partial void cc_pause_recording();

    [LibraryImport(DLL)]
    internal static partial void cc_resume_recording();

    [LibraryImport(DLL)]
    internal static partial int cc_is_recording();

    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_capture_screenshot(string outputPath);

    [LibraryImport(DLL)]
    internal static partial int cc_get_capture_backend();

    /// <summary>
    /// The width, height and length results come back through raw int pointers, so the caller must
    /// supply valid storage for all three. dstCapacity bounds the write into dst.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_peek_latest_bgra(byte* dst, int dstCapacity, int* outWidth,
        int* outHeight, int* outLength);

    /// <summary>
    /// resultSize sits alongside the ref struct so that both sides agree on how many bytes the
    /// struct spans.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_get_frame_content_evidence(ref FrameContentEvidenceNative evidence, int resultSize);

    [LibraryImport(DLL)]
    internal static partial void cc_set_monitor_analysis_enabled(int enabled);

    /// <summary>
    /// capacity bounds the write into pixels. The four result pointers must each point at writable
    /// storage.
    /// </summary>
    [LibraryImport(DLL)]
    internal static unsafe partial int cc_copy_monitor_sample(uint* pixels, int capacity, int* width,
        int* height, ulong* generation, ulong* sampleTime);

    [LibraryImport(DLL)]
    internal static partial void cc_set_bcs(float brightness, float contrast, float saturation);

    [LibraryImport(DLL)]
    internal static partial void cc_set_scale_mode(int mode);

    [LibraryImport(DLL)]
    internal static partial void cc_set_color_pipeline_version(int version);

    [LibraryImport(DLL)]
    internal static partial int cc_get_color_pipeline_version();

    [LibraryImport(DLL)]
    internal static unsafe partial void cc_feed_audio_sample(byte* pcmData, int length, long timestamp100ns);

    // ---- 리플레이 ----
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_replay_start(string outputPath, uint videoBitrate, int audioSampleRate,
        int audioBits, int audioChannels);

    /// <summary>
    /// Replay uses the same owner scheme as recording: the checked start returns ownerId, and
    /// cc_replay_stop_checked takes it.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_replay_start_checked(string outputPath, uint videoBitrate,
        int audioSampleRate, int audioBits, int audioChannels, out ulong ownerId);

    /// <summary>
    /// The sourceGeneration variant ties the replay to a presentation generation.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_replay_start_for_presentation_checked(string outputPath, uint videoBitrate,
        int audioSampleRate, int audioBits, int audioChannels, ulong sourceGeneration, out ulong ownerId);

    [LibraryImport(DLL)]
    internal static partial void cc_replay_stop();

    [LibraryImport(DLL)]
    internal static partial int cc_replay_stop_checked(ulong ownerId);

    [LibraryImport(DLL)]
    internal static partial ulong cc_get_replay_owner_id();

    [LibraryImport(DLL)]
    internal static partial int cc_replay_is_recording();

    // ---- 하이라이트 ----
    [LibraryImport(DLL)]
    internal static partial void cc_highlight_enable(int enabled);

    [LibraryImport(DLL)]
    internal static partial void cc_highlight_set_sensitivity(float audioSensitivity, float visualSensitivity);

    [LibraryImport(DLL)]
    internal static partial void cc_highlight_trigger_manual();

    [LibraryImport(DLL)]
    internal static partial void cc_highlight_feed_audio_rms(float rms);

    [LibraryImport(DLL)]
    internal static partial void cc_highlight_set_cooldown(int seconds);

    // ---- 콜백 ----
    [LibraryImport(DLL)]
    internal static partial void cc_set_frame_callback(FrameCallback cb);

    /// <summary>
    /// Each callback setter hands a marshalled delegate to native code, so the keep-alive rule from
    /// cc_clear_callbacks applies to all of them.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial void cc_set_frame_heartbeat_callback(FrameHeartbeatCallback cb);

    [LibraryImport(DLL)]
    internal static partial void cc_set_highlight_callback(HighlightCallback cb);

    [LibraryImport(DLL)]
    internal static partial void cc_set_state_callback(StateCallback cb);

    [LibraryImport(DLL)]
    internal static partial void cc_set_audio_level_callback(AudioLevelCallback cb);

    [LibraryImport(DLL)]
    internal static partial void cc_set_error_callback(ErrorCallback cb);

    /// <summary>
    /// The buffer and its size are supplied by the caller, and outBytesRead reports how much was
    /// filled. That value should be trusted only up to bufferSize.
    /// </summary>
    [LibraryImport(DLL, StringMarshalling = StringMarshalling.Utf16)]
    internal static unsafe partial int cc_read_firmware_dump(string devicePath, int isMs213xs, byte* dumpBuffer,
        int bufferSize, out int outBytesRead);

    // ---- 프레젠테이션 / 외부 출력 ----
    [LibraryImport(DLL)]
    internal static partial ulong cc_get_monitor_generation();

    /// <summary>
    /// Admit, retire and is-current all take the same ulong generation. It is the same type that
    /// cc_get_monitor_generation returns and that the ForPresentation output calls expect.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_admit_presentation_generation(ulong generation);

    [LibraryImport(DLL)]
    internal static partial int cc_retire_presentation_generation(ulong generation);

    [LibraryImport(DLL)]
    internal static partial int cc_is_presentation_generation_current(ulong generation);

    /// <summary>
    /// panel is an opaque nint handle. Width and height are ints, and the scale values are separate
    /// X and Y floats.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_set_external_output_for_presentation(ulong generation, nint panel,
        int width, int height, float scaleX, float scaleY);

    [LibraryImport(DLL)]
    internal static partial int cc_has_external_output_for_presentation(ulong generation);

    [LibraryImport(DLL)]
    internal static partial ulong cc_external_frame_age_for_presentation(ulong generation);

    [LibraryImport(DLL)]
    internal static partial int cc_set_external_output(nint panel, int width, int height, float scaleX, float scaleY);

    [LibraryImport(DLL)]
    internal static partial int cc_has_external_output();

    [LibraryImport(DLL)]
    internal static partial ulong cc_external_frame_age();

    // ---- 프리뷰 비디오 향상 (v21) ----
    [LibraryImport(DLL)]
    internal static partial int cc_set_preview_video_enhancement_v21(in VideoEnhancementConfigV21 config,
        ulong rendererEpoch);

    /// <summary>
    /// resetReason is passed as a plain int code. Its meaning is set by the native contract.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_reset_preview_video_enhancement_v21(int resetReason, ulong rendererEpoch);

    /// <summary>
    /// The caller owns the diagnostics struct, and it is filled by reference.
    /// </summary>
    [LibraryImport(DLL)]
    internal static partial int cc_get_preview_video_enhancement_diagnostics_v21(
        ref VideoEnhancementDiagnosticsV21 outDiag);

    // ---- 콜백 delegate ----
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void FrameCallback(int width, int height, long timestamp,
        ulong sourceGeneration);

    /// <summary>
    /// This carries the same fields as FrameCallback plus presentResult, an int status for the
    /// present.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void FrameHeartbeatCallback(int width, int height, long timestamp,
        ulong sourceGeneration, int presentResult);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void HighlightCallback(int type, long timestamp100ns);

    /// <summary>
    /// LPWStr tells the marshaller to build the managed string from a null-terminated UTF-16
    /// pointer supplied by native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void StateCallback(int state,
        [MarshalAs(UnmanagedType.LPWStr)] string message);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void AudioLevelCallback(float level);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void ErrorCallback(int code,
        [MarshalAs(UnmanagedType.LPWStr)] string message);

    /// <summary>
    /// data is a raw native pointer whose lifetime is set by the native caller. Copy the bytes out
    /// inside the callback if they are needed afterwards.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal unsafe delegate void DesktopEncodedFrameCallback(byte* data, int length,
        long presentationTimestampUs, int keyFrame);

    // ---- native 구조체 (ABI 순서 고정) ----
    internal struct AudioMetrics
    {
        /// <summary>
        /// Managed structs default to sequential layout, so this declaration order is the binary
        /// layout. Five 8-byte longs take 40 bytes and four 4-byte fields take 16, giving 56 bytes
        /// with no padding.
        /// </summary>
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

    internal struct GpuBudgetSnapshotNative
    {
        /// <summary>
        /// Size and Version come first so a reader can check the layout before trusting the rest.
        /// The two 4-byte header fields fill 8 bytes, seven ulongs bring it to 64, and six 4-byte
        /// fields bring the total to 88.
        /// </summary>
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
        /// This low and high pair has the same shape as a Windows LUID, an unsigned low part
        /// followed by a signed high part.
        /// </summary>
        internal uint AdapterLuidLow;
        internal int AdapterLuidHigh;
        internal uint ActiveAdapterCount;
        internal uint CoveredAdapterCount;
        internal int LastResult;
        internal uint Flags;
    }

    internal struct PortraitBeautyRecipeNative
    {
        /// <summary>
        /// Version leads the recipe, followed by eight floats, for 36 bytes in total.
        /// </summary>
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

    internal struct VideoEnhancementConfigV21
    {
        /// <summary>
        /// StructSize leads this config. All 48 fields are 4 bytes wide, so the struct is 192 bytes
        /// with no padding, and changing any field's type or position changes that size.
        /// </summary>
        public uint StructSize;
        public int Enabled;
        public int Preset;
        public int ResolutionMode;
        public int DualPassMode;
        public int HdrInputMode;
        public int AaPlacement;
        public int CompareMode;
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
        /// <summary>
        /// The reserved ints keep the total at 192 bytes and are part of the fixed layout.
        /// </summary>
        public int Reserved0;
        public int Reserved1;
        public int Reserved2;
    }

    internal struct VideoEnhancementDiagnosticsV21
    {
        /// <summary>
        /// Seven ulongs take 56 bytes and five doubles take 40, so the 8-byte fields fill the first
        /// 96 bytes.
        /// </summary>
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
        /// <summary>
        /// Unlike VideoEnhancementConfigV21, StructSize here sits at offset 96, after the wide
        /// fields. Together with the seven ints that follow, the struct totals 128 bytes.
        /// </summary>
        public uint StructSize;
        public int HardwareSupported;
        public int ActiveMode;
        public int LastResetReason;
        public int BudgetSuspended;
        public int SrPassCount;
        public int WorkingWidth;
        public int WorkingHeight;
    }
}
