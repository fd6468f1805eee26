/*
 * Whether local network access is granted, denied, or not yet known.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public enum PririliaLinkLocalNetworkPermission
{
    Granted,
    Denied,
    Unknown
}
