/*
 * Picks the size a screenshot uses from the user's stored choice and the capture state. Parse maps
 * a stored integer to a choice. Decide checks its cases in order: no source signal, no native
 * enhanced capture, no real upscale, and only then does it honour the request. EnhancedSelectable
 * is false only in the first two cases.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Active capture-source image size the user asked for. Independent of the
/// enhancement switch: the user may pick Enhanced while enhancement is off;
/// the decision then falls back to source resolution with
/// <see cref="ScreenshotEnhancedBlock.NotUpscaling"/>.
/// </summary>
public enum ScreenshotSizeChoice
{
    Source = 0,
    Enhanced = 1,
}

/// <summary>
/// Why the enhanced size cannot take effect.
/// </summary>
public enum ScreenshotEnhancedBlock
{
    None = 0,
    NoSignal,
    NotUpscaling,
    NativeUnsupported,
}

public readonly record struct ScreenshotSizeDecision(
    ScreenshotSizeChoice Effective,
    int Width,
    int Height,
    bool EnhancedSelectable,
    ScreenshotEnhancedBlock Block);

public static class ScreenshotSizePolicy
{
    public const string SettingKey = "screenshot.size_choice.v1";

    public const ScreenshotSizeChoice DefaultChoice = ScreenshotSizeChoice.Enhanced;

    /// <summary>
    /// Any value other than Enhanced's, including unknown ones, falls back to Source.
    /// </summary>
    public static ScreenshotSizeChoice Parse(int raw) => raw switch
    {
        (int)ScreenshotSizeChoice.Enhanced => ScreenshotSizeChoice.Enhanced,
        _ => ScreenshotSizeChoice.Source,
    };

    public static ScreenshotSizeDecision Decide(
        ScreenshotSizeChoice requested,
        int sourceWidth,
        int sourceHeight,
        bool enhancementRunning,
        int enhancedWidth,
        int enhancedHeight,
        bool nativeEnhancedCapture)
    {
        // A zero or negative source dimension means no signal, and the decision then reports a
        // size of zero.
        if (sourceWidth <= 0 || sourceHeight <= 0)
            return new ScreenshotSizeDecision(ScreenshotSizeChoice.Source, 0, 0, false, ScreenshotEnhancedBlock.NoSignal);

        if (!nativeEnhancedCapture)
            return new ScreenshotSizeDecision(
                ScreenshotSizeChoice.Source, sourceWidth, sourceHeight, false, ScreenshotEnhancedBlock.NativeUnsupported);

        // Enhancement counts only when it is running with a positive size that is larger than the
        // source in at least one dimension; with a 1920x1080 source, an enhanced 1920x1080 is
        // NotUpscaling while 2560x1080 is upscaling.
        var upscaling = enhancementRunning
            && enhancedWidth > 0
            && enhancedHeight > 0
            && (enhancedWidth > sourceWidth || enhancedHeight > sourceHeight);
        // Enhanced stays selectable here, but the source size is used whatever was requested.
        if (!upscaling)
            return new ScreenshotSizeDecision(
                ScreenshotSizeChoice.Source, sourceWidth, sourceHeight, true, ScreenshotEnhancedBlock.NotUpscaling);

        // With upscaling active, Block is None and the request alone picks the size.
        return requested == ScreenshotSizeChoice.Enhanced
            ? new ScreenshotSizeDecision(
                ScreenshotSizeChoice.Enhanced, enhancedWidth, enhancedHeight, true, ScreenshotEnhancedBlock.None)
            : new ScreenshotSizeDecision(
                ScreenshotSizeChoice.Source, sourceWidth, sourceHeight, true, ScreenshotEnhancedBlock.None);
    }
}
