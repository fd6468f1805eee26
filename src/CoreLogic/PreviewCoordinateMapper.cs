/*
 * Converts a pointer position in a preview viewport into normalized 0-to-1 source coordinates
 * under three scale modes, with optional horizontal mirroring. PreviewFlowMonitor keeps
 * per-session state across repeated Observe calls and classifies the preview as idle, warming up,
 * occluded, stalled or flowing.
 */
namespace SelvoNor.CoreLogic;

public static class PreviewCoordinateMapper
{
    /// <summary>
    /// Mode 2 stretches each axis independently, mode 0 fits the whole source inside the viewport,
    /// and any other value fills the viewport. For example, with viewport 200x100 and source
    /// 100x100, fill gives scale 2, a 200x200 render and offsetY -50, so point (100,50) maps to
    /// (0.5,0.5).
    /// </summary>
    public static bool TryMapNormalized(
        int scaleMode,
        double viewportWidth,
        double viewportHeight,
        double sourceWidth,
        double sourceHeight,
        double pointX,
        double pointY,
        bool mirrored,
        out double normalizedX,
        out double normalizedY)
    {
        normalizedX = 0;
        normalizedY = 0;
        if (!IsPositiveFinite(viewportWidth) || !IsPositiveFinite(viewportHeight) ||
            !IsPositiveFinite(sourceWidth) || !IsPositiveFinite(sourceHeight) ||
            !double.IsFinite(pointX) || !double.IsFinite(pointY)) return false;

        if (scaleMode == 2)
        {
            normalizedX = Math.Clamp(pointX / viewportWidth, 0, 1);
            normalizedY = Math.Clamp(pointY / viewportHeight, 0, 1);
            if (mirrored) normalizedX = 1 - normalizedX;
            return true;
        }

        var widthRatio = viewportWidth / sourceWidth;
        var heightRatio = viewportHeight / sourceHeight;
        var contain = scaleMode == 0;
        var scale = contain ? Math.Min(widthRatio, heightRatio) : Math.Max(widthRatio, heightRatio);
        var renderWidth = sourceWidth * scale;
        var renderHeight = sourceHeight * scale;
        var offsetX = (viewportWidth - renderWidth) / 2;
        var offsetY = (viewportHeight - renderHeight) / 2;
        var unclampedX = (pointX - offsetX) / renderWidth;
        var unclampedY = (pointY - offsetY) / renderHeight;
        // Only the fit mode leaves empty bars. With viewport 200x100 and source 100x100, offsetX
        // is 50, so point x=40 gives -0.1 and returns false.
        if (contain && (unclampedX < 0 || unclampedX > 1 || unclampedY < 0 || unclampedY > 1))
            return false;

        normalizedX = Math.Clamp(unclampedX, 0, 1);
        normalizedY = Math.Clamp(unclampedY, 0, 1);
        // Mirroring is applied after clamping, so the result stays within 0 to 1.
        if (mirrored) normalizedX = 1 - normalizedX;
        return true;
    }

    private static bool IsPositiveFinite(double value)
        => value > 0 && double.IsFinite(value);
}

public readonly record struct PreviewFlowObservation(
    PreviewFlowState State,
    long Sequence,
    long NoProgressMilliseconds);

public sealed class PreviewFlowMonitor
{
    private bool _active;
    private long _session;
    private long _sequence;
    private long _startedAt;
    private long _lastProgressAt;

    public PreviewFlowObservation Observe(
        bool capturing,
        long session,
        long sequence,
        long now,
        bool occluded = false)
    {
        if (!capturing)
        {
            // Clearing _active makes the next capturing call start a fresh warm-up.
            _active = false;
            return new PreviewFlowObservation(PreviewFlowState.Idle, sequence, 0);
        }
        // A new session or the first active call resets the baseline and reports zero stall time.
        if (!_active || session != _session)
        {
            _active = true;
            _session = session;
            _sequence = sequence;
            _startedAt = _lastProgressAt = now;
            return new PreviewFlowObservation(PreviewFlowState.WarmingUp, sequence, 0);
        }
        // Only a rising sequence counts as progress; a lower value is stored without counting, so
        // a later rise from it does count.
        if (sequence > _sequence) _lastProgressAt = now;
        _sequence = sequence;
        var stalledFor = Math.Max(0, now - _lastProgressAt);
        PreviewFlowState state;
        // Precedence runs occluded, then the first 15000 after session start, then 10000 or more
        // without progress. For example, with start 0, last progress at 12000 and now 23000, the
        // result is Stalled with 11000.
        if (occluded) state = PreviewFlowState.Occluded;
        else if (unchecked(now - _startedAt) < 15000) state = PreviewFlowState.WarmingUp;
        else if (stalledFor >= 10000) state = PreviewFlowState.Stalled;
        else state = PreviewFlowState.Flowing;
        return new PreviewFlowObservation(state, sequence, stalledFor);
    }
}
