/*
 * Results of starting recovery, whether a restart is admitted, and which start path is taken.
 */
using System.Text.Json;

namespace SelvoNor.CoreLogic;

internal enum RecoveryStartResult
{
    Started,
    InFlight,
    Exhausted
}

public enum RestartAdmission
{
    Allow,
    SuppressLoop
}

public enum NativeStartPath
{
    SoftwareFallback,
    NativeCore
}
