/*
 * Runs phone source helper processes either to completion, bounded by a timeout and a cancellation
 * token, or started and returned as a live Process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Services;

public interface IPhoneSourceProcessRunner
{
    Task<PhoneSourceProcessResult> RunAsync(
        string executable,
        IReadOnlyList<string> arguments,
        TimeSpan timeout,
        CancellationToken cancellationToken,
        IReadOnlyDictionary<string, string> environment = null);

    Process Start(
        string executable,
        IReadOnlyList<string> arguments,
        IReadOnlyDictionary<string, string> environment = null);
}
