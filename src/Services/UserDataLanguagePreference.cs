/*
 * Lists the selectable language codes and resolves which language to show and what intent a pick
 * yields. Validity comes from UserDataState.ValidateValue on the preferences "language" entry,
 * with an InvalidDataException meaning invalid. Until the state is account-scoped with a finished
 * initial pull, the device value shows; after that the account's stored value does, and both fall
 * back to "system".
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.Json;
using System.IO;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public static class UserDataLanguagePreference
{
    /// <summary>
    /// Launch language codes followed by "system".
    /// </summary>
    public static IReadOnlyList<string> Codes { get; } =
        System.Array.AsReadOnly(LaunchLanguages.Codes.Append("system").ToArray());

    /// <summary>
    /// A launch language's name in that language, as the language pickers list it.
    /// </summary>
    public static string NativeName(string code) =>
        System.Globalization.CultureInfo.GetCultureInfo(code).NativeName;

    /// <summary>
    /// Codes that are neither "system" nor open launch languages select the "en" entry.
    /// </summary>
    public static int PickerIndex(string code) => Codes.ToList().IndexOf(
        code == "system" || LaunchLanguages.IsOpen(code) ? code : "en");

    static bool Valid(string? value)
    {
        try
        {
            // The value is wrapped as a JsonElement so the shared validator can check it; a null
            // string becomes a JSON null.
            UserDataState.ValidateValue(
                "preferences",
                "language",
                JsonSerializer.SerializeToElement(value));
            return true;
        }
        catch (InvalidDataException)
        {
            return false;
        }
    }

    public static string? AccountOverride(UserDataUiState state)
    {
        // Null means no account override applies yet; a missing, non-string or invalid stored
        // value becomes "system".
        return !state.AccountScoped || !state.InitialPullComplete
            ? null
            : state.Preferences.TryGetValue("language", out var value) &&
                value.ValueKind == System.Text.Json.JsonValueKind.String &&
                value.GetString() is
                { } language &&
                    Valid(language)
                    ? language
                    : "system";
    }

    public static string? Displayed(UserDataUiState state, string? device)
    {
        return !state.AccountScoped || !state.InitialPullComplete
            ? Valid(device) ? device : "system"
            : AccountOverride(state);
    }

    public static UserDataLanguageIntent? Intent(UserDataUiState state, string? language)
    {
        if (!Valid(language))
        {
            return null;
        }
        if (!state.AccountScoped)
        {
            return new UserDataLanguageIntent.Device(language!);
        }
        var context = state.Context;
        return context is null || !state.InitialPullComplete
            ? null
            : new UserDataLanguageIntent.Account(context, language!);
    }
}
