/*
 * Binds capture_core's Link decoder calls. cc_studio_link_start opens a session for a source slot
 * with its size, frame rate and epoch and returns a handle, which the config, push, status and
 * stop calls then take.
 */
using System.Runtime.InteropServices;

namespace SelvoNor.Studio;

/// <summary>capture_core's Link decoder calls (StudioLinkSource's video sink).</summary>
internal static partial class StudioLinkNative
{
    private const string Dll = "capture_core";
    [LibraryImport(Dll)] internal static partial int cc_studio_link_start(int source, int width, int height, double fps, ulong epoch, out ulong handle);
    [LibraryImport(Dll)] internal static unsafe partial int cc_studio_link_config(ulong handle, byte* bytes, int length);
    /// <summary>
    /// The byte pointers must stay pinned for the length of each call.
    /// </summary>
    [LibraryImport(Dll)] internal static unsafe partial int cc_studio_link_push(ulong handle, byte* bytes, int length, long ptsUs, long hostTimestamp100ns, int keyFrame);
    [LibraryImport(Dll)] internal static partial int cc_studio_link_status(ulong handle, out long lastFrame100ns);
    [LibraryImport(Dll)] internal static partial int cc_studio_link_stop(ulong handle);
}
