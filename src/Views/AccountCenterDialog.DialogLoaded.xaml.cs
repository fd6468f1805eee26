/*
 * Wires the account dialog's lifecycle events and several user actions. Closing disposes the
 * dialog, resizing recomputes the content columns, and loading renders the membership visuals
 * before the one-time Loaded sequence runs. That sequence subscribes to profile and purchase
 * events and then runs refreshes chosen by the purchase-only and authentication-only flags. Other
 * handlers set up a WebView2 environment for QR sign-in, upload a size-checked avatar and open
 * external links.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using Windows.System;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
	/// <summary>
	/// This is 2,097,152 bytes; an avatar file that is empty or larger than this is rejected.
	/// </summary>
	private const ulong MaxAvatarBytes = 2 * 1024 * 1024;

	/// <summary>
	/// Returns one invariant-culture string per tier in enum order, so quotas 5 and 20 become "5"
	/// and "20" in every locale.
	/// </summary>
	internal static string[] MembershipComparisonQuotaLiterals(Func<WindowsMembershipTier, int> quota)
		=> Enum.GetValues<WindowsMembershipTier>()
			.Select(tier => quota(tier).ToString(System.Globalization.CultureInfo.InvariantCulture))
			.ToArray();
	private void OnDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args) => Dispose();

	private void OnSizeChanged(object sender, SizeChangedEventArgs args)
	{
		// Size changes can still arrive after close, so column updates stop once the dialog is
		// closed.
		if (!_isClosed)
			UpdateContentColumns(args.NewSize.Width);
	}

	private void OnDialogLoading(FrameworkElement _, object __)
	{
		if (_isClosed)
			return;

		RenderAccountMembershipVisuals();
		ConfigureTierOverview();
	}

	private async void OnDialogLoaded(object _, RoutedEventArgs __)
	{
		// _hasLoaded makes the subscriptions and refreshes run at most once, even if Loaded fires
		// again.
		if (_isClosed || _hasLoaded)
			return;
		_hasLoaded = true;
		_ownerRoot.Changed += OnOwnerRootChanged;
		UpdatePresentationBounds();
		// Removing each handler before adding it keeps a single subscription per event.
		_viewModel.AccountProfile.PropertyChanged -= OnProfileChanged;
		_viewModel.AccountProfile.PropertyChanged += OnProfileChanged;
		App.PurchaseCompleted -= OnPurchaseCompleted;
		App.PurchaseCompleted += OnPurchaseCompleted;
		// These two refreshes start without being awaited.
		RefreshSignInGiftNoteAsync();
		RefreshReferralAvailabilityAsync();
		// A still valid access token with an anonymous profile triggers a profile refresh.
		string currentToken = _viewModel.AccessTokenProvider.AccessToken;
		if (!string.IsNullOrEmpty(currentToken) && !_viewModel.AccountProfile.IsSignedIn)
			_ = _viewModel.RefreshAccountProfileAsync(CancellationToken.None);
		if (_purchaseOnly)
		{
			// The trial status refresh runs alongside the policy and summary refreshes and is
			// awaited only after them.
			Task qualificationRefresh = RefreshTrialStatusAsync();
			await RefreshTrialPolicyAsync();
			// The dialog may have closed during the await, so later work is skipped.
			if (_isClosed)
				return;
			await RefreshMembershipSummaryAsync(CancellationToken.None);
			await qualificationRefresh;
			// A pending action takes priority, so only one of these two steps runs.
			if (_pendingAction != PendingMembershipAction.None)
			{
				await ResumePendingPurchaseAfterAuthenticationAsync();
			}
			else if (_reconcilePurchaseOnLoad)
			{
				await ReconcileCompletedWebPurchaseAsync();
			}
		}
		else if (!_authenticationOnly)
		{
			// Membership data loads only for a known account, and it uses the dialog's token so
			// closing can cancel it.
			if (_viewModel.CurrentAccountId != null)
			{
				await RefreshMembershipSummaryAsync(_dialogCts.Token);
				await RefreshAccountTrialAsync();
			}
		}
	}

	private async Task EnsureQrWebViewAsync()
	{
		// The environment is created once and reused; its data folder comes from the data root,
		// region and API base URI.
		if (_qrEnvironment == null)
		{
			AccountEndpoint endpoint = _viewModel.AccountEndpoint;
			string dataPath = AccountWebViewDataPath.Resolve(
				DistributionChannel.LocalDataRoot,
				endpoint.Region.ToString(),
				endpoint.ApiBaseUri);
			Directory.CreateDirectory(dataPath);
			_qrEnvironment = await CoreWebView2Environment.CreateWithOptionsAsync(null, dataPath, null);
		}
		await WeChatQrWebView.EnsureCoreWebView2Async(_qrEnvironment);
	}

	private async void OnChangeAvatarClick(object sender, RoutedEventArgs e)
	{
		var picker = new FileOpenPicker
		{
			ViewMode = PickerViewMode.Thumbnail,
			FileTypeFilter = { ".jpg", ".jpeg", ".png", ".webp" }
		};
		InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
		StorageFile file = await picker.PickSingleFileAsync();
		if (file == null)
			return;

		BasicProperties properties = await file.GetBasicPropertiesAsync();
		// The size is read from file metadata before the whole file is read into memory.
		if (properties.Size == 0 || properties.Size > MaxAvatarBytes)
		{
			_viewModel.AccountProfile.ErrorMessage = L10n.L("account/avatar_too_large");
			return;
		}

		await _viewModel.UpdateAccountAvatarAsync(await File.ReadAllBytesAsync(file.Path), CancellationToken.None);
	}

	private async void OnClaimHardwareGiftClick(object sender, RoutedEventArgs e)
	{
		try
		{
			await Launcher.LaunchUriAsync(new Uri(LocalizedUrls.HardwareGiftClaim));
		}
		catch (Exception ex)
		{
			Logger.Log("Account", "Hardware gift claim link failed type=" + ex.GetType().Name);
		}
	}

	private async void OnOpenWeChatInBrowserClick(object sender, RoutedEventArgs e)
	{
		// A null sign-in attempt source counts as cancelled, so the browser fallback needs an
		// active attempt.
		if (_isClosed || _qrAuthorizeUri == null || (_signInAttemptCts?.IsCancellationRequested ?? true))
			return;
		try
		{
			// A false result and a thrown exception both show the same load-failed hint.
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
