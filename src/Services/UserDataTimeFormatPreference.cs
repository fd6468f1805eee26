/*
 * Checks, resolves and renders a time-format choice of "12h", "24h" or "system", kept either per
 * device or per account depending on the UI state. Displayed picks what to show, Intent turns a
 * user pick into a device or account write, and Clock formats a timestamp with it.
 */
using System.Globalization;
using System.Text.Json;

namespace SelvoNor.Services;

public abstract record UserDataTimeFormatIntent
{
    public sealed record Device(string Value) : UserDataTimeFormatIntent;

    public sealed record Account(UserDataReplicaContext Context, string Value)
        : UserDataTimeFormatIntent;
}

public static class UserDataTimeFormatPreference
{
    public static bool Valid(string? value)
    {
        return value is "12h" or "24h" or "system";
    }

    public static string Displayed(UserDataUiState state, string device)
    {
        if (state.AccountScoped)
        {
            // An account value that is missing, not a JSON string or not recognised shows as
            // "system", while a device value falls back to "24h".
            return state.Preferences.TryGetValue("time_format", out var value)
                && value.ValueKind == JsonValueKind.String
                && Valid(value.GetString())
                    ? value.GetString()!
                    : "system";
        }

        return Valid(device) ? device : "24h";
    }

    public static UserDataTimeFormatIntent? Intent(UserDataUiState state, string value)
    {
        if (!Valid(value)) return null;
        if (!state.AccountScoped) return new UserDataTimeFormatIntent.Device(value);

        // An account write needs a replica context and a finished initial pull; otherwise it
        // returns null, as invalid input does.
        return state.Context is { } context && state.InitialPullComplete
            ? new UserDataTimeFormatIntent.Account(context, value)
            : null;
    }

    public static string Clock(
        DateTimeOffset date,
        string value,
        bool includeDate,
        Func<DateTimeOffset, bool, string> systemFormat
    )
    {
        // For 14:05 on 7 March, "12h" with the date gives "03/07 02:05 PM". Any value other than
        // "12h" or "24h", including "system", goes to the caller's systemFormat.
        return value switch
        {
            "12h" => date.ToString(
                includeDate ? "MM/dd hh:mm tt" : "hh:mm tt",
                CultureInfo.InvariantCulture
            ),
            "24h" => date.ToString(includeDate ? "MM/dd HH:mm" : "HH:mm", CultureInfo.InvariantCulture),
            _ => systemFormat(date, includeDate),
        };
    }
}
