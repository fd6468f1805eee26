/*
 * Device slot classes, and a downgrade event log that exposes applied event ids and appends new
 * events.
 */
using System.Collections.Generic;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

public enum DeviceSlotClass
{
    None,
    SenderOrNone,
    Studio
}

public interface IDowngradeEventLog
{
    IReadOnlyCollection<string> AppliedEventIds { get; }

    void Append(IReadOnlyList<DowngradeEvent> events);
}
