using Microsoft.UI.Xaml;
using Microsoft.Windows.Globalization;
using WindowsAppNotificationActivatedEventArgs = Microsoft.Windows.AppNotifications.AppNotificationActivatedEventArgs;
using System.Globalization;
using Microsoft.Windows.AppNotifications;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Views;

namespace SelvoNor;

/// <summary>
/// App's launch: the main window, the saved language and appearance, purchase completion
/// activations.
/// </summary>
public partial class App : Application
{
    /// <summary>The main window, once OnLaunched has created it.</summary>
    public static MainWindow? MainWindow { get; private set; }

    /// <summary>Raised for each purchase completion callback, after the pending marker is stored.</summary>
    public static event EventHandler<PurchaseCompletedEventArgs>? PurchaseCompleted;

    private PurchaseActivationBridge? _purchaseBridge;

    public App()
    {
        InitializeComponent();
        UnhandledException += (_, e) => Logger.Error("App", e.Exception, "unhandled");
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Logger.Log("App", Program.StartupMilestone("on-launched"));
        ApplySavedLanguage();
        try
        {
            AppNotificationManager.Default.NotificationInvoked += OnNotificationInvoked;
            AppNotificationManager.Default.Register();
        }
        catch (Exception ex)
        {
            // Notifications are optional; the window must still open without them.
            Logger.Error("App", ex, "notification registration");
        }

        MainWindow = new MainWindow();
        MainWindow.Closed += (_, _) => MainWindow = null;
        ApplyPreferredAppearance(AppSettings.Instance.Get("PreferredAppearance", "system"));
        MainWindow.Activate();
        Logger.Log("App", Program.StartupMilestone("main-window-activated"));
        // Purchase links that a second launch forwards (Program.Main) arrive here.
        _purchaseBridge = new PurchaseActivationBridge(uri =>
        {
            if (PurchaseCompletionActivation.TryParse(uri, out PurchaseCompletionCallback? forwarded) && forwarded is not null)
                MainWindow?.DispatcherQueue.TryEnqueue(() => OnPurchaseCompletionActivated(forwarded));
        });
        _purchaseBridge.Start();

        if (PurchaseCompletionActivation.FromArgumentsCallback(Program.StartupArguments) is { } callback)
            OnPurchaseCompletionActivated(callback);
    }

    /// <summary>Applies the saved interface language before any window loads its resources.</summary>
    private static void ApplySavedLanguage()
    {
        try
        {
            var saved = AppSettings.Instance.Get("AppLanguage", string.Empty);
            if (!string.IsNullOrEmpty(saved))
                ApplicationLanguages.PrimaryLanguageOverride =
                    LanguageResolver.StartupResourceOverride(saved, CultureInfo.CurrentUICulture.Name);
        }
        catch (Exception ex)
        {
            Logger.Log("App", $"PrimaryLanguageOverride failed (non-fatal): {ex.Message}");
        }
    }

    private void OnNotificationInvoked(AppNotificationManager sender, WindowsAppNotificationActivatedEventArgs args)
    {
        if (PurchaseCompletionActivation.FromArgumentsCallback(args.Arguments.Values) is not { } callback) return;
        MainWindow?.DispatcherQueue.TryEnqueue(() => OnPurchaseCompletionActivated(callback));
    }

    /// <summary>
    /// Stores the pending reconciliation marker first, so the purchase is still reconciled if the
    /// app closes before the account center has confirmed it, then tells the open dialogs and the
    /// main window.
    /// </summary>
    private static void OnPurchaseCompletionActivated(PurchaseCompletionCallback callback)
    {
        AppSettings.Instance.Set(
            PurchaseCompletionActivation.PendingReconciliationSettingKey,
            PurchaseCompletionActivation.CreatePendingReconciliationMarker(null, DateTimeOffset.UtcNow));
        PurchaseCompleted?.Invoke(null, new PurchaseCompletedEventArgs(callback));
        _ = MainWindow?.HandlePurchaseCompletedAsync(callback);
    }

    public static bool HasPendingPurchaseReconciliation(string? accountId) =>
        PurchaseCompletionActivation.IsPendingReconciliationForAccount(
            AppSettings.Instance.Get<string?>(PurchaseCompletionActivation.PendingReconciliationSettingKey, null),
            accountId,
            DateTimeOffset.UtcNow);

    /// <summary>Clears the marker once the account's purchase has been reconciled.</summary>
    public static void ClearPendingPurchaseReconciliation(string? accountId)
    {
        if (HasPendingPurchaseReconciliation(accountId))
            AppSettings.Instance.Remove(PurchaseCompletionActivation.PendingReconciliationSettingKey);
    }

    /// <summary>Applies "light", "dark" or "system" (anything else) to the main window's content.</summary>
    public static void ApplyPreferredAppearance(string appearance)
    {
        if (MainWindow?.Content is FrameworkElement root)
        {
            root.RequestedTheme = appearance switch
            {
                "light" => ElementTheme.Light,
                "dark" => ElementTheme.Dark,
                _ => ElementTheme.Default,
            };
        }
    }
}
