/*
 * Renders the membership "hero" part of the account centre dialog: the tier tagline, the avatar
 * ring, card and badge styling, an expiry pill, four capability cells, the upgrade offer, a
 * hardware gift row and a one-time welcome-gift panel. RenderAccountMembershipLine is the entry
 * point. It reads the timing text already on screen, sets the free-tier benefit text, then calls
 * the offer, gift row, visuals and welcome-gift renderers in that order. The visuals step reads
 * the benefit text's visibility set just before it. Expiry dates come from the trusted membership
 * summary through the presentation policy, falling back to the view model. The file also resolves
 * and stores a masked phone label in app settings and copies the hardware gift message to the
 * clipboard.
 */
using System;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog
{
    private static bool SiteOwnsMembershipActions => true;

    /// <summary>
    /// Builds a color from its four channel bytes; every call here passes 255 for alpha, so all
    /// custom brushes are fully opaque.
    /// </summary>
    private static Windows.UI.Color MakeColor(byte a, byte r, byte g, byte b)
    {
        return new Windows.UI.Color { A = a, R = r, G = g, B = b };
    }

    /// <summary>
    /// Builds a three-stop gradient running from the top-left corner (0,0) to (endX, endY); with
    /// the defaults it runs diagonally to the bottom-right.
    /// </summary>
    private static LinearGradientBrush MakeLinearGradient(
        Windows.UI.Color start,
        Windows.UI.Color middle,
        Windows.UI.Color end,
        double endX = 1.0,
        double endY = 1.0)
    {
        var brush = new LinearGradientBrush
        {
            StartPoint = new Windows.Foundation.Point(0.0, 0.0),
            EndPoint = new Windows.Foundation.Point(endX, endY)
        };
        brush.GradientStops.Add(new GradientStop { Color = start, Offset = 0.0 });
        // The middle stop sits at 0.52, just past the centre, so the start color covers slightly
        // more of the brush than the end color.
        brush.GradientStops.Add(new GradientStop { Color = middle, Offset = 0.52 });
        brush.GradientStops.Add(new GradientStop { Color = end, Offset = 1.0 });
        return brush;
    }

    /// <summary>
    /// Uses the headline date from ResolveTiming only when the summary is trusted, present and
    /// yields a date. Otherwise it returns ProMembershipValidUntil, which may itself be null, and
    /// then the caller tries its text fallback.
    /// </summary>
    private DateTimeOffset? ResolveHeroMembershipExpiryDate()
    {
        // Copies the field into a local so the null check and the policy call see the same summary
        // instance.
        var summary = _membershipSummary;
        if (CurrentSummaryTrusted && summary is not null)
        {
            var (headline, _) = WindowsMembershipPresentationPolicy.ResolveTiming(
                summaryBackedBySnapshot: true,
                willRenew: summary.WillRenew,
                renewsAt: summary.RenewsAt,
                validUntil: summary.ValidUntil,
                commercialValidUntil: _viewModel.ProMembershipValidUntil);
            if (headline is { } date) return date;
        }
        return _viewModel.ProMembershipValidUntil;
    }

    private void RenderAccountMembershipLine()
    {
        // In purchase-only mode none of the membership line is rendered.
        if (_purchaseOnly) return;
        CurrentMembershipLabelText.Text = L10n.L("account/membership/summary");
        MembershipMetadataExpander.Visibility = Visibility.Collapsed;

        var tier = _viewModel.MembershipTier;
        // Reuses whatever timing value is already displayed, so that text must be filled in before
        // this method runs.
        var membershipDate = MembershipTimingValueText.Text;
        // A blank value or the "—" placeholder counts as no date, and the Free tier never passes a
        // date on.
        var hasMembershipDate = tier != WindowsMembershipTier.Free &&
            !string.IsNullOrWhiteSpace(membershipDate) && membershipDate != "—";
        CurrentPlanBenefitText.Text = tier == WindowsMembershipTier.Free
            ? L10n.L("account/membership/free_benefit")
            : string.Empty;
        // RenderAccountMembershipVisuals reads this visibility to decide whether to hide the
        // tagline, so it must be set before that call.
        CurrentPlanBenefitText.Visibility = tier == WindowsMembershipTier.Free
            ? Visibility.Visible
            : Visibility.Collapsed;
        RenderAccountUpgradeOffer(MembershipEntryPolicy.OfferFor(tier));
        RenderHardwareGiftRow();
        RenderAccountMembershipVisuals(hasMembershipDate ? membershipDate : null);
        PresentWelcomeGiftIfNeeded();

        // The identity details expander is forced open only on the first render; after that the
        // flag stops later renders from reopening it.
        if (_identityDetailsExpanded) return;
        _identityDetailsExpanded = true;
        AccountIdentityDetailsExpander.IsExpanded = true;
    }

    private void RenderAccountMembershipVisuals(string? fallbackFormattedDate = null)
    {
        var tier = _viewModel.MembershipTier;
        var isLight = ActualTheme == ElementTheme.Light;
        // High contrast is read from a fresh AccessibilitySettings on each render, so a change is
        // picked up the next time this runs.
        var isHighContrast = new Windows.UI.ViewManagement.AccessibilitySettings().HighContrast;

        CurrentMembershipTaglineText.Text = tier switch
        {
            WindowsMembershipTier.Pro => L10n.L("account/membership/tier_tagline_pro"),
            WindowsMembershipTier.Ultra => L10n.L("account/membership/tier_tagline_ultra"),
            _ => L10n.L("account/membership/tier_tagline_free")
        };
        // The tagline is hidden only for a Free tier whose benefit text is showing, so only one of
        // the two texts is visible.
        CurrentMembershipTaglineText.Visibility =
            tier == WindowsMembershipTier.Free &&
            CurrentPlanBenefitText.Visibility == Visibility.Visible
                ? Visibility.Collapsed : Visibility.Visible;

        // High contrast takes priority over any tier styling and uses only theme brushes, with a
        // 1-pixel card border.
        if (isHighContrast)
        {
            AvatarRingBorder.BorderBrush = JDThemeBrushes.Stroke;
            AvatarRingBorder.Background = JDThemeBrushes.SurfaceSubtle;
            CurrentMembershipCard.Background = JDThemeBrushes.SurfaceCard;
            CurrentMembershipCard.BorderBrush = JDThemeBrushes.Stroke;
            CurrentMembershipCard.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            TierBadgePill.Background = JDThemeBrushes.SurfaceSubtle;
            TierBadgePill.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            TierBadgePill.BorderBrush = JDThemeBrushes.Stroke;
            TierBadgeGlyphText.Foreground = JDThemeBrushes.TextPrimary;
            CurrentPlanText.Foreground = JDThemeBrushes.TextPrimary;
        }
        else if (tier == WindowsMembershipTier.Pro)
        {
            // Pro and Ultra create new brushes on every render, each with a light and a dark
            // variant chosen by ActualTheme; their card border is 1.5 pixels, against 1 in the
            // other branches.
            AvatarRingBorder.BorderBrush = MakeLinearGradient(
                MakeColor(255, 255, 157, 59),
                MakeColor(255, 255, 122, 20),
                MakeColor(255, 230, 81, 0));
            AvatarRingBorder.Background = isLight
                ? new SolidColorBrush(MakeColor(255, 255, 235, 220))
                : new SolidColorBrush(MakeColor(255, 56, 33, 18));
            CurrentMembershipCard.Background = isLight
                ? MakeLinearGradient(
                    MakeColor(255, 255, 245, 236),
                    MakeColor(255, 255, 229, 206),
                    MakeColor(255, 255, 249, 244))
                : MakeLinearGradient(
                    MakeColor(255, 30, 21, 16),
                    MakeColor(255, 49, 30, 17),
                    MakeColor(255, 34, 22, 15));
            CurrentMembershipCard.BorderBrush = isLight
                ? MakeLinearGradient(
                    MakeColor(255, 238, 122, 36),
                    MakeColor(255, 217, 91, 8),
                    MakeColor(255, 184, 69, 0))
                : MakeLinearGradient(
                    MakeColor(255, 255, 154, 68),
                    MakeColor(255, 255, 107, 0),
                    MakeColor(255, 184, 72, 0));
            CurrentMembershipCard.BorderThickness = new Microsoft.UI.Xaml.Thickness(1.5);
            TierBadgePill.Background = isLight
                ? new SolidColorBrush(MakeColor(255, 255, 224, 198))
                : new SolidColorBrush(MakeColor(255, 66, 37, 18));
            TierBadgePill.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            TierBadgePill.BorderBrush = isLight
                ? new SolidColorBrush(MakeColor(255, 224, 102, 20))
                : new SolidColorBrush(MakeColor(255, 255, 138, 46));
            var cardTextOrange = isLight
                ? new SolidColorBrush(MakeColor(255, 168, 64, 0))
                : new SolidColorBrush(MakeColor(255, 255, 171, 102));
            TierBadgeGlyphText.Foreground = cardTextOrange;
            CurrentPlanText.Foreground = cardTextOrange;
        }
        else if (tier == WindowsMembershipTier.Ultra)
        {
            AvatarRingBorder.BorderBrush = MakeLinearGradient(
                MakeColor(255, 246, 219, 146),
                MakeColor(255, 226, 184, 87),
                MakeColor(255, 184, 134, 38));
            AvatarRingBorder.Background = isLight
                ? new SolidColorBrush(MakeColor(255, 250, 238, 206))
                : new SolidColorBrush(MakeColor(255, 46, 37, 22));
            CurrentMembershipCard.Background = isLight
                ? MakeLinearGradient(
                    MakeColor(255, 255, 249, 236),
                    MakeColor(255, 247, 233, 198),
                    MakeColor(255, 255, 252, 243))
                : MakeLinearGradient(
                    MakeColor(255, 25, 21, 15),
                    MakeColor(255, 42, 33, 20),
                    MakeColor(255, 29, 24, 17));
            CurrentMembershipCard.BorderBrush = isLight
                ? MakeLinearGradient(
                    MakeColor(255, 212, 164, 66),
                    MakeColor(255, 192, 141, 44),
                    MakeColor(255, 156, 111, 26))
                : MakeLinearGradient(
                    MakeColor(255, 242, 210, 132),
                    MakeColor(255, 200, 155, 52),
                    MakeColor(255, 140, 104, 32));
            CurrentMembershipCard.BorderThickness = new Microsoft.UI.Xaml.Thickness(1.5);
            TierBadgePill.Background = isLight
                ? new SolidColorBrush(MakeColor(255, 243, 223, 174))
                : new SolidColorBrush(MakeColor(255, 61, 46, 20));
            TierBadgePill.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            TierBadgePill.BorderBrush = isLight
                ? new SolidColorBrush(MakeColor(255, 200, 155, 52))
                : new SolidColorBrush(MakeColor(255, 217, 178, 94));
            var goldTextColor = isLight
                ? new SolidColorBrush(MakeColor(255, 120, 82, 13))
                : new SolidColorBrush(MakeColor(255, 247, 219, 148));
            TierBadgeGlyphText.Foreground = goldTextColor;
            CurrentPlanText.Foreground = goldTextColor;
        }
        else
        {
            // Free, and any tier not matched above, uses the same theme brushes as high contrast
            // but with secondary rather than primary text.
            AvatarRingBorder.BorderBrush = JDThemeBrushes.Stroke;
            AvatarRingBorder.Background = JDThemeBrushes.SurfaceSubtle;
            CurrentMembershipCard.Background = JDThemeBrushes.SurfaceCard;
            CurrentMembershipCard.BorderBrush = JDThemeBrushes.Stroke;
            CurrentMembershipCard.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            TierBadgePill.Background = JDThemeBrushes.SurfaceSubtle;
            TierBadgePill.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
            TierBadgePill.BorderBrush = JDThemeBrushes.Stroke;
            TierBadgeGlyphText.Foreground = JDThemeBrushes.TextSecondary;
            CurrentPlanText.Foreground = JDThemeBrushes.TextSecondary;
        }

        // Only Pro and Ultra get a badge glyph; the empty glyph for any other tier collapses the
        // glyph text.
        string glyph = tier switch
        {
            WindowsMembershipTier.Pro => "★",
            WindowsMembershipTier.Ultra => "✦",
            _ => string.Empty
        };
        TierBadgeGlyphText.Text = glyph;
        TierBadgeGlyphText.Visibility = string.IsNullOrEmpty(glyph)
            ? Visibility.Collapsed
            : Visibility.Visible;

        // Expiry pill choice, first match wins: Free hides it; a resolved date shows the date and
        // days left; otherwise the fallback text; otherwise a lifetime label if any source is
        // legacy full Pro; otherwise hidden.
        if (tier == WindowsMembershipTier.Free)
        {
            MembershipExpiryPill.Visibility = Visibility.Collapsed;
        }
        else if (ResolveHeroMembershipExpiryDate() is { } expiryDate)
        {
            var localDate = expiryDate.ToLocalTime();
            // The date is shown in local time as yyyy-MM-dd under the invariant culture, so the
            // digits do not depend on the user's locale.
            var dateText = localDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // Days left are rounded up and clamped at zero. For example, an expiry 36 hours away
            // gives 1.5 days and shows 2, while a past expiry gives a negative value and shows 0.
            // The difference is taken in UTC even though the date is shown in local time.
            var daysRemaining = Math.Max(0, (int)Math.Ceiling((expiryDate.UtcDateTime - DateTime.UtcNow).TotalDays));
            MembershipExpiryBadgeText.Text = L10n.L("account/membership/days_remaining", dateText,
                daysRemaining.ToString(System.Globalization.CultureInfo.InvariantCulture));
            MembershipExpiryPill.Visibility = Visibility.Visible;
        }
        else if (!string.IsNullOrWhiteSpace(fallbackFormattedDate))
        {
            // Combines the timing label already on screen with the fallback date, separated by two
            // spaces.
            MembershipExpiryBadgeText.Text = MembershipTimingLabelText.Text + "  " +
                fallbackFormattedDate;
            MembershipExpiryPill.Visibility = Visibility.Visible;
        }
        else if (_viewModel.MembershipSourceDetails.Any(s => s.IsLegacyFullPro))
        {
            MembershipExpiryBadgeText.Text =
                L10n.L("account/membership/lifetime_active");
            MembershipExpiryPill.Visibility = Visibility.Visible;
        }
        else
        {
            MembershipExpiryPill.Visibility = Visibility.Collapsed;
        }

        // Purchase-only mode hides the capability grid and stops here, leaving the cells
        // untouched.
        if (_purchaseOnly)
        {
            CapabilityReadinessGrid.Visibility = Visibility.Collapsed;
            return;
        }
        CapabilityReadinessGrid.Visibility = Visibility.Visible;
        // The result is read at indexes 0 to 3, so Resolve must return at least four cells, in the
        // order of the four perk titles below.
        var cells = AccountPerkCellsPolicy.Resolve(
            _viewModel.CanUseMembershipFeature,
            _viewModel.IsV21EnhancementUnlocked,
            _viewModel.IsV21HighlightUnlocked);
        SetCapabilityCell(
            CapCell0, CapIcon0, CapTitle0, CapState0,
            L10n.L("account/membership/perk/enhance_4k"),
            cells[0].Unlocked, cells[0].RequiredTier, isHighContrast, cells[0].BaselineIncluded);
        SetCapabilityCell(
            CapCell1, CapIcon1, CapTitle1, CapState1,
            L10n.L("account/membership/perk/pro_color_lut"),
            cells[1].Unlocked, cells[1].RequiredTier, isHighContrast, cells[1].BaselineIncluded);
        SetCapabilityCell(
            CapCell2, CapIcon2, CapTitle2, CapState2,
            L10n.L("account/membership/perk/ai_highlight"),
            cells[2].Unlocked, cells[2].RequiredTier, isHighContrast, cells[2].BaselineIncluded);
        SetCapabilityCell(
            CapCell3, CapIcon3, CapTitle3, CapState3,
            L10n.L("account/membership/perk/link_director"),
            cells[3].Unlocked, cells[3].RequiredTier, isHighContrast, cells[3].BaselineIncluded);
    }

    /// <summary>
    /// Sets one perk cell's title, icon, state text and colors. Unlocked takes precedence over
    /// baselineIncluded, and a cell that is neither shows a locked state. The unlocked and baseline
    /// states share one glyph and differ only in colors and text.
    /// </summary>
    private static void SetCapabilityCell(
        Border cell,
        FontIcon icon,
        TextBlock titleText,
        TextBlock stateText,
        string title,
        bool unlocked,
        WindowsMembershipTier requiredTier,
        bool isHighContrast, bool baselineIncluded = false)
    {
        titleText.Text = title;

        if (unlocked)
        {
            icon.Glyph = "\uE73E";
            icon.Foreground = JDThemeBrushes.Success;
            stateText.Text = L10n.L("account/membership/perk_unlocked");
            stateText.Foreground = JDThemeBrushes.Success;
            // In high contrast the success tint is replaced by the subtle surface, so only the
            // icon and text carry the success color.
            cell.Background = isHighContrast
                ? JDThemeBrushes.SurfaceSubtle
                : JDThemeBrushes.SuccessSubtle;
            cell.BorderBrush = JDThemeBrushes.Stroke;
        }
        else if (baselineIncluded)
        {
            icon.Glyph = "\uE73E";
            icon.Foreground = JDThemeBrushes.Accent;
            stateText.Text = L10n.L("account/membership/perk_baseline");
            stateText.Foreground = JDThemeBrushes.TextSecondary;
            cell.Background = JDThemeBrushes.SurfaceSubtle;
            cell.BorderBrush = JDThemeBrushes.Stroke;
        }
        else
        {
            icon.Glyph = "\uE72E";
            icon.Foreground = JDThemeBrushes.TextSecondary;
            // A locked cell shows the Ultra text only when the required tier is Ultra; any other
            // required tier gets the generic upgrade text.
            stateText.Text = requiredTier == WindowsMembershipTier.Ultra
                ? L10n.L("account/membership/perk_ultra")
                : L10n.L("account/membership/perk_upgrade");
            stateText.Foreground = JDThemeBrushes.TextSecondary;
            cell.Background = JDThemeBrushes.SurfaceSubtle;
            cell.BorderBrush = JDThemeBrushes.Stroke;
        }
    }

    /// <summary>
    /// ChoosePlan and UpgradeToUltra show both a title and a summary. Any other mode yields null
    /// for both, which collapses the two texts and leaves the button with the manage label.
    /// </summary>
    private void RenderAccountUpgradeOffer(MembershipOfferMode mode)
    {
        var (title, summary, action) = mode switch
        {
            MembershipOfferMode.ChoosePlan => (
                L10n.L("account/membership/upgrade_cta"),
                L10n.L("pro/experience_creation") + "\n" + L10n.L("pro/experience_visual"),
                L10n.L("account/buy/pro")),
            MembershipOfferMode.UpgradeToUltra => (
                L10n.L("account/membership/upgrade_ultra_cta"),
                L10n.L("account/membership/pro_benefit"),
                L10n.L("account/buy/pro")),
            _ => ((string?)null, (string?)null, L10n.L("account/membership/manage_cta"))
        };
        AccountUpgradeTitleText.Text = title ?? string.Empty;
        // Each text is emptied and also collapsed when its value is null, so no stale text from an
        // earlier mode stays visible.
        AccountUpgradeTitleText.Visibility = title is null ? Visibility.Collapsed : Visibility.Visible;
        AccountUpgradeSummaryText.Text = summary ?? string.Empty;
        AccountUpgradeSummaryText.Visibility = summary is null ? Visibility.Collapsed : Visibility.Visible;
        AccountUpgradeButton.Content = action;
    }

    /// <summary>
    /// Shows the welcome-gift panel at most once for each account and grant. Pending is given the
    /// source details, the account id (or an empty string when it is null) and a lookup that reads
    /// boolean settings defaulting to false. When it returns a gift, the shown flag is saved before
    /// the panel is filled.
    /// </summary>
    private void PresentWelcomeGiftIfNeeded()
    {
        var gift = WelcomeGiftPolicy.Pending(_viewModel.MembershipSourceDetails,
            _viewModel.CurrentAccountId ?? "",
            key => global::SelvoNor.Helpers.AppSettings.Instance.Get(key, false));
        // With no pending gift the panel is left as it was; this method never hides it.
        if (gift is null) return;
        global::SelvoNor.Helpers.AppSettings.Instance.Set(
            WelcomeGiftPolicy.ShownKey(_viewModel.CurrentAccountId, gift.GrantId), true);
        // A positive day count is formatted into the gift title under the current culture; zero or
        // negative days fall back to the generic trial title.
        TrialCelebrationTitleText.Text = gift.Days > 0
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
                SelvoNor.Helpers.L10n.L("welcome_gift/title_days"), gift.Days)
            : SelvoNor.Helpers.L10n.L("trial_celebration/title");
        TrialCelebrationSubtitleText.Text = SelvoNor.Helpers.L10n.L("welcome_gift/subtitle");
        // Replaces the "%@" placeholder with an ordinal match, inserting the gift's end date in
        // local time as yyyy-MM-dd.
        TrialCelebrationUntilText.Text =
            SelvoNor.Helpers.L10n.L("trial_celebration/until").Replace("%@",
                gift.ValidUntil.ToLocalTime().ToString("yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture),
                StringComparison.Ordinal);
        TrialCelebrationUntilText.Visibility = Visibility.Visible;
        WelcomeGiftHardwareButton.Content = SelvoNor.Helpers.L10n.L("welcome_gift/hardware_cta");
        // The hardware button on the panel is shown only while the hardware gift is still
        // unclaimed.
        WelcomeGiftHardwareButton.Visibility = WelcomeGiftPolicy.HasClaimedHardwareGift(
            _viewModel.MembershipSourceDetails) ? Visibility.Collapsed : Visibility.Visible;
        TrialCelebrationPanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The claimed state decides the row text, the button visibility, the banner tint and the icon
    /// glyph and color. The claim button is shown only while the gift is unclaimed.
    /// </summary>
    private void RenderHardwareGiftRow()
    {
        bool claimed = WelcomeGiftPolicy.HasClaimedHardwareGift(_viewModel.MembershipSourceDetails);
        HardwareGiftTitleText.Text = L10n.L("account/membership/hardware_gift_title");
        HardwareGiftRowText.Text = L10n.L(
            claimed ? "account/hardware_gift/claimed" : "account/hardware_gift/unclaimed");
        HardwareGiftRowButton.Content = L10n.L("account/hardware_gift/claim");
        HardwareGiftRowButton.Visibility = claimed ? Visibility.Collapsed : Visibility.Visible;
        HardwareGiftBanner.Background = claimed
            ? JDThemeBrushes.SuccessSubtle
            : JDThemeBrushes.AccentSubtle;
        HardwareGiftIcon.Glyph = claimed ? "\uE73E" : "\uE7B8";
        HardwareGiftIcon.Foreground = claimed ? JDThemeBrushes.Success : JDThemeBrushes.Accent;
    }

    /// <summary>
    /// Puts the completion message on the clipboard as plain text through a DataPackage, then
    /// reports the copy on the dialog's status line.
    /// </summary>
    private void OnHardwareGiftClaimClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // The "copied" message goes to the account centre's own status line: the centre is itself a
        // ContentDialog, and WinUI shows one at a time.
        var value = new DataPackage();
        value.SetText(L10n.L("welcome_gift/hardware_completion_message"));
        Clipboard.SetContent(value);
        ShowMembershipStatus(L10n.L("welcome_gift/hardware_code_copied_message"));
    }

    /// <summary>
    /// Returns null when the current account id is not valid. It prefers the profile's masked
    /// phone, but only when the profile matches this session's id and region. Otherwise it reads
    /// the value cached in settings under a key built from ExpectedLeaseRegion and the id. Both
    /// sources pass through VisibleMaskedPhone.
    /// </summary>
    private string? CurrentPhoneLabel
    {
        get
        {
            var id = _viewModel.CurrentAccountId;
            if (!CanonicalAccountId.IsValid(id)) return null;
            var profile = _viewModel.AccountProfile.Profile;
            var fromProfile = AccountPresentationPolicy.MatchesSession(
                profile, id!, _viewModel.AccountEndpoint.Region)
                ? AccountPresentationPolicy.VisibleMaskedPhone(profile?.PhoneMasked) : null;
            // If the profile matches but VisibleMaskedPhone gives null, the cached settings value
            // is used instead.
            return fromProfile ?? AccountPresentationPolicy.VisibleMaskedPhone(
                AppSettings.Instance.Get<string?>(
                    "ccdp.account.phone.masked." + _viewModel.AccountEndpoint.ExpectedLeaseRegion + "." + id, null));
        }
    }

    /// <summary>
    /// Saves a masked phone label only after the trial flow reaches Done in the Cn region with a
    /// valid account id; in any other state it returns before clearing anything.
    /// </summary>
    private void RememberPhoneLabelAfterVerifiedLogin()
    {
        if (_viewModel.TrialFlow.CurrentPhase != TrialFlow.Phase.Done ||
            _viewModel.AccountEndpoint.Region != AccountRegion.Cn ||
            !CanonicalAccountId.IsValid(_viewModel.CurrentAccountId)) return;
        // When MaskPhone returns null nothing is stored, but the code box below is still cleared.
        var masked = AccountPresentationPolicy.MaskPhone(PhoneTextBox.Text);
        if (masked is not null)
            AppSettings.Instance.Set(
                "ccdp.account.phone.masked.cn." + _viewModel.CurrentAccountId, masked);
        PhoneCodeTextBox.Text = "";
    }
}
