/*
 * States of the Windows desktop sender: idle, preparing, sharing or failed; Idle is zero, so
 * default(WindowsDesktopSenderState) is Idle.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Channels;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace SelvoNor.Services;

internal enum WindowsDesktopSenderState
{
    Idle,
    Preparing,
    Sharing,
    Failed
}
