/*
 * Builds the visual card for one highlight in the inbox: a bordered two-column grid with a
 * thumbnail on the left and, on the right, the category, time range, score and a row of action
 * buttons. Each button's enabled state is computed once, from the kept flag, `_exportingId`, clip
 * presence and source availability, so the card has to be built again to reflect later changes.
 */
using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Views;

public sealed partial class HighlightInboxWindow
{
    /// <summary>
    /// One highlight of the selected session: its clip thumbnail, category, time range and score, and the
    /// actions on it (preview, keep, delete, export, share, GIF). Actions that need a clip file show only
    /// once the highlight has one; preview and GIF need the clip or an available source.
    /// </summary>
    private UIElement BuildCard(HighlightMoment item, HighlightV21InboxSession session, Boolean sourceAvailable)
    {
        // A null clip means no thumbnail is loaded and the export and share buttons are left out.
        var clip = ClipFileFor(item, session);
        var row = new Grid {ColumnSpacing = 12};
        row.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
        row.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

        // The fixed 120×68 size keeps the first column the same width even when no thumbnail
        // loads.
        var thumbnail = new Image {Width = 120, Height = 68, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill};
        if (clip is not null)
        {
            LoadThumbnail(clip, thumbnail);
        }
        row.Children.Add(thumbnail);

        var details = new StackPanel {Spacing = 4};
        Grid.SetColumn(details, 1);
        details.Children.Add(new TextBlock {Text = L10n.L(HighlightV21InboxLabels.CategoryKey(item.Category)), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold});
        // The score shows two decimals in the current culture, e.g. 0.8 becomes "0.80", or "0,80"
        // in a comma-decimal culture.
        details.Children.Add(new TextBlock
        {
            Text = $"{HighlightV21InboxTime.Clock(item.Start)} – {HighlightV21InboxTime.Clock(item.End)}  ·  {item.Score.ToString("0.00", CultureInfo.CurrentCulture)}",
            Style = LocalStyle("InboxSecondaryTextStyle"),
        });

        var actions = new StackPanel {Orientation = Orientation.Horizontal, Spacing = 6};
        Boolean kept = session.IsKept(item);
        // Any non-null export id disables keep, delete and export on every card built while it is
        // set.
        Boolean busy = _exportingId != null;
        actions.Children.Add(Action("highlight/inbox/action/preview", clip is not null || sourceAvailable, () => _ = PreviewAsync(item, session.Id)));
        // E.g. not kept, not busy, no clip, source available: the button reads "keep" and is
        // enabled. Once kept, it reads "kept" and stays disabled.
        actions.Children.Add(Action(kept ? "highlight/inbox/action/kept" : "highlight/inbox/action/keep", !kept && !busy && (clip is not null || sourceAvailable), () => _ = KeepAsync(item, session.Id)));
        actions.Children.Add(Action("highlight/inbox/action/delete", !busy, () => Delete(item, session.Id)));
        if (clip is not null)
        {
            actions.Children.Add(Action("highlight/inbox/action/export", !busy, () => _ = ExportClipAsync(clip, item, session)));
            actions.Children.Add(Action("highlight/inbox/action/share", true, () => ShareClip(clip)));
        }
        // GIF is enabled only when GifTarget finds something to convert.
        actions.Children.Add(Action("highlight/inbox/action/gif", GifTarget(item, session) is not null, () => _ = MakeGifAsync(item, session)));
        details.Children.Add(actions);
        row.Children.Add(details);

        var card = new Border {Style = LocalStyle("InboxCardStyle"), Child = row};
        // For example, item id 42 gives "HighlightInboxCard_42".
        AutomationProperties.SetAutomationId(card, "HighlightInboxCard_" + item.Id);
        return card;

        // The key doubles as the localization lookup for the button text.
        Button Action(String key, Boolean enabled, System.Action click)
        {
            var button = new Button {Content = L10n.L(key), IsEnabled = enabled};
            button.Click += (_, _) => click();
            return button;
        }
    }
}
