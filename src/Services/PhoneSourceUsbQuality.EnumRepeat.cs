/*
 * USB quality presets for a phone source: balanced, smooth or high.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace SelvoNor.Services;

public enum PhoneSourceUsbQuality
{
    Balanced,
    Smooth,
    High
}
