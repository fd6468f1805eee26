namespace SelvoNor.Studio;

/// <summary>The states a local video file reports in <see cref="StudioVideoStatus.State"/>.</summary>
internal static class StudioVideoFileState
{
    internal const int Playing = 1;
    internal const int Paused = 2;
    internal const int EndOfFile = 3;
    /// <summary>Also reported when no decoder is held.</summary>
    internal const int Failed = 4;
}

/// <summary>The states a desktop or window capture reports in <see cref="StudioDesktopStatus.State"/>.</summary>
internal static class StudioDesktopSourceState
{
    internal const int Starting = 0;
    internal const int Running = 1;
    /// <summary>The captured window or display went away.</summary>
    internal const int Ended = 2;
    internal const int Closed = 3;
    internal const int Failed = 4;
}
