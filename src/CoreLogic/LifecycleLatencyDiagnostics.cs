using System;

namespace SelvoNor.CoreLogic;

public enum LifecycleLatencyOwnerKind
{
    CapturePipeline,
    DeviceWatcher,
    DeviceSwitch,
    /// <summary>
    /// Count stays last so its value, 3, equals the number of kinds before it.
    /// </summary>
    Count
}

public enum LifecycleLatencyOperation
{
    ManagedCaptureStop,
    DeviceEnumeration,
    OwnerSwitchAdmission,
    /// <summary>
    /// Same rule: keep Count last.
    /// </summary>
    Count
}

[Flags]
public enum LifecycleLatencyFlags
{
    None = 0,
    Cancelled = 1 << 0,
    Failed = 1 << 1,
    TimedOut = 1 << 2,
    Poisoned = 1 << 3
}

internal enum ManagedFrameReaderOutputMode
{
    Bgra8,
    Native
}
