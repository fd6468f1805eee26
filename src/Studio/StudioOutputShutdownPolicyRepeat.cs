namespace SelvoNor.Studio;

/// <summary>
/// Decides whether every observed shutdown fault is an encoder retirement
/// failure. Without an aggregate, only the observed exception is checked;
/// an empty aggregate does not count as such a failure.
/// </summary>
internal static class StudioOutputShutdownPolicy
{
    internal static bool OnlyEncoderRetirementFailed(
        AggregateException? aggregate,
        Exception observed)
    {
        if (aggregate is null)
        {
            return observed is StudioEncoderRetirementException;
        }

        // Flatten unwraps nested aggregates, so a retirement failure wrapped in an inner
        // AggregateException still counts.
        var faults = aggregate.Flatten().InnerExceptions;
        // All is true for an empty sequence, hence the count check.
        return faults.Count > 0 && faults.All(
            static error => error is StudioEncoderRetirementException);
    }
}
