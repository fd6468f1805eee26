/*
 * Highlight reason bits stored as a uint; Fusion is Audio|Visual = 1|2 = 3.
 */
using System.Buffers.Binary;

namespace SelvoNor.CoreLogic;

internal enum StudioProgramHighlightReason : uint
{
    None = 0,
    Audio = 1U << 0,
    Visual = 1U << 1,
    Fusion = Audio | Visual
}
