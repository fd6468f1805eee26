/*
 * Declares the dialog's code-built visual elements as instance fields, each created by its
 * initializer when the dialog is constructed, before any constructor body runs. Because they are
 * readonly and initialized inline, the rest of the partial class can read and style them any time
 * after construction without null checks, but can never replace them. Each starts as a bare
 * default control, unstyled and outside any visual tree, until the class configures and places it.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Views;

/// <summary>
/// Code-built elements the dialog's pieces name that none declares (the others stand in
/// AccountCenterDialog.ParameterlessConstructor.xaml.cs), in the same form.
/// </summary>
public partial class AccountCenterDialog
{
    /// <summary>
    /// These are instance fields, not static, so each dialog gets its own elements; a XAML element
    /// can have only one parent at a time, so two dialogs could not share them.
    /// </summary>
    private readonly Border AvatarRingBorder = new();
    private readonly Border TierBadgePill = new();
    private readonly TextBlock TierBadgeGlyphText = new();
    private readonly Border MembershipExpiryPill = new();
    private readonly TextBlock MembershipExpiryBadgeText = new();
    private readonly TextBlock CurrentMembershipTaglineText = new();
    private readonly TextBlock HeaderMemberCodeText = new();
    private readonly Button HeaderCopyIdButton = new();
    private readonly FontIcon HeaderCopyIdIcon = new();
    private readonly TextBlock HeaderCopyIdFeedbackText = new();
    private readonly Button IdentityCopyIdButton = new();
    private readonly FontIcon IdentityCopyIdIcon = new();
    private readonly TextBlock IdentityCopyIdLabelText = new();
    private readonly TextBlock RefreshProfileLabelText = new();
    private readonly Grid CapabilityReadinessGrid = new();
    /// <summary>
    /// Cell, icon, title and state repeat in four sets with suffixes 0 to 3, so adding a set means
    /// adding all four fields with the next suffix.
    /// </summary>
    private readonly Border CapCell0 = new();
    private readonly FontIcon CapIcon0 = new();
    private readonly TextBlock CapTitle0 = new();
    private readonly TextBlock CapState0 = new();
    private readonly Border CapCell1 = new();
    private readonly FontIcon CapIcon1 = new();
    private readonly TextBlock CapTitle1 = new();
    private readonly TextBlock CapState1 = new();
    private readonly Border CapCell2 = new();
    private readonly FontIcon CapIcon2 = new();
    private readonly TextBlock CapTitle2 = new();
    private readonly TextBlock CapState2 = new();
    private readonly Border CapCell3 = new();
    private readonly FontIcon CapIcon3 = new();
    private readonly TextBlock CapTitle3 = new();
    private readonly TextBlock CapState3 = new();
    private readonly Border HardwareGiftBanner = new();
    private readonly FontIcon HardwareGiftIcon = new();
    private readonly TextBlock HardwareGiftTitleText = new();
    private readonly TextBlock AnnualRecommendedText = new();
    private readonly Button AccountReferralButton = new();
    private readonly TextBlock AccountReferralHintText = new();
    private readonly Border AccountInviteHost = new();
    private readonly Button WebsiteReferralButton = new();
    private readonly Border WebsiteInviteHost = new();
    /// <summary>
    /// Both consent boxes start with IsChecked false, the CheckBox default, because nothing here
    /// sets it.
    /// </summary>
    private readonly CheckBox EmailConsentCheckBox = new();
    private readonly TextBlock EmailConsentText = new();
    private readonly CheckBox PhoneConsentCheckBox = new();
    private readonly TextBlock PhoneConsentText = new();
    private readonly HyperlinkButton SignInPrivacyLink = new();
    private readonly Grid ProviderButtonsRow = new();
    private readonly Rectangle WebSignInSeparator = new();
    private readonly Rectangle FooterDivider = new();
}
