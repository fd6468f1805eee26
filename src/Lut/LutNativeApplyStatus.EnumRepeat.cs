/*
 * Enumerates outcomes of a native LUT apply call, from Applied and Cleared to failure reasons.
 */
using System.Buffers.Binary;
using System.Numerics;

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
