/*
 * Checks how the language setting is shown and where a change goes. An account-scoped state shows
 * the device value until its first pull has finished and the account's own value after it; a
 * missing or unknown code shows "system".
 */
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class UserDataLanguagePreferenceTests
{
    private static readonly UserDataReplicaContext Context = new(new UserDataBinding(Guid.NewGuid(), "global"), 3);

    /// <summary>
    /// Builds an account-scoped state bound to Context; a null language leaves the preferences
    /// empty, otherwise the code is stored as a JSON string under "language".
    /// </summary>
    private static UserDataUiState Account(bool pulled, string? language) => new()
    {
        AccountScoped = true,
        Context = Context,
        InitialPullComplete = pulled,
        Preferences = language is null
            ? new Dictionary<string, JsonElement>()
            : new Dictionary<string, JsonElement> { ["language"] = JsonSerializer.SerializeToElement(language) },
    };

    [Fact]
    public void DisplayedLanguage_FollowsTheAccountOnlyAfterItsFirstPull()
    {
        var device = new UserDataUiState();
        Assert.Equal("ja", UserDataLanguagePreference.Displayed(device, "ja"));
        Assert.Equal("system", UserDataLanguagePreference.Displayed(device, "xx"));

        // Before the first pull the device value is still shown.
        Assert.Equal("ja", UserDataLanguagePreference.Displayed(Account(false, "ko"), "ja"));
        Assert.Equal("ko", UserDataLanguagePreference.Displayed(Account(true, "ko"), "ja"));
        // An account without (or with an unknown) language follows the system.
        Assert.Equal("system", UserDataLanguagePreference.Displayed(Account(true, null), "ja"));
        // "EN" is treated as unknown, so codes are matched case-sensitively.
        Assert.Equal("system", UserDataLanguagePreference.Displayed(Account(true, "EN"), "ja"));
    }

    [Fact]
    public void Intent_GoesToTheDeviceOrTheBoundAccount_AndRefusesUnknownCodes()
    {
        Assert.Equal(new UserDataLanguageIntent.Device("fr"), UserDataLanguagePreference.Intent(new UserDataUiState(), "fr"));
        Assert.Equal(new UserDataLanguageIntent.Account(Context, "fr"), UserDataLanguagePreference.Intent(Account(true, null), "fr"));
        // No intent is made for an account whose first pull has not completed.
        Assert.Null(UserDataLanguagePreference.Intent(Account(false, null), "fr"));
        Assert.Null(UserDataLanguagePreference.Intent(new UserDataUiState(), "klingon"));
    }

    [Fact]
    public void PickerIndex_MapsCodesWithoutAnEntryToEnglish()
    {
        Assert.Equal(UserDataLanguagePreference.Codes.Count - 1, UserDataLanguagePreference.PickerIndex("system"));
        // "ko" can be displayed but has no picker entry, so it gets English's index.
        Assert.Equal(UserDataLanguagePreference.PickerIndex("en"), UserDataLanguagePreference.PickerIndex("ko"));
    }
}
