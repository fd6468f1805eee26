/*
 * Builds a multi-step first-run guide in a content dialog entirely in code and pages through the
 * step list that FirstRunGuideFlow supplies for the audience. The constructor assembles a fixed
 * frame of back link, progress counter and scrolling body, and wires the dialog buttons to move
 * the index. Render then refills only the body and button captions for the current step. ShowAsync
 * opens the dialog and waits for it to close, however that happens. It then records the guide as
 * seen, marks the feature-guide overview in the stored progress, and starts the page tour if the
 * final step's primary button was used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using WinTextWrapping = Microsoft.UI.Xaml.TextWrapping;
using WinVisibility = Microsoft.UI.Xaml.Visibility;

namespace SelvoNor.Views;

public sealed class FirstRunGuideDialog : ContentDialog
{
    /// <summary>
    /// Shared accent brush, used for highlighted card borders, the paid tier label, the diagram's
    /// middle node and the marked dot in the layout choices.
    /// </summary>
    private static readonly SolidColorBrush Accent = new(ColorHelper.FromArgb(255, 234, 91, 12));

    private readonly MainPage _page;
    private readonly FirstRunAudience _audience;
    private readonly IReadOnlyList<FirstRunStep> _steps;
    /// <summary>
    /// Lowest index the back link may return to, so a guide opened part-way never shows the steps
    /// before its start.
    /// </summary>
    private readonly int _firstIndex;
    private int _index;
    /// <summary>
    /// Set only when the primary button is pressed on the last step; ShowAsync reads it after the
    /// dialog closes to decide whether to start the tour.
    /// </summary>
    private bool _startTour;
    /// <summary>
    /// Emptied and refilled on every Render; the header row and buttons stay in place around it.
    /// </summary>
    private readonly StackPanel _body = new StackPanel { Spacing = 12 };
    private readonly TextBlock _progress = new TextBlock
    {
        Opacity = 0.65,
        FontSize = 12,
        VerticalAlignment = VerticalAlignment.Center,
    };
    private readonly HyperlinkButton _back = new HyperlinkButton();

    /// <summary>
    /// Passes the stored guide revision to FirstRunGuideFlow.IsSeen, using an empty string when the
    /// setting has never been written.
    /// </summary>
    public static bool Seen => FirstRunGuideFlow.IsSeen(AppSettings.Instance.Get<string>("firstrun.guide.revision", ""));

    private FirstRunGuideDialog(MainPage page, FirstRunAudience audience, int startIndex)
    {
        _page = page;
        _audience = audience;
        _steps = FirstRunGuideFlow.Steps(audience);
        // Clamps the requested start into the step list, so a startIndex of 9 on a six-step list
        // opens at index 5.
        _firstIndex = Math.Clamp(startIndex, 0, _steps.Count - 1);
        _index = _firstIndex;
        AutomationProperties.SetAutomationId(this, "FirstRunGuide");

        _back.Content = L10n.L("firstrun/back");
        _back.Click += (_, _) =>
        {
            // Guards against going below the start index even if a click arrives while the link is
            // collapsed.
            if (_index > _firstIndex)
            {
                _index--;
                Render();
            }
        };
        AutomationProperties.SetAutomationId(_back, "FirstRunBack");

        // Header row: the back link sits in an auto-width column and the progress text is
        // right-aligned in the star column, so the counter stays on the right edge whether or not
        // the back link is visible.
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.Children.Add(_back);
        Grid.SetColumn(_progress, 1);
        _progress.HorizontalAlignment = HorizontalAlignment.Right;
        grid.Children.Add(_progress);

        var root = new StackPanel { Spacing = 14 };
        root.Children.Add(grid);
        // Capping the body at 470 keeps tall steps scrolling inside the 560-high dialog instead of
        // pushing the buttons off screen.
        root.Children.Add(new ScrollViewer
        {
            Content = _body,
            MaxHeight = 470,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        });
        Content = root;
        DefaultButton = ContentDialogButton.Primary;

        // On the last step the event is not cancelled, so the dialog closes with the tour flag
        // set; on any earlier step cancelling keeps the dialog open and advances one step.
        PrimaryButtonClick += (_, args) =>
        {
            if (IsLast)
            {
                _startTour = true;
                return;
            }
            args.Cancel = true;
            _index++;
            Render();
        };
        // Behaves like the primary button except on the last step, where it closes without setting
        // the tour flag. Before that, skipping a step and going next both move forward by one.
        SecondaryButtonClick += (_, args) =>
        {
            if (IsLast)
            {
                return;
            }
            args.Cancel = true;
            _index++;
            Render();
        };

        // The first Render must run here so the dialog has content and captions before it is
        // shown.
        Render();
    }

    /// <summary>
    /// Uses &gt;= so a clamped index that lands on the final entry counts as last.
    /// </summary>
    private bool IsLast => _index >= _steps.Count - 1;

    private FirstRunStep Step => _steps[_index];

    private static TextBlock Text(string value, double size, bool strong = false, double opacity = 1)
    {
        return new TextBlock
        {
            Text = value,
            FontSize = size,
            TextWrapping = WinTextWrapping.Wrap,
            Opacity = opacity,
            FontWeight = strong ? FontWeights.SemiBold : FontWeights.Normal,
        };
    }

    /// <summary>
    /// Looks up a brush from the application's merged theme resources; the cast requires the key to
    /// resolve to a Brush.
    /// </summary>
    private static Brush Resource(string key)
    {
        return (Brush)Application.Current.Resources[key];
    }

    /// <summary>
    /// Standard rounded card; with accent set, the border uses the accent brush instead of the
    /// theme card stroke.
    /// </summary>
    private static Border Card(UIElement child, bool accent = false)
    {
        return new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 10, 12, 10),
            Background = Resource("CardBackgroundFillColorDefaultBrush"),
            BorderThickness = new Thickness(1),
            BorderBrush = accent ? Accent : Resource("CardStrokeColorDefaultBrush"),
            Child = child,
        };
    }

    private void Render()
    {
        // Counts against the whole list, not from the start index: index 2 of six steps shows "3 /
        // 6" even when the guide opened at index 2.
        _progress.Text = $"{_index + 1} / {_steps.Count}";
        _back.Visibility = _index > _firstIndex ? WinVisibility.Visible : WinVisibility.Collapsed;
        PrimaryButtonText = L10n.L(IsLast ? "firstrun/finish/tour" : "firstrun/next");
        SecondaryButtonText = L10n.L(IsLast ? "firstrun/finish/skip_tour" : "firstrun/skip_step");
        // An empty close caption hides the close button, so the last step offers only the tour or
        // finishing without it.
        CloseButtonText = IsLast ? string.Empty : L10n.L("firstrun/skip_all");

        _body.Children.Clear();
        // The id carries the enum name, for example "FirstRunStep_connect", so UI automation can
        // tell which step is shown.
        AutomationProperties.SetAutomationId(_body, "FirstRunStep_" + Step);
        // A step value with no case here leaves the body empty, while the header and buttons still
        // update.
        switch (Step)
        {
            case FirstRunStep.welcome:
                RenderWelcome();
                break;
            case FirstRunStep.connect:
                RenderConnect();
                break;
            case FirstRunStep.device:
                RenderDevice();
                break;
            case FirstRunStep.entries:
                RenderEntries();
                break;
            case FirstRunStep.membership:
                RenderMembership();
                break;
            case FirstRunStep.finish:
                RenderFinish();
                break;
        }
    }

    private void RenderWelcome()
    {
        // New users get a short title and body; only the upgrade audience sees the card about what
        // was kept and the list of new items.
        if (_audience != FirstRunAudience.Upgrade)
        {
            _body.Children.Add(Text(L10n.L("firstrun/welcome/title_new"), 22, true));
            _body.Children.Add(Text(L10n.L("firstrun/welcome/body_new"), 14, opacity: 0.75));
            return;
        }

        _body.Children.Add(Text(L10n.L("firstrun/welcome/title_upgrade"), 22, true));
        var kept = new StackPanel { Spacing = 4 };
        kept.Children.Add(Text("✓  " + L10n.L("firstrun/welcome/kept_title"), 14, true));
        kept.Children.Add(Text(L10n.L("firstrun/welcome/kept_body"), 13, opacity: 0.75));
        _body.Children.Add(Card(kept, false));
        _body.Children.Add(Text(L10n.L("firstrun/welcome/new_title"), 12, true, 0.7));
        foreach (var key in new[] { "firstrun/new/director", "firstrun/new/atelier", "firstrun/new/link", "firstrun/new/layout" })
        {
            _body.Children.Add(Text("•  " + L10n.L(key), 13));
        }
    }

    private void RenderConnect()
    {
        _body.Children.Add(Text(L10n.L("firstrun/connect/title"), 22, true));
        _body.Children.Add(Text(L10n.L("firstrun/connect/body_desktop"), 14, opacity: 0.75));
        _body.Children.Add(Diagram());
        var examples = Text(L10n.L("firstrun/connect/source_examples"), 12, opacity: 0.7);
        examples.TextAlignment = TextAlignment.Center;
        _body.Children.Add(examples);
        var tips = new StackPanel { Spacing = 8 };
        foreach (var key in new[] { "firstrun/connect/tip_usb_desktop", "firstrun/connect/tip_cable", "firstrun/connect/tip_hdcp" })
        {
            tips.Children.Add(Text("•  " + L10n.L(key), 13, opacity: 0.85));
        }
        _body.Children.Add(Card(tips, false));
    }

    private void RenderDevice()
    {
        _body.Children.Add(Text(L10n.L("firstrun/device/title"), 22, true));
        _body.Children.Add(Text(L10n.L("firstrun/device/body"), 14, opacity: 0.75));
        var vm = _page.ViewModel;
        // The current source name and resolution are shown only while the page's view model
        // reports capturing; otherwise the step shows only the permission rows.
        if (vm.IsCapturing)
        {
            _body.Children.Add(Text("✓  " + vm.CurrentSourceDeviceName + " · " + vm.ActualResolutionText, 13, true));
        }
        _body.Children.Add(PermissionRow("firstrun/device/camera", "ms-settings:privacy-webcam", "FirstRunCameraPermission"));
        _body.Children.Add(PermissionRow("firstrun/device/microphone", "ms-settings:privacy-microphone", "FirstRunMicrophonePermission"));
        _body.Children.Add(Text(L10n.L("firstrun/device/later_note"), 12, opacity: 0.65));
    }

    /// <summary>
    /// One card per permission: a label in the star column and a button in the auto column that
    /// opens the given settings URI.
    /// </summary>
    private static UIElement PermissionRow(string textKey, string uri, string automationId)
    {
        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var label = Text(L10n.L(textKey), 13);
        label.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(label);
        var button = new Button { Content = L10n.L("firstrun/device/open_settings"), VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetAutomationId(button, automationId);
        button.Click += async (_, _) =>
        {
            // A failed launch is logged by exception type only and the dialog carries on; the
            // launch result itself is not checked.
            try
            {
                await Launcher.LaunchUriAsync(new Uri(uri));
            }
            catch (Exception ex)
            {
                Logger.Log("Guide", "Permission settings unavailable: " + ex.GetType().Name);
            }
        };
        Grid.SetColumn(button, 1);
        grid.Children.Add(button);
        return Card(grid, false);
    }

    private void RenderEntries()
    {
        _body.Children.Add(Text(L10n.L("firstrun/entries/title"), 22, true));
        _body.Children.Add(Text(L10n.L("firstrun/entries/body"), 14, opacity: 0.75));
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition());
        // Each tuple is a key stem and whether the item gets the new badge for upgrade users; the
        // stem is expanded into the _title and _body resource keys.
        var items = new[]
        {
            ("mode", true),
            ("output", false),
            ("atelier", true),
            ("link", true),
        };
        for (var i = 0; i < items.Length; i++)
        {
            var panel = new StackPanel { Spacing = 4 };
            var title = L10n.L("firstrun/entries/" + items[i].Item1 + "_title");
            if (_audience == FirstRunAudience.Upgrade && items[i].Item2)
            {
                title += "  · " + L10n.L("firstrun/entries/new_badge");
            }
            panel.Children.Add(Text(title, 14, true));
            panel.Children.Add(Text(L10n.L("firstrun/entries/" + items[i].Item1 + "_body"), 12.5, opacity: 0.75));
            var card = Card(panel, false);
            card.MinHeight = 104;
            // Fills the 2×2 grid row by row: i = 0 → (row 0, col 0), 1 → (0, 1), 2 → (1, 0), 3 →
            // (1, 1).
            Grid.SetColumn(card, i % 2);
            Grid.SetRow(card, i / 2);
            grid.Children.Add(card);
        }
        _body.Children.Add(grid);
    }

    private void RenderMembership()
    {
        _body.Children.Add(Text(L10n.L("firstrun/plan/title"), 22, true));
        _body.Children.Add(Text(L10n.L("firstrun/plan/body"), 14, opacity: 0.75));
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var free = new StackPanel { Spacing = 4 };
        free.Children.Add(Text("FREE", 11, true, 0.7));
        free.Children.Add(Text(L10n.L("firstrun/plan/free_title"), 14, true));
        free.Children.Add(Text(L10n.L("firstrun/plan/free_body"), 12.5, opacity: 0.75));
        var paid = new StackPanel { Spacing = 4 };
        var tier = Text("PRO · ULTRA", 11, true);
        tier.Foreground = Accent;
        paid.Children.Add(tier);
        paid.Children.Add(Text(L10n.L("firstrun/plan/plus_title"), 14, true));
        paid.Children.Add(Text(L10n.L("firstrun/plan/plus_body"), 12.5, opacity: 0.75));
        var freeCard = Card(free, false);
        // Only the paid card gets the accent border, matching the accent-coloured tier label above
        // it.
        var paidCard = Card(paid, true);
        Grid.SetColumn(paidCard, 1);
        grid.Children.Add(freeCard);
        grid.Children.Add(paidCard);
        _body.Children.Add(grid);
        _body.Children.Add(Text("•  " + L10n.L("firstrun/plan/hardware"), 13, opacity: 0.85));
        _body.Children.Add(Text("•  " + L10n.L("firstrun/plan/no_rush"), 13, opacity: 0.85));
    }

    private void RenderFinish()
    {
        _body.Children.Add(Text(L10n.L("firstrun/finish/title"), 22, true));
        _body.Children.Add(Text(L10n.L("firstrun/finish/body"), 14, opacity: 0.75));
        _body.Children.Add(Text(L10n.L("firstrun/finish/layout"), 12, true, 0.7));
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        // Layout choices: classic draws 8 narrow dots and simple draws 4 wide ones, giving a rough
        // picture of how many tools each layout shows.
        var classic = Choice(false, "main/layout/classic", "onboard2/layout/classic_desc", 8);
        var simple = Choice(true, "main/layout/simple", "onboard2/layout/simple_desc", 4);
        Grid.SetColumn(simple, 1);
        grid.Children.Add(classic);
        grid.Children.Add(simple);
        _body.Children.Add(grid);
        _body.Children.Add(Text(L10n.L("onboard2/layout/body_windows"), 12, opacity: 0.65));
        _body.Children.Add(Text(L10n.L("firstrun/reopen_hint_desktop"), 12, opacity: 0.65));
    }

    /// <summary>
    /// Left-to-right strip of three nodes joined by two labelled wires, with the middle node
    /// highlighted; it also carries its own automation id.
    /// </summary>
    internal static UIElement Diagram()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Spacing = 6 };
        row.Children.Add(Node(L10n.L("firstrun/connect/node_source"), false));
        row.Children.Add(Wire("HDMI"));
        row.Children.Add(Node(L10n.L("firstrun/connect/node_card"), true));
        row.Children.Add(Wire("USB"));
        row.Children.Add(Node(L10n.L("firstrun/connect/node_device"), false));
        AutomationProperties.SetAutomationId(row, "FirstRunDiagram");
        return row;
    }

    private static UIElement Node(string label, bool highlight)
    {
        return new Border
        {
            Width = 110,
            Height = 52,
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1.5),
            BorderBrush = highlight ? Accent : Resource("ControlStrokeColorDefaultBrush"),
            Background = highlight ? new SolidColorBrush(ColorHelper.FromArgb(38, 234, 91, 12)) : null,
            Child = new TextBlock
            {
                Text = label,
                FontSize = 13,
                TextWrapping = WinTextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
    }

    private static UIElement Wire(string label)
    {
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        panel.Children.Add(new TextBlock { Text = label, FontSize = 10, Opacity = 0.7, HorizontalAlignment = HorizontalAlignment.Center });
        // A 44-wide dashed rule, drawn as 3 units on and 2 off, in the theme's tertiary text
        // brush.
        panel.Children.Add(new Line { X1 = 0, X2 = 44, StrokeThickness = 2, StrokeDashArray = new DoubleCollection { 3, 2 }, Stroke = Resource("TextFillColorTertiaryBrush") });
        return panel;
    }

    private RadioButton Choice(bool simple, string titleKey, string detailKey, int tools)
    {
        var content = new StackPanel { Spacing = 4 };
        content.Children.Add(Text(L10n.L(titleKey), 15, true));
        var dots = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3, Margin = new Thickness(0, 2, 0, 2) };
        for (var i = 0; i < tools; i++)
        {
            // Marks the dot at tools / 2: for 8 dots that is index 4, and for 4 dots index 2.
            dots.Children.Add(new Rectangle { Width = simple ? 22 : 12, Height = 8, RadiusX = 2, RadiusY = 2, Fill = i == tools / 2 ? Accent : Resource("ControlStrongFillColorDisabledBrush") });
        }
        content.Children.Add(dots);
        content.Children.Add(Text(L10n.L(detailKey), 12));
        // Both buttons share one group name, so checking one unchecks the other; the initial check
        // mirrors the page's current layout.
        var button = new RadioButton { Content = content, GroupName = "FirstRunLayout", IsChecked = _page.IsSimpleLayout == simple };
        AutomationProperties.SetAutomationId(button, simple ? "FirstRunLayoutSimple" : "FirstRunLayoutClassic");
        // The layout is applied to the page as soon as a choice is checked, not when the dialog
        // closes, and is not undone if the user skips afterwards.
        button.Checked += (_, _) => _page.SetSimpleLayout(simple);
        return button;
    }

    public static async Task ShowAsync(XamlRoot root, MainPage page, FirstRunAudience audience, int startIndex = 0)
    {
        // Returns without showing anything if another dialog is already open; in that case no seen
        // state is written and the tour does not start.
        if (DialogHelper.IsDialogOpen)
        {
            return;
        }
        var dialog = new FirstRunGuideDialog(page, audience, startIndex) { XamlRoot = root };
        // Width is 640, or the window width minus 48 if that is smaller: a 600-wide root gives
        // 552. The height is fixed at 560.
        DialogSizer.Apply(dialog, Math.Min(640, root.Size.Width - 48), 560);
        await DialogHelper.ShowAsync(dialog, null);
        // Runs after the dialog closes by any button, so skipping everything also marks the guide
        // as seen.
        AppSettings.Instance.Set("firstrun.guide.revision", "firstrun-20261115");
        // Reads the stored progress string, marks the overview seen and writes it back, leaving
        // the rest of that progress to V2GuideProgress.
        var progress = new V2GuideProgress(AppSettings.Instance.Get<string>("Windows.V2FeatureGuide.Progress", ""));
        progress.MarkOverviewSeen();
        AppSettings.Instance.Set("Windows.V2FeatureGuide.Progress", progress.Raw);
        if (dialog._startTour)
        {
            await page.StartTourAsync();
        }
    }
}
