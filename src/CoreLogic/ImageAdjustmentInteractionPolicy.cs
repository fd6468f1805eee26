/*
 * Applies a slider value only when bindings are not being updated, both values are finite, and the
 * value moves by more than 0.0001.
 */
using System;

namespace SelvoNor.CoreLogic;

public static class ImageAdjustmentInteractionPolicy
{
    private const double ValueTolerance = 0.0001;
    public static bool ShouldApply(bool isUpdatingBindings, double currentValue, double requestedValue) =>
        !isUpdatingBindings &&
        double.IsFinite(currentValue) &&
        double.IsFinite(requestedValue) &&
        Math.Abs(currentValue - requestedValue) > ValueTolerance;
}
