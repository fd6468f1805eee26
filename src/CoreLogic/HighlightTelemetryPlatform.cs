/*
 * Lists the four platforms that highlight telemetry can name, with Macos as the zero default.
 */
using System.Net.Sockets;
using System.Threading.Channels;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

public enum HighlightTelemetryPlatform
{
    Macos,
    Windows,
    Ipados,
    Android
}
