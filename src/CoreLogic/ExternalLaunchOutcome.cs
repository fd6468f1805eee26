namespace SelvoNor.CoreLogic;

using System;
using System.Threading.Tasks;

// The result of an external launch. A failed or thrown launch becomes a failure kind,
// so callers show a fallback state instead of crashing.
public sealed record ExternalLaunchOutcome(bool Succeeded, string? FailureKind)
{
    /// <summary>
    /// This never throws. A false result becomes "Declined", cancellation becomes "Cancelled", and
    /// any other exception becomes its type name.
    /// </summary>
    public static async Task<ExternalLaunchOutcome> RunAsync(Func<Task<bool>> launch)
    {
        try { return await launch() ? new(true, null) : new(false, "Declined"); }
        catch (OperationCanceledException) { return new(false, "Cancelled"); }
        catch (Exception error) { return new(false, error.GetType().Name); }
    }
}
