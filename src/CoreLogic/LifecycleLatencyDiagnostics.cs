/*
 * Flags for how a lifecycle latency sample ended; the bits combine, so Cancelled|TimedOut is 1|4 =
 * 5.
 */
using System;

namespace SelvoNor.CoreLogic;

[Flags]
public enum LifecycleLatencyFlags
{
    None = 0,
    Cancelled = 1 << 0,
    Failed = 1 << 1,
    TimedOut = 1 << 2,
    Poisoned = 1 << 3
}
