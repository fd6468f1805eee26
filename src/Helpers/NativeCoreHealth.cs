using System.IO;
using System.Text;
using SelvoNor.Interop;

namespace SelvoNor.Helpers;

/// <summary>
/// Process-wide flag for "capture_core.dll is loadable on this machine".
/// Populated once at startup by <see cref="Probe"/>. When unhealthy,
/// <see cref="Diagnosis"/> holds an actionable message for the user
/// instead of a deep P/Invoke failure surfacing later.
/// </summary>
internal static class NativeCoreHealth
{
    /// <summary>
    /// The flags are plain fields, so concurrent first calls to Probe could both run the probe; it
    /// is meant to be called once at startup.
    /// </summary>
    private static bool _probed;
    private static bool _healthy;
    private static string _diagnosis = "";

    /// <summary>True once <see cref="Probe"/> has completed at least once.</summary>
    public static bool HasProbed => _probed;

    /// <summary>True if capture_core.dll was loadable and a trivial P/Invoke worked.</summary>
    public static bool IsHealthy => _healthy;

    /// <summary>Diagnostic text for surfacing to the user + logs. Empty when healthy.</summary>
    public static string Diagnosis => _diagnosis;

    /// <summary>
    /// Call once at startup, BEFORE any UI attempts a native capture call.
    /// Idempotent — safe to call again (results are cached).
    /// </summary>
    public static void Probe()
    {
        if (_probed) return;
        // Set before the attempt, so a failed probe is never retried within the process.
        _probed = true;

        try
        {
            // cc_set_error_callback(null) is a safe idempotent call — it just
            // resets the C++-side error sink. If the DLL isn't loaded, it
            // throws DllNotFoundException here instead of later SEH-crashing.
            CaptureCore.cc_set_error_callback(null);
            _healthy = true;
            _diagnosis = "";
            Logger.Log("NativeCore", "Startup self-test: capture_core.dll loaded OK");
        }
        catch (DllNotFoundException dnfEx)
        {
            _healthy = false;
            _diagnosis = BuildDllNotFoundDiagnosis(dnfEx);
            Logger.Error("NativeCore", dnfEx,
                "Startup self-test: capture_core.dll NOT LOADABLE");
        }
        catch (Exception ex)
        {
            // e.g. BadImageFormatException if the DLL exists but is wrong arch.
            _healthy = false;
            // Any other throw still means capture cannot be used, so it is also marked unhealthy,
            // with a generic reinstall message.
            _diagnosis = $"capture_core.dll loaded but the first P/Invoke threw:\n  {ex.GetType().Name}: {ex.Message}\n\nReinstall ElreRio from the latest installer. If the problem persists, export logs and file a bug.";
            Logger.Error("NativeCore", ex, "Startup self-test: unexpected throw");
        }
    }

    private static string BuildDllNotFoundDiagnosis(DllNotFoundException ex)
    {
        // Error messages need to MATCH what's actually on disk, so the
        // advice depends on whether the DLL file itself is present.
        var dllPath = Path.Combine(AppContext.BaseDirectory, "capture_core.dll");
        // Only the base directory is checked; a DLL found by the loader elsewhere is reported as
        // missing here.
        var present = File.Exists(dllPath);

        var sb = new StringBuilder();
        sb.AppendLine("ElreRio can't start its video capture pipeline.");
        sb.AppendLine();
        sb.AppendLine("Diagnostic:");
        sb.AppendLine($"  • DLL path: {dllPath}");
        sb.AppendLine($"  • DLL present on disk: {(present ? "YES" : "NO")}");
        sb.AppendLine($"  • Load error: {ex.Message}");
        sb.AppendLine();

        // The advice depends on whether the file is present: absent means delivery or quarantine,
        // present means one of its dependencies failed to load.
        if (!present)
        {
            // Genuinely missing DLL — installer didn't deliver it, or AV
            // quarantined it. Reinstall is the right action.
            sb.AppendLine("Likely cause: the installer didn't deliver capture_core.dll,");
            sb.AppendLine("or your antivirus quarantined it. Fix:");
            sb.AppendLine("  1. Reinstall ElreRio from the latest installer.");
            sb.AppendLine("  2. If AV keeps removing the DLL, whitelist the install directory.");
        }
        else
        {
            // DLL is on disk but a dependency failed to load. This is
            // almost always a missing MSVC runtime.
            sb.AppendLine("Likely cause: a required system component is missing.");
            sb.AppendLine("The DLL file is on disk but one of its dependencies isn't.");
            sb.AppendLine();
            sb.AppendLine("Fix:");
            sb.AppendLine("  1. Install Microsoft Visual C++ 2015-2022 Redistributable (x64):");
            sb.AppendLine("     https://aka.ms/vs/17/release/vc_redist.x64.exe");
            sb.AppendLine("  2. Then reinstall ElreRio.");
            sb.AppendLine();
            sb.AppendLine("New builds of ElreRio statically link the MSVC runtime");
            sb.AppendLine("so they shouldn't need the redistributable — if you already");
            sb.AppendLine("have the latest installer, just reinstall.");
        }

        return sb.ToString();
    }
}
