/*
 * Resolves which HUD density to display and turns a user's pick into an intent. Only "compact" and
 * "comfortable" are valid; anything else displays as "comfortable" and yields no intent.
 * Account-scoped state reads the "hud_density" preference, otherwise the device value applies.
 */
using System;

namespace SelvoNor.Services;

public static class UserDataHudDensityPreference
{
    private const string Coordinate = "hud_density";

    public static bool Valid(string? value)
    {
        return value is "compact" or "comfortable";
    }

    public static string Displayed(UserDataUiState state, string? device)
    {
        if (state.AccountScoped)
        {
            return state.Preferences.TryGetValue(Coordinate, out var value) &&
                value.ValueKind == System.Text.Json.JsonValueKind.String &&
                Valid(value.GetString())
                    ? value.GetString()!
                    : "comfortable";
        }
        return Valid(device) ? device! : "comfortable";
    }

    public static UserDataHudDensityIntent? Intent(UserDataUiState state, string? value)
    {
        if (!Valid(value))
        {
            return null;
        }
        if (!state.AccountScoped)
        {
            return new UserDataHudDensityIntent.Device(value!);
        }
        var context = state.Context;
        // An account pick yields nothing until a context exists and the initial pull has finished.
        return context is null || !state.InitialPullComplete
            ? null
            : new UserDataHudDensityIntent.Account(context, value!);
    }

    /// <summary>
    /// Compact spacing is bounded by a minimum gap. Comfortable keeps the
    /// shipped spacing exactly.
    /// </summary>
    public static double Spacing(double comfortable, bool compact)
    {
        // For example, 10 becomes 6.5, while 2 would become 1.3 and is raised to 2.
        return compact ? Math.Max(2, comfortable * 0.65) : comfortable;
    }
}
