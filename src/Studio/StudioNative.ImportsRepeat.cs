/*
 * Declares the entry points of the capture_core native library that the studio calls. They cover
 * starting and stopping capture, live encoding and replay, and feeding in audio, video and images.
 * They also configure scenes, the audio mix, preview, the virtual camera, highlights and file
 * playback. Encoded packets come back through PacketCallback. Several calls hand out a value, such
 * as a preview request, a highlight lease or a video handle, that later calls take back. The
 * delegate-taking calls and the main replay and highlight calls use DllImport with StdCall; the
 * rest use source-generated LibraryImport.
 */
using System;
using System.Runtime.InteropServices;

namespace SelvoNor.Studio;

internal static partial class StudioNative
{
    const string Dll = "capture_core";
    /// <summary>
    /// data is a raw native pointer to length bytes, and no managed copy is made. A handler that
    /// keeps a packet past the call must copy the bytes out itself, for example with Marshal.Copy.
    /// keyFrame arrives as an int flag.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate void PacketCallback(
        IntPtr data,
        int length,
        int kind,
        long ptsMicroseconds,
        int keyFrame
    );
    /// <summary>
    /// The delegate is marshaled to a native function pointer that stays valid only while the
    /// delegate instance is reachable. Callers must therefore hold a reference to it for as long as
    /// native code may call back, not just for the duration of this call.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_start(
        IntPtr panel,
        int width,
        int height,
        int fps,
        PacketCallback callback
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_start_live(int bitrate);
    /// <summary>
    /// Flag parameters such as attach, enabled and visible are plain ints. The native side receives
    /// exactly the 4-byte value passed, with no bool marshaling in between.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_attach_preview(
        IntPtr panel,
        int attach
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_stop_live();
    /// <summary>
    /// Unlike cc_studio_stop, this stop returns an int result that the caller can check.
    /// </summary>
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
    /// The unsafe entries take raw pointers, so callers must pin the managed buffer, for example
    /// with fixed, for the whole call. The length passed must not exceed that buffer.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_offer_audio_track(
        int track,
        byte* bytes,
        int length,
        int rate,
        int channels,
        long pts,
        ulong epoch
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_audio_track_stop(
        int track,
        ulong epoch
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_microphone_stop(ulong epoch);
    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_offer_microphone(
        byte* bytes, int length, long pts, ulong epoch
    );
    /// <summary>
    /// Gain crosses as a 32-bit float, and mute and listen as int flags, each addressed by track
    /// index.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_audio_config(
        int track,
        float gain,
        int mute
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_monitor_config(
        int track,
        float gain,
        int listen
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_monitor_enabled(int enabled);
    /// <summary>
    /// The mask is an unsigned 32-bit value passed unchanged.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial void cc_studio_separate_audio(uint mask);
    [LibraryImport(Dll)]
    internal static partial int cc_studio_virtual_camera_stop();
    [LibraryImport(Dll)]
    internal static partial float cc_studio_audio_peak(int track);
    [LibraryImport(Dll)]
    internal static partial float cc_studio_audio_input_peak(int track);
    [LibraryImport(Dll)]
    internal static partial int cc_studio_audio_activity(int track);
    /// <summary>
    /// capacity counts UTF-16 chars, not bytes, because destination is a char pointer. A 260-char
    /// buffer therefore occupies 520 bytes.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_get_audio_endpoint(
        char* destination,
        int capacity
    );
    /// <summary>
    /// A single count accompanies every array pointer in the scene calls. The later variants add
    /// beauty and smoothing pointers under that same count.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_scene_color(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        int count,
        int apply
    );
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_scene_effects(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        float* beauty,
        int count,
        int apply
    );
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_scene_recipe(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        float* beauty,
        float* smoothing,
        int count,
        int apply
    );
    /// <summary>
    /// The v2 recipe replaces the float beauty array with a StudioNativeBeautyRecipeV2 pointer.
    /// Because the struct is passed by address, its managed layout must match the native one field
    /// for field.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_scene_recipe_v2(
        StudioNativeSceneLayer* layers,
        StudioNativeSceneLut* looks,
        StudioNativeBeautyRecipeV2* beauty,
        float* smoothing,
        int count,
        int apply
    );
    /// <summary>
    /// rects is a float pointer with count given separately. The caller pins it, while token and
    /// time pass by value.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_set_faces(
        int source,
        float* rects,
        int count,
        ulong token,
        ulong time
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_beauty_allowed(int allowed);
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_scene(
        StudioNativeSceneLayer* layers,
        int count,
        int apply
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_preview_current(int current);
    [LibraryImport(Dll)]
    internal static partial void cc_studio_preview_visible(int visible);
    /// <summary>
    /// The ulong returned here is the request value that cc_studio_program_preview_ready takes. A
    /// caller keeps it to ask about that request later.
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
        float opacity
    );
    [LibraryImport(Dll)]
    internal static partial void cc_studio_clear_source(int source, ulong epoch);
    [LibraryImport(Dll)]
    internal static partial void cc_studio_primary_generation(ulong epoch, int domain);
    [LibraryImport(Dll)]
    internal static partial int cc_studio_retire_primary_generation(ulong epoch, int domain);
    /// <summary>
    /// The caller pins gray with room for capacity bytes. Width, height, token and time come back
    /// through out parameters.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_copy_face_sample(
        int source,
        byte* gray,
        int capacity,
        out int width,
        out int height,
        out ulong token,
        out ulong time
    );
    /// <summary>
    /// cc_studio_offer_audio and cc_studio_offer_video name their timestamps in 100-nanosecond
    /// units, while the packet callback names microseconds. One second is 10,000,000 of the former
    /// and 1,000,000 of the latter, so converting between them takes a factor of 10.
    /// </summary>
    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_offer_audio(
        byte* data,
        int length,
        int sampleRate,
        int channels,
        long pts100ns,
        ulong epoch
    );
    /// <summary>
    /// format is a raw byte pointer rather than a string, so the caller supplies and pins those
    /// bytes along with data.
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
        ulong epoch
    );
    [LibraryImport(Dll)]
    internal static unsafe partial void cc_studio_offer_video(
        int source,
        byte* data,
        int length,
        int width,
        int height,
        byte* format,
        long pts100ns,
        ulong epoch
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_statistics(
        out StudioStatistics statistics
    );
    /// <summary>
    /// resultSize is passed next to the out struct. StudioStatisticsV2 must be blittable for
    /// LibraryImport to pass it by reference.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_statistics_v2(
        out StudioStatisticsV2 statistics,
        int resultSize
    );
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_replay_start(
        int source,
        ulong epoch,
        int track,
        int bitrate,
        PacketCallback callback
    );
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_replay_stop();
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_replay_current();
    /// <summary>
    /// configure fills a lease through out, and disable and snapshot take that lease back as an in
    /// parameter, which passes it by read-only reference. The cc_studio_program_highlight calls
    /// below use the same three struct types.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_highlight_configure(
        in StudioNativeProgramHighlightConfigV1 config,
        out StudioNativeProgramHighlightLeaseV1 lease
    );
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_highlight_disable(
        in StudioNativeProgramHighlightLeaseV1 lease
    );
    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    internal static extern int cc_studio_main_highlight_snapshot(
        in StudioNativeProgramHighlightLeaseV1 lease,
        out StudioNativeProgramHighlightSnapshotV1 snapshot
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_program_highlight_configure(
        in StudioNativeProgramHighlightConfigV1 config,
        out StudioNativeProgramHighlightLeaseV1 lease
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_program_highlight_disable(
        in StudioNativeProgramHighlightLeaseV1 lease
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_program_highlight_snapshot(
        in StudioNativeProgramHighlightLeaseV1 lease,
        out StudioNativeProgramHighlightSnapshotV1 snapshot
    );
    [LibraryImport(Dll)]
    internal static partial int cc_studio_primary_health(out StudioPrimaryHealth health);
    /// <summary>
    /// The pipe name is marshaled as UTF-16 text.
    /// </summary>
    [LibraryImport(Dll, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_studio_virtual_camera_start(string pipe);
    [LibraryImport(Dll)]
    internal static unsafe partial int cc_studio_virtual_camera_read(
        byte* bytes,
        int capacity,
        out long time
    );
    /// <summary>
    /// The handle returned through out is what cc_studio_video_control, cc_studio_video_seek,
    /// cc_studio_video_stop and cc_studio_video_status take. cc_studio_video_start_at additionally
    /// passes a start position, state and loop flag.
    /// </summary>
    [LibraryImport(Dll, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_studio_video_start(
        string path,
        int source,
        ulong epoch,
        out ulong handle
    );
    [LibraryImport(Dll, StringMarshalling = StringMarshalling.Utf16)]
    internal static partial int cc_studio_video_start_at(
        string path,
        int source,
        ulong epoch,
        long position,
        int state,
        int loop,
        out ulong handle
    );
    /// <summary>
    /// command and loop are plain ints. Control and seek each carry an epoch, as the start calls
    /// do.
    /// </summary>
    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_control(
        ulong handle, int command, ulong epoch, int loop);
    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_seek(
        ulong handle, long position, ulong epoch);
    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_stop(ulong handle);
    [LibraryImport(Dll)]
    internal static partial int cc_studio_video_status(
        ulong handle,
        out StudioVideoStatus status
    );
}
