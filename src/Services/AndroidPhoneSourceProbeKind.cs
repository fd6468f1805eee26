/*
 * Enumerates results of probing an Android phone source, from missing resources to Ready or Error.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.Services;

public enum AndroidPhoneSourceProbeKind
{
    ResourcesMissing, NoDevice, Unauthorized, Offline, Ready, Error
}
