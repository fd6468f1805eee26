/*
 * Enumerates iOS WDA preflight outcomes, from not yet run through each failed check to being ready
 * for device confirmation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.CoreLogic;
public enum IosWdaPreflightCode
{
    /// <summary>
    /// NotRun is value zero, so an unset code reads as not run.
    /// </summary>
    NotRun,
    AccessDenied,
    MediaUnavailable,
    TransportMismatch,
    PeerPlatformMismatch,
    HostRejected,
    PortRejected,
    StatusUnavailable,
    StatusInvalid,
    WdaNotReady,
    DeviceInfoUnavailable,
    DeviceInfoInvalid,
    DeviceIdentityMissing,
    MediaBindingChanged,
    ReadyForDeviceConfirmation
}
