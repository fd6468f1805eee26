/*
 * Sets the limits for discovery input: size, device-count and text-length caps, text checks that
 * reject control characters, trim and cap length, and a fixed-window counter that admits at most
 * 64 datagrams per 200 ms.
 */
using System;
using System.Linq;
using System.Net;

namespace SelvoNor.CoreLogic;

public static class PririliaLinkDiscoveryInputPolicy
{
    public const int MaximumPayloadBytes = 8192;
    public const int ReceiveBufferBytes = MaximumPayloadBytes + 1;
    public const int MaximumDevices = 32;
    public const int MaximumDatagramsPerAdmissionWindow = 64;
    public const int AdmissionWindowMilliseconds = 200;
    public const int MaximumDeviceIdCharacters = 128;
    public const int MaximumNameCharacters = 80;
    public const int MaximumPlatformCharacters = 32;

    public static bool TryNormalizeRequiredText(
        string? value,
        int maximumCharacters,
        out string normalized)
    {
        normalized = "";
        // The assignment runs only after both checks pass, so normalized stays "" on failure; "
        // " trims to empty and returns false.
        return TryNormalizeText(value, maximumCharacters, out var candidate) &&
            candidate.Length > 0 &&
            (normalized = candidate) is not null;
    }

    public static bool TryNormalizeOptionalText(
        string? value,
        int maximumCharacters,
        out string normalized)
    {
        // Null counts as an empty value, but still fails when maximumCharacters is below 1.
        if (value is null)
        {
            normalized = "";
            return maximumCharacters > 0;
        }
        return TryNormalizeText(value, maximumCharacters, out normalized);
    }

    private static bool TryNormalizeText(
        string? value,
        int maximumCharacters,
        out string normalized)
    {
        normalized = "";
        // Control characters are checked before trimming, so a leading or trailing tab or newline
        // still rejects the value.
        if (maximumCharacters is < 1 || value is null || value.Any(char.IsControl))
            return false;
        var candidate = value.Trim();
        // Length is measured after trimming, so " abc " passes a limit of 3.
        if (candidate.Length > maximumCharacters)
            return false;
        normalized = candidate;
        return true;
    }
}

// Fixed 200-ms/64-datagram bucket. The receive caller owns serialization, so
// this policy performs no locking and has no per-source allocation.
internal sealed class PririliaLinkDiscoveryDatagramAdmissionPolicy
{
    private long _windowStartMilliseconds = long.MinValue;
    private int _admitted;

    public bool TryAdmit(long monotonicMilliseconds) => TryAdmit(monotonicMilliseconds, out _);

    public bool TryAdmit(long monotonicMilliseconds, out int retryAfterMilliseconds)
    {
        retryAfterMilliseconds = 0;
        // A new window starts on the first call, when the clock reads earlier than the window
        // start, or once 200 ms have passed.
        if (_windowStartMilliseconds == long.MinValue ||
            monotonicMilliseconds < _windowStartMilliseconds ||
            monotonicMilliseconds - _windowStartMilliseconds >= PririliaLinkDiscoveryInputPolicy.AdmissionWindowMilliseconds)
        {
            _windowStartMilliseconds = monotonicMilliseconds;
            _admitted = 0;
        }
        if (_admitted >= PririliaLinkDiscoveryInputPolicy.MaximumDatagramsPerAdmissionWindow)
        {
            var elapsed = monotonicMilliseconds - _windowStartMilliseconds;
            // At 50 ms into a full window this gives 150; the clamp keeps the hint between 1 and
            // 200.
            retryAfterMilliseconds = (int)Math.Clamp(
                PririliaLinkDiscoveryInputPolicy.AdmissionWindowMilliseconds - elapsed,
                1,
                PririliaLinkDiscoveryInputPolicy.AdmissionWindowMilliseconds);
            return false;
        }
        _admitted++;
        return true;
    }
}
