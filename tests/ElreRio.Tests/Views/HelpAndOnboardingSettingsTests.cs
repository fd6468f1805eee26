/*
 * Each test runs its body inside WithKeysRestored. It first clears the given keys on the shared
 * AppSettings.Instance, so the checks start as if the keys were never set. Its finally block sets
 * back each key that existed and removes the rest.
 */
using SelvoNor.Helpers;
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

/// <summary>
/// The diagnostics upload's consent gate (GetHelpDialog) and the first-run onboarding decision
/// (OnboardingDialog.ShouldShow, read by MainWindow at start-up) over the app's own settings. The
/// keys each test touches are put back afterwards.
/// </summary>
public sealed class HelpAndOnboardingSettingsTests
{
    private static void WithKeysRestored(string[] keys, Action body)
    {
        var settings = AppSettings.Instance;
        // Presence is recorded separately from the value, so a key stored with a null value is put
        // back rather than dropped.
        var saved = keys.Select(k => (k, settings.ContainsKey(k), settings.Get<System.Text.Json.Nodes.JsonNode?>(k, null))).ToList();
        try
        {
            foreach (var key in keys) settings.Remove(key);
            body();
        }
        finally
        {
            foreach (var (key, had, value) in saved)
            {
                if (had) settings.Set(key, value);
                else settings.Remove(key);
            }
        }
    }

    [Fact]
    public void DiagnosticsUpload_AsksConsentFirst_HoldsItAfterTheGrant_AndAsksAgainAfter90Days()
    {
        // These two keys hold the consent state that GrantConsent writes and HasValidConsent
        // reads.
        WithKeysRestored(["ccdp.consent.version", "ccdp.consent.granted_at"], () =>
        {
            Assert.False(GetHelpDialog.HasValidConsent());

            GetHelpDialog.GrantConsent();
            Assert.True(GetHelpDialog.HasValidConsent());

            // Back-dates the grant to 91 days ago in round-trip "O" form, one day past the 90-day
            // window, so the consent no longer counts.
            AppSettings.Instance.Set("ccdp.consent.granted_at", DateTime.UtcNow.AddDays(-91).ToString("O"));
            Assert.False(GetHelpDialog.HasValidConsent());
        });
    }

    [Fact]
    public void Onboarding_ShowsUntilCompletedForThisRelease()
    {
        WithKeysRestored(["OnboardingCompleted", "Windows.V2FeatureGuide.FullOnboardingRelease"], () =>
        {
            Assert.True(OnboardingDialog.ShouldShow());

            // What OnboardingDialog.MarkCompleted writes.
            AppSettings.Instance.Set("OnboardingCompleted", true);
            // With "windows-2.0" stored, onboarding counts as done. The older "windows-1.9" below
            // makes it show again.
            AppSettings.Instance.Set("Windows.V2FeatureGuide.FullOnboardingRelease", "windows-2.0");
            Assert.False(OnboardingDialog.ShouldShow());

            AppSettings.Instance.Set("Windows.V2FeatureGuide.FullOnboardingRelease", "windows-1.9");
            Assert.True(OnboardingDialog.ShouldShow());
        });
    }
}
