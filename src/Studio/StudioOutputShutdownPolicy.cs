/*
 * Reports whether shutdown failed only through encoder retirement: it checks the observed
 * exception when there is no aggregate, otherwise every flattened inner exception, and an empty
 * aggregate does not count.
 */
using System;
using System.Linq;

namespace SelvoNor.Studio;

internal static class StudioOutputShutdownPolicy
{
    internal static bool OnlyEncoderRetirementFailed(
        AggregateException aggregate,
        Exception? observed)
    {
        if (aggregate is null)
        {
            return observed is StudioEncoderRetirementException;
        }
        var errors = aggregate.Flatten().InnerExceptions;
        return errors.Count > 0 &&
               errors.All(error => error is StudioEncoderRetirementException);
    }
}
