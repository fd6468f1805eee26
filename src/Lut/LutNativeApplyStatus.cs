/*
 * Outcome of applying a LUT natively: applied, cleared, superseded, or one of several failures.
 */
using System.Runtime.Versioning;
using SelvoNor.CoreLogic;

namespace SelvoNor.Lut;

internal enum LutNativeApplyStatus
{
    Applied,
    Cleared,
    HardwareUnsupported,
    RendererUnavailable,
    Superseded,
    NativeUnavailable,
    Failed
}
