namespace SelvoNor.CoreLogic;

public enum ScreenshotRoute
{
    Raw,
    Enhanced,
    Processed
}

public enum ScreenshotSizeChoice
{
    Source,
    Enhanced
}

/// <summary>
/// None is zero, the value a default block holds.
/// </summary>
public enum ScreenshotEnhancedBlock
{
    None,
    NativeUnsupported,
    NotUpscaling,
    NoSignal
}
