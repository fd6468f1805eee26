/*
 * Checks the modules loaded in the current process, or a given list of paths, against known
 * overlay name fragments and returns the sorted matching file names. If module listing throws or
 * the input is null, it reports Unavailable instead.
 */
namespace SelvoNor.CoreLogic;

public static class WindowsOverlayModuleInspector
{
    private static readonly string[] RiskMarkers =
    [
        "rtss",
        "rivatunerserver",
        "msiafterburner",
        "nvspcap",
        "nvidiaoverlay",
        "nvoverlay"
    ];

    public static Snapshot CaptureCurrentProcess()
    {
        try
        {
            using var process = System.Diagnostics.Process.GetCurrentProcess();
            // ModuleName is preferred, with FileName as a fallback; an empty string from neither
            // is dropped by the blank-name filter in Evaluate.
            return Evaluate(process.Modules
                .Cast<System.Diagnostics.ProcessModule>()
                .Select(module => module.ModuleName ?? module.FileName ?? string.Empty));
        }
        catch
        {
            // Any exception during enumeration becomes Unavailable with no names rather than
            // propagating.
            return new Snapshot(InspectionState.Unavailable, []);
        }
    }

    public static Snapshot Evaluate(IEnumerable<string> modulePaths)
    {
        if (modulePaths is null)
        {
            return new Snapshot(InspectionState.Unavailable, []);
        }

        var risky = modulePaths
            .Select(Path.GetFileName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Where(name =>
            {
                // Directories are already stripped, so only the file name is matched:
                // "RTSSHooks64.dll" lowercases to "rtsshooks64.dll", which contains "rtss".
                var normalized = name!.ToLowerInvariant();
                return RiskMarkers.Any(marker => normalized.Contains(marker, StringComparison.Ordinal));
            })
            .Select(name => name!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        return new Snapshot(InspectionState.Complete, risky);
    }

    public enum InspectionState
    {
        Complete,
        Unavailable
    }

    public sealed record Snapshot(
        InspectionState State,
        IReadOnlyList<string> DetectedModules)
    {
        /// <summary>
        /// Unavailable snapshots also report false, so callers must check State to tell a clean
        /// result from an unchecked one.
        /// </summary>
        public bool HasRisk => DetectedModules.Count > 0;
    }
}
