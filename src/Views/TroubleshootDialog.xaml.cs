/*
 * Builds a searchable troubleshooting dialog from FaqCatalog when it is constructed. Each catalog
 * section becomes a heading followed by expanders. Each expander is stored in _sections together
 * with its localized search text, so the search handler can filter without rebuilding anything.
 * Choosing to contact support only sets a flag and hides the dialog, and the Closed handler then
 * runs the feedback command. A separate button copies environment details and the log path to the
 * clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

// 诊断面板：场景 FAQ（故障现象->核查->解法）
// -> 帮助入口（FAQ / 网站 / 反馈）与一键复制诊断信息。
public sealed partial class TroubleshootDialog : ContentDialog
{
    // x:Bind 绑定的本地化文本。
    public string SubtitleText => L10n.L("onboarding/troubleshoot_subtitle");
    public string SearchPlaceholder => L10n.L("faq/search/placeholder");
    public string SearchEmptyText => L10n.L("faq/search/empty");
    public string CopyDiagText => L10n.L("troubleshoot/copy_diag");
    public string NeedHelpText => L10n.L("troubleshoot/need_help");
    public string MoreHelpTitle => L10n.L("troubleshoot/more_title");
    public string MoreHelpDetail => L10n.L("troubleshoot/more_detail");
    public string FaqButtonText => L10n.L("troubleshoot/faq_button");
    public string ContactButtonText => L10n.L("troubleshoot/contact_button");
    /// <summary>
    /// Set only by OnContactSupport and read in the Closed handler, so the feedback command runs
    /// after this dialog has already closed.
    /// </summary>
    private bool _contactSupportRequested;
    // 组标题 + 其下的 expander（及可搜文本），用于关键词过滤与分组隐藏。
    private readonly List<(FrameworkElement Section, List<(Expander Exp, string Text)> Items)> _sections = new();

    public TroubleshootDialog()
    {
        this.InitializeComponent();
        DialogSizer.Apply(this, dialogWidth: 720, minWidth: 720);
        // Overrides the theme resource for this dialog instance only, raising its minimum height
        // to 560.
        Resources["ContentDialogMinHeight"] = 560.0;
        Title = L10n.L("onboarding/troubleshoot_title");
        // Must follow InitializeComponent, because BuildFaq adds panels to FaqHost, which exists
        // only after the markup is loaded.
        BuildFaq();
        CloseButtonText = L10n.L("common/close");
        // Closed fires however the dialog is dismissed, so the flag alone decides whether feedback
        // opens.
        Closed += (_, _) =>
        {
            if (_contactSupportRequested)
                App.MainWindow?.ExecuteAppCommand(AppCommandId.ShowFeedback);
        };
    }

    private void BuildFaq()
    {
        Func<string, string> L = L10n.L;
        foreach (var section in FaqCatalog.Sections)
        {
            var panel = new StackPanel { Spacing = 6 };

            // 场景组标题。纯视觉（图标 + 文本）时必须给标题语义，
            // 否则 Narrator/UIA 不会把它识别为标题。
            // SetHeadingLevel 放在 header StackPanel 上（会进入 UIA 搜索树），
            // 而不是 TextBlock——TextBlock 不一定作为独立 UIA 节点可发现。
            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(2, 0, 0, 0) };
            header.Children.Add(new FontIcon { Glyph = section.Glyph, FontSize = 14, Opacity = 0.7 });
            header.Children.Add(new TextBlock { Text = L(section.TitleKey), FontWeight = FontWeights.SemiBold, Opacity = 0.75 });
            AutomationProperties.SetHeadingLevel(header, AutomationHeadingLevel.Level2);
            panel.Children.Add(header);

            // 当前组内的 expander 及其可搜文本
            var items = new List<(Expander Exp, string Text)>();
            foreach (var item in section.Items)
            {
                var exp = BuildItem(item);
                panel.Children.Add(exp);

                // Joins the localized title, question, symptom, check and every step with spaces,
                // so a term found anywhere keeps the item; a word that appears only in step 2
                // still matches.
                var text = string.Join(' ', new[] {
                    section.TitleKey, item.QuestionKey, item.SymptomKey, item.CheckKey
                }.Concat(item.StepKeys).Select(L));
                items.Add((exp, text));
            }

            FaqHost.Children.Add(panel);
            _sections.Add((panel, items));
        }
    }

    private Expander BuildItem(FaqItem item)
    {
        Func<string, string> L = L10n.L;
        var body = new StackPanel { Spacing = 10 };
        body.Children.Add(Labeled("faq/label/symptom", Paragraph(item.SymptomKey)));
        body.Children.Add(Labeled("faq/label/check", Paragraph(item.CheckKey)));

        var steps = new StackPanel { Spacing = 4 };
        // Numbering is one-based: i = 0 shows "1.". The number is right-aligned in a fixed 20-wide
        // column so the step texts in the star column line up.
        for (int i = 0; i < item.StepKeys.Count; i++)
        {
            var row = new Grid { ColumnSpacing = 6 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var index = new TextBlock
            {
                Text = $"{i + 1}.",
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Opacity = 0.7,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            var stepText = Paragraph(item.StepKeys[i]);
            Grid.SetColumn(stepText, 1);
            row.Children.Add(index);
            row.Children.Add(stepText);
            steps.Children.Add(row);
        }
        body.Children.Add(Labeled("faq/label/fix", steps));

        // 对于已有官网图文教程的现象，给出直达链接。
        if (item.LinkPath is { } linkPath)
        {
            var openSite = new HyperlinkButton
            {
                Content = L("faq/link/open"),
                Padding = new Thickness(0, 4, 0, 4),
                NavigateUri = new Uri(LocalizedUrls.CapturePage(linkPath))
            };
            // The ID depends only on item.Id, so it is unique only if catalog IDs are unique.
            AutomationProperties.SetAutomationId(openSite, "FaqLink_" + item.Id);
            // The handler only logs; HyperlinkButton itself navigates through NavigateUri.
            openSite.Click += (_, _) =>
                Logger.Log("Support", $"Troubleshooting FAQ -> website {linkPath}");
            body.Children.Add(openSite);
        }

        var expander = new Expander
        {
            Header = new TextBlock
            {
                Text = L(item.QuestionKey),
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.SemiBold
            },
            Content = body,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetAutomationId(expander, "FaqItem_" + item.Id);
        return expander;
    }

    /// <summary>
    /// Selection is enabled so users can copy instructions such as step text.
    /// </summary>
    private static TextBlock Paragraph(string key) => new()
    {
        Text = L10n.L(key),
        TextWrapping = TextWrapping.Wrap,
        FontSize = 12,
        Opacity = 0.85,
        IsTextSelectionEnabled = true
    };

    // 带小标签的正文行（现象 / 核查 / 解法）。
    private static StackPanel Labeled(string labelKey, UIElement content)
    {
        var panel = new StackPanel { Spacing = 3 };
        panel.Children.Add(new TextBlock { Text = L10n.L(labelKey), FontSize = 11, FontWeight = FontWeights.Bold, Opacity = 0.6 });
        panel.Children.Add(content);
        return panel;
    }

    // 关键词过滤：按空白切分的每个词都需命中该小节（现象/核查/解法/问题），
    // 命中则显示，组内全空则连标题一起隐藏；空白词忽略。
    private void OnSearchChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries drops blanks. An empty
        // box gives zero terms, so All is true and every item shows. "wifi  slow" gives two terms,
        // and both must appear, ignoring case under the current culture.
        var terms = sender.Text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        bool anyVisible = false;
        foreach (var (section, items) in _sections)
        {
            bool sectionVisible = false;
            foreach (var (exp, text) in items)
            {
                bool matched = terms.All(term => text.Contains(term, StringComparison.CurrentCultureIgnoreCase));
                exp.Visibility = matched ? Visibility.Visible : Visibility.Collapsed;
                if (matched) sectionVisible = true;
            }
            // A section whose items were all collapsed hides together with its heading.
            section.Visibility = sectionVisible ? Visibility.Visible : Visibility.Collapsed;
            if (sectionVisible) anyVisible = true;
        }
        // The empty message appears only when every section is hidden.
        EmptyText.Visibility = anyVisible ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void OnOpenFaq(object sender, RoutedEventArgs e)
    {
        Logger.Log("Support", "Troubleshooting -> FAQ");
        // The result of the launch is not checked, so a failed launch still leaves the dialog
        // unchanged.
        await Windows.System.Launcher.LaunchUriAsync(new Uri(LocalizedUrls.Faq));
    }

    private void OnContactSupport(object sender, RoutedEventArgs e)
    {
        Logger.Log("Support", "Troubleshooting -> contact support (diagnostics)");
        _contactSupportRequested = true;
        // Hide raises Closed, which sees the flag and runs the feedback command.
        Hide();
    }

    private void OnCopyDiagnostics(object sender, RoutedEventArgs e)
    {
        // The text is built fresh on each click with CRLF line breaks and the local time, so
        // pasting it shows values from the moment of copying.
        var text = $"=== ElreRio 诊断信息 ===\r\n" +
                   $"OS: {Environment.OSVersion}\r\n" +
                   $".NET: {Environment.Version}\r\n" +
                   $"64-bit: {Environment.Is64BitOperatingSystem}\r\n" +
                   $"日志: {Logger.FilePath}\r\n" +
                   $"时间: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

        var dp = new Windows.ApplicationModel.DataTransfer.DataPackage();
        dp.SetText(text);
        // Replaces whatever the clipboard held with this plain-text package.
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
    }
}
