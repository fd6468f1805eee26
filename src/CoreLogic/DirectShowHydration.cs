/*
 * Gives DirectShow hydration a device key and a way to run one enumeration per key at a time.
 * Create uses the first non-blank of the WinRT id, Id and device path. It builds a USB key when a
 * VID/PID is found, an ID key otherwise, and a NAME key when no id exists. Matches compares these
 * keys when either side is USB and defers to CaptureDeviceIdentityPolicy otherwise.
 * DirectShowHydrationSingleFlight lets concurrent callers with the same key await a single
 * Task.Run of the enumeration, each with its own timeout and cancellation, and drops the entry
 * once that task finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Builds a stable key identifying a capture device for DirectShow hydration.
/// </summary>
internal static class DirectShowHydrationIdentityKey
{
    internal static string Create(CaptureDeviceIdentity identity)
    {
        // The order decides precedence: the WinRT id wins over Id, and Id wins over the device
        // path.
        string? deviceId = FirstNonEmpty(identity.WinRTDeviceId, identity.Id, identity.DevicePath);
        if (deviceId is null)
        {
            return "NAME:" + Normalize(identity.Name);
        }

        string normalizedId = Normalize(deviceId);
        string? vidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(deviceId)?.ToUpperInvariant();
        if (vidPid is null)
        {
            return "ID:" + normalizedId;
        }

        // For example, "usb#vid_1234&pid_5678#6&abc&0" normalizes to three segments, and
        // "6&ABC&0", the one after the VID/PID segment, becomes the instance.
        string[] segments = normalizedId.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        int vidPidIndex = Array.FindIndex(segments, segment =>
            segment.Contains("VID_", StringComparison.OrdinalIgnoreCase) &&
            segment.Contains("PID_", StringComparison.OrdinalIgnoreCase));
        // If no segment holds both tokens, or that segment is the last one, the whole normalized
        // id is used as the instance.
        string instance = vidPidIndex >= 0 && vidPidIndex + 1 < segments.Length
            ? segments[vidPidIndex + 1]
            : normalizedId;
        return "USB:" + vidPid + "|INSTANCE:" + instance;
    }

    internal static bool Matches(CaptureDeviceIdentity expected, CaptureDeviceIdentity current)
    {
        string expectedKey = Create(expected);
        string currentKey = Create(current);
        bool expectedIsUsb = expectedKey.StartsWith("USB:", StringComparison.OrdinalIgnoreCase);
        bool currentIsUsb = currentKey.StartsWith("USB:", StringComparison.OrdinalIgnoreCase);
        // A USB key never matches a non-USB key, so one device seen with and without a VID/PID is
        // treated as two devices.
        if (expectedIsUsb || currentIsUsb)
        {
            return expectedIsUsb && currentIsUsb && string.Equals(expectedKey, currentKey, StringComparison.OrdinalIgnoreCase);
        }

        return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(expected, current);
    }

    private static string? FirstNonEmpty(params string?[] values)
    {
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
    }

    private static string Normalize(string value)
    {
        return value.Trim().Replace('#', '\\').Replace('/', '\\').ToUpperInvariant();
    }
}

/// <summary>
/// Shares one in-flight enumeration per device identity key between concurrent callers.
/// </summary>
internal sealed class DirectShowHydrationSingleFlight
{
    private readonly object _sync = new();
    /// <summary>
    /// Keys compare case-insensitively, consistent with the uppercased keys from Create.
    /// </summary>
    private readonly Dictionary<string, Task<string>> _inFlight = new(StringComparer.OrdinalIgnoreCase);

    internal int InFlightCount
    {
        get
        {
            lock (_sync)
            {
                return _inFlight.Count;
            }
        }
    }

    internal async Task<string> RunAsync(
        string identityKey,
        Func<string> enumerate,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identityKey);
        ArgumentNullException.ThrowIfNull(enumerate);
        if (timeout <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout));
        }

        Task<string>? sharedTask;
        lock (_sync)
        {
            if (!_inFlight.TryGetValue(identityKey, out sharedTask))
            {
                // CancellationToken.None keeps one caller's cancellation from stopping work that
                // other callers are awaiting.
                sharedTask = Task.Run(enumerate, CancellationToken.None);
                _inFlight.Add(identityKey, sharedTask);
                // Observes the shared task so its faults are swallowed rather than left
                // unobserved. It also removes the entry when enumeration ends, even if every
                // waiter has already timed out.
                _ = ObserveAndRemoveAsync(identityKey, sharedTask);
            }
        }

        try
        {
            // WaitAsync throws TimeoutException or OperationCanceledException for this caller
            // only, while the shared enumeration keeps running.
            return await sharedTask.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Removes the entry as soon as a finished task is seen; a timed-out or cancelled wait
            // leaves the entry for the still-running enumeration.
            if (sharedTask.IsCompleted)
            {
                RemoveIfCurrent(identityKey, sharedTask);
            }
        }
    }

    private async Task ObserveAndRemoveAsync(string identityKey, Task<string> sharedTask)
    {
        try
        {
            await sharedTask.ConfigureAwait(false);
        }
        catch
        {
        }
        finally
        {
            RemoveIfCurrent(identityKey, sharedTask);
        }
    }

    private void RemoveIfCurrent(string identityKey, Task<string> sharedTask)
    {
        lock (_sync)
        {
            // The ReferenceEquals check stops a late cleanup of an old task from removing a newer
            // task added under the same key.
            if (_inFlight.TryGetValue(identityKey, out Task<string>? current) && ReferenceEquals(current, sharedTask))
            {
                _inFlight.Remove(identityKey);
            }
        }
    }
}
