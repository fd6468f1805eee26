/*
 * Sets up an account dialog whose controls are created as fields and assembled in code, then sizes
 * its owner window when it loads. The constructor builds the tree and wires every handler first,
 * then applies UI language text, then defers window-dependent work to Loaded. In Loaded the window
 * is sized, the current profile and countdown status are applied, several application-wide
 * services are subscribed to, and three async steps run one after another: region selection,
 * avatar preview restore, and a post-open refresh. A single HttpClient created in the constructor
 * is held for the dialog's lifetime.
 */
using SelvoNor.Models;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Linq;
using System.Threading;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Media.Capture;
using Windows.Storage.Streams;
using Windows.System;
using WinRT.Interop;
using Windows.Foundation;
using Windows.UI;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    private bool _busy;
    private bool _useEmailLogin;
    private bool _useEmailPasswordLogin;
    private bool _usePhoneLogin;
    private bool _hardwareClaimConfirmed;
    private bool _suppressIdentityModeToggle;
    private bool _authenticationVisible;
    private int _authenticationCancellationId;
    private CancellationTokenSource? _weChatLoginCts;
    /// <summary>
    /// Assigned once in the constructor with a 30-second timeout. Being readonly, it cannot be
    /// replaced later, so every request that uses it shares that timeout.
    /// </summary>
    private readonly HttpClient _remoteLogoHttpClient;

    /// <summary>
    /// These controls are built by field initializers. Field initializers run before the
    /// constructor body, so each control already exists when InitializeComponent composes the tree
    /// and attaches handlers. Renaming or removing one means updating both the tree building and
    /// the event wiring that refer to it.
    /// </summary>
    private readonly ScrollViewer AccountContentScrollViewer = new();
    private readonly Grid AccountSurfaceRoot = new();
    private readonly Border AccountSignInCard = new();
    private readonly StackPanel SignedInPanel = new();
    private readonly Border MembershipPanel = new();
    private readonly Border TrialOfferPanel = new();
    private readonly TextBlock ErrorText = new();
    private readonly TextBlock ProTrialTitleText = new();
    private readonly TextBlock ProTrialTermsText = new();
    private readonly Button StartCardTrialButton = new();
    private readonly StackPanel ProSurfaceContent = new();
    private readonly Grid ProSectionTabs = new();
    private readonly StackPanel TierOverviewContent = new();
    private readonly Expander ProBenefitsExpander = new();
    private readonly Expander MembershipAccountBenefitsExpander = new();
    private readonly StackPanel ProNativePlansPanel = new();
    private readonly Grid MembershipActionsRow = new();
    private readonly Border ProWebsitePanel = new();
    private readonly TextBlock MembershipStatusText = new();
    private readonly TextBlock WebsiteTitleText = new();
    private readonly TextBlock WebsiteStepsText = new();
    private readonly TextBlock WebsiteIdentityHintText = new();
    private readonly TextBlock WebsiteDetailText = new();
    private readonly Grid WebsiteCheckoutRow = new();
    private readonly Button WebsiteSyncButton = new();
    private readonly Button WebsiteCompareButton = new();
    private readonly Button WebsiteAccountButton = new();
    private readonly Button WebsiteMembershipButton = new();
    private readonly Button WebsiteOrdersButton = new();
    private readonly ComboBox WebsitePeriodComboBox = new();
    private readonly Button WebsiteCheckoutButton = new();
    private readonly Button RestoreMembershipButton = new();
    private readonly Button MembershipButton = new();
    private readonly StackPanel PlanCatalogPanel = new();
    private readonly Button RetryPlanCatalogButton = new();
    private readonly Border WebStoreFallbackPanel = new();
    private readonly Button BuyProButton = new();
    private readonly Border PurchaseQuotePanel = new();
    private readonly Border PendingPurchasePanel = new();
    private readonly TextBlock PendingPurchaseText = new();
    private readonly Button PendingPurchaseContinue = new();
    private readonly Button PendingPurchaseManage = new();
    private readonly TextBlock PurchaseQuoteSummary = new();
    private readonly TextBlock PurchaseQuoteDates = new();
    private readonly TextBlock PurchaseQuoteHint = new();
    private readonly Button PurchaseQuoteConfirm = new();
    private readonly Button PurchaseQuoteCancel = new();
    private readonly TextBlock WebStoreFallbackHintText = new();
    private readonly Button WebStoreFallbackButton = new();
    private readonly TextBlock ChoosePlanLabelText = new();
    private readonly Grid PlanTierTabs = new();
    private readonly ComboBox PlanTierSelector = new();
    private readonly TextBlock ProPurchaseTermsText = new();
    private readonly Grid PlanPeriodGrid = new();
    private readonly TextBlock PlanDiscountText = new();
    private readonly TextBlock CheckoutUnavailableText = new();
    private readonly Border MonthlyPlanCard = new();
    private readonly Border QuarterlyPlanCard = new();
    private readonly Border AnnualPlanCard = new();
    private readonly RadioButton AnnualPlanButton = new();
    private readonly TextBlock AnnualPlanLabelText = new();
    private readonly TextBlock AnnualPlanPriceText = new();
    private readonly RadioButton QuarterlyPlanButton = new();
    private readonly TextBlock QuarterlyPlanLabelText = new();
    private readonly TextBlock QuarterlyPlanPriceText = new();
    private readonly RadioButton MonthlyPlanButton = new();
    private readonly TextBlock MonthlyPlanLabelText = new();
    private readonly TextBlock MonthlyPlanPriceText = new();
    private readonly ToggleButton ProTierTab = new();
    private readonly ToggleButton UltraTierTab = new();
    private readonly TextBlock MembershipTitleText = new();
    private readonly TextBlock HardwareBenefitsText = new();
    private readonly StackPanel ProMembershipSources = new();
    private readonly Expander HardwareClaimExpander = new();
    private readonly TextBlock ProHardwareContextText = new();
    private readonly TextBlock MembershipSummaryText = new();
    private readonly TextBlock MembershipWebNoteText = new();
    private readonly TextBlock HardwareClaimNote = new();
    private readonly PasswordBox HardwareClaimCode = new();
    private readonly Button HardwareClaimButton = new();
    private readonly Border HardwareClaimConfirmPanel = new();
    private readonly TextBlock HardwareClaimStatus = new();
    private readonly TextBlock HardwareClaimConfirmText = new();
    private readonly Button HardwareClaimConfirmButton = new();
    private readonly Button HardwareClaimCancelButton = new();
    private readonly TextBlock ProExperienceTitleText = new();
    private readonly Border ProBenefitsPanel = new();
    private readonly TextBlock ProVisualBenefitsText = new();
    private readonly TextBlock ProCreationBenefitsText = new();
    private readonly Expander TierPreviewExpander = new();
    private readonly StackPanel ProBenefitDetails = new();
    private readonly TextBlock ProBenefitScopeText = new();
    private readonly StackPanel TierPreviewContent = new();
    private readonly ToggleButton PlansSectionTab = new();
    private readonly ToggleButton BenefitsSectionTab = new();
    private readonly ToggleButton WebsiteSectionTab = new();
    private readonly Border TrialCelebrationPanel = new();
    private readonly Border AccountUpgradePanel = new();
    private readonly Expander AccountIdentityDetailsExpander = new();
    private readonly Border CurrentMembershipCard = new();
    private readonly Expander AccountAccessSummaryExpander = new();
    private readonly TextBlock AccountAccessSummaryHeaderText = new();
    private readonly Border AccountAccessSummaryCard = new();
    private readonly TextBlock AccountAccessSummaryText = new();
    private readonly TextBlock AccountHardwareBenefitsText = new();
    private readonly StackPanel AccountMembershipSources = new();
    private readonly TextBlock AccountHardwareContextText = new();
    private readonly StackPanel CurrentMembershipStack = new();
    private readonly TextBlock CurrentPlanDetailText = new();
    private readonly TextBlock CurrentPlanBenefitText = new();
    private readonly Expander MembershipMetadataExpander = new();
    private readonly StackPanel MembershipMetadataPanel = new();
    private readonly Grid LinkAccessTimingRow = new();
    private readonly TextBlock LinkAccessNoteText = new();
    private readonly TextBlock LinkAccessTimingLabelText = new();
    private readonly TextBlock LinkAccessTimingValueText = new();
    private readonly TextBlock LinkAccessLabelText = new();
    private readonly TextBlock LinkAccessValueText = new();
    private readonly TextBlock MembershipTimingLabelText = new();
    private readonly TextBlock MembershipTimingValueText = new();
    private readonly TextBlock MembershipSourceLabelText = new();
    private readonly TextBlock MembershipSourceValueText = new();
    private readonly TextBlock MembershipStatusLabelText = new();
    private readonly TextBlock MembershipStatusValueText = new();
    private readonly TextBlock CurrentMembershipLabelText = new();
    private readonly TextBlock CurrentPlanText = new();
    private readonly TextBlock AccountIdentityDetailsHeaderText = new();
    private readonly TextBlock PririliaIdLabelText = new();
    private readonly TextBlock MemberCodeText = new();
    private readonly TextBlock ProfileEmailLabelText = new();
    private readonly TextBlock ProfileRegionLabelText = new();
    private readonly TextBlock RegionText = new();
    private readonly TextBlock ProfilePhoneLabelText = new();
    private readonly TextBlock PhoneValueText = new();
    private readonly TextBlock ProfileStateText = new();
    private readonly TextBlock EmailText = new();
    private readonly Grid HardwareGiftRow = new();
    private readonly TextBlock AccountUpgradeTitleText = new();
    private readonly TextBlock AccountUpgradeSummaryText = new();
    private readonly Button AccountUpgradeButton = new();
    private readonly TextBlock HardwareGiftRowText = new();
    private readonly HyperlinkButton HardwareGiftRowButton = new();
    private readonly TextBlock TrialCelebrationTitleText = new();
    private readonly TextBlock TrialCelebrationSubtitleText = new();
    private readonly TextBlock TrialCelebrationFeaturesText = new();
    private readonly TextBlock TrialCelebrationNoCardText = new();
    private readonly TextBlock TrialCelebrationUntilText = new();
    private readonly Button TrialCelebrationStartButton = new();
    private readonly Button WelcomeGiftHardwareButton = new();
    private readonly Button AvatarButton = new();
    private readonly ProgressRing BusyRing = new();
    private readonly Button RefreshProfileButton = new();
    private readonly TextBlock DisplayNameText = new();
    private readonly TextBlock SignedInStatusText = new();
    private readonly Image AvatarImage = new();
    private readonly FontIcon AvatarFallback = new();
    private readonly StackPanel SignedOutPanel = new();
    private readonly Button SignInBackButton = new();
    private readonly TextBlock ContinueTitleText = new();
    private readonly TextBlock ContinueSubtitleText = new();
    private readonly Grid AccountCredentialsPanel = new();
    private readonly StackPanel WeChatQrPanel = new();
    private readonly TextBlock QrScanHintText = new();
    private readonly ProgressRing QrLoadingRing = new();
    private readonly WebView2 WeChatQrWebView = new();
    private readonly Button RetryQrButton = new();
    private readonly Button OpenQrInBrowserButton = new();
    private readonly Button CancelQrButton = new();
    private readonly StackPanel CredentialEntryColumn = new();
    private readonly StackPanel ProviderEntryColumn = new();
    private readonly Button RegionSwitchButton = new();
    private readonly Button WeChatSignInButton = new();
    private readonly Button GoogleSignInButton = new();
    private readonly Button WebSignInButton = new();
    private readonly TextBlock WebSignInHintText = new();
    private readonly TextBlock SignInGiftNoteText = new();
    private readonly HyperlinkButton SignInTermsLink = new();
    private readonly TextBlock SignInOrText = new();
    private readonly Grid CredentialModeSelector = new();
    private readonly StackPanel PhonePanel = new();
    private readonly StackPanel GlobalEmailPanel = new();
    private readonly TextBlock EmailLabelText = new();
    private readonly AutoSuggestBox EmailTextBox = new();
    private readonly Button SendEmailCodeButton = new();
    private readonly Grid EmailPasswordPanel = new();
    private readonly Grid EmailCodePanel = new();
    private readonly HyperlinkButton EmailChangeIdentityButton = new();
    private readonly HyperlinkButton EmailPasswordModeButton = new();
    private readonly TextBlock EmailStatusText = new();
    private readonly TextBlock EmailAutoCreateNoteText = new();
    private readonly TextBox EmailCodeTextBox = new();
    private readonly Button VerifyEmailCodeButton = new();
    private readonly ProgressRing EmailSignInRing = new();
    private readonly TextBlock VerifyEmailCodeLabelText = new();
    private readonly PasswordBox EmailPasswordBox = new();
    private readonly Button PasswordSignInButton = new();
    private readonly ProgressRing PasswordSignInRing = new();
    private readonly TextBlock PasswordSignInLabelText = new();
    private readonly ProgressRing EmailCodeRequestRing = new();
    private readonly TextBlock SendEmailCodeLabelText = new();
    private readonly TextBlock PhoneLabelText = new();
    private readonly TextBox PhoneTextBox = new();
    private readonly Button SendPhoneCodeButton = new();
    private readonly Grid PhoneCodePanel = new();
    private readonly HyperlinkButton PhoneChangeIdentityButton = new();
    private readonly TextBlock PhoneStatusText = new();
    private readonly TextBlock PhoneAutoCreateNoteText = new();
    private readonly TextBox PhoneCodeTextBox = new();
    private readonly Button VerifyPhoneCodeButton = new();
    private readonly ProgressRing PhoneSignInRing = new();
    private readonly TextBlock VerifyPhoneCodeLabelText = new();
    private readonly ProgressRing PhoneCodeRequestRing = new();
    private readonly TextBlock SendPhoneCodeLabelText = new();
    private readonly ToggleButton EmailModeButton = new();
    private readonly ToggleButton PhoneModeButton = new();
    private readonly Button LogoutButton = new();
    private readonly Border LogoutConfirmPanel = new();
    private readonly TextBlock LogoutConfirmTitleText = new();
    private readonly TextBlock LogoutConfirmMessageText = new();
    private readonly Button CancelLogoutButton = new();
    private readonly Button ConfirmLogoutButton = new();

    /// <summary>
    /// Order matters here. The tree and handlers come first, so that ApplyUiLanguage has populated
    /// controls to write into. Work that needs a host window or live service state is put off until
    /// Loaded.
    /// </summary>
    public AccountCenterDialog()
    {
        // This must run before ApplyUiLanguage and before any handler subscription that might
        // touch these controls. Otherwise, text written to controls not yet placed in the tree
        // would still apply, but Closing and Closed could fire against a partly built dialog.
        InitializeComponent();
        _remoteLogoHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        // UiLanguageService.Current is a shared instance. Subscribing to it keeps this dialog
        // reachable from that service until the handler is removed.
        UiLanguageService.Current.PropertyChanged += OnUiLanguageChanged;
        Closing += OnDialogClosing;
        Closed += OnDialogClosed;
        // Applies the language once at construction. Later language changes arrive through
        // OnUiLanguageChanged.
        ApplyUiLanguage();
        // The lambda is async and is attached as an event handler, so the dialog does not wait for
        // the awaited steps below to finish before it is shown. The awaits resume one after
        // another within this handler.
        Loaded += async (_, _) =>
        {
            // Sizing happens on Loaded because WindowHelper.FindOwnerWindow needs the dialog to be
            // attached to a window, which is not the case in the constructor.
            ApplyDialogWindowSize();
            ApplyProfile(AccountService.Current.Profile);
            // These subscriptions tie the dialog to shared service instances. AccountService and
            // HardwareLicenseService both route to OnAccountChanged, so a change in either
            // refreshes through the same path.
            CountdownTimer.Instance.StatusChanged += OnCountdownChanged;
            AccountService.Current.PropertyChanged += OnAccountChanged;
            HardwareLicenseService.Current.PropertyChanged += OnAccountChanged;
            PririliaAccessAuthority.Current.PropertyChanged += OnAccessChanged;
            TranslationCreditsService.Current.PropertyChanged += OnCreditsChanged;
            // Pushes the status that exists at load time straight into the UI, instead of leaving
            // the display blank until the next StatusChanged event.
            ApplyCountdownStatus(CountdownTimer.Instance.CurrentStatus);
            // Region selection completes before the avatar restore and the refresh start, so both
            // later steps see the region that was chosen here.
            await InitializeRegionSelectionAsync();
            // Passes the profile's normalized avatar URL as read now. A profile change during the
            // earlier await is picked up through OnAccountChanged, not here.
            await RestoreRemoteAvatarPreviewAsync(
                AccountService.Current.Profile.NormalizedAvatarUrl);
            // Runs last, after region and avatar have settled.
            await RefreshAfterOpenAsync();
        };
    }

    /// <summary>
    /// Builds the visual tree and connects handlers. The ScrollViewer becomes the dialog content.
    /// Inside it, a Grid root holds the sign-in card and the logout confirmation panel as siblings.
    /// The card's StackPanel stacks the signed-in and signed-out panels. Several controls share one
    /// handler: WebsiteSyncButton and RestoreMembershipButton, the three plan radio buttons, both
    /// tier tabs, the three section tabs, both change-identity links, both hardware gift buttons,
    /// and both copy-ID buttons. A change to one of those handlers therefore affects every control
    /// wired to it.
    /// </summary>
    private void InitializeComponent()
    {
        Content = AccountContentScrollViewer;
        AccountContentScrollViewer.Content = AccountSurfaceRoot;
        AccountSurfaceRoot.Children.Add(AccountSignInCard);
        AccountSurfaceRoot.Children.Add(LogoutConfirmPanel);
        AccountSignInCard.Child = new StackPanel
        {
            Children = { SignedInPanel, SignedOutPanel }
        };
        SignedOutPanel.Children.Add(SignInBackButton);
        SignedOutPanel.Children.Add(ContinueTitleText);
        SignedOutPanel.Children.Add(ContinueSubtitleText);
        SignedOutPanel.Children.Add(AccountCredentialsPanel);
        LogoutConfirmPanel.Child = new StackPanel
        {
            Children =
            {
                LogoutConfirmTitleText,
                LogoutConfirmMessageText,
                CancelLogoutButton,
                ConfirmLogoutButton
            }
        };

        StartCardTrialButton.Click += OnStartCardTrialClick;
        WebsiteSyncButton.Click += OnRestoreMembershipClick;
        WebsiteCompareButton.Click += OnWebsiteCompareClick;
        WebsiteAccountButton.Click += OnWebsiteAccountClick;
        WebsiteMembershipButton.Click += OnWebsiteMembershipClick;
        WebsiteOrdersButton.Click += OnWebsiteOrdersClick;
        WebsiteCheckoutButton.Click += OnWebsiteCheckoutClick;
        RestoreMembershipButton.Click += OnRestoreMembershipClick;
        MembershipButton.Click += OnMembershipClick;
        RetryPlanCatalogButton.Click += OnRetryPlanCatalogClick;
        BuyProButton.Click += OnBuyProClick;
        PendingPurchaseContinue.Click += OnContinuePendingPurchaseClick;
        PendingPurchaseManage.Click += OnManagePendingPurchaseClick;
        PurchaseQuoteConfirm.Click += OnConfirmPurchaseQuoteClick;
        PurchaseQuoteCancel.Click += OnCancelPurchaseQuoteClick;
        WebStoreFallbackButton.Click += OnWebStoreFallbackClick;
        PlanTierSelector.SelectionChanged += OnPlanTierChanged;
        AnnualPlanButton.Checked += OnPlanChecked;
        QuarterlyPlanButton.Checked += OnPlanChecked;
        MonthlyPlanButton.Checked += OnPlanChecked;
        ProTierTab.Click += OnTierTabClick;
        UltraTierTab.Click += OnTierTabClick;
        HardwareClaimCode.PasswordChanged += OnHardwareClaimCodeChanged;
        HardwareClaimButton.Click += OnHardwareClaimClick;
        HardwareClaimConfirmButton.Click += OnHardwareClaimConfirmClick;
        HardwareClaimCancelButton.Click += OnHardwareClaimCancelClick;
        PlansSectionTab.Click += OnProSectionClick;
        BenefitsSectionTab.Click += OnProSectionClick;
        WebsiteSectionTab.Click += OnProSectionClick;
        AccountUpgradeButton.Click += OnAccountUpgradeClick;
        HardwareGiftRowButton.Click += OnHardwareGiftClaimClick;
        TrialCelebrationStartButton.Click += OnTrialCelebrationStartClick;
        WelcomeGiftHardwareButton.Click += OnHardwareGiftClaimClick;
        AvatarButton.Click += OnAvatarLibraryClick;
        RefreshProfileButton.Click += OnRefreshClick;
        SignInBackButton.Click += OnSignInBackClick;
        RetryQrButton.Click += OnRetryQrClick;
        OpenQrInBrowserButton.Click += OnOpenQrInBrowserClick;
        CancelQrButton.Click += OnCancelQrClick;
        RegionSwitchButton.Click += OnRegionSwitchClick;
        WeChatSignInButton.Click += OnWeChatSignInClick;
        GoogleSignInButton.Click += OnGoogleSignInClick;
        WebSignInButton.Click += OnWebSignInClick;
        EmailTextBox.TextChanged += OnEmailTextChanged;
        EmailTextBox.SuggestionChosen += OnEmailSuggestionChosen;
        SendEmailCodeButton.Click += OnSendEmailCodeClick;
        EmailChangeIdentityButton.Click += OnChangeIdentityClick;
        EmailPasswordModeButton.Click += OnEmailPasswordModeClick;
        VerifyEmailCodeButton.Click += OnVerifyEmailCodeClick;
        EmailPasswordBox.KeyDown += OnEmailPasswordKeyDown;
        PasswordSignInButton.Click += OnPasswordSignInClick;
        SendPhoneCodeButton.Click += OnSendPhoneCodeClick;
        PhoneChangeIdentityButton.Click += OnChangeIdentityClick;
        VerifyPhoneCodeButton.Click += OnVerifyPhoneCodeClick;
        EmailModeButton.Click += OnEmailModeClick;
        PhoneModeButton.Click += OnPhoneModeClick;
        LogoutButton.Click += OnLogoutClick;
        CancelLogoutButton.Click += OnCancelLogoutClick;
        ConfirmLogoutButton.Click += OnConfirmLogoutClick;
        AccountReferralButton.Click += OnReferralInviteClick;
        WebsiteReferralButton.Click += OnReferralInviteClick;
        HeaderCopyIdButton.Click += OnCopyMemberIdClick;
        IdentityCopyIdButton.Click += OnCopyMemberIdClick;
    }

    /// <summary>
    /// Fixes the owner window at 560 by 720, centered horizontally in the display's work area and
    /// placed at most 48 units below its top. Resize, maximize and minimize are turned off when the
    /// window uses an overlapped presenter. Any failure is swallowed, so the dialog still opens
    /// with its default placement.
    /// </summary>
    private void ApplyDialogWindowSize()
    {
        try
        {
            // Finds the window that hosts this dialog. Without one there is nothing to move or
            // resize.
            var window = WindowHelper.FindOwnerWindow(this);
            if (window == null)
            {
                // Leaves the window geometry untouched when no owner window is found.
                return;
            }

            // These sizes are in the same screen coordinate space as WorkArea and MoveAndResize,
            // not scaled layout units.
            const int width = 560;
            const int height = 720;
            var appWindow = WindowHelper.GetAppWindow(window);
            // DisplayAreaFallback.Nearest picks the display closest to the window even when the
            // window is not on any display, so a work area is always available to position
            // against.
            var display = DisplayArea.GetFromWindowId(
                appWindow.Id,
                DisplayAreaFallback.Nearest);
            // WorkArea is the usable region of that display. It leaves out areas such as the
            // taskbar, so the window is not placed underneath them.
            var workArea = display.WorkArea;
            // Integer division centers the window horizontally, and Math.Max pins it to the left
            // edge when the area is narrower than 560. For example, a work area at X 0 and width
            // 1920 gives (1920 - 560) / 2 = 680. A width of 500 gives a negative value, which
            // clamps to 0.
            var left = workArea.X + Math.Max(0, (workArea.Width - width) / 2);
            // The top offset is 48 when there is at least 48 spare height, is shrunk to the spare
            // height when there is less, and becomes 0 when the window is taller than the area.
            // For example, a height of 1040 gives min(48, 320) = 48. A height of 728 gives min(48,
            // 8) = 8. A height of 700 gives min(48, -20) = -20, which clamps to 0.
            var top = workArea.Y + Math.Max(0, Math.Min(48, workArea.Height - height));
            // Only an overlapped presenter gets these settings. With any other presenter this
            // block is skipped, but the window is still moved and resized below.
            if (appWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsResizable = false;
                presenter.IsMaximizable = false;
                presenter.IsMinimizable = false;
                // Keeps both the border and the title bar visible. The fixed size from above then
                // cannot be changed through the frame, since resizing was just disabled.
                presenter.SetBorderAndTitleBar(true, true);
            }

            // Moves and resizes in one call, using the left and top computed from the work area
            // and the fixed 560 by 720 size.
            appWindow.MoveAndResize(new Windows.Graphics.RectInt32(
                left,
                top,
                width,
                height));
        }
        catch
        {
            // Dialog display still falls back to ContentDialog's own vertical
            // placement if the owner window is unavailable.
        }
    }
}
