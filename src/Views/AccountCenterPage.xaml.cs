/*
 * Builds the membership section of the account dialog: a card for each tier, a feature and quota
 * comparison table, and the controls for redeeming a hardware claim code. ConfigureTierPreview
 * localizes the claim controls, calls ConfigureTierOverview to rebuild the cards, and then fills
 * the table from quota functions and either the published feature list or a fixed fallback matrix.
 * The cards are kept in _tierOverviewCards, so SelectPlanCard and UpdateTierOverviewColumns can
 * restyle or move them without a rebuild, and _selectedComparisonTier carries the user's pick
 * across rebuilds. The claim flow depends on _hardwareClaimConsent and _hardwareClaimBusy:
 * UpdateHardwareClaimButton drops stale consent and enables either the submit step or the confirm
 * step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, System.IDisposable
{
    /// <summary>
    /// Rebuilds the whole tier section from the current view model, so it can be called again after
    /// membership data changes.
    /// </summary>
    private void ConfigureTierPreview()
    {
        ConfigureTierOverview();
        AutomationProperties.SetName(PlanTierSelector, SelvoNor.Helpers.L10n.L("windows/tiers/selector"));
        HardwareClaimExpander.Header = SelvoNor.Helpers.L10n.L("windows/tiers/claim/title");
        HardwareClaimNote.Text = SelvoNor.Helpers.L10n.L("windows/tiers/claim/note") + "\n" + SelvoNor.Helpers.L10n.L("windows/membership/hardware/from_claim") + "\n" + SelvoNor.Helpers.L10n.L("membership/hardware_gift/stacking_note");
        HardwareClaimCode.PlaceholderText = SelvoNor.Helpers.L10n.L("windows/tiers/claim/code");
        HardwareClaimButton.Content = SelvoNor.Helpers.L10n.L("windows/tiers/claim/submit");
        HardwareClaimConfirmButton.Content = SelvoNor.Helpers.L10n.L("windows/membership/hardware/confirm_submit");
        HardwareClaimCancelButton.Content = SelvoNor.Helpers.L10n.L("common/cancel");
        // Runs after the labels are set, so the enabled states match any consent or busy flag
        // already present.
        UpdateHardwareClaimButton();
        TierPreviewExpander.Header = SelvoNor.Helpers.L10n.L("windows/tiers/title");
        TierPreviewExpander.IsExpanded = true;
        // Clearing first keeps a repeated call from stacking a second table under the old one.
        TierPreviewContent.Children.Clear();

        // Table columns: item + three tiers.
        var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        AutomationProperties.SetAutomationId(grid, "MembershipTierComparison");
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
        // One 1.8-star item column plus three 1-star tier columns gives the item column 1.8/4.8 of
        // the width, about 37.5%.
        for (int i = 0; i < 3; i++) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        int row = 0;
        AddRow(SelvoNor.Helpers.L10n.L("windows/tiers/feature"), "FREE", "PRO", "ULTRA", header: true);
        // Each quota pairs a label id with a function from tier to count. The looks row is fixed
        // at 1 for every tier.
        var quotas = new List<(string Id, Func<WindowsMembershipTier, int> Value)>
        {
            ("looks", _ => 1),
            ("pictures", t => SelvoNor.CoreLogic.MemberLimits.Resolve(t).MaxSanpinCount),
            ("scenes", t => (t == WindowsMembershipTier.Free ? SelvoNor.CoreLogic.MemberLimits.LegacyFreeMaxScenes : SelvoNor.CoreLogic.MemberLimits.PollutionMaxScenes) + SelvoNor.CoreLogic.MemberLimits.Resolve(t).MaxScenes),
            ("receivers", t => 1 + SelvoNor.CoreLogic.MemberLimits.ExtraDeviceSlots(t)),
            ("workstations", t => SelvoNor.CoreLogic.MemberLimits.PollutionMaxRigs + SelvoNor.CoreLogic.MemberLimits.Resolve(t).MaxRigs),
        };
        // The ingress row appears only when that quota is published, and its count includes the
        // tier's extra device slots.
        if (_viewModel.HasPublishedLinkIngressQuota)
            quotas.Add(("ingress_sources", t => SelvoNor.CoreLogic.MemberLimits.PollutionMaxIngressSources + SelvoNor.CoreLogic.MemberLimits.Resolve(t).MaxIngressSources + SelvoNor.CoreLogic.MemberLimits.ExtraDeviceSlots(t)));
        foreach (var (id, value) in quotas)
        {
            // The three returned values fill the FREE, PRO and ULTRA columns in that order.
            string[] values = TierValues(value);
            AddRow(SelvoNor.Helpers.L10n.L("windows/tiers/" + id), values[0], values[1], values[2], false);
        }
        // Senders are shown as 1 for every tier.
        AddRow(SelvoNor.Helpers.L10n.L("windows/tiers/senders"), "1", "1", "1", false);
        string yes = SelvoNor.Helpers.L10n.L("windows/tiers/included");
        string no = "—";
        var published = _viewModel.PublishedMembershipFeatures;
        // A null or empty published list falls back to the fixed matrix below.
        if (published != null && published.Count > 0)
        {
            // Only a two-letter "zh" UI language uses NameZh. Other languages get a label built
            // from the id, e.g. "link.advanced_mode" becomes "link · advanced mode".
            var chinese = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";
            // Only features whose "windows" status is exactly "implemented" get a row.
            foreach (var feature in published.Where(feature => feature.Status("windows") == "implemented"))
            {
                var name = chinese ? feature.NameZh : feature.Id.Replace(".", " · ").Replace("_", " ");
                AddRow(name, TierValue(WindowsMembershipTier.Free, feature), TierValue(WindowsMembershipTier.Pro, feature), TierValue(WindowsMembershipTier.Ultra, feature), false);
            }
        }
        else
        {
            // Fallback matrix in Free, Pro, Ultra order, using the included label or the dash.
            foreach (var (Name, Tiers) in new[] {
                ("basic", new[] { yes, yes, yes }),
                ("watermark", new[] { no, yes, yes }),
                ("creative", new[] { no, yes, yes }),
                ("custom_lut", new[] { no, no, yes }),
                ("monitor", new[] { no, yes, yes }),
                ("link_advanced", new[] { no, no, yes }),
                ("live", new[] { yes, yes, yes }),
            })
                AddRow(SelvoNor.Helpers.L10n.L("windows/tiers/" + Name), Tiers[0], Tiers[1], Tiers[2], false);
        }

        // The grid is added only after all of its rows exist, followed by the legacy and
        // hardware-terms notes.
        TierPreviewContent.Children.Add(grid);
        TierPreviewContent.Children.Add(TierText(SelvoNor.Helpers.L10n.L("windows/tiers/legacy"), warning: false));
        TierPreviewContent.Children.Add(TierText(SelvoNor.Helpers.L10n.L("windows/tiers/hardware_terms"), warning: false));
    }

    private void ConfigureTierOverview()
    {
        TierOverviewContent.Children.Clear();
        var comparison = _viewModel.MembershipPlanComparison;
        var current = _viewModel.MembershipTier;
        // An earlier pick in this dialog wins. Otherwise the selection comes from the requested
        // plan focus and the current tier.
        var selected = _selectedComparisonTier ?? WindowsMembershipPlanComparison.SelectedTier(_planFocus, current);
        // Stored so the next rebuild keeps the same card selected.
        _selectedComparisonTier = selected;
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
        AutomationProperties.SetAutomationId(grid, "MembershipPlanComparison");
        // Three columns and three auto rows let UpdateTierOverviewColumns switch between one row
        // of three cards and a single stacked column.
        for (var index = 0; index < 3; index++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        var cards = new List<Border>();
        foreach (var tier in Enum.GetValues<WindowsMembershipTier>())
        {
            var card = PlanCard(tier, tier == current, comparison);
            ApplyPlanCardSelection(card, tier == selected);
            var cardTier = tier;
            card.Tapped += (_, _) => SelectPlanCard(cardTier);
            // A scroll is scheduled only for the selected card, only when a plan focus was
            // requested, and only until it has happened once.
            if (tier == selected && _planFocus != null && !_planFocusScrolled)
            {
                card.Loaded += (_, _) =>
                {
                    // Loaded can fire again if the card is re-added, so the flag limits the scroll
                    // to one time. A closed dialog is skipped.
                    if (_planFocusScrolled || _isClosed) return;
                    _planFocusScrolled = true;
                    // A ratio of 0 aligns the card's top with the top of the viewport, with no
                    // animation.
                    card.StartBringIntoView(new Microsoft.UI.Xaml.BringIntoViewOptions { AnimationDesired = false, VerticalAlignmentRatio = 0 });
                };
            }
            cards.Add(card);
            grid.Children.Add(card);
        }
        // Kept for SelectPlanCard and UpdateTierOverviewColumns, which work on these cards rather
        // than rebuilding them.
        _tierOverviewGrid = grid;
        _tierOverviewCards = cards;
        TierOverviewContent.Children.Add(grid);
        // Only quota rows flagged HasHint add an explanatory line below the cards.
        foreach (var row in comparison.Quotas.Where(row => row.HasHint))
            TierOverviewContent.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/quota_hint/" + row.Id), FontSize = 11, Opacity = .72, TextWrapping = TextWrapping.Wrap });
        TierOverviewContent.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/page/scope"), FontSize = 11, Opacity = .72, TextWrapping = TextWrapping.Wrap });
        // An unmeasured width (0) or one of at least 680 uses the side-by-side layout. For
        // example, a width of 500 stacks the cards.
        UpdateTierOverviewColumns(TierOverviewContent.ActualWidth <= 0 || TierOverviewContent.ActualWidth >= 680);
    }

    /// <summary>
    /// Builds one card: title with an optional current badge, a headline and body, quota lines,
    /// then the tier's included chips.
    /// </summary>
    private Border PlanCard(WindowsMembershipTier tier, bool current, WindowsPlanComparison comparison)
    {
        var tierId = WindowsMembershipPlanComparison.TierId(tier);
        var panel = new StackPanel { Spacing = 6 };
        var titleRow = new Grid();
        titleRow.ColumnDefinitions.Add(new ColumnDefinition());
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var title = new TextBlock { Text = WindowsMembershipPlanComparison.TierLabel(tier), FontSize = 15, FontWeight = Microsoft.UI.Text.FontWeights.Bold };
        // Paid tiers get the accent color on the title, and Free keeps the default.
        if (tier != WindowsMembershipTier.Free) title.Foreground = new SolidColorBrush(PlanAccent);
        titleRow.Children.Add(title);
        // The badge sits in the auto-width right column, so it stays right-aligned beside the
        // title.
        if (current)
        {
            var badge = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(7, 1, 7, 1),
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(0x1f, 0xff, 0x6b, 0x00)),
                Child = new TextBlock
                {
                    Text = SelvoNor.Helpers.L10n.L("membership/tier/current_badge"),
                    FontSize = 10,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(PlanAccent),
                },
            };
            Grid.SetColumn(badge, 1);
            titleRow.Children.Add(badge);
        }
        panel.Children.Add(titleRow);
        panel.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/" + tierId + "/title"), FontSize = 13, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/" + tierId + "/body"), FontSize = 12, Opacity = .78, TextWrapping = TextWrapping.Wrap });
        // The divider and quota lines are omitted when the comparison has no quotas.
        if (comparison.Quotas.Count > 0)
        {
            panel.Children.Add(new Border { Height = 1, Margin = new Thickness(0, 2, 0, 2), Background = new SolidColorBrush(Windows.UI.Color.FromArgb(0x30, 0x80, 0x80, 0x80)) });
            foreach (var row in comparison.Quotas)
            {
                var line = new Grid();
                line.ColumnDefinitions.Add(new ColumnDefinition());
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                line.ColumnSpacing = 6;
                line.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/quota/" + row.Id), FontSize = 11, Opacity = .78, TextWrapping = TextWrapping.Wrap });
                // Values are indexed by the tier's integer value, and the invariant culture keeps
                // digit formatting independent of the UI language.
                var value = new TextBlock { Text = row.Values[(int)tier].ToString(CultureInfo.InvariantCulture), FontSize = 11, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold };
                Grid.SetColumn(value, 1);
                line.Children.Add(value);
                panel.Children.Add(line);
            }
        }
        panel.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/" + tierId + "/list_title"), FontSize = 11, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 0), TextWrapping = TextWrapping.Wrap });
        var chips = comparison.ChipsFor(tier);
        // An empty chip list shows a placeholder line instead of an empty section.
        if (chips.Count == 0) panel.Children.Add(new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/empty"), FontSize = 11, Opacity = .72, TextWrapping = TextWrapping.Wrap });
        foreach (var chip in chips)
        {
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnSpacing = 6;
            row.Children.Add(new TextBlock { Text = "✓", FontSize = 12, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Foreground = new SolidColorBrush(PlanAccent) });
            var label = new TextBlock { Text = SelvoNor.Helpers.L10n.L("membership/compare/chip/" + chip), FontSize = 12, TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(label, 1);
            row.Children.Add(label);
            panel.Children.Add(row);
        }
        var card = new Border { Padding = new Thickness(14), CornerRadius = new CornerRadius(12), Child = panel };
        // The automation id uses the tier id, e.g. "membership.tier." followed by that id, so UI
        // automation can find each card.
        AutomationProperties.SetAutomationId(card, "membership.tier." + tierId);
        AutomationProperties.SetName(card, WindowsMembershipPlanComparison.TierLabel(tier));
        return card;
    }

    /// <summary>
    /// A selected card gets a 1.5 accent border and a light accent tint. The others get a 1-wide
    /// gray border and a faint gray fill.
    /// </summary>
    private static void ApplyPlanCardSelection(Border card, bool selected)
    {
        card.BorderThickness = new Thickness(selected ? 1.5 : 1);
        card.BorderBrush = new SolidColorBrush(selected ? PlanAccent : Windows.UI.Color.FromArgb(0x50, 0x80, 0x80, 0x80));
        card.Background = new SolidColorBrush(selected
            ? Windows.UI.Color.FromArgb(0x17, 0xff, 0x6b, 0x00)
            : Windows.UI.Color.FromArgb(0x0c, 0x80, 0x80, 0x80));
    }

    /// <summary>
    /// Restyles the existing cards in place. Calls after the dialog closes are ignored.
    /// </summary>
    private void SelectPlanCard(WindowsMembershipTier tier)
    {
        if (_isClosed) return;
        _selectedComparisonTier = tier;
        // A card is treated as selected when its list index equals the tier's integer value.
        for (var row = 0; row < _tierOverviewCards.Count; row++)
            ApplyPlanCardSelection(_tierOverviewCards[row], row == (int)tier);
    }

    /// <summary>
    /// In wide mode card i goes to column i, row 0, span 1. In narrow mode it goes to row i, column
    /// 0, spanning all three columns, so card 2 lands in the third row at full width.
    /// </summary>
    private void UpdateTierOverviewColumns(bool wide)
    {
        if (_tierOverviewGrid == null) return;
        for (var index = 0; index < _tierOverviewCards.Count; index++)
        {
            Grid.SetColumn(_tierOverviewCards[index], wide ? index : 0);
            Grid.SetRow(_tierOverviewCards[index], wide ? 0 : index);
            Grid.SetColumnSpan(_tierOverviewCards[index], wide ? 1 : 3);
        }
    }

    /// <summary>
    /// Each control is null-checked, so this is harmless when those controls do not exist.
    /// </summary>
    private void ClearHardwareClaimConsent()
    {
        _hardwareClaimConsent = null;
        if (HardwareClaimConfirmPanel != null) HardwareClaimConfirmPanel.Visibility = Visibility.Collapsed;
        if (HardwareClaimConfirmText != null) HardwareClaimConfirmText.Text = "";
    }

    /// <summary>
    /// Recomputes which claim controls are usable from the busy flag, any pending consent, the
    /// loaded profile, the login epoch and the entered code.
    /// </summary>
    private void UpdateHardwareClaimButton()
    {
        if (HardwareClaimButton == null || _viewModel == null) return;
        var consent = _hardwareClaimConsent;
        // Consent is bound to a login epoch and region. If either has changed, the consent is
        // dropped and the entered code is wiped, so the user has to enter it again.
        if (consent != null && !consent.IsCurrent(CaptureLoginEpoch(), _viewModel.AccountEndpoint.Region))
        {
            ClearHardwareClaimConsent();
            HardwareClaimCode.Password = "";
        }
        var profile = _viewModel.AccountProfile.Profile;
        // The claim is allowed only when the loaded profile belongs to the account that is
        // currently signed in.
        bool currentProfile = profile != null && profile.AccountId == _viewModel.CurrentAccountId;
        // The code field is locked while a claim runs or a consent is pending, so the code cannot
        // change under a confirmation.
        HardwareClaimCode.IsEnabled = !_hardwareClaimBusy && _hardwareClaimConsent == null;
        // Submit needs no busy state, no pending consent, the matching profile, a login epoch and
        // a non-blank code.
        HardwareClaimButton.IsEnabled = !_hardwareClaimBusy
            && _hardwareClaimConsent == null
            && currentProfile
            && CaptureLoginEpoch() != null
            && !string.IsNullOrWhiteSpace(HardwareClaimCode.Password);
        // Confirm is usable only while a consent is pending.
        HardwareClaimConfirmButton.IsEnabled = !_hardwareClaimBusy
            && currentProfile
            && _hardwareClaimConsent != null;
        // Cancel is disabled only while a claim is in progress.
        HardwareClaimCancelButton.IsEnabled = !_hardwareClaimBusy;
    }

    /// <summary>
    /// Any edit to the code discards pending consent unless a claim is running, so a confirmation
    /// never applies to a different code.
    /// </summary>
    private void OnHardwareClaimCodeChanged(object sender, RoutedEventArgs e)
    {
        if (!_hardwareClaimBusy) ClearHardwareClaimConsent();
        UpdateHardwareClaimButton();
    }
}
