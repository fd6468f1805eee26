/*
 * Resolves the theme preference between device and account storage. Displayed chooses the code to
 * show, and Intent decides where a new choice is written. Both accept only "system", "light" or
 * "dark".
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SelvoNor.Services;

public abstract record UserDataAppearanceIntent
{
    public sealed record Device(string Value) : UserDataAppearanceIntent;

    public sealed record Account(UserDataReplicaContext Context, string Value) : UserDataAppearanceIntent;
}

public static class UserDataAppearancePreference
{
    public static IReadOnlyList<string> Codes { get; } = Array.AsReadOnly(new[] { "system", "light", "dark" });

    private static bool Valid(string? value) => value is "system" or "light" or "dark";

    public static string Displayed(UserDataUiState state, string device)
    {
        // Until the account scope is active and the first pull has finished, the device value is
        // shown, with invalid values falling back to "system".
        if (!state.AccountScoped || !state.InitialPullComplete) return Valid(device) ? device : "system";
        // A missing "theme" key, a non-string value such as the JSON number 1, or an unknown
        // string all show "system".
        return state.Preferences.TryGetValue("theme", out var value) &&
               value.ValueKind == JsonValueKind.String &&
               value.GetString() is { } code &&
               Valid(code)
            ? code
            : "system";
    }

    public static UserDataAppearanceIntent? Intent(UserDataUiState state, string value)
    {
        if (!Valid(value)) return null;
        if (!state.AccountScoped) return new UserDataAppearanceIntent.Device(value);
        var context = state.Context;
        // When account-scoped but without a context or a finished pull, no intent is produced
        // instead of falling back to a device write.
        if (context is null || !state.InitialPullComplete) return null;
        return new UserDataAppearanceIntent.Account(context, value);
    }
}
