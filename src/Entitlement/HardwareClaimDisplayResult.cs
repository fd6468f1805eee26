/*
 * Enumerates display outcomes of a hardware claim; Pending is the default value.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.Entitlement;

public enum HardwareClaimDisplayResult
{
    Pending,
    VerifiedActiveSource,
    AlreadyRecorded
}
