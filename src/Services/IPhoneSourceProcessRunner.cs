/*
 * Process runner for phone sources: RunAsync waits for a result within a timeout or until
 * cancelled, while Start hands back the live Process or null.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using Windows.Media.Capture;
using Windows.Media.Devices;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Models;

namespace SelvoNor.Services;

public interface IPhoneSourceProcessRunner
{
    Task<PhoneSourceProcessResult> RunAsync(
        string executable,
        IReadOnlyList<string> arguments,
        TimeSpan timeout,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, string>? environment = null);
    /// <summary>
    /// The return is nullable, so callers must check for null before using the process.
    /// </summary>
    Process? Start(
        string executable,
        IReadOnlyList<string> arguments,
        IReadOnlyDictionary<string, string>? environment = null);
}
