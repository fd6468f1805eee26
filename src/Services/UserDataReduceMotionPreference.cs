using System;
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>Typed descriptor for a reduce-motion change. A device change
/// carries only the value; an account change carries the replica context
/// that justified it.</summary>
public abstract record UserDataReduceMotionIntent
{
    public sealed record Device(bool Value) : UserDataReduceMotionIntent;
    public sealed record Account(UserDataReplicaContext Context, bool Value) : UserDataReduceMotionIntent;
}

/// <summary>Single UI seam for the reduce-motion preference.
/// An account replica whose initial pull is complete is the only
/// authoritative account source; before that, the device value is shown.</summary>
public static class UserDataReduceMotionPreference
{
    /// <summary>
    /// A missing key or any non-true JSON value reads as false once the account pull is complete,
    /// even if the device says true.
    /// </summary>
    public static bool Displayed(UserDataUiState state, bool device)
    {
        if (state.AccountScoped && state.InitialPullComplete)
        {
            var field = state.Preferences;
            return field.TryGetValue("reduce_motion", out var value)
                && value.ValueKind == JsonValueKind.True;
        }
        return device;
    }

    /// <summary>The presentation predicate shared by live controls and WebView
    /// requests. System reduce-motion remains an unconditional floor; signing in
    /// never makes device animation enabled or clears the current system signal.</summary>
    public static bool Effective(UserDataUiState state, bool device, bool system) =>
        system || Displayed(state, device);

    /// <summary>
    /// Null means no write is allowed: an account-scoped state without a context, or before its
    /// initial pull, has no authoritative target for the change.
    /// </summary>
    public static UserDataReduceMotionIntent? Intent(UserDataUiState state, bool value)
    {
        if (!state.AccountScoped)
            return new UserDataReduceMotionIntent.Device(value);
        var context = state.Context;
        return context is null || !state.InitialPullComplete
            ? null
            : new UserDataReduceMotionIntent.Account(context, value);
    }
}
