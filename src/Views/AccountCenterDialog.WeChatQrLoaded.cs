/*
 * Partial code-behind for the account dialog that wires up first-load work, resizing, closing,
 * avatar upload, a hardware-gift link and a browser fallback for WeChat sign-in. The load handler
 * runs once, subscribes to profile and purchase events, then chooses a path. In purchase-only mode
 * it refreshes trial, policy and membership data and then resumes a pending purchase or reconciles
 * a web purchase. Otherwise it refreshes membership and trial data for a signed-in account. Every
 * async handler checks `_isClosed` or catches its own exceptions, because `async void` methods
 * cannot surface failures to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using Windows.System;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Markup;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using QRCoder;
using Microsoft.Web.WebView2.Core;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.UI;
using WinRT.Interop;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    private static readonly Color PlanAccent = Color.FromArgb(255, 255, 107, 0);

    /// <summary>
    /// Yields one invariant-culture string per tier, in the order `Enum.GetValues` returns them
    /// (ascending underlying value), so digits do not change with locale; a quota of 3 becomes "3".
    /// </summary>
    internal static string[] TrialRedemptionQuotaCells(Func<WindowsMembershipTier, int> quota) =>
        Enum.GetValues<WindowsMembershipTier>()
            .Select(tier => quota(tier).ToString(CultureInfo.InvariantCulture))
            .ToArray();

    /// <summary>Disposes the dialog once it has closed.</summary>
    private void OnClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => Dispose();

    /// <summary>Re-lays out the content columns for the new dialog width.</summary>
    private void OnDialogSizeChanged(object sender, SizeChangedEventArgs args)
    {
        if (!_isClosed)
            UpdateContentColumns(args.NewSize.Width);
    }

    private async void OnWeChatQrLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the element re-enters the visual tree, so `_hasLoaded` keeps
        // the subscriptions and refreshes to a single run.
        if (_isClosed || _hasLoaded)
            return;
        _hasLoaded = true;
        _ownerRoot.Changed += OnOwnerRootChanged;
        UpdatePresentationBounds();
        // Removing before adding keeps a handler from being attached twice.
        _viewModel.AccountProfile.PropertyChanged -= OnProfileChanged;
        _viewModel.AccountProfile.PropertyChanged += OnProfileChanged;
        App.PurchaseCompleted -= OnPurchaseCompleted;
        App.PurchaseCompleted += OnPurchaseCompleted;
        // Started without awaiting, so it runs alongside the rest of the load.
        RefreshSignInGiftNoteAsync();
        // A non-empty stored token means a session exists; the profile refresh is started without
        // awaiting when the profile is not yet signed in.
        var hasPersistedSession = _viewModel.AccessTokenProvider.AccessToken is { Length: > 0 };
        if (hasPersistedSession && !_viewModel.AccountProfile.IsSignedIn)
            _ = _viewModel.RefreshAccountProfileAsync();
        if (_purchaseOnly)
        {
            // The trial-status task starts first and is awaited only after the policy and summary
            // calls, so it overlaps them.
            var qualification = RefreshTrialStatusAsync();
            await RefreshTrialPolicyAsync();
            // The dialog may have closed during the await; nothing further runs then.
            if (_isClosed)
                return;
            await RefreshMembershipSummaryAsync();
            await qualification;
            // A pending membership action takes precedence over reconciling a completed web
            // purchase.
            if (_pendingAction != PendingMembershipAction.None)
                await ResumePendingPurchaseAfterAuthenticationAsync();
            else if (_reconcilePurchaseOnLoad)
                await ReconcileCompletedWebPurchaseAsync(null);
            return;
        }
        // Authentication-only mode and a missing account id both skip the membership and trial
        // refreshes.
        if (_authenticationOnly || _viewModel.CurrentAccountId == null)
            return;
        await RefreshMembershipSummaryAsync(_dialogCts.Token);
        await RefreshAccountTrialAsync();
    }

    /// <summary>Prepares the shared WebView2 environment, then initializes the WeChat login QR view.</summary>
    private async Task EnsureWeChatQrWebViewAsync()
    {
        // The environment is created once and reused by later calls.
        if (_qrEnvironment == null)
        {
            var endpoint = _viewModel.AccountEndpoint;
            var dataPath = AccountWebViewDataPath.Resolve(
                DistributionChannel.LocalDataRoot,
                endpoint.Region.ToString(),
                endpoint.ApiBaseUri);
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(dataPath);
            _qrEnvironment = await CoreWebView2Environment.CreateWithOptionsAsync(null, dataPath, null);
        }
        await WeChatQrWebView.EnsureCoreWebView2Async(_qrEnvironment);
    }

    private async void OnAvatarSelectClicked(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            ViewMode = PickerViewMode.Thumbnail
        };
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        picker.FileTypeFilter.Add(".webp");
        // In a desktop WinUI app the picker must be tied to an owning window handle before it is
        // shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow!));
        var file = await picker.PickSingleFileAsync();
        if (file == null)
            return;
        var properties = await file.GetBasicPropertiesAsync();
        // Reject empty files and anything above 2 MiB before reading the image.
        if (properties.Size == 0 || properties.Size > 2_097_152)
        {
            // Empty files get the same message as oversized ones.
            _viewModel.AccountProfile.ErrorMessage = L10n.L("account/avatar_too_large");
            return;
        }
        var bytes = await File.ReadAllBytesAsync(file.Path);
        await _viewModel.UpdateAccountAvatarAsync(bytes);
    }

    private async void OnHardwareGiftClaimClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Failures are only logged by exception type; the user sees no message.
            await Launcher.LaunchUriAsync(new Uri(LocalizedUrls.HardwareGiftClaim));
        }
        catch (Exception ex)
        {
            Logger.Log("Account", "Hardware gift claim link failed type=" + ex.GetType().Name);
        }
    }

    /// <summary>Opens the WeChat authorization page in the system browser when the embedded QR cannot be used.</summary>
    private async void OnOpenWeChatInBrowserClicked(object sender, RoutedEventArgs e)
    {
        // A null sign-in token source counts as cancelled through `?? true`, so the browser opens
        // only during a live attempt with a known authorize URI.
        if (_isClosed || _qrAuthorizeUri == null || (_signInAttemptCts?.IsCancellationRequested ?? true))
            return;
        try
        {
            // A `false` result and a thrown exception both show the same load-failed hint.
            if (!await Launcher.LaunchUriAsync(_qrAuthorizeUri))
                QrScanHintText.Text = L10n.L("account/wechat/load_failed");
        }
        catch (Exception ex)
        {
            Logger.Log("Account", "WeChat browser fallback unavailable type=" + ex.GetType().Name);
            QrScanHintText.Text = L10n.L("account/wechat/load_failed");
        }
    }
}
