/*
 * Shows one shared guide window with step cards, each carrying buttons wired to view-model
 * commands or hub coordinator actions, followed by an FAQ box. ShowShared creates the instance, or
 * reuses it by updating its view model and theme and rebuilding it. The content is discarded and
 * rebuilt on reuse, on language change and whenever inbox counts reload. Counts are loaded
 * asynchronously at construction and again after each shadow highlight session finishes. Closing
 * sets a flag and unsubscribes from the static events, so callbacks that were already queued or
 * awaited do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Dispatching;
using WinRT.Interop;

namespace SelvoNor.Controls;

/// <summary>Standalone onboarding guide for the v21 hub. Singleton.</summary>
public sealed class V21GuideWindow : Window
{
    /// <summary>
    /// Sizes in device-independent pixels at 96 DPI. ResizeForDisplay scales them to the window's
    /// DPI and then clamps them to the work area.
    /// </summary>
    private const double DefaultWidth = 780;
    private const double DefaultHeight = 690;

    /// <summary>
    /// The single live instance. ShowShared sets it, and the Closed handler clears it.
    /// </summary>
    private static V21GuideWindow? s_shared;

    private readonly Grid _root;
    /// <summary>
    /// Kept in a field so that OnWindowClosed can unsubscribe this same delegate instance. A new
    /// lambda written there would not match, and the subscription would stay.
    /// </summary>
    private readonly Action<HighlightShadowSessionSummary> _onSessionFinished;
    private MainViewModel? _viewModel;
    /// <summary>
    /// Inbox totals written only by ReloadInboxCountsAsync. While the session count is zero, the
    /// fifth card shows the empty message instead of the counts.
    /// </summary>
    private int _sessionCount;
    private int _candidateCount;
    /// <summary>
    /// Set on close and checked by every queued or awaited callback, so nothing rebuilds a closed
    /// window.
    /// </summary>
    private bool _closed;

    public static void ShowShared(ElementTheme theme, MainViewModel? viewModel)
    {
        if (s_shared == null)
        {
            var created = new V21GuideWindow(theme, viewModel);
            created.Closed += (_, _) =>
            {
                // The reference is cleared only if it still points to this window, so a later
                // instance is never dropped.
                if (ReferenceEquals(s_shared, created))
                    s_shared = null;
            };
            s_shared = created;
        }
        else
        {
            // Passing a null view model keeps the existing one, so buttons bound to it keep
            // working on reuse.
            s_shared._viewModel = viewModel ?? s_shared._viewModel;
            s_shared._root.RequestedTheme = theme;
            s_shared.RebuildContent();
        }

        // Runs on both paths, so a reused window is also brought forward.
        s_shared.Activate();
    }

    /// <summary>
    /// Does nothing when no window is open.
    /// </summary>
    public static void CloseShared() => s_shared?.Close();

    private V21GuideWindow(ElementTheme theme, MainViewModel? viewModel)
    {
        // _root holds everything RebuildContent creates. The ScrollViewer lets the cards scroll
        // when the window is clamped below DefaultHeight.
        _root = new Grid { Padding = new Thickness(20) };
        _viewModel = viewModel;
        _root.RequestedTheme = theme;

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _root
        };

        ResizeForDisplay();
        L10n.LanguageChanged += OnLanguageChanged;
        _onSessionFinished = session =>
        {
            // The reload is queued on the window's DispatcherQueue, so it and the rebuild it
            // triggers run on the UI thread whichever thread raises the event.
            DispatcherQueue.TryEnqueue(() =>
            {
                if (!_closed) _ = ReloadInboxCountsAsync();
            });
        };
        HighlightDetectionService.Shadow.SessionFinished += _onSessionFinished;
        Closed += OnWindowClosed;
        // The first build shows the empty-inbox text. The fire-and-forget load on the next line
        // rebuilds once counts arrive.
        RebuildContent();
        _ = ReloadInboxCountsAsync();
    }

    private void OnWindowClosed(object sender, WindowEventArgs args)
    {
        // Set before unsubscribing so that callbacks already queued see it and skip their work.
        _closed = true;
        L10n.LanguageChanged -= OnLanguageChanged;
        HighlightDetectionService.Shadow.SessionFinished -= _onSessionFinished;
    }

    private void OnLanguageChanged()
    {
        // Rebuilds on the UI thread so every localized string, including the title, picks up the
        // new language.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_closed) RebuildContent();
        });
    }

    private async Task ReloadInboxCountsAsync()
    {
        var (sessions, candidates) = await V21HubCoordinator.CountInboxAsync();
        // The window may have closed while counting, so stored counts and the rebuild are skipped
        // in that case.
        if (_closed) return;
        _sessionCount = sessions;
        _candidateCount = candidates;
        RebuildContent();
    }

    private void ResizeForDisplay()
    {
        try
        {
            var hWnd = WindowNative.GetWindowHandle(this);
            var dpi = GetDpiForWindow(hWnd);
            // A DPI of 0 falls back to a scale of 1. Example: 144 DPI gives 1.5, so 1170 by 1035.
            var scale = dpi > 0 ? dpi / 96.0 : 1.0;
            var w = (int)Math.Round(DefaultWidth * scale);
            var h = (int)Math.Round(DefaultHeight * scale);
            var area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Nearest);
            // With a 1920 by 1040 work area, the width stays at 1170 (under 1804) and the height
            // drops to 936 (90% of 1040).
            if (area?.WorkArea is { Width: > 0, Height: > 0 } wa)
            {
                w = Math.Min(w, (int)(wa.Width * 0.94));
                h = Math.Min(h, (int)(wa.Height * 0.9));
            }

            AppWindow.Resize(new Windows.Graphics.SizeInt32(w, h));
        }
        catch (Exception ex)
        {
            // On failure the window keeps whatever size it was created with; the error is only
            // logged.
            Logger.Log("V21GuideWindow", $"Resize failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Clears and recreates the whole tree, so text, theme-based brushes and counts all refresh
    /// together. Event handlers from the old buttons go away with the discarded elements.
    /// </summary>
    private void RebuildContent()
    {
        // The window title is set from the same key as the header text, so both follow language
        // changes.
        Title = L10n.L("v21_hub/guide/modal_title");
        _root.Children.Clear();

        var panel = new StackPanel { Spacing = 14 };

        var header = new StackPanel { Spacing = 4 };
        header.Children.Add(new TextBlock
        {
            Text = L10n.L("v21_hub/guide/modal_title"),
            FontSize = JDTypography.Large,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap
        });
        header.Children.Add(new TextBlock
        {
            Text = L10n.L("v21_hub/guide/modal_subtitle"),
            FontSize = JDTypography.Body,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(header);

        panel.Children.Add(new TextBlock
        {
            Text = L10n.L("v21_hub/guide/test_header"),
            FontSize = JDTypography.Title,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Margin = new Thickness(0, 4, 0, 0)
        });

        // Each card's first button runs its action, and a second button appears only where both a
        // label and an action are passed.
        panel.Children.Add(BuildStepCard(
            "\uE7F4",
            Windows.UI.Color.FromArgb(255, 0, 120, 212),
            L10n.L("v21_hub/guide/test1_title"),
            L10n.L("v21_hub/guide/test1_body"),
            L10n.L("v21_hub/scenario/handheld_title"),
            () => V21HubCoordinator.TriggerScenario(0, true)));
        panel.Children.Add(BuildStepCard(
            "\uEC4A",
            Windows.UI.Color.FromArgb(255, 24, 160, 88),
            L10n.L("v21_hub/guide/test2_title"),
            L10n.L("v21_hub/guide/test2_body"),
            L10n.L("v21_hub/scenario/smooth60_title"),
            () => V21HubCoordinator.TriggerScenario(1, true)));
        panel.Children.Add(BuildStepCard(
            "\uE7B3",
            Windows.UI.Color.FromArgb(255, 216, 59, 1),
            L10n.L("v21_hub/guide/test3_title"),
            L10n.L("v21_hub/guide/test3_body"),
            L10n.L("v21_hub/scenario/minimap_title"),
            () => V21HubCoordinator.TriggerScenario(2, true),
            secondaryLabel: $"{L10n.L("toolbar/screenshot")} (Ctrl+S)",
            secondaryAction: () => _viewModel?.TakeScreenshotCommand.Execute(null)));
        panel.Children.Add(BuildStepCard(
            "\uE74F",
            Windows.UI.Color.FromArgb(255, 202, 138, 4),
            L10n.L("v21_hub/guide/test4_title"),
            L10n.L("v21_hub/guide/test4_body"),
            $"{L10n.L("toolbar/mute")} (Ctrl+M)",
            () => _viewModel?.ToggleMuteCommand.Execute(null)));

        // The body is followed by a second line: the ready text formatted with both counts when
        // any session exists, otherwise the empty text.
        var sessionDetail = L10n.L("v21_hub/guide/test5_body") + "\n" + (_sessionCount > 0
            ? L10n.L("v21_hub/highlight/sessions_ready", _sessionCount, _candidateCount)
            : L10n.L("v21_hub/highlight/sessions_empty"));

        panel.Children.Add(BuildStepCard(
            "\uE8B7",
            Windows.UI.Color.FromArgb(255, 136, 84, 208),
            L10n.L("v21_hub/guide/test5_title"),
            sessionDetail,
            $"{L10n.L("v21_hub/highlight/open_inbox_cta")} (Ctrl+Alt+H)",
            () =>
            {
                // With a view model, opening goes through it. Without one, the inbox window opens
                // directly. Both use the root's current theme.
                if (_viewModel != null) _viewModel.TryOpenV21HighlightInbox(_root.ActualTheme);
                else HighlightInboxWindow.ShowShared(_root.ActualTheme);
            },
            secondaryLabel: $"{L10n.L("toolbar/full_recording")} (Ctrl+R)",
            secondaryAction: () => _viewModel?.ToggleRecordingCommand.Execute(null)));

        var faqPanel = new StackPanel { Spacing = 8 };
        faqPanel.Children.Add(new TextBlock
        {
            Text = L10n.L("v21_hub/guide/faq_header"),
            FontSize = JDTypography.Body,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
        });
        faqPanel.Children.Add(new TextBlock
        {
            Text = L10n.L("v21_hub/guide/faq1"),
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            TextWrapping = TextWrapping.Wrap
        });
        faqPanel.Children.Add(new TextBlock
        {
            Text = L10n.L("v21_hub/guide/faq2"),
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            TextWrapping = TextWrapping.Wrap
        });

        // The FAQ box uses the coordinator's card stroke brush rather than an accent colour.
        panel.Children.Add(new Border
        {
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(10),
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = V21HubCoordinator.CardStrokeBrush(),
            BorderThickness = new Thickness(1),
            Child = faqPanel
        });

        _root.Children.Add(panel);
    }

    /// <summary>
    /// Builds one card with an icon and title row, the detail text and a button row. A label
    /// without an action, or an action without a label, drops the secondary button.
    /// </summary>
    private static Border BuildStepCard(
        string glyph,
        Windows.UI.Color accent,
        string title,
        string detail,
        string primaryLabel,
        Action primaryAction,
        string? secondaryLabel = null,
        Action? secondaryAction = null)
    {
        var inner = new StackPanel { Spacing = 8 };

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        titleRow.Children.Add(new FontIcon
        {
            Glyph = glyph,
            FontSize = 15,
            Foreground = new SolidColorBrush(accent),
            VerticalAlignment = VerticalAlignment.Center
        });
        titleRow.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = JDTypography.Body,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        });
        inner.Children.Add(titleRow);

        inner.Children.Add(new TextBlock
        {
            Text = detail,
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            TextWrapping = TextWrapping.Wrap
        });

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var primaryBtn = new Button
        {
            Content = primaryLabel,
            Padding = new Thickness(12, 5, 12, 5)
        };
        // The accent style is applied only if the coordinator resolves it; otherwise the button
        // keeps its default style.
        if (V21HubCoordinator.TryResolveButtonStyle("AccentButtonStyle") is { } primaryStyle)
            primaryBtn.Style = primaryStyle;
        primaryBtn.Click += (_, _) => primaryAction();
        actions.Children.Add(primaryBtn);

        if (!string.IsNullOrEmpty(secondaryLabel) && secondaryAction != null)
        {
            var secondaryBtn = new Button
            {
                Content = secondaryLabel,
                Padding = new Thickness(10, 5, 10, 5)
            };
            secondaryBtn.Click += (_, _) => secondaryAction();
            actions.Children.Add(secondaryBtn);
        }

        inner.Children.Add(actions);

        // The border reuses the accent colour at alpha 90 out of 255. For example, 0,120,212
        // becomes a translucent 90,0,120,212 stroke.
        return new Border
        {
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(10),
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(90, accent.R, accent.G, accent.B)),
            BorderThickness = new Thickness(1),
            Child = inner
        };
    }

    /// <summary>
    /// Win32 call that returns the window's DPI, read by ResizeForDisplay to scale the default
    /// size.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hwnd);
}
