namespace SelvoNor.Helpers;

/// <summary>
/// Recommends the Recording Settings resolution index for a capture source:
/// "Native" (0) when the source exceeds 1920×1080, otherwise Full HD (1).
///
/// The recommendation is suppressed by the experiment flag and skipped by
/// callers when the user has explicitly chosen a value via "ResolutionLimit".
///
/// Pure helper; no UI dependency. Returns null for an invalid source size or
/// when the experiment flag is off.
/// </summary>
public static class RecommendRecordingResolution
{
    /// <summary>
    /// Strictly greater than either limit picks Native, so exactly 1920×1080 stays Full HD. For
    /// example, 2560×1080 gives 0.
    /// </summary>
    public const int NativeWidthThreshold = 1920;
    public const int NativeHeightThreshold = 1080;
    public const string FeatureFlag = "recording_resolution_default_native_for_4k";

    /// <summary>
    /// The auto-Native toast permanent-dismiss flag key. Kept here so the page
    /// and tests share one source of truth.
    /// </summary>
    public const string ToastDismissedFlag = "recording_native_toast_dismissed";

    /// <summary>
    /// Returns the recommended 0..2 ComboBox index, or null when the UI should
    /// keep the current selection unchanged.
    /// </summary>
    public static int? Recommend(int captureWidth, int captureHeight)
    {
        // Zero or negative sizes mean the source is unknown, so the selection is left unchanged.
        if (captureWidth <= 0 || captureHeight <= 0) return null;
        // The flag defaults to true, so the recommendation is active unless the setting is
        // explicitly false.
        var enabled = AppSettings.Instance.Get(FeatureFlag, true);
        if (!enabled) return null;
        return (captureWidth > NativeWidthThreshold || captureHeight > NativeHeightThreshold) ? 0 : 1;
    }

    /// <summary>
    /// True when the user (or any code) has explicitly set "ResolutionLimit". Used
    /// by the Recording Settings load path to decide between "respect user choice"
    /// vs "apply the recommendation".
    /// </summary>
    public static bool UserHasChosen() => AppSettings.Instance.ContainsKey("ResolutionLimit");

    /// <summary>
    /// True when the auto-Native toast should be shown, i.e. the user has not
    /// dismissed it permanently.
    /// </summary>
    public static bool ShouldShowAutoNativeToast()
    {
        // The toast stays shown until the dismiss flag is stored as true.
        if (AppSettings.Instance.Get(ToastDismissedFlag, false)) return false;
        return true;
    }
}
