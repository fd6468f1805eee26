/*
 * Declares the managed entry points into the native capture_core library for the studio: starting
 * and stopping capture, live output and replay, feeding video, image and audio data, pushing scene
 * layouts, and reading media status, audio peaks and statistics. Most imports are LibraryImport
 * partial methods that the source generator implements. Those taking the PacketCallback delegate,
 * plus the remaining main replay and main highlight calls, use runtime DllImport with StdCall.
 * Some calls hand back a value that later calls take: video_start returns a handle for the video
 * calls, and request_program_preview returns the value passed to program_preview_ready.
 */
using System.Runtime.InteropServices;

#pragma warning disable SYSLIB1054

namespace SelvoNor.Studio;

internal static unsafe partial class StudioNative
{
    /// <summary>
    /// Bare library name with no extension, so the runtime probes for the platform's file name,
    /// such as capture_core.dll on Windows, when any import is first called.
    /// </summary>
    private const string Dll = "capture_core";

    /// <summary>
    /// DllImport is used here because LibraryImport cannot marshal delegate parameters. The runtime
    /// turns callback into a native function pointer that stays valid only while the delegate
    /// object is reachable, so the caller must keep a reference for as long as native code may
    /// invoke it.
    /// </summary>
    [DllImport(
        Dll,
        EntryPoint = "cc_studio_start",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_start(
        nint panel,
        int width,
        int height,
        int fps,
        PacketCallback callback);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_start_live(int bitrate);

    /// <summary>
    /// Only one count is passed for both layers and looks, so both buffers are sized from the same
    /// number. apply is an int rather than a bool because LibraryImport needs explicit marshalling
    /// for bool.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_scene_color(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        int count,
        int apply);

    /// <summary>
    /// Adds a per-layer beauty float buffer to the color call. It is still covered by the same
    /// single count.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_scene_effects(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        float* beauty,
        int count,
        int apply);

