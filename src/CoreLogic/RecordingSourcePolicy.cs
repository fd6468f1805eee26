/*
 * Maps a stored recording-source choice to the native source code requested from the backend, and
 * to a screenshot route and size. Decide changes MatchPreview to Styled only when the backend
 * cannot produce it, and it returns the effective choice without overwriting the stored request.
 * The screenshot helpers branch only on whether the choice is Original. All members are stateless
 * static functions.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Recording-source selection is a real capability, not a UI-only visual filter.
/// A choice is normalized only when its native backend cannot produce that exact
/// source; we never silently write another source over the stored user choice.
/// </summary>
public readonly record struct RecordingSourceDecision(
    RecordingSourceChoice Effective,
    int NativeSource,
    bool MatchPreviewSelectable,
    bool Locked);

public static class RecordingSourcePolicy
{
    public const string SettingKey = "recording.source.v1";
    public const RecordingSourceChoice DefaultChoice = RecordingSourceChoice.MatchPreview;
    /// <summary>
    /// The three native codes that Decide emits, one for each effective choice.
    /// </summary>
    public const int NativeStyled = 0;
    public const int NativeOriginal = 1;
    public const int NativeMatchPreview = 2;

    public static RecordingSourceChoice Parse(int raw)
        => raw == NativeStyled
            ? RecordingSourceChoice.Original
            : RecordingSourceChoice.MatchPreview;

    public static ScreenshotRoute DecideScreenshotRoute(
        RecordingSourceChoice choice,
        bool enhancementRunning,
        bool nativeEnhancedCapture)
    {
        // Original always gives a raw screenshot; other choices are Enhanced only when enhancement
        // is running and native enhanced capture is available, otherwise Processed.
        if (choice == RecordingSourceChoice.Original) return ScreenshotRoute.Raw;
        return enhancementRunning && nativeEnhancedCapture
            ? ScreenshotRoute.Enhanced
            : ScreenshotRoute.Processed;
    }

    public static ScreenshotSizeChoice ScreenshotSizeFor(RecordingSourceChoice choice)
        => choice == RecordingSourceChoice.Original
            ? ScreenshotSizeChoice.Source
            : ScreenshotSizeChoice.Enhanced;

    public static RecordingSourceDecision Decide(
        RecordingSourceChoice requested,
        bool nativeMatchPreviewSupported,
        bool recording)
    {
        var effective = requested;
        // For example, a MatchPreview request on an unsupported backend while recording gives
        // Effective Styled, NativeSource 0, MatchPreviewSelectable false and Locked true.
        if (effective == RecordingSourceChoice.MatchPreview && !nativeMatchPreviewSupported)
            effective = RecordingSourceChoice.Styled;

        var native = effective switch
        {
            RecordingSourceChoice.Original => NativeOriginal,
            RecordingSourceChoice.MatchPreview => NativeMatchPreview,
            _ => NativeStyled,
        };
        // The UI flags come straight from the inputs: MatchPreviewSelectable mirrors backend
        // support and Locked mirrors the recording state.
        return new RecordingSourceDecision(
            effective,
            native,
            nativeMatchPreviewSupported,
            recording);
    }
}
