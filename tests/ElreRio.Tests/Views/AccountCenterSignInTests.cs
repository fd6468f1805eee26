using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Entitlement;
using SelvoNor.ViewModels;
using SelvoNor.Views;

namespace ElreRio.Tests.Views;

// The account centre's sign-in as the Google button starts it (SignInForPurchaseAsync, which the
// provider and web sign-in share), on a dialog and view model made without their WinUI
// constructors. The dialog's controls can't be made here, so a run ends at the first control it
// touches: unticked, that is the panel where EnsureLoginConsent shows the terms message; ticked,
// it is the provider buttons the attempt disables once it has begun (before any request is sent).
public sealed class AccountCenterSignInTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, Private)!.SetValue(target, value);

    private static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Private)!.GetValue(target)!;

    [Fact]
    public async Task SignIn_WithoutConsent_BeginsNoAttempt_WithConsent_TheAttemptBegins()
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        Set(vm, "<AccountEndpoint>k__BackingField",
            new AccountEndpoint(AccountRegion.Global, new Uri("https://store.capture-vendor.example/wp-json/store/v1")));
        var dialog = (AccountCenterDialog)RuntimeHelpers.GetUninitializedObject(typeof(AccountCenterDialog));
        GC.SuppressFinalize(dialog);
        Set(dialog, "_viewModel", vm);
        Set(dialog, "_dialogCts", new CancellationTokenSource());
        Task SignIn() => (Task)typeof(AccountCenterDialog).GetMethod("SignInForPurchaseAsync", Private)!
            .Invoke(dialog, new object?[] { AccountRegion.Global, "google", false })!;

        await Assert.ThrowsAsync<NullReferenceException>(SignIn);
        Assert.Equal(0L, Get<long>(dialog, "_signInAttempt"));
        Assert.False(Get<bool>(dialog, "_signInInFlight"));

        Set(dialog, "_loginConsent", true);
        await Assert.ThrowsAsync<NullReferenceException>(SignIn);
        Assert.Equal(1L, Get<long>(dialog, "_signInAttempt"));
        Assert.True(Get<bool>(dialog, "_signInInFlight"));
    }
}
