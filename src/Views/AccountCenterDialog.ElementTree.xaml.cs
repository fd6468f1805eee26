// The code-built part of AccountCenterDialog from AccountCenterDialog.ParameterlessConstructor.xaml.cs (its element
// fields and InitializeComponent), without that piece's parameterless constructor of another generation.
// ParameterlessConstructor placed only a skeleton; the tree here places every element the constructor and the handlers
// use where they expect it.
using SelvoNor.Helpers;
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
    /// <summary>
    /// InitializeComponent does not touch any of these state fields, so they start at their
    /// defaults: false for the flags, zero for the counter and null for the token source.
    /// </summary>
    private bool _busy;
    private bool _useEmailLogin;
    private bool _useEmailPasswordLogin;
    private bool _usePhoneLogin;
    private bool _hardwareClaimConfirmed;
    private bool _suppressIdentityModeToggle;
    private bool _authenticationVisible;
    private int _authenticationCancellationId;
    /// <summary>
    /// The field is nullable, so it stays null until something assigns a source, and any code that
    /// cancels or disposes it must check for null first.
    /// </summary>
    private CancellationTokenSource? _weChatLoginCts;
    /// <summary>
    /// This field is readonly, so it can only be assigned in a constructor or an initializer;
    /// InitializeComponent leaves it unset.
    /// </summary>
    private readonly HttpClient _remoteLogoHttpClient;

    /// <summary>
    /// Every element field below is readonly and created by its initializer, so the instances exist
    /// before InitializeComponent runs and remain the same objects for the dialog's lifetime. This
    /// viewer becomes the dialog's Content and scrolls AccountSurfaceRoot, so the whole surface
    /// scrolls as one.
    /// </summary>
    private readonly ScrollViewer AccountContentScrollViewer = new();
    /// <summary>
    /// Rows takes each row index from the current row count, so SignedInPanel gets row 0 and
    /// LogoutConfirmPanel gets row 4. Inserting a child earlier in that call shifts every later
    /// row.
    /// </summary>
    private readonly Grid AccountSurfaceRoot = new();
    /// <summary>
    /// Its only child is SignedOutPanel, so showing or hiding this card shows or hides the whole
    /// sign-in flow.
    /// </summary>
    private readonly Border AccountSignInCard = new();
    private readonly StackPanel SignedInPanel = new();
    /// <summary>
    /// Its child is ProSurfaceContent, which holds the tabs, benefits, native plans, pending
    /// purchase, trial offer, actions and the website panel.
    /// </summary>
    private readonly Border MembershipPanel = new();
    private readonly Border TrialOfferPanel = new();
    /// <summary>
    /// ErrorText sits in the footer stack above the divider and LogoutButton. That stack is outside
    /// both the signed-in and signed-out panels, so the text can appear in either state. It wraps
    /// so that long messages do not widen the dialog.
    /// </summary>
    private readonly TextBlock ErrorText = new();
    private readonly TextBlock ProTrialTitleText = new();
    private readonly TextBlock ProTrialTermsText = new();
    private readonly Button StartCardTrialButton = new();
    /// <summary>
    /// MembershipStatusText is the first child here and starts collapsed, so the section tabs are
    /// the first thing visible until something shows the status.
    /// </summary>
    private readonly StackPanel ProSurfaceContent = new();
    /// <summary>
    /// The three tabs fill equal star columns. Their Tags are "plans", "benefits" and "website",
    /// and all three Click events go to OnProSectionClick, so that handler can only tell them apart
    /// by Tag.
    /// </summary>
    private readonly Grid ProSectionTabs = new();
    private readonly StackPanel TierOverviewContent = new();
    private readonly Expander ProBenefitsExpander = new();
    private readonly Expander MembershipAccountBenefitsExpander = new();
    /// <summary>
    /// It stacks, in order, PlanCatalogPanel, BuyProButton, PurchaseQuotePanel,
    /// RetryPlanCatalogButton and WebStoreFallbackPanel. RetryPlanCatalogButton starts collapsed.
    /// </summary>
    private readonly StackPanel ProNativePlansPanel = new();
    private readonly Grid MembershipActionsRow = new();
    private readonly Border ProWebsitePanel = new();
    private readonly TextBlock MembershipStatusText = new();
    private readonly TextBlock WebsiteTitleText = new();
    private readonly TextBlock WebsiteStepsText = new();
    private readonly TextBlock WebsiteIdentityHintText = new();
    private readonly TextBlock WebsiteDetailText = new();
    private readonly Grid WebsiteCheckoutRow = new();
    /// <summary>
    /// Its Click is wired to OnRestoreMembershipClick, the same handler as RestoreMembershipButton,
    /// so both buttons run one code path.
    /// </summary>
    private readonly Button WebsiteSyncButton = new();
    private readonly Button WebsiteCompareButton = new();
    private readonly Button WebsiteAccountButton = new();
    private readonly Button WebsiteMembershipButton = new();
    private readonly Button WebsiteOrdersButton = new();
    /// <summary>
    /// It shares WebsiteCheckoutRow with WebsiteCheckoutButton, and each takes an equal star
    /// column.
    /// </summary>
    private readonly ComboBox WebsitePeriodComboBox = new();
    private readonly Button WebsiteCheckoutButton = new();
    private readonly Button RestoreMembershipButton = new();
    private readonly Button MembershipButton = new();
    /// <summary>
    /// It stacks the label, tier tabs, tier selector, period grid, discount text, unavailable note
    /// and purchase terms, with a spacing of 8.
    /// </summary>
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
    /// <summary>
    /// Its two items come from PlanTierSelectorItem, which gives them the same Tags as the tabs
    /// ("pro" and "ultra"). The tabs and the selector therefore carry the same tier strings, and a
    /// changed selection goes to OnPlanTierChanged.
    /// </summary>
    private readonly ComboBox PlanTierSelector = new();
    private readonly TextBlock ProPurchaseTermsText = new();
    /// <summary>
    /// Each period gets a column and an auto row, and each card holds a RadioButton with Tag
    /// "month", "quarter" or "year". All three buttons share the group name "PlanPeriod", so
    /// checking one unchecks the others, and every Checked event goes to OnPlanChecked.
    /// </summary>
    private readonly Grid PlanPeriodGrid = new();
    private readonly TextBlock PlanDiscountText = new();
    private readonly TextBlock CheckoutUnavailableText = new();
    private readonly Border MonthlyPlanCard = new();
    private readonly Border QuarterlyPlanCard = new();
    private readonly Border AnnualPlanCard = new();
    /// <summary>
    /// Its label stack also holds AnnualRecommendedText under the price, which the monthly and
    /// quarterly labels do not have.
    /// </summary>
    private readonly RadioButton AnnualPlanButton = new();
    private readonly TextBlock AnnualPlanLabelText = new();
    private readonly TextBlock AnnualPlanPriceText = new();
    private readonly RadioButton QuarterlyPlanButton = new();
    private readonly TextBlock QuarterlyPlanLabelText = new();
    private readonly TextBlock QuarterlyPlanPriceText = new();
    private readonly RadioButton MonthlyPlanButton = new();
    private readonly TextBlock MonthlyPlanLabelText = new();
    private readonly TextBlock MonthlyPlanPriceText = new();
    /// <summary>
    /// Its Content is "PRO" and its Tag is "pro"; both tier tabs raise OnTierTabClick.
    /// </summary>
    private readonly ToggleButton ProTierTab = new();
    private readonly ToggleButton UltraTierTab = new();
    private readonly TextBlock MembershipTitleText = new();
    private readonly TextBlock HardwareBenefitsText = new();
    private readonly StackPanel ProMembershipSources = new();
    /// <summary>
    /// Its content stacks, in order, the note, the code box, the claim button, the confirmation
    /// panel and the status line.
    /// </summary>
    private readonly Expander HardwareClaimExpander = new();
    private readonly TextBlock ProHardwareContextText = new();
    private readonly TextBlock MembershipSummaryText = new();
    private readonly TextBlock MembershipWebNoteText = new();
    private readonly TextBlock HardwareClaimNote = new();
    /// <summary>
    /// As a PasswordBox it masks the typed code, and every change raises
    /// OnHardwareClaimCodeChanged.
    /// </summary>
    private readonly PasswordBox HardwareClaimCode = new();
    private readonly Button HardwareClaimButton = new();
    /// <summary>
    /// It starts collapsed and holds the confirmation text above the confirm and cancel buttons,
    /// which raise OnHardwareClaimConfirmClick and OnHardwareClaimCancelClick.
    /// </summary>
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
    /// <summary>
    /// It starts collapsed; its start button and the hardware gift button inside it have their own
    /// Click handlers.
    /// </summary>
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
    /// <summary>
    /// Its children run, in order: the label, the tier badge pill, the plan detail, the tagline,
    /// the benefit text, the expiry pill, the 2×2 capability grid and the metadata expander. In the
    /// capability grid, cell index i goes to column i % 2 and row i / 2, so cell 3 lands at column
    /// 1, row 1.
    /// </summary>
    private readonly StackPanel CurrentMembershipStack = new();
    private readonly TextBlock CurrentPlanDetailText = new();
    private readonly TextBlock CurrentPlanBenefitText = new();
    private readonly Expander MembershipMetadataExpander = new();
    /// <summary>
    /// It holds label and value pairs for status, source, timing and link access, then
    /// LinkAccessTimingRow and the link note.
    /// </summary>
    private readonly StackPanel MembershipMetadataPanel = new();
    /// <summary>
    /// Rows puts the label in auto row 0 and the value in auto row 1, so the pair stacks vertically
    /// inside the metadata panel.
    /// </summary>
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
    /// <summary>
    /// It has three columns. The first (icon) and third (button) are set to Auto, so the middle
    /// title and text stack takes the remaining width.
    /// </summary>
    private readonly Grid HardwareGiftRow = new();
    private readonly TextBlock AccountUpgradeTitleText = new();
    private readonly TextBlock AccountUpgradeSummaryText = new();
    private readonly Button AccountUpgradeButton = new();
    private readonly TextBlock HardwareGiftRowText = new();
    /// <summary>
    /// Both this button and WelcomeGiftHardwareButton raise OnHardwareGiftClaimClick.
    /// </summary>
    private readonly HyperlinkButton HardwareGiftRowButton = new();
    private readonly TextBlock TrialCelebrationTitleText = new();
    private readonly TextBlock TrialCelebrationSubtitleText = new();
    private readonly TextBlock TrialCelebrationFeaturesText = new();
    private readonly TextBlock TrialCelebrationNoCardText = new();
    private readonly TextBlock TrialCelebrationUntilText = new();
    private readonly Button TrialCelebrationStartButton = new();
    private readonly Button WelcomeGiftHardwareButton = new();
    /// <summary>
    /// Its content is AvatarRingBorder, which is 56 by 56 with a corner radius of 28 (half its
    /// size), so it draws a circle. A click raises OnAvatarLibraryClick.
    /// </summary>
    private readonly Button AvatarButton = new();
    private readonly ProgressRing BusyRing = new();
    private readonly Button RefreshProfileButton = new();
    private readonly TextBlock DisplayNameText = new();
    private readonly TextBlock SignedInStatusText = new();
    /// <summary>
    /// It is added after AvatarFallback in the same single-cell Grid, so it draws on top of the
    /// fallback glyph. The glyph shows wherever the image draws nothing.
    /// </summary>
    private readonly Image AvatarImage = new();
    private readonly FontIcon AvatarFallback = new();
    private readonly StackPanel SignedOutPanel = new();
    private readonly Button SignInBackButton = new();
    private readonly TextBlock ContinueTitleText = new();
    private readonly TextBlock ContinueSubtitleText = new();
    /// <summary>
    /// It is a 2×2 grid with a row spacing of 12. Both column stacks are added without a row or
    /// column, so they start in cell 0,0 until something places them.
    /// </summary>
    private readonly Grid AccountCredentialsPanel = new();
    /// <summary>
    /// It starts collapsed. It stacks the hint, the loading ring, the web view (360 high), and the
    /// retry, browser and cancel buttons; the retry and browser buttons also start collapsed.
    /// </summary>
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
    /// <summary>
    /// The email and phone mode buttons fill equal star columns, and each has its own Click
    /// handler.
    /// </summary>
    private readonly Grid CredentialModeSelector = new();
    private readonly StackPanel PhonePanel = new();
    private readonly StackPanel GlobalEmailPanel = new();
    private readonly TextBlock EmailLabelText = new();
    /// <summary>
    /// Both TextChanged and SuggestionChosen are wired, to OnEmailTextChanged and
    /// OnEmailSuggestionChosen.
    /// </summary>
    private readonly AutoSuggestBox EmailTextBox = new();
    private readonly Button SendEmailCodeButton = new();
    /// <summary>
    /// It is not collapsed at build time, unlike EmailCodePanel and PhoneCodePanel.
    /// </summary>
    private readonly Grid EmailPasswordPanel = new();
    private readonly Grid EmailCodePanel = new();
    private readonly HyperlinkButton EmailChangeIdentityButton = new();
    private readonly HyperlinkButton EmailPasswordModeButton = new();
    private readonly TextBlock EmailStatusText = new();
    private readonly TextBlock EmailAutoCreateNoteText = new();
    private readonly TextBox EmailCodeTextBox = new();
    private readonly Button VerifyEmailCodeButton = new();
    /// <summary>
    /// The Label helper sizes this ring to 16 by 16, collapses it and places it before the label
    /// text inside VerifyEmailCodeButton. The other four send and verify buttons get the same
    /// treatment.
    /// </summary>
    private readonly ProgressRing EmailSignInRing = new();
    private readonly TextBlock VerifyEmailCodeLabelText = new();
    /// <summary>
    /// Its KeyDown raises OnEmailPasswordKeyDown, and PasswordSignInButton raises
    /// OnPasswordSignInClick.
    /// </summary>
    private readonly PasswordBox EmailPasswordBox = new();
    private readonly Button PasswordSignInButton = new();
    private readonly ProgressRing PasswordSignInRing = new();
    private readonly TextBlock PasswordSignInLabelText = new();
    private readonly ProgressRing EmailCodeRequestRing = new();
    private readonly TextBlock SendEmailCodeLabelText = new();
    private readonly TextBlock PhoneLabelText = new();
    private readonly TextBox PhoneTextBox = new();
    private readonly Button SendPhoneCodeButton = new();
    /// <summary>
    /// It starts collapsed. It stacks the code box, the verify button and
    /// PhoneChangeIdentityButton, which shares OnChangeIdentityClick with the email change button.
    /// </summary>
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
    /// <summary>
    /// It sits in the footer row and raises OnLogoutClick. ConfirmLogoutButton, inside
    /// LogoutConfirmPanel, has its own handler, OnConfirmLogoutClick.
    /// </summary>
    private readonly Button LogoutButton = new();
    /// <summary>
    /// It takes the last row of AccountSurfaceRoot, starts collapsed, and stacks the title, the
    /// message, and the cancel and confirm buttons.
    /// </summary>
    private readonly Border LogoutConfirmPanel = new();
    private readonly TextBlock LogoutConfirmTitleText = new();
    private readonly TextBlock LogoutConfirmMessageText = new();
    private readonly Button CancelLogoutButton = new();
    private readonly Button ConfirmLogoutButton = new();

    /// <summary>
    /// This builds the visual tree in code rather than from XAML. The surface stacks, one row each,
    /// the signed-in panel, the sign-in card (SignedOutPanel), the Pro surface (MembershipPanel with
    /// ProSurfaceContent), the footer and the sign-out confirmation. RenderProfile shows one of the
    /// first two; the constructor moves the membership card and the trial celebration between
    /// SignedInPanel and ProSurfaceContent and drops the parts its mode does not show.
    /// </summary>
    private void InitializeComponent()
    {
        static StackPanel Stack(params UIElement[] children)
        {
            var panel = new StackPanel { Spacing = 8 };
            foreach (var child in children) panel.Children.Add(child);
            return panel;
        }
        // Each child takes its own auto-height row, in the order given.
        static void Rows(Grid grid, params FrameworkElement[] children)
        {
            foreach (var child in children)
            {
                Grid.SetRow(child, grid.RowDefinitions.Count);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(child);
            }
        }
        // Each child takes its own star column, in the order given.
        static void Columns(Grid grid, params FrameworkElement[] children)
        {
            foreach (var child in children)
            {
                Grid.SetColumn(child, grid.ColumnDefinitions.Count);
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(child);
            }
        }
        static StackPanel Label(ProgressRing ring, TextBlock text)
        {
            ring.Width = ring.Height = 16;
            ring.Visibility = Visibility.Collapsed;
            return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { ring, text } };
        }

        Content = AccountContentScrollViewer;
        AccountContentScrollViewer.Content = AccountSurfaceRoot;
        Rows(AccountSurfaceRoot, SignedInPanel, AccountSignInCard, MembershipPanel,
            Stack(ErrorText, FooterDivider, LogoutButton), LogoutConfirmPanel);
        FooterDivider.Height = WebSignInSeparator.Height = 1;
        FooterDivider.Fill = WebSignInSeparator.Fill = JDThemeBrushes.Stroke;
        ErrorText.TextWrapping = TextWrapping.Wrap;

        // Signed in: the header, the membership card (with the upgrade offer), the trial
        // celebration, the hardware gift, identity details, access summary and the invite entry.
        SignedInPanel.Spacing = 12;
        AvatarRingBorder.Width = AvatarRingBorder.Height = 56;
        AvatarRingBorder.CornerRadius = new CornerRadius(28);
        AvatarRingBorder.BorderThickness = new Thickness(2);
        AvatarRingBorder.Child = new Grid { Children = { AvatarFallback, AvatarImage } };
        AvatarFallback.Glyph = "\uE77B";
        AvatarButton.Content = AvatarRingBorder;
        HeaderCopyIdIcon.Glyph = "\uE8C8";
        HeaderCopyIdButton.Content = HeaderCopyIdIcon;
        RefreshProfileButton.Content = RefreshProfileLabelText;
        HeaderCopyIdFeedbackText.Visibility = Visibility.Collapsed;
        var header = new Grid { ColumnSpacing = 12 };
        Columns(header, AvatarButton, Stack(DisplayNameText, SignedInStatusText,
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { HeaderMemberCodeText, HeaderCopyIdButton, HeaderCopyIdFeedbackText } }),
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { BusyRing, RefreshProfileButton } });
        header.ColumnDefinitions[0].Width = header.ColumnDefinitions[2].Width = GridLength.Auto;
        TierBadgePill.Child = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { TierBadgeGlyphText, CurrentPlanText } };
        MembershipExpiryPill.Child = MembershipExpiryBadgeText;
        var capabilityCells = new[]
        {
            (CapCell0, CapIcon0, CapTitle0, CapState0), (CapCell1, CapIcon1, CapTitle1, CapState1),
            (CapCell2, CapIcon2, CapTitle2, CapState2), (CapCell3, CapIcon3, CapTitle3, CapState3)
        };
        CapabilityReadinessGrid.ColumnSpacing = CapabilityReadinessGrid.RowSpacing = 8;
        CapabilityReadinessGrid.ColumnDefinitions.Add(new ColumnDefinition());
        CapabilityReadinessGrid.ColumnDefinitions.Add(new ColumnDefinition());
        CapabilityReadinessGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        CapabilityReadinessGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (var index = 0; index < capabilityCells.Length; index++)
        {
            var (cell, icon, title, state) = capabilityCells[index];
            cell.BorderThickness = new Thickness(1);
            cell.Padding = new Thickness(8);
            cell.Child = Stack(icon, title, state);
            Grid.SetColumn(cell, index % 2);
            Grid.SetRow(cell, index / 2);
            CapabilityReadinessGrid.Children.Add(cell);
        }
        Rows(LinkAccessTimingRow, LinkAccessTimingLabelText, LinkAccessTimingValueText);
        foreach (var line in new UIElement[]
        {
            MembershipStatusLabelText, MembershipStatusValueText, MembershipSourceLabelText, MembershipSourceValueText,
            MembershipTimingLabelText, MembershipTimingValueText, LinkAccessLabelText, LinkAccessValueText,
            LinkAccessTimingRow, LinkAccessNoteText
        })
            MembershipMetadataPanel.Children.Add(line);
        MembershipMetadataExpander.Header = MembershipMetadataDetailsName;
        MembershipMetadataExpander.Content = MembershipMetadataPanel;
        CurrentMembershipStack.Spacing = 8;
        foreach (var line in new UIElement[]
        {
            CurrentMembershipLabelText, TierBadgePill, CurrentPlanDetailText, CurrentMembershipTaglineText,
            CurrentPlanBenefitText, MembershipExpiryPill, CapabilityReadinessGrid, MembershipMetadataExpander
        })
            CurrentMembershipStack.Children.Add(line);
        CurrentMembershipCard.Padding = new Thickness(12);
        CurrentMembershipCard.Child = CurrentMembershipStack;
        AccountUpgradePanel.Child = Stack(AccountUpgradeTitleText, AccountUpgradeSummaryText, AccountUpgradeButton);
        TrialCelebrationPanel.Visibility = Visibility.Collapsed;
        TrialCelebrationPanel.Child = Stack(TrialCelebrationTitleText, TrialCelebrationSubtitleText,
            TrialCelebrationFeaturesText, TrialCelebrationNoCardText, TrialCelebrationUntilText,
            TrialCelebrationStartButton, WelcomeGiftHardwareButton);
        HardwareGiftRow.ColumnSpacing = 8;
        Columns(HardwareGiftRow, HardwareGiftIcon, Stack(HardwareGiftTitleText, HardwareGiftRowText), HardwareGiftRowButton);
        HardwareGiftRow.ColumnDefinitions[0].Width = HardwareGiftRow.ColumnDefinitions[2].Width = GridLength.Auto;
        HardwareGiftBanner.Padding = new Thickness(12);
        HardwareGiftBanner.Child = HardwareGiftRow;
        IdentityCopyIdIcon.Glyph = "\uE8C8";
        IdentityCopyIdButton.Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { IdentityCopyIdIcon, IdentityCopyIdLabelText } };
        AccountIdentityDetailsExpander.Header = AccountIdentityDetailsHeaderText;
        AccountIdentityDetailsExpander.Content = Stack(PririliaIdLabelText, MemberCodeText, IdentityCopyIdButton,
            ProfileEmailLabelText, EmailText, ProfilePhoneLabelText, PhoneValueText, ProfileRegionLabelText, RegionText,
            ProfileStateText);
        AccountAccessSummaryCard.Child = Stack(AccountAccessSummaryText, AccountHardwareBenefitsText,
            AccountMembershipSources, AccountHardwareContextText);
        AccountAccessSummaryExpander.Header = AccountAccessSummaryHeaderText;
        AccountAccessSummaryExpander.Content = AccountAccessSummaryCard;
        AccountInviteHost.Visibility = WebsiteInviteHost.Visibility = Visibility.Collapsed;
        foreach (var part in new UIElement[]
        {
            header, CurrentMembershipCard, AccountUpgradePanel, TrialCelebrationPanel, HardwareGiftBanner,
            AccountIdentityDetailsExpander, AccountAccessSummaryExpander, AccountReferralButton, AccountReferralHintText,
            AccountInviteHost
        })
            SignedInPanel.Children.Add(part);
        foreach (var expander in new[] { AccountIdentityDetailsExpander, AccountAccessSummaryExpander, MembershipMetadataExpander })
            expander.HorizontalAlignment = HorizontalAlignment.Stretch;

        // Signed out: the credential entry (email or phone) in row 0 of the credentials grid and the
        // providers in row 1, or the inline WeChat QR in its place; then the gift note and terms.
        AccountSignInCard.Child = SignedOutPanel;
        SignedOutPanel.Spacing = 8;
        SignedOutPanel.Children.Add(SignInBackButton);
        SignedOutPanel.Children.Add(ContinueTitleText);
        SignedOutPanel.Children.Add(ContinueSubtitleText);
        SignedOutPanel.Children.Add(AccountCredentialsPanel);
        SignedOutPanel.Children.Add(WeChatQrPanel);
        SignedOutPanel.Children.Add(SignInGiftNoteText);
        SignedOutPanel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Children = { SignInTermsLink, SignInPrivacyLink } });
        Columns(CredentialModeSelector, EmailModeButton, PhoneModeButton);
        SendEmailCodeButton.Content = Label(EmailCodeRequestRing, SendEmailCodeLabelText);
        VerifyEmailCodeButton.Content = Label(EmailSignInRing, VerifyEmailCodeLabelText);
        PasswordSignInButton.Content = Label(PasswordSignInRing, PasswordSignInLabelText);
        SendPhoneCodeButton.Content = Label(PhoneCodeRequestRing, SendPhoneCodeLabelText);
        VerifyPhoneCodeButton.Content = Label(PhoneSignInRing, VerifyPhoneCodeLabelText);
        EmailCodePanel.Children.Add(Stack(EmailCodeTextBox, VerifyEmailCodeButton, EmailChangeIdentityButton));
        EmailPasswordPanel.Children.Add(Stack(EmailPasswordBox, PasswordSignInButton));
        PhoneCodePanel.Children.Add(Stack(PhoneCodeTextBox, VerifyPhoneCodeButton, PhoneChangeIdentityButton));
        EmailCodePanel.Visibility = PhoneCodePanel.Visibility = Visibility.Collapsed;
        EmailStatusText.Visibility = PhoneStatusText.Visibility = Visibility.Collapsed;
        EmailConsentCheckBox.Content = EmailConsentText;
        PhoneConsentCheckBox.Content = PhoneConsentText;
        foreach (var text in new[] { EmailStatusText, PhoneStatusText, EmailAutoCreateNoteText, PhoneAutoCreateNoteText, EmailConsentText, PhoneConsentText, SignInGiftNoteText, WebSignInHintText })
            text.TextWrapping = TextWrapping.Wrap;
        foreach (var line in new UIElement[]
        {
            EmailLabelText, EmailTextBox, SendEmailCodeButton, EmailPasswordPanel, EmailCodePanel,
            EmailPasswordModeButton, EmailStatusText, EmailAutoCreateNoteText, EmailConsentCheckBox
        })
            GlobalEmailPanel.Children.Add(line);
        foreach (var line in new UIElement[]
        {
            PhoneLabelText, PhoneTextBox, SendPhoneCodeButton, PhoneCodePanel, PhoneStatusText,
            PhoneAutoCreateNoteText, PhoneConsentCheckBox
        })
            PhonePanel.Children.Add(line);
        GlobalEmailPanel.Spacing = PhonePanel.Spacing = CredentialEntryColumn.Spacing = ProviderEntryColumn.Spacing = 8;
        CredentialEntryColumn.Children.Add(CredentialModeSelector);
        CredentialEntryColumn.Children.Add(GlobalEmailPanel);
        CredentialEntryColumn.Children.Add(PhonePanel);
        ProviderButtonsRow.ColumnSpacing = 8;
        Columns(ProviderButtonsRow, WeChatSignInButton, GoogleSignInButton);
        foreach (var line in new UIElement[]
        {
            SignInOrText, ProviderButtonsRow, WebSignInSeparator, WebSignInButton, WebSignInHintText, RegionSwitchButton
        })
            ProviderEntryColumn.Children.Add(line);
        // UpdateContentColumns places the two columns in rows 0 and 1, each spanning both columns.
        AccountCredentialsPanel.RowSpacing = 12;
        AccountCredentialsPanel.ColumnDefinitions.Add(new ColumnDefinition());
        AccountCredentialsPanel.ColumnDefinitions.Add(new ColumnDefinition());
        AccountCredentialsPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        AccountCredentialsPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        AccountCredentialsPanel.Children.Add(CredentialEntryColumn);
        AccountCredentialsPanel.Children.Add(ProviderEntryColumn);
        WeChatQrWebView.Height = 360;
        RetryQrButton.Visibility = OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
        WeChatQrPanel.Visibility = Visibility.Collapsed;
        WeChatQrPanel.Spacing = 8;
        foreach (var line in new UIElement[]
        {
            QrScanHintText, QrLoadingRing, WeChatQrWebView, RetryQrButton, OpenQrInBrowserButton, CancelQrButton
        })
            WeChatQrPanel.Children.Add(line);
        foreach (var button in new[] { SendEmailCodeButton, VerifyEmailCodeButton, PasswordSignInButton, SendPhoneCodeButton, VerifyPhoneCodeButton, WeChatSignInButton, GoogleSignInButton, WebSignInButton })
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
        EmailTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;

        // The Pro surface (purchase-only mode): the constructor puts its intro, the membership card
        // and the trial celebration first.
        ProSectionTabs.ColumnSpacing = 8;
        PlansSectionTab.Tag = "plans";
        BenefitsSectionTab.Tag = "benefits";
        WebsiteSectionTab.Tag = "website";
        Columns(ProSectionTabs, PlansSectionTab, BenefitsSectionTab, WebsiteSectionTab);
        TierOverviewContent.Spacing = 8;
        MembershipAccountBenefitsExpander.Header = MembershipTitleText;
        MembershipAccountBenefitsExpander.Content = Stack(HardwareBenefitsText, MembershipSummaryText,
            ProMembershipSources, ProHardwareContextText, MembershipWebNoteText);
        HardwareClaimConfirmPanel.Visibility = Visibility.Collapsed;
        HardwareClaimConfirmPanel.Child = Stack(HardwareClaimConfirmText,
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { HardwareClaimConfirmButton, HardwareClaimCancelButton } });
        HardwareClaimExpander.Content = Stack(HardwareClaimNote, HardwareClaimCode, HardwareClaimButton,
            HardwareClaimConfirmPanel, HardwareClaimStatus);
        TierPreviewExpander.Content = TierPreviewContent;
        ProBenefitDetails.Children.Add(ProBenefitScopeText);
        ProBenefitsPanel.Child = Stack(ProVisualBenefitsText, ProCreationBenefitsText, ProBenefitDetails, TierPreviewExpander);
        ProBenefitsExpander.Header = ProExperienceTitleText;
        ProBenefitsExpander.Content = ProBenefitsPanel;
        foreach (var expander in new[] { MembershipAccountBenefitsExpander, HardwareClaimExpander, ProBenefitsExpander, TierPreviewExpander })
            expander.HorizontalAlignment = HorizontalAlignment.Stretch;
        foreach (var text in new[] { HardwareClaimNote, HardwareClaimConfirmText, HardwareClaimStatus, MembershipWebNoteText, ProVisualBenefitsText, ProCreationBenefitsText, WebsiteStepsText, PendingPurchaseText, PurchaseQuoteDates, PurchaseQuoteHint, ProTrialTermsText, MembershipStatusText })
            text.TextWrapping = TextWrapping.Wrap;
        // The native plan choice: tier tabs and selector, the three period cards, price notes and
        // the purchase, quote, retry and web-store actions.
        ProTierTab.Content = "PRO";
        ProTierTab.Tag = "pro";
        UltraTierTab.Content = "ULTRA";
        UltraTierTab.Tag = "ultra";
        Columns(PlanTierTabs, ProTierTab, UltraTierTab);
        PlanTierSelector.Items.Add(PlanTierSelectorItem("pro"));
        PlanTierSelector.Items.Add(PlanTierSelectorItem("ultra"));
        var periods = new[]
        {
            (MonthlyPlanCard, MonthlyPlanButton, "month", Stack(MonthlyPlanLabelText, MonthlyPlanPriceText)),
            (QuarterlyPlanCard, QuarterlyPlanButton, "quarter", Stack(QuarterlyPlanLabelText, QuarterlyPlanPriceText)),
            (AnnualPlanCard, AnnualPlanButton, "year", Stack(AnnualPlanLabelText, AnnualPlanPriceText, AnnualRecommendedText))
        };
        PlanPeriodGrid.ColumnSpacing = PlanPeriodGrid.RowSpacing = 8;
        foreach (var (card, button, period, label) in periods)
        {
            PlanPeriodGrid.ColumnDefinitions.Add(new ColumnDefinition());
            PlanPeriodGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            button.Tag = period;
            button.GroupName = "PlanPeriod";
            button.Content = label;
            card.Child = button;
            PlanPeriodGrid.Children.Add(card);
        }
        foreach (var line in new UIElement[]
        {
            ChoosePlanLabelText, PlanTierTabs, PlanTierSelector, PlanPeriodGrid, PlanDiscountText, CheckoutUnavailableText,
            ProPurchaseTermsText
        })
            PlanCatalogPanel.Children.Add(line);
        PlanCatalogPanel.Spacing = 8;
        PurchaseQuotePanel.Child = Stack(PurchaseQuoteSummary, PurchaseQuoteDates, PurchaseQuoteHint,
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { PurchaseQuoteConfirm, PurchaseQuoteCancel } });
        WebStoreFallbackPanel.Child = Stack(WebStoreFallbackHintText, WebStoreFallbackButton);
        RetryPlanCatalogButton.Visibility = Visibility.Collapsed;
        foreach (var line in new UIElement[] { PlanCatalogPanel, BuyProButton, PurchaseQuotePanel, RetryPlanCatalogButton, WebStoreFallbackPanel })
            ProNativePlansPanel.Children.Add(line);
        ProNativePlansPanel.Spacing = 8;
        PendingPurchasePanel.Child = Stack(PendingPurchaseText,
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { PendingPurchaseContinue, PendingPurchaseManage } });
        TrialOfferPanel.Child = Stack(ProTrialTitleText, ProTrialTermsText, StartCardTrialButton);
        MembershipActionsRow.ColumnSpacing = 8;
        Columns(MembershipActionsRow, RestoreMembershipButton, MembershipButton);
        WebsiteCheckoutRow.ColumnSpacing = 8;
        Columns(WebsiteCheckoutRow, WebsitePeriodComboBox, WebsiteCheckoutButton);
        ProWebsitePanel.Child = Stack(WebsiteTitleText, WebsiteStepsText, WebsiteIdentityHintText, WebsiteDetailText,
            WebsiteCheckoutRow, WebsiteCompareButton, WebsiteAccountButton, WebsiteMembershipButton, WebsiteOrdersButton,
            WebsiteSyncButton, WebsiteReferralButton, WebsiteInviteHost);
        MembershipStatusText.Visibility = Visibility.Collapsed;
        ProSurfaceContent.Spacing = 12;
        foreach (var part in new UIElement[]
        {
            MembershipStatusText, ProSectionTabs, TierOverviewContent, MembershipAccountBenefitsExpander,
            HardwareClaimExpander, ProBenefitsExpander, ProNativePlansPanel, PendingPurchasePanel, TrialOfferPanel,
            MembershipActionsRow, ProWebsitePanel
        })
            ProSurfaceContent.Children.Add(part);
        MembershipPanel.Child = ProSurfaceContent;

        LogoutConfirmPanel.Visibility = Visibility.Collapsed;
        LogoutConfirmPanel.Child = new StackPanel
        {
            Spacing = 8,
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
        EmailConsentCheckBox.Checked += OnLoginConsentChanged;
        EmailConsentCheckBox.Unchecked += OnLoginConsentChanged;
        PhoneConsentCheckBox.Checked += OnLoginConsentChanged;
        PhoneConsentCheckBox.Unchecked += OnLoginConsentChanged;
    }

    /// <summary>A tier choice of the plan selector; its Tag is the tier the plan handlers read.</summary>
    private static ComboBoxItem PlanTierSelectorItem(string tier) =>
        new() { Content = tier.ToUpperInvariant(), Tag = tier };
}