    /// <summary>
    /// Extends the effects form with a smoothing float buffer, which also goes through raw pointers
    /// under the shared count.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_scene_recipe(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        float* beauty,
        float* smoothing,
        int count,
        int apply);

    /// <summary>
    /// Replaces the beauty floats with StudioNativeBeautyRecipeV2 structs. These are handed over by
    /// raw pointer, so their managed layout must match what the library reads.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_scene_recipe_v2(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        StudioNativeBeautyRecipeV2* beauty,
        float* smoothing,
        int count,
        int apply);

    /// <summary>
    /// rects is a flat float buffer with no stride argument, and count is passed beside it.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_set_faces(
        int source,
        float* rects,
        int count,
        ulong token,
        ulong time);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_beauty_allowed(int allowed);

    /// <summary>
    /// In .NET a char is a 2-byte UTF-16 unit, so if capacity counts chars, a capacity of 256 means
    /// a 512-byte buffer.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_get_audio_endpoint(char* destination, int capacity);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_attach_preview(nint panel, int attach);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_stop_live();

    [LibraryImport(Dll)]
    internal static partial int cc_studio_stop_encoder_checked();

    [LibraryImport(Dll)]
    internal static partial void cc_studio_stop();

    [LibraryImport(Dll)]
    internal static partial int cc_studio_is_active();

    [LibraryImport(Dll)]
    internal static partial void cc_studio_set_primary_ingest(int enabled);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_primary_ingest_enabled();

    [LibraryImport(Dll)]
    internal static partial int cc_studio_has_output_ownership();

    [LibraryImport(Dll)]
    internal static partial void cc_studio_request_keyframe();

    [LibraryImport(Dll)]
    internal static partial void cc_studio_watermark(int required);

    /// <summary>
    /// gray is filled up to capacity bytes. Width, height, token and time come back through out
    /// parameters. With one byte per pixel, a 320 by 240 sample would need 76,800 bytes.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_copy_face_sample(
        int source,
        byte* gray,
        int capacity,
        out int width,
        out int height,
        out ulong token,
        out ulong time);

    /// <summary>
    /// format is a raw byte pointer rather than a marshalled string, so the caller supplies and
    /// pins those bytes itself.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_offer_image(
        int source,
        byte* data,
        int length,
        int width,
        int height,
        byte* format,
        long pts,
        ulong epoch);

    /// <summary>
    /// pts100ns is named in 100-nanosecond ticks, where one second is 10,000,000. PacketCallback
    /// instead reports microseconds, where one second is 1,000,000.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_offer_video(
        int source,
        byte* data,
        int length,
        int width,
        int height,
        byte* format,
        long pts100ns,
        ulong epoch);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_offer_audio_track(
        int track,
        byte* bytes,
        int length,
        int rate,
        int channels,
        long pts,
        ulong epoch);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_audio_track_stop(int track, ulong epoch);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_microphone_stop(ulong epoch);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_offer_microphone(
        byte* bytes,
        int length,
        long pts,
        ulong epoch);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_audio_config(int track, float gain, int mute);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_monitor_config(
        int track,
        float gain,
        int listen);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_monitor_enabled(int enabled);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_separate_audio(uint mask);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_virtual_camera_stop();

    /// <summary>
    /// LPWStr marshalling passes pipe as a null-terminated UTF-16 string that is only guaranteed
    /// valid for the duration of the call.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_virtual_camera_start(
        [MarshalAs(UnmanagedType.LPWStr)]
        string pipe);

    /// <summary>
    /// Read from after virtual_camera_start and before virtual_camera_stop. time is returned as an
    /// out long next to the copied bytes.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_virtual_camera_read(
        byte* bytes,
        int capacity,
        out long time);

    /// <summary>
    /// The handle written here is the value that video_control, video_seek, video_status and
    /// video_stop take afterwards.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_video_start(
        [MarshalAs(UnmanagedType.LPWStr)]
        string path,
        int source,
        ulong epoch,
        out ulong handle);

    /// <summary>
    /// Same as video_start, but it also sets position, state and the loop flag in the start call.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_video_start_at(
        [MarshalAs(UnmanagedType.LPWStr)]
        string path,
        int source,
        ulong epoch,
        long position,
        int state,
        int loop,
        out ulong handle);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_control(
        ulong handle,
        int command,
        ulong epoch,
        int loop);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_seek(
        ulong handle,
        long position,
        ulong epoch);

    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_video_status(
        ulong handle,
        out StudioVideoStatus status);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_stop(ulong handle);

    [LibraryImport(Dll)]
    internal static partial float cc_studio_audio_peak(int track);

    [LibraryImport(Dll)]
    internal static partial float cc_studio_audio_input_peak(int track);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_audio_activity(int track);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_scene(
        StudioNativeSceneLayer* layers,
        int count,
        int apply);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_preview_current(int current);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_preview_visible(int visible);

    /// <summary>
    /// The returned ulong is the request value that program_preview_ready takes to poll for that
    /// specific preview.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial ulong cc_studio_request_program_preview();

    [LibraryImport(Dll)]
    internal static partial int cc_studio_program_preview_ready(ulong request);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_layout(
        int source,
        float x,
        float y,
        float width,
        float height,
        float opacity);

    [LibraryImport(Dll)]
    internal static partial void cc_studio_clear_source(int source, ulong epoch);

    /// <summary>
    /// Takes an epoch with a domain. The retire call below takes the same pair and also returns an
    /// int.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial void cc_studio_primary_generation(ulong epoch, int domain);

    [LibraryImport(Dll)]
    internal static partial int cc_studio_retire_primary_generation(
        ulong epoch,
        int domain);

    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_offer_audio(
        byte* data,
        int length,
        int sampleRate,
        int channels,
        long pts100ns,
        ulong epoch);

    /// <summary>
    /// Uses DllImport for the same delegate-marshalling reason as cc_studio_start, so this callback
    /// delegate also has to stay reachable while replay can deliver packets.
    /// </summary>
    [DllImport(
        Dll,
        EntryPoint = "cc_studio_main_replay_start",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_replay_start(
        int source,
        ulong epoch,
        int track,
        int bitrate,
        PacketCallback callback);

    /// <summary>
    /// Declared with DllImport and StdCall like replay start even though it takes no delegate.
    /// </summary>
    [DllImport(
        Dll,
        EntryPoint = "cc_studio_main_replay_stop",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_replay_stop();

    [DllImport(
        Dll,
        EntryPoint = "cc_studio_main_replay_current",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_replay_current();

    [LibraryImport(Dll)]
    internal static partial int cc_studio_primary_picture_state();

    [LibraryImport(Dll)]
    internal static partial void cc_studio_set_primary_picture(int enhanced);

    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_primary_picture_counters(
        out ulong enhancedOffered,
        out ulong enhancedMissed,
        out ulong rawOffered);

    /// <summary>
    /// in passes config by read-only reference and out receives a lease, which disable and snapshot
    /// then take.
    /// </summary>
    [DllImport(
        Dll,
        EntryPoint = "cc_studio_main_highlight_configure",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_highlight_configure(
        in StudioNativeProgramHighlightConfigV1 config,
        out StudioNativeProgramHighlightLeaseV1 lease);

    [DllImport(
        Dll,
        EntryPoint = "cc_studio_main_highlight_disable",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_highlight_disable(
        in StudioNativeProgramHighlightLeaseV1 lease);

    [DllImport(
        Dll,
        EntryPoint = "cc_studio_main_highlight_snapshot",
        CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_highlight_snapshot(
        in StudioNativeProgramHighlightLeaseV1 lease,
        out StudioNativeProgramHighlightSnapshotV1 snapshot);

    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_statistics(
        out StudioStatistics statistics);

    /// <summary>
    /// resultSize travels with the out struct and is expected to match the managed size of
    /// StudioStatisticsV2.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_statistics_v2(
        out StudioStatisticsV2 statistics,
        int resultSize);

    /// <summary>
    /// Mirrors the main highlight signatures with the same config, lease and snapshot structs, but
    /// through LibraryImport.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_program_highlight_configure(
        in StudioNativeProgramHighlightConfigV1 config,
        out StudioNativeProgramHighlightLeaseV1 lease);

    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_program_highlight_disable(
        in StudioNativeProgramHighlightLeaseV1 lease);

    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_program_highlight_snapshot(
        in StudioNativeProgramHighlightLeaseV1 lease,
        out StudioNativeProgramHighlightSnapshotV1 snapshot);

    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_primary_health(
        out StudioPrimaryHealth health);

    /// <summary>
    /// data is a raw native pointer with length bytes, so reading it needs a copy such as
    /// Marshal.Copy. keyFrame is an int flag, and timestamps are named in microseconds.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void PacketCallback(
        nint data,
        int length,
        int kind,
        long ptsMicroseconds,
        int keyFrame);
}
