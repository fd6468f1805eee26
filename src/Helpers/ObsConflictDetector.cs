using System.Diagnostics;

namespace SelvoNor.Helpers;

/// <summary>
/// Detects running OBS Studio processes so the user gets a clear, single
/// explanation when the TC 4K (or our capture pipeline) refuses to negotiate
/// because OBS already has the device open.
///
/// Why this exists:
///   OBS uses the same DirectShow / Media Foundation enumeration APIs that
///   our preview path uses. When OBS has a TC 4K open, MF returns
///   x_result=0xC00D41E5 (MF_E_VIDEO_RECORDING_DEVICE_PREEMPTED). To users
///   that looks like "the device can't do S60" — but it's actually "the
///   OTHER app on this machine is using it". We can't fix it inside our
///   process, but we can detect the cause and tell the user, instead of
///   reporting an unhelpful "negotiation failure" toast.
///
/// Detection is by process name (obs64.exe is the modern 64-bit OBS build,
/// obs.exe the other one). There's no canonical way to query "which app
/// currently owns the device" via public Windows APIs, so a process probe
/// is the cleanest signal.
/// </summary>
public static class ObsConflictDetector
{
    /// <summary>
    /// Settings key (see <see cref="AppSettings"/>) — when false, the
    /// detector skips the process probe entirely and always returns
    /// false/null. Default: enabled (detect-and-warn is the safer
    /// behavior).
    /// </summary>
    public const string SettingsKey = "obs_conflict_check";

    /// <summary>True if OBS appears to be running right now. Honors the
    /// `obs_conflict_check` setting — when off, always returns false.</summary>
    public static bool IsObsRunning()
    {
        return GetRunningObsProcessLabel() is not null;
    }

    /// <summary>Display label of the first OBS process we see, or null
    /// if none is running. Honors the `obs_conflict_check` setting.</summary>
    ///
    /// <remarks>
    /// OBS process names are enumerated directly via
    /// <see cref="System.Diagnostics.Process.GetProcessesByName(string)"/>,
    /// which has no COM dependency and works on any architecture where
    /// the app itself runs.
    /// </remarks>
    public static string? GetRunningObsProcessLabel()
    {
        try
        {
            // When the setting is off, no process query is made at all and the result is always
            // "not running".
            if (!AppSettings.Instance.Get<bool>(SettingsKey, defaultValue: true))
                return null;

            // Either OBS build can hold a TC 4K open, so a single hit is enough.
            foreach (var procName in ObsProcessNames)
            {
                // GetProcessesByName returns Process handles that are disposed in the finally
                // below, even when returning early.
                var procs = Process.GetProcessesByName(procName);
                try
                {
                    if (procs.Length > 0)
                        return "OBS Studio (" + procName + ".exe)";
                }
                finally
                {
                    // Disposes every match, including the one that produced the label.
                    foreach (var p in procs) p.Dispose();
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            // Never throw upward — this is a best-effort detector and
            // shouldn't crash a stream session over a process-query quirk.
            Helpers.Logger.Error("ObsConflict", ex, "GetRunningObsProcessLabel (treating as not running)");
            return null;
        }
    }

    /// <summary>
    /// Closes any running OBS Studio process. Tries graceful close first
    /// (via <see cref="Process.CloseMainWindow"/>) so OBS gets a chance
    /// to flush its config, then falls back to <see cref="Process.Kill()"/>
    /// after <paramref name="timeoutMs"/> ms.
    ///
    /// Used by the preempt feature: when the user clicks "Close OBS &amp;
    /// Restart" in the 0xC00D41E5 toast, we close OBS first so the next
    /// reconnect attempt has a free device.
    /// </summary>
    /// <returns>How many OBS processes were closed (0 = none were running).</returns>
    public static int CloseRunningObs(int timeoutMs = 4000)
    {
        // Counts processes that exited gracefully or were killed; failed kills are not counted.
        int closed = 0;
        foreach (var procName in ObsProcessNames)
        {
            Process[] procs;
            // A failed lookup for one name skips only that name, so the other OBS build is still
            // closed.
            try { procs = Process.GetProcessesByName(procName); }
            catch (Exception ex) { Helpers.Logger.Error("ObsConflict", ex, $"GetProcessesByName({procName}) failed (continuing)"); continue; }

            foreach (var p in procs)
            {
                try
                {
                    var TAG = "ObsConflict";
                    Helpers.Logger.Log(TAG, $"Preempting OBS — process={procName}.exe pid={p.Id} mainWindow={(p.MainWindowHandle != IntPtr.Zero ? "Y" : "N")}");

                    // Graceful: lets OBS save scene/profile state. Returns false
                    // if there's no main window (OBS in tray-only mode), in
                    // which case we go straight to Kill.
                    bool gracefulAttempted = false;
                    // True only means the close message was sent; OBS may still show a save prompt
                    // and stay open until the timeout.
                    try { gracefulAttempted = p.CloseMainWindow(); }
                    catch (Exception ex) { Helpers.Logger.Error("ObsConflict", ex, $"CloseMainWindow({procName} pid={p.Id}) failed (will fall through to Kill)"); }

                    if (gracefulAttempted)
                    {
                        // Blocks the caller for up to timeoutMs per process, plus up to 2 s per
                        // kill, so do not call this on the UI thread.
                        if (p.WaitForExit(timeoutMs))
                        {
                            Helpers.Logger.Log(TAG, $"OBS exited gracefully (pid={p.Id}, took ≤ {timeoutMs}ms)");
                            closed++;
                            continue;
                        }
                        Helpers.Logger.Log(TAG, $"OBS did not exit within {timeoutMs}ms — escalating to Kill (pid={p.Id})");
                    }
                    else
                    {
                        Helpers.Logger.Log(TAG, $"CloseMainWindow returned false (no main window, e.g. tray-only) — going straight to Kill (pid={p.Id})");
                    }

                    // The 2 s wait result is ignored, so a process counted as closed may still be
                    // shutting down.
                    try { p.Kill(); p.WaitForExit(2000); Helpers.Logger.Log(TAG, $"OBS killed (pid={p.Id})"); closed++; }
                    catch (Exception ex) { Helpers.Logger.Error("ObsConflict", ex, $"Kill({procName} pid={p.Id}) failed — user may need to manually close OBS"); }
                }
                finally
                {
                    p.Dispose();
                }
            }
        }
        return closed;
    }

    private static readonly string[] ObsProcessNames = { "obs64", "obs" };
}
