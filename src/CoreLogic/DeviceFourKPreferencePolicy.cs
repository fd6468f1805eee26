/*
 * Keeps a map from an exact device key to a confirmed 4K frame-rate tier of 30 or 60, and reads it
 * back at startup. RememberVerified and Forget each copy the input into a fresh ordinal dictionary
 * and return it, so callers replace their stored map instead of having it changed in place. A tier
 * is recorded only when the key is present, the user confirmed it, the act was verified and the
 * device's capabilities allow it. ResolveStartupTier checks capabilities again on read and returns
 * 0 when nothing applies. Serialize and Deserialize convert the map to and from JSON, and
 * Deserialize drops any entry that is not 30 or 60.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Remembers the 4K frame-rate tier a user confirmed for an exact capture device.
/// </summary>
public static class DeviceFourKPreferencePolicy
{
    public const string SettingsKey = "device_four_k_preferences_v1";

    /// <summary>
    /// These are the only tier values accepted: IsTierSupported rejects any other number and
    /// Deserialize filters it out.
    /// </summary>
    private const int ThirtyFpsTier = 30;
    private const int SixtyFpsTier = 60;

    /// <summary>
    /// Delegates to the coordinator so preference keys and session keys are built the same way. A
    /// null result leaves the map unchanged in every method here and makes the startup tier 0.
    /// </summary>
    public static string? BuildDeviceKey(CaptureUsbIdentity identity)
    {
        return DeviceSessionStateCoordinator.BuildExactDeviceKey(identity);
    }

    public static IReadOnlyDictionary<string, int> RememberVerified(
        IReadOnlyDictionary<string, int>? current,
        string? deviceKey,
        int requestedTier,
        bool userExplicitlyConfirmed,
        bool actVerified,
        FourKControlAvailability capabilities)
    {
        Dictionary<string, int> preferences = Copy(current);
        // Any failed gate returns the untouched copy instead of throwing, so an earlier tier
        // stored for this device is kept, not cleared.
        if (string.IsNullOrWhiteSpace(deviceKey) || !userExplicitlyConfirmed || !actVerified || !IsTierSupported(requestedTier, capabilities))
        {
            return preferences;
        }

        // Overwrites any earlier tier for the device; for example, a stored 30 becomes 60 once 60
        // is confirmed and supported.
        preferences[deviceKey] = requestedTier;
        return preferences;
    }

    public static int ResolveStartupTier(
        IReadOnlyDictionary<string, int>? current,
        string? deviceKey,
        FourKControlAvailability capabilities)
    {
        // A stored tier is checked again against current capabilities. A saved 60 on a device that
        // now reports only 30-fps capability yields 0, not 30, and the entry stays in the map.
        if (current is null || string.IsNullOrWhiteSpace(deviceKey) || !current.TryGetValue(deviceKey, out int tier) || !IsTierSupported(tier, capabilities))
        {
            return 0;
        }

        return tier;
    }

    public static IReadOnlyDictionary<string, int> Forget(IReadOnlyDictionary<string, int>? current, string? deviceKey)
    {
        Dictionary<string, int> preferences = Copy(current);
        if (!string.IsNullOrWhiteSpace(deviceKey))
        {
            preferences.Remove(deviceKey);
        }

        return preferences;
    }

    public static string Serialize(IReadOnlyDictionary<string, int>? current)
    {
        // Copying first means a null map serializes as an empty JSON object.
        return JsonSerializer.Serialize(Copy(current));
    }

    public static IReadOnlyDictionary<string, int> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new Dictionary<string, int>(StringComparer.Ordinal);
        }

        try
        {
            // The JSON literal null parses to null, while malformed text or a non-integer value
            // throws JsonException, which the catch below turns into an empty map.
            Dictionary<string, int>? parsed = JsonSerializer.Deserialize<Dictionary<string, int>>(json);
            if (parsed is null)
            {
                return new Dictionary<string, int>(StringComparer.Ordinal);
            }

            var preferences = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, int> entry in parsed)
            {
                // Drops blank keys and any other tier, so {"a":30,"b":45} loads as {"a":30}.
                if (!string.IsNullOrWhiteSpace(entry.Key) && entry.Value is ThirtyFpsTier or SixtyFpsTier)
                {
                    preferences[entry.Key] = entry.Value;
                }
            }

            return preferences;
        }
        catch (JsonException)
        {
            return new Dictionary<string, int>(StringComparer.Ordinal);
        }
    }

    private static bool IsTierSupported(int tier, FourKControlAvailability capabilities)
    {
        // A 60 tier also needs 30-fps capability, so a device reporting only 60 supports neither
        // tier.
        return tier switch
        {
            ThirtyFpsTier => capabilities.HasThirtyFpsCapability,
            SixtyFpsTier => capabilities.HasThirtyFpsCapability && capabilities.HasSixtyFpsCapability,
            _ => false
        };
    }

    /// <summary>
    /// Gives each mutator a private copy so the caller's map is never modified.
    /// </summary>
    private static Dictionary<string, int> Copy(IReadOnlyDictionary<string, int>? current)
    {
        var copy = new Dictionary<string, int>(StringComparer.Ordinal);
        if (current is null)
        {
            return copy;
        }

        foreach (KeyValuePair<string, int> entry in current)
        {
            copy[entry.Key] = entry.Value;
        }

        return copy;
    }
}
