/*
 * Builds the account dialog's membership tier views: a card per tier in the overview tab, and a
 * text comparison table with a hardware-claim panel in the preview section. ConfigureTierPreview
 * first calls ConfigureTierOverview, then fills its own localized labels and table. Both views
 * rebuild their containers from scratch on each call, reading quotas, features and the current
 * tier from _viewModel. The selected comparison tier and the one-time scroll flag live in fields,
 * so they survive rebuilds. PlanCard builds one overview card and is called once per enum value of
 * WindowsMembershipTier.
 */
using CommunityToolkit.WinUI.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using Windows.UI.ViewManagement;
using SelvoNor.CoreLogic;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.Storage.Pickers;

namespace SelvoNor.Views;


public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    private void ConfigureTierPreview()
    {
        // The overview is rebuilt first, so both views reflect the same view-model state on every
        // call.
        ConfigureTierOverview();
        // 顶部档位下拉（产品选择器位置）与内联激活面板
        AutomationProperties.SetName(PlanTierSelector, L10n.L("windows/tiers/selector"));

        HardwareClaimExpander.Header = L10n.L("windows/tiers/claim/title");
        // The claim note joins three localized strings with newlines into a single TextBlock.
        HardwareClaimNote.Text = L10n.L("windows/tiers/claim/note")
            + "\n" + L10n.L("windows/membership/hardware/from_claim")
            + "\n" + L10n.L("membership/hardware_gift/stacking_note");
        HardwareClaimCode.PlaceholderText = L10n.L("windows/tiers/claim/code");
        HardwareClaimButton.Content = L10n.L("windows/tiers/claim/submit");
        HardwareClaimConfirmButton.Content = L10n.L("windows/membership/hardware/confirm_submit");
        HardwareClaimCancelButton.Content = L10n.L("common/cancel");
        // Called after the labels are set so the button's state matches the current claim input.
        UpdateHardwareClaimButton();

        TierPreviewExpander.Header = L10n.L("windows/tiers/title");
        TierPreviewExpander.IsExpanded = true;
        // Clearing first makes repeated calls replace the table instead of appending a second one.
        TierPreviewContent.Children.Clear();

        var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        AutomationProperties.SetAutomationId(grid, "MembershipTierComparison");
        // The label column gets 1.8 star against 1 star for each of the three tier columns, so it
        // takes 1.8/4.8 (about 37%) of the width.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) });
        for (var i = 0; i < 3; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // Captured and advanced by AddRow, so each call writes to the next grid row in call order.
        var row = 0;
        // One table row: the label column and the Free, Pro and Ultra cells.
        void AddRow(string label, string free, string pro, string ultra, bool header = false)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var cells = new[] { label, free, pro, ultra };
            for (var column = 0; column < cells.Length; column++)
            {
                // Cells are placed by array position, so the argument order label, free, pro,
                // ultra must match columns 0 to 3.
                var text = TierText(cells[column]);
                text.FontWeight = header ? FontWeights.SemiBold : FontWeights.Normal;
                text.HorizontalAlignment = column == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Center;
                text.Margin = new Thickness(6, 4, 6, 4);
                Grid.SetRow(text, row);
                Grid.SetColumn(text, column);
                grid.Children.Add(text);
            }
            // Incremented only after all four cells are placed, so they share one row index.
            row++;
        }
        AddRow(L10n.L("windows/tiers/feature"), "FREE", "PRO", "ULTRA", true);
        // 数值行按档位权益注册表（唯一来源）渲染，与档位总览 Tab 共享同一份数值契约。
        var quotaRows = new List<(string key, Func<WindowsMembershipTier, int> value)>
        {
            ("looks", TierLooks),
            ("pictures", TierPictures),
            ("scenes", TierScenes),
            ("receivers", TierReceivers),
            ("workstations", TierWorkstations)
        };
        // 入口配额行的档位值优先取后端发布的词条（internet_ingress_quota）；
        // 尚未拿到发布词条的旧链路（fallback）隐藏该可选业务行，保留本地数值行契约。
        if (_viewModel.HasPublishedLinkIngressQuota)
        {
            // Appended last, so when present the ingress row appears after the workstation row.
            quotaRows.Add(("ingress_sources", TierIngressSources));
        }

        foreach (var item in quotaRows)
        {
            // Quotas yields the three tier values, which are read by index in Free, Pro, Ultra
            // order.
            var values = Quotas(item.value);
            AddRow(L10n.L($"windows/tiers/{item.key}"), values[0], values[1], values[2]);
        }
        // The sender count is a fixed "1" in every tier column and is not read from the view
        // model.
        AddRow(L10n.L("windows/tiers/senders"), "1", "1", "1");
        var yes = L10n.L("windows/tiers/included");
        var no = "—";
        // 余下的功能说明行优先取后端发布的商品化词条（plan/features）；
        // 尚未拿到发布词条的旧链路回退到既有本地说明文案。
        var publishedFeatures = _viewModel.PublishedMembershipFeatures;
        // The pattern match treats both null and an empty list as "no published features" and
        // falls through to the fixed rows.
        if (publishedFeatures is { Count: > 0 })
        {
            // Only the two-letter language code is compared, so any Chinese UI culture uses NameZh
            // and every other culture uses the id.
            var zh = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";
            // Features whose Windows status is anything other than "implemented" are skipped and
            // get no row.
            foreach (var feature in publishedFeatures.Where(feature => feature.Status("windows") == "implemented"))
            {
                // Non-Chinese names are derived from the id: for example "link.advanced_mode"
                // becomes "link · advanced mode".
                var name = zh ? feature.NameZh : feature.Id.Replace(".", " · ").Replace("_", " ");
                AddRow(name,
                    featureCell(WindowsMembershipTier.Free),
                    featureCell(WindowsMembershipTier.Pro),
                    featureCell(WindowsMembershipTier.Ultra));
                // A local function can be called above its declaration; it captures the current
                // feature, so each row's cells read that row's feature.
                string featureCell(WindowsMembershipTier tier) => StatusText(feature, tier, yes, no);
            }
        }
        else
        {
            // Fallback rows use fixed included/dash values per tier, independent of any view-model
            // data.
            AddRow(L10n.L("windows/tiers/basic"), yes, yes, yes);
            AddRow(L10n.L("windows/tiers/watermark"), no, yes, yes);
            AddRow(L10n.L("windows/tiers/creative"), no, yes, yes);
            AddRow(L10n.L("windows/tiers/custom_lut"), no, no, yes);
            AddRow(L10n.L("windows/tiers/monitor"), no, yes, yes);
            AddRow(L10n.L("windows/tiers/link_advanced"), no, no, yes);
            AddRow(L10n.L("windows/tiers/live"), yes, yes, yes);
        }

        // The table comes before the two note lines, which keep their add order.
        TierPreviewContent.Children.Add(grid);
        TierPreviewContent.Children.Add(TierText(L10n.L("windows/tiers/legacy")));
        TierPreviewContent.Children.Add(TierText(L10n.L("windows/tiers/hardware_terms")));
    }

    /// <summary>档位总览（档位卡片）：与旧版横向比较表信息等价，改成可读的竖向布局，不再横向滚动挤压。</summary>
    private void ConfigureTierOverview()
    {
        // The overview is rebuilt from scratch on every call.
        TierOverviewContent.Children.Clear();
        var comparison = _viewModel.MembershipPlanComparison;
        var current = _viewModel.MembershipTier;
        // 档位总览 Tab「档位」：卡片点击切换对比档位（首次 = 当前档位 / 升级意图）。
        var selected = _selectedComparisonTier ?? WindowsMembershipPlanComparison.SelectedTier(_planFocus, current);
        // Storing the result keeps the same card selected across later rebuilds.
        _selectedComparisonTier = selected;
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
        AutomationProperties.SetAutomationId(grid, "MembershipPlanComparison");
        // Three star columns and three auto rows are created, but the cards below get no row or
        // column, so their arrangement is left to UpdateTierOverviewColumns.
        for (var i = 0; i < 3; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        var cards = new List<Border>();
        // Enum.GetValues returns members in ascending underlying value order, which sets the card
        // order.
        foreach (var tier in Enum.GetValues<WindowsMembershipTier>())
        {
            // The current-tier flag goes to PlanCard and the selection state to
            // ApplyPlanCardSelection, so the "current" badge and selection styling are
            // independent.
            var card = PlanCard(tier, tier == current, comparison);
            ApplyPlanCardSelection(card, tier == selected);
            var cardTier = tier;
            // Each card's tap handler selects that card's own tier.
            card.Tapped += (_, _) => SelectPlanCard(cardTier);
            // 选中档位摘要首次可见时滚动定位至总览区（区块高度较大）；切换档位不再强制滚动。
            if (tier == selected && _planFocus is not null && !_planFocusScrolled)
            {
                card.Loaded += (_, _) =>
                {
                    // The flag is checked again at load time because Loaded can fire more than
                    // once and the dialog may already be closed.
                    if (_planFocusScrolled || _isClosed)
                    {
                        return;
                    }

                    // The flag is set before scrolling, so later loads or rebuilds never scroll
                    // again.
                    _planFocusScrolled = true;
                    // A ratio of 0 aligns the card's top with the top of the viewport, and the
                    // jump happens without animation.
                    card.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false, VerticalAlignmentRatio = 0 });
                };
            }

            cards.Add(card);
            grid.Children.Add(card);
        }

        // These fields are replaced on each rebuild, so they always point at the grid and cards
        // now shown.
        _tierOverviewGrid = grid;
        _tierOverviewCards = cards;
        TierOverviewContent.Children.Add(grid);
        // 配额行口径说明（仅带说明的配额行）。
        foreach (var quotaRow in comparison.Quotas.Where(row => row.HasHint))
        {
            TierOverviewContent.Children.Add(new TextBlock
            {
                Text = L10n.L("membership/compare/quota_hint/" + quotaRow.Id),
                FontSize = JDTypography.Caption,
                Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
                TextWrapping = TextWrapping.Wrap
            });
        }

        TierOverviewContent.Children.Add(new TextBlock
        {
            Text = L10n.L("membership/page/scope"),
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            TextWrapping = TextWrapping.Wrap
        });
        // 首次渲染按可用宽度决定列排布。
        UpdateTierOverviewColumns(TierOverviewContent.ActualWidth <= 0 || TierOverviewContent.ActualWidth >= 680);
    }

    /// <summary>单个档位卡片：档位名（含当前/推荐徽章）+ 该档承载 + 配额行 + 功能支持列表。</summary>
    private Border PlanCard(WindowsMembershipTier tier, bool current, WindowsPlanComparison comparison)
    {
        var tierId = WindowsMembershipPlanComparison.TierId(tier);
        var lightTheme = ActualTheme == ElementTheme.Light;
        // High contrast is read on each call; when it is on, the custom tier colours below are
        // skipped so the high-contrast theme colours are kept.
        var highContrast = new AccessibilitySettings().HighContrast;
        var panel = new StackPanel { Spacing = 8 };

        // 档位名行：Pro/Ultra 带权益徽章图标（Ultra 金色）+ 当前档位/推荐徽章。
        var header = new Grid();
        // The star column holds the name and the auto column holds the badge, keeping the badge at
        // the right edge.
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnSpacing = 6;
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5, VerticalAlignment = VerticalAlignment.Center };
        // Only Pro and Ultra get a glyph: ✦ for Ultra, ★ for Pro.
        if (tier != WindowsMembershipTier.Free)
        {
            var badge = new TextBlock
            {
                Text = tier == WindowsMembershipTier.Ultra ? "✦" : "★",
                FontSize = JDTypography.Body,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            if (!highContrast)
            {
                // The colour depends on both tier and theme, giving four fixed colours.
                badge.Foreground = new SolidColorBrush(tier == WindowsMembershipTier.Ultra
                    ? (lightTheme ? MakeColor(255, 156, 111, 26) : MakeColor(255, 243, 213, 138))
                    : (lightTheme ? MakeColor(255, 196, 77, 0) : MakeColor(255, 255, 154, 68)));
            }

            titleRow.Children.Add(badge);
        }

        var title = JDStyles.WithStyle(new TextBlock
        {
            Text = WindowsMembershipPlanComparison.TierLabel(tier),
            VerticalAlignment = VerticalAlignment.Center
        }, tier == WindowsMembershipTier.Free ? "JDSectionTitleTextStyle" : "JDAccentTextStyle");
        title.FontSize = JDTypography.Large;
        if (!highContrast && tier == WindowsMembershipTier.Ultra)
        {
            title.Foreground = new SolidColorBrush(lightTheme
                ? MakeColor(255, 138, 94, 18)
                : MakeColor(255, 247, 219, 148));
        }

        titleRow.Children.Add(title);
        header.Children.Add(titleRow);
        // The current-tier badge takes precedence: a Pro card shows "recommended" only when Pro is
        // not the current tier.
        if (current)
        {
            var badge = JDStyles.WithStyle(new TextBlock { Text = L10n.L("membership/tier/current_badge") }, "JDAccentTextStyle");
            badge.FontSize = JDTypography.Caption;
            var currentBadge = JDStyles.WithStyle(new Border { Child = badge, Padding = new Thickness(8, 2, 8, 2) }, "JDPillStyle");
            Grid.SetColumn(currentBadge, 1);
            header.Children.Add(currentBadge);
        }
        else if (tier == WindowsMembershipTier.Pro)
        {
            // Pro 是建议档，推荐徽章置于档位名同一行右侧。
            var badge = JDStyles.WithStyle(new TextBlock { Text = L10n.L("account/membership/recommended_badge") }, "JDAccentTextStyle");
            badge.FontSize = JDTypography.Caption;
            var recommendedBadge = JDStyles.WithStyle(new Border
            {
                Child = badge,
                Padding = new Thickness(8, 2, 8, 2),
                BorderThickness = new Thickness(1),
                BorderBrush = JDThemeBrushes.Stroke
            }, "JDPillStyle");
            Grid.SetColumn(recommendedBadge, 1);
            header.Children.Add(recommendedBadge);
        }
        panel.Children.Add(header);

        // 档位承载：渠道/设备
        panel.Children.Add(JDStyles.WithStyle(new TextBlock
        {
            Text = L10n.L($"membership/compare/{tierId}/title"),
            TextWrapping = TextWrapping.Wrap
        }, "JDBodyStrongTextStyle"));
        panel.Children.Add(JDStyles.WithStyle(new TextBlock
        {
            Text = L10n.L($"membership/compare/{tierId}/body")
        }, "JDHelperTextStyle"));

        // 数值行：每个配额行显示该档位的取值。
        {
            // With no quota rows, neither the divider nor any quota line is added.
            if (comparison.Quotas.Count > 0)
            {
                panel.Children.Add(JDStyles.WithStyle(new Microsoft.UI.Xaml.Shapes.Rectangle { Margin = new Thickness(0, 4, 0, 2) }, "JDDividerStyle"));
                foreach (var quotaRow in comparison.Quotas)
                {
                    var quotaGrid = new Grid();
                    quotaGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    quotaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    quotaGrid.ColumnSpacing = 6;
                    quotaGrid.Children.Add(new TextBlock
                    {
                        Text = L10n.L("membership/compare/quota/" + quotaRow.Id),
                        FontSize = JDTypography.Caption,
                        Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
                        TextWrapping = TextWrapping.Wrap,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                    var quotaValue = new TextBlock
                    {
                        Text = quotaRow.Values[(int)tier].ToString(CultureInfo.InvariantCulture),
                        FontSize = JDTypography.Caption,
                        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(quotaValue, 1);
                    quotaGrid.Children.Add(quotaValue);
                    panel.Children.Add(quotaGrid);
                }
            }
        }

        // 功能支持列表
        panel.Children.Add(JDStyles.WithStyle(new Microsoft.UI.Xaml.Shapes.Rectangle { Margin = new Thickness(0, 4, 0, 2) }, "JDDividerStyle"));
        panel.Children.Add(new TextBlock
        {
            Text = L10n.L($"membership/compare/{tierId}/list_title"),
            FontSize = JDTypography.Caption,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap
        });
        var chips = comparison.ChipsFor(tier);
        // An empty chip list shows the "empty" caption, and the loop below then adds nothing.
        if (chips.Count == 0)
        {
            panel.Children.Add(new TextBlock
            {
                Text = L10n.L("membership/compare/empty"),
                FontSize = JDTypography.Caption,
                Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
                TextWrapping = TextWrapping.Wrap
            });
        }

        foreach (var chipId in chips)
        {
            var chipGrid = new Grid();
            chipGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            chipGrid.ColumnDefinitions.Add(new ColumnDefinition());
            chipGrid.ColumnSpacing = 6;
            var mark = JDStyles.WithStyle(new TextBlock { Text = "✓", FontWeight = Microsoft.UI.Text.FontWeights.SemiBold }, "JDAccentTextStyle");
            mark.FontSize = JDTypography.Caption;
            // Ultra check marks reuse the Ultra glyph's colours from the header.
            if (!highContrast && tier == WindowsMembershipTier.Ultra)
            {
                mark.Foreground = new SolidColorBrush(lightTheme
                    ? MakeColor(255, 156, 111, 26)
                    : MakeColor(255, 243, 213, 138));
            }

            chipGrid.Children.Add(mark);
            var label = new TextBlock
            {
                Text = L10n.L("membership/compare/chip/" + chipId),
                FontSize = JDTypography.Caption,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(label, 1);
            chipGrid.Children.Add(label);
            panel.Children.Add(chipGrid);
        }

        // Storing the tier in Tag lets code holding only the Border recover which tier it shows.
        var card = JDStyles.WithStyle(new Border { Child = panel, Tag = tier }, "JDCardStyle");
        card.Padding = new Thickness(16);
        // The automation id is "membership.tier." followed by the TierId string, one per tier.
        AutomationProperties.SetAutomationId(card, "membership.tier." + tierId);
        AutomationProperties.SetName(card, WindowsMembershipPlanComparison.TierLabel(tier));
        return card;
    }
}
