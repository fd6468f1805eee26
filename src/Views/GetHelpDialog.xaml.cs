/*
 * Validates a problem report (category, description, email), requires a versioned consent that
 * expires before uploading, and then passes the inputs and the log file to DiagnoseUploader.
 * Uploader PropertyChanged events are marshalled to RefreshState, which collapses every panel and
 * shows the one for the current upload state. The tab strip shows only while idle, and
 * _isHistoryTab chooses between the send panel and the inline ticket list. A version banner
 * follows MainViewModel's update properties and is refreshed again after a background check.
 * Opening a ticket thread or the claim dialog first hides this dialog and opens the child only
 * after Closed fires.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

namespace SelvoNor.Views;

/// <summary>
/// 获取帮助对话框：发送诊断 / 我的工单两栏 + 状态视图 + Consent sub-view。
/// 加 ConsentVersion 检查：第一次发送前 / 新版本公告变更 / 90 天
/// 过期时显示内联 consent panel，用户 Accept 后持久化到 AppSettings 再发。
/// </summary>
public sealed partial class GetHelpDialog : Microsoft.UI.Xaml.Controls.ContentDialog, INotifyPropertyChanged
{
    /// <summary>
    /// Holds the upload state machine (State, Progress, TicketId, ErrorMessage, LastZipPath) that
    /// RefreshState renders; its PropertyChanged is subscribed at the end of the constructor.
    /// </summary>
    private readonly DiagnoseUploader _uploader;
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Captured from the constructing thread; every event handler that may run off the UI thread
    /// goes through this queue before touching controls.
    /// </summary>
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher;

    /// <summary>
    /// Declared to satisfy INotifyPropertyChanged; none of the shown members raise it.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    // Versioned consent stored in AppSettings.
    // Bump ConsentVersion when privacy.md / diagnose.md adds new collected fields.
    private const string ConsentVersion = "1.0";
    /// <summary>
    /// Consent counts as valid only when this key holds exactly ConsentVersion and the timestamp
    /// key holds a parseable time younger than ConsentValidity.
    /// </summary>
    private const string KeyConsentVersion = "ccdp.consent.version";
    /// <summary>
    /// Stored as a round-trip "O" string in UTC by GrantConsent and parsed back in HasValidConsent.
    /// </summary>
    private const string KeyConsentGrantedAt = "ccdp.consent.granted_at";
    /// <summary>Consent expires after 90 days and re-prompts on next send.</summary>
    private static readonly TimeSpan ConsentValidity = TimeSpan.FromDays(90);

    /// <summary>问题分类：Key 是上传用的分类键，L10nKey 是下拉框文案；首项是占位。</summary>
    private static readonly (string Key, string L10nKey)[] CategoryItems =
    {
        ("", ""),
        ("black-screen", "diagnose/category/black_screen"),
        ("no-audio", "diagnose/category/no_audio"),
        ("audio-distortion", "diagnose/category/audio_distortion"),
        ("audio-video-desync", "diagnose/category/audio_video_desync"),
        ("device-not-found", "diagnose/category/device_not_found"),
        ("frame-drops", "diagnose/category/frame_drops"),
        ("high-latency", "diagnose/category/high_latency"),
        ("color-issue", "diagnose/category/color_issue"),
        ("hdcp-blocked", "diagnose/category/hdcp_blocked"),
        ("recording-failed", "diagnose/category/recording_failed"),
        ("recording-corrupted", "diagnose/category/recording_corrupted"),
        ("crash", "diagnose/category/crash"),
        ("app-frozen", "diagnose/category/app_frozen"),
        ("firmware-update", "diagnose/category/firmware_update"),
        ("ui-bug", "diagnose/category/ui_bug"),
        ("other", "diagnose/category/other"),
    };

    /// <summary>True when stored consent matches the current announcement AND has not expired.</summary>
    public static bool HasValidConsent()
    {
        // Checks in order: version match, timestamp present, timestamp parseable, age. Any failure
        // returns false and re-shows the consent panel.
        var s = AppSettings.Instance;
        var v = s.Get<string?>(KeyConsentVersion, null);
        // A missing key or an older stored version such as "0.9" fails here, so raising
        // ConsentVersion re-prompts every user on their next send.
        if (v != ConsentVersion) return false;
        var iso = s.Get<string?>(KeyConsentGrantedAt, null);
        if (string.IsNullOrEmpty(iso)) return false;
        // An unreadable timestamp is treated as no consent instead of throwing.
        if (!DateTime.TryParse(iso, out var at)) return false;
        // The comparison is strict: a grant made 89 days ago passes, and one made exactly 90 days
        // ago is rejected.
        return (DateTime.UtcNow - at.ToUniversalTime()) < ConsentValidity;
    }

    /// <summary>Persist consent. Idempotent. Watermarks current ConsentVersion + UTC timestamp.</summary>
    public static void GrantConsent()
    {
        var s = AppSettings.Instance;
        // Calling this again rewrites both keys, which restarts the 90-day window from now.
        s.Set(KeyConsentVersion, ConsentVersion);
        s.Set(KeyConsentGrantedAt, DateTime.UtcNow.ToString("O"));
    }

    // UI tab state.
    private bool _isHistoryTab;
    /// <summary>
    /// Guards the one-time subscription to the inline ticket panel's events, so repeated clicks on
    /// the history tab don't stack duplicate handlers that would each open a dialog.
    /// </summary>
    private bool _myTicketsWired;

    /// <summary>默认构造：复用调用方的 XamlRoot，不预填分类与描述。</summary>
    public GetHelpDialog(MainViewModel viewModel, Microsoft.UI.Xaml.XamlRoot xamlRoot)
        : this(viewModel, xamlRoot, null, null)
    {
    }

    /// <summary>可预填分类与描述的构造（例如从错误提示跳转进来）。</summary>
    public GetHelpDialog(MainViewModel viewModel, Microsoft.UI.Xaml.XamlRoot xamlRoot, string? initialCategoryKey, string? initialDescription)
    {
        // Must run first: the named XAML controls used below are created here.
        InitializeComponent();
        _viewModel = viewModel;
        // diagnose 上传与工单查询复用 VM 上的 AccessTokenProvider。
        _uploader = new DiagnoseUploader(viewModel?.AccessTokenProvider);
        // Gives MyTicketsClient.Instance the same token provider as the uploader before any ticket
        // query made from this dialog. A null view model passes a null provider.
        MyTicketsClient.Instance.ConfigureAccessTokenProvider(viewModel?.AccessTokenProvider);
        // GetForCurrentThread returns null on a thread without a dispatcher queue, so the dialog
        // has to be constructed on the UI thread.
        _dispatcher = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
        // A ContentDialog needs a XamlRoot to know which window to show in.
        this.XamlRoot = xamlRoot;

        // 本地化字符串一次性应用到 XAML 控件。
        Title = L10n.L("diagnose/dialog/title");
        CloseButtonText = L10n.L("diagnose/dialog/cancel");

        DescriptionLabel.Text = L10n.L("diagnose/dialog/description_label");
        DescriptionBox.PlaceholderText = L10n.L("diagnose/dialog/description_label");
        EmailLabel.Text = "✉️ " + L10n.L("diagnose/dialog/email_required");
        EmailBox.PlaceholderText = L10n.L("diagnose/dialog/email_placeholder");

        // Pre-fills the address saved by SendDiagnosticAsync on the previous send, so a returning
        // user doesn't retype it.
        var lastEmail = AppSettings.Instance.GetLastEmail();
        if (!string.IsNullOrEmpty(lastEmail) && EmailBox is not null)
        {
            EmailBox.Text = lastEmail;
        }

        // 预填调用方传入的描述。
        if (!string.IsNullOrWhiteSpace(initialDescription) && DescriptionBox is not null)
        {
            DescriptionBox.Text = initialDescription;
        }

        // 预填调用方传入的分类键（Loaded 后再选中）。
        if (!string.IsNullOrWhiteSpace(initialCategoryKey))
        {
            // Looks up the caller's key case-insensitively; an unknown key leaves the placeholder
            // selected.
            for (var i = 0; i < CategoryItems.Length; i++)
            {
                if (string.Equals(CategoryItems[i].Key, initialCategoryKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Deferred to Loaded because the combo items are only added further down and
                    // SelectedIndex is reset to 0 there. `break` stops the loop without
                    // incrementing, so the captured i still holds the matching index when the
                    // handler runs.
                    Loaded += (_, _) =>
                    {
                        if (CategoryCombo is not null) CategoryCombo.SelectedIndex = i;
                    };
                    break;
                }
            }
        }

        ViewLogText.Text = L10n.L("diagnose/dialog/view_log");
        PrimaryTitle.Text = L10n.L("diagnose/dialog/send");
        PrimarySubtitle.Text = L10n.L("diagnose/dialog/send_subtitle");
        AlternativesLabel.Text = L10n.L("diagnose/dialog/alternatives");
        CopyLogText.Text = L10n.L("diagnose/dialog/copy_log");
        EmailText.Text = L10n.L("diagnose/dialog/email");
        OpenFolderText.Text = L10n.L("diagnose/dialog/open_folder");
        PrivacyPolicyLink.Content = L10n.L("diagnose/dialog/privacy_policy");
        PrivacyPolicyLink.NavigateUri = new Uri(LocalizedUrls.Privacy);

        // 下拉框（首项是占位提示）
        CategoryCombo.Items.Add(L10n.L("diagnose/dialog/category_label"));
        // Starts at 1 because index 0 is the placeholder added just above, so combo index i always
        // maps to CategoryItems[i].
        for (var i = 1; i < CategoryItems.Length; i++)
            CategoryCombo.Items.Add(L10n.L(CategoryItems[i].L10nKey));
        // The placeholder is the default, and OnPrimaryClick rejects it (idx < 1) until the user
        // picks a real category.
        CategoryCombo.SelectedIndex = 0;

        // 状态视图
        LoadingTitle.Text = L10n.L("diagnose/state/loading");
        SuccessTitle.Text = L10n.L("diagnose/state/success_title");
        CopyTicketText.Text = L10n.L("diagnose/state/success_copy");
        ViewHistoryAfterSendText.Text = L10n.L("diagnose/state/success_view_history");
        ErrorTitle.Text = L10n.L("diagnose/state/error_title");
        ErrorOpenFolderText.Text = L10n.L("diagnose/state/error_open_folder");
        ErrorMailtoText.Text = L10n.L("diagnose/state/error_mailto");
        RetryText.Text = L10n.L("diagnose/state/error_retry");

        // Consent sub-view (shown inline before first send / on consent expiry).
        ConsentTitle.Text = L10n.L("diagnose/consent/title");
        ConsentSection1Title.Text = "✓ " + L10n.L("diagnose/consent/section_collect");
        ConsentSection1Body.Text = L10n.L("diagnose/consent/body_collect");
        ConsentSection2Title.Text = "✗ " + L10n.L("diagnose/consent/section_not_collect");
        ConsentSection2Body.Text = L10n.L("diagnose/consent/body_not_collect");
        ConsentSection3Title.Text = "ℹ " + L10n.L("diagnose/consent/section_use");
        ConsentSection3Body.Text = L10n.L("diagnose/consent/body_use");
        ConsentSection4Title.Text = "🕐 " + L10n.L("diagnose/consent/section_retention");
        ConsentSection4Body.Text = L10n.L("diagnose/consent/body_retention");
        ConsentPolicyLink.Content = L10n.L("diagnose/consent/view_policy");
        ConsentPolicyLink.NavigateUri = new Uri(LocalizedUrls.Privacy);
        // Decline 复用取消文案。
        ConsentDeclineText.Text = L10n.L("diagnose/dialog/cancel");
        ConsentAcceptText.Text = L10n.L("diagnose/consent/agree_send");

        // Not detached on Closed, unlike the view-model subscription below.
        _uploader.PropertyChanged += OnUploaderStateChanged;

        // VM 版本状态变化时刷新版本提示区。
        if (_viewModel is not null)
        {
            // Keeps the banner live while the dialog is open. The Closed handler removes it so the
            // view model doesn't keep calling into a closed dialog.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // dialog 关闭时摘除订阅
            Closed += (_, _) => _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // 先按当前 VM 状态渲染一次（覆盖构造时刻已经是非 default 的情况）
        RefreshVersionNoticeBanner();

        // 每次 dialog 打开时后台刷新版本检查。
        _ = RefreshVersionCheckInBackgroundAsync();
    }

    /// <summary>后台刷新版本检查，完成后刷新版本提示区。</summary>
    private async Task RefreshVersionCheckInBackgroundAsync()
    {
        // Without a view model there is nothing to refresh; the banner stays in its up-to-date
        // state.
        if (_viewModel is null) return;
        try
        {
            // Started fire-and-forget from the constructor; on success the banner is redrawn
            // through the dispatcher.
            await _viewModel.RefreshVersionCheckNowAsync();
            _dispatcher.TryEnqueue(RefreshVersionNoticeBanner);
        }
        catch
        {
            // 静默失败：版本校验不是 GetHelpDialog 的核心功能
        }
    }

    // ===== 「您可通过此查看可用更新」在线更新入口 =====

    /// <summary>
    /// VM PropertyChanged → 当 HasUpdate / ForceUpdate / LatestVersion / UpdateReleaseNotes
    /// 变化时刷新顶部版本提示区。
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the four properties the banner reads trigger a redraw; other view-model changes are
        // ignored.
        if (e.PropertyName is nameof(MainViewModel.HasUpdate)
            or nameof(MainViewModel.ForceUpdate)
            or nameof(MainViewModel.LatestVersion)
            or nameof(MainViewModel.UpdateReleaseNotes))
        {
            _dispatcher.TryEnqueue(RefreshVersionNoticeBanner);
        }
    }

    /// <summary>根据当前 VM 状态把 dialog 顶部版本提示区切到「检测到新版本」/「已是最新」两态之一。</summary>
    private void RefreshVersionNoticeBanner()
    {
        // Guards against the banner controls not existing yet.
        if (VersionUpdateBanner is null || VersionUpToDateBanner is null) return;

        var current = AppVersion.Current;
        // The "update available" banner needs HasUpdate or ForceUpdate and also a non-blank
        // LatestVersion. If HasUpdate is true with an empty version, the up-to-date banner shows
        // instead.
        if (_viewModel is not null && (_viewModel.HasUpdate || _viewModel.ForceUpdate) &&
            !string.IsNullOrWhiteSpace(_viewModel.LatestVersion))
        {
            var latest = _viewModel.LatestVersion;
            // The localized format receives the latest version as {0} and the running version as
            // {1}.
            VersionUpdateTitleText.Text = string.Format(
                L10n.L("diagnose/version_notice/available_title"), latest, current);
            VersionUpdateBodyText.Text = L10n.L("diagnose/version_notice/available_body");
            VersionUpgradeNowButtonText.Text = L10n.L("diagnose/version_notice/upgrade_now");

            // 显示 release notes（最多 2 行）；notes 缺失则整块隐藏。
            var notes = (_viewModel.UpdateReleaseNotes ?? "")
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines are dropped before counting. For example, notes "Fix A\n\nFix B\nFix C"
            // become three lines and show as "• Fix A" and "• Fix B" on separate lines.
            if (notes.Length > 0)
            {
                // 取前 2 行。
                var displayed = notes.Length > 2 ? notes[..2] : notes;
                VersionUpdateNotesText!.Text = "• " + string.Join(Environment.NewLine + "• ", displayed);
                VersionUpdateNotesText!.Visibility = Visibility.Visible;
            }
            else
            {
                VersionUpdateNotesText!.Visibility = Visibility.Collapsed;
            }

            // The two banners are toggled together so exactly one of them is visible after each
            // refresh.
            VersionUpdateBanner.Visibility = Visibility.Visible;
            VersionUpToDateBanner.Visibility = Visibility.Collapsed;
        }
        else
        {
            VersionUpdateBanner.Visibility = Visibility.Collapsed;
            VersionUpToDateText.Text = string.Format(
                L10n.L("diagnose/version_notice/up_to_date"), current);
            VersionUpToDateBanner.Visibility = Visibility.Visible;
        }
    }

    /// <summary>banner CTA：调 VM.TriggerInAppUpdateAsync 启动下载 + 关 dialog。</summary>
    private async void OnVersionUpgradeNowClick(object sender, RoutedEventArgs e)
    {
        // Does nothing without a view model, leaving the dialog open.
        if (_viewModel is null) return;
        // 关闭 dialog 让用户看到升级进度
        Hide();
        // Hide comes first so the dialog is gone before the update starts. ForceUpdate is passed
        // as the first argument.
        await _viewModel.TriggerInAppUpdateAsync(_viewModel.ForceUpdate, false);
    }

    private void OnUploaderStateChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Filters to the four uploader properties RefreshState reads, to avoid redundant redraws.
        if (e.PropertyName == nameof(DiagnoseUploader.State)
            || e.PropertyName == nameof(DiagnoseUploader.Progress)
            || e.PropertyName == nameof(DiagnoseUploader.TicketId)
            || e.PropertyName == nameof(DiagnoseUploader.ErrorMessage))
        {
            // Whatever thread raised the event, RefreshState runs on the dialog's UI thread.
            _dispatcher.TryEnqueue(RefreshState);
        }
    }

    /// <summary>
    /// Collapses every panel first and then reveals the one for the current state, so a panel left
    /// over from an earlier state or from the consent flow never stays visible.
    /// </summary>
    private void RefreshState()
    {
        // 所有 panel 默认隐藏
        IdlePanel.Visibility = Visibility.Collapsed;
        LoadingPanel.Visibility = Visibility.Collapsed;
        SuccessPanel.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Collapsed;
        ConsentPanel.Visibility = Visibility.Collapsed;
        if (MyTicketsPanelInline is not null) MyTicketsPanelInline.Visibility = Visibility.Collapsed;

        // 双栏 tab：只在 Idle 状态显示 tab strip；其他状态（loading/success/error）强制隐藏
        if (TabStrip is not null)
            TabStrip.Visibility = _uploader.State == DiagnoseUploader.StateKind.Idle ? Visibility.Visible : Visibility.Collapsed;

        // The consent panel is never chosen here; only OnPrimaryClick reveals it, and any later
        // uploader event collapses it again.
        switch (_uploader.State)
        {
            case DiagnoseUploader.StateKind.Idle:
                // 「我的工单」tab 显示工单列表，否则显示发送面板
                if (_isHistoryTab && MyTicketsPanelInline is not null)
                    MyTicketsPanelInline.Visibility = Visibility.Visible;
                else
                    IdlePanel.Visibility = Visibility.Visible;
                break;
            case DiagnoseUploader.StateKind.Loading:
            // A partial upload uses the same progress panel as a running one.
            case DiagnoseUploader.StateKind.Partial:
                LoadingPanel.Visibility = Visibility.Visible;
                LoadingProgress.Value = _uploader.Progress;
                // Progress is a fraction cast down to an int percentage: 0.456 shows as 45.
                LoadingPercent.Text = string.Format(L10n.L("diagnose/state/loading_progress"),
                    (int)(_uploader.Progress * 100));
                break;
            case DiagnoseUploader.StateKind.Success:
                SuccessPanel.Visibility = Visibility.Visible;
                TicketIdText.Text = _uploader.TicketId ?? "";
                SuccessBody.Text = string.Format(L10n.L("diagnose/state/success_body"),
                    _uploader.TicketId ?? "");
                break;
            case DiagnoseUploader.StateKind.Error:
                ErrorPanel.Visibility = Visibility.Visible;
                // Falls back to the generic error title when the uploader gives no message.
                ErrorMessageText.Text = _uploader.ErrorMessage ?? L10n.L("diagnose/state/error_title");
                var zip = _uploader.LastZipPath;
                // Shows only the file name of the local zip; the body stays empty when no zip path
                // was recorded.
                ErrorBody.Text = !string.IsNullOrEmpty(zip)
                    ? string.Format(L10n.L("diagnose/state/error_body"), Path.GetFileName(zip))
                    : "";
                break;
        }
    }

    // ===== 事件处理 =====

    // 邮箱快捷后缀：当邮箱里没有 @ 而且用户输入非空时，chip 条显示。
    // 点 chip → 追加所选后缀 → 隐藏 chip（文本里含 @ 了）。
    private void OnEmailChanged(object sender, TextChangedEventArgs e)
    {
        // Returns early if either control is missing.
        if (EmailSuffixScroller is null || EmailBox is null) return;
        var text = EmailBox.Text ?? string.Empty;
        // Only show scroller if user typed something AND no @ yet.
        EmailSuffixScroller.Visibility =
            !string.IsNullOrEmpty(text) && !text.Contains('@') ? Visibility.Visible : Visibility.Collapsed;
        // Clear any prior hint when user types; re-validate on submit.
        if (EmailHintText is not null) EmailHintText.Visibility = Visibility.Collapsed;
    }

    private void OnEmailSuffixClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button btn) return;
        if (btn.Tag is not string suffix || EmailBox is null) return;
        // Appends the button's Tag text verbatim. Setting Text raises TextChanged, and
        // OnEmailChanged then re-evaluates the chip row.
        EmailBox.Text = (EmailBox.Text ?? string.Empty) + suffix;
        if (EmailSuffixScroller is not null) EmailSuffixScroller.Visibility = Visibility.Collapsed;
        // Returns focus to the box so the user can keep typing after choosing a suffix.
        EmailBox.Focus(FocusState.Programmatic);
    }

    // ===== 双栏 Tab 切换 =====

    private void OnTabSendClick(object sender, RoutedEventArgs __)
    {
        // Only flips the tab flag and redraws; any text typed in the send panel is kept.
        _isHistoryTab = false;
        UpdateTabButtonStyles();
        RefreshState();
    }

    /// <summary>
    /// Reached from the success panel. Resetting first puts the uploader back to Idle, because
    /// RefreshState shows the ticket list only in the Idle state.
    /// </summary>
    private void OnViewHistoryAfterSendClick(object sender, RoutedEventArgs __)
    {
        // Reset uploader state (会把 Success → Idle), 然后切到 history tab。
        try { _uploader?.Reset(); } catch { /* shutting down */ }
        // Forwards the original sender and args; the history handler ignores both.
        OnTabHistoryClick(sender, __);
    }

    private void OnTabHistoryClick(object sender, RoutedEventArgs __)
    {
        _isHistoryTab = true;
        UpdateTabButtonStyles();
        // Subscribes the panel's events on the first visit only; see _myTicketsWired.
        if (MyTicketsPanelInline is not null && !_myTicketsWired)
        {
            MyTicketsPanelInline.TicketSelected += OnMyTicketSelected;
            MyTicketsPanelInline.RecoverByEmailRequested += OnRecoverByEmailRequested;
            // "Send new" from the ticket list behaves like a click on the send tab.
            MyTicketsPanelInline.SendNewRequested += (s, e) => OnTabSendClick(s, new RoutedEventArgs());
            _myTicketsWired = true;
        }
        RefreshState();
    }

    private void UpdateTabButtonStyles()
    {
        // New brushes are created on each call. The active tab gets activeBrush for both text and
        // underline; the inactive tab gets inactiveBrush text and a transparent border.
        var activeBrush = new SolidColorBrush(ColorHelper.FromArgb(0xFF, 0xFF, 0x6B, 0x00));
        var inactiveBrush = new SolidColorBrush(ColorHelper.FromArgb(0xFF, 0x71, 0x71, 0x7A));
        var transparentBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        if (TabSendButton is not null)
        {
            TabSendButton.Foreground = _isHistoryTab ? inactiveBrush : activeBrush;
            TabSendButton.BorderBrush = _isHistoryTab ? transparentBrush : activeBrush;
        }
        if (TabHistoryButton is not null)
        {
            TabHistoryButton.Foreground = _isHistoryTab ? activeBrush : inactiveBrush;
            TabHistoryButton.BorderBrush = _isHistoryTab ? activeBrush : transparentBrush;
        }
    }

    // 先 Hide 当前 dialog，Closed 触发后在下一个 dispatcher tick 再打开工单详情，
    // 避免两个 ContentDialog 同时存在。
    private void OnMyTicketSelected(object sender, MyTicketSummary t)
    {
        // Copies the selected ticket into a local so the deferred callback uses the ticket chosen
        // at click time.
        var pendingTicket = t;
        Logger.Log("GetHelpDialog", $"OnMyTicketSelected ticket={t.TicketId} — Hide() + defer child");

        // Declared before it is assigned so the lambda can refer to itself and unsubscribe.
        Windows.Foundation.TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs> onClosed = null!;
        onClosed = (_, _) =>
        {
            // Removes itself first so that any later close of this dialog doesn't open the ticket
            // thread again.
            Closed -= onClosed;
            Logger.Log("GetHelpDialog", "Closed fired, scheduling TicketThreadDialog on next dispatcher tick");
            // Queued instead of run inline so the child opens after this dialog's close has
            // finished.
            _dispatcher.TryEnqueue(
                Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal,
                async () =>
            {
                try
                {
                    // Uses the main window's root because this dialog is already closed. If no
                    // window content is available, the child is not opened and only a log line is
                    // written.
                    var xr = App.MainWindow?.Content?.XamlRoot;
                    if (xr is null)
                    {
                        Logger.Log("GetHelpDialog", "abort: MainWindow.Content.XamlRoot is null");
                        return;
                    }
                    Logger.Log("GetHelpDialog", $"creating TicketThreadDialog ticket={pendingTicket.TicketId}");
                    var threadDialog = new TicketThreadDialog(pendingTicket, xr);
                    // Themes and sizes the child before ShowAsync so it opens with its final look.
                    DialogHelper.ApplyOwnerTheme(threadDialog, null);
                    Helpers.DialogSizer.FitContentToViewport(threadDialog);
                    var result = await threadDialog.ShowAsync();
                    Logger.Log("GetHelpDialog", $"TicketThreadDialog closed result={result}");
                }
                catch (Exception exc)
                {
                    // The full exception and stack trace go to the log; the user sees only the
                    // localized fallback below.
                    Logger.Log("GetHelpDialog", $"TicketThreadDialog FAILED: {exc.GetType().Name} — {exc.Message}\n{exc.StackTrace}");
                    try
                    {
                        // 详情窗口打开失败：显示本地化提示，不直接暴露 .NET 异常类型名。
                        var xr2 = App.MainWindow?.Content?.XamlRoot;
                        if (xr2 is not null)
                        {
                            // Built in code with the same main-window root. Any failure while
                            // showing it is swallowed.
                            var fallback = new Microsoft.UI.Xaml.Controls.ContentDialog
                            {
                                Title = L10n.L("windows/help/open_failed_title"),
                                Content = L10n.L("windows/help/open_failed_body", exc.Message),
                                CloseButtonText = L10n.L("common/ok"),
                                XamlRoot = xr2,
                            };
                            DialogHelper.ApplyOwnerTheme(fallback, null);
                            await fallback.ShowAsync();
                        }
                    }
                    catch { /* shutting down */ }
                }
            });
        };
        // Subscribed before Hide so the Closed event raised by hiding is not missed.
        Closed += onClosed;
        Hide();
    }

    // 同 OnMyTicketSelected：Hide + Closed 后在下一个 dispatcher tick 打开 ClaimDialog。
    private void OnRecoverByEmailRequested(object sender, EventArgs __)
    {
        Logger.Log("GetHelpDialog", "OnRecoverByEmailRequested — Hide() + defer ClaimDialog");
        // Same self-removing Closed pattern as OnMyTicketSelected, but a failure here is only
        // logged with no user-facing dialog.
        Windows.Foundation.TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs> onClosed = null!;
        onClosed = (_, _) =>
        {
            Closed -= onClosed;
            _dispatcher.TryEnqueue(
                Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal,
                async () =>
            {
                try
                {
                    var xr = App.MainWindow?.Content?.XamlRoot;
                    if (xr is null) { Logger.Log("GetHelpDialog", "abort: MainWindow.Content.XamlRoot is null"); return; }
                    var claimDialog = new ClaimDialog(xr);
                    DialogHelper.ApplyOwnerTheme(claimDialog, null);
                    Helpers.DialogSizer.FitContentToViewport(claimDialog);
                    await claimDialog.ShowAsync();
                }
                catch (Exception exc) { Logger.Log("GetHelpDialog", $"ClaimDialog FAILED: {exc.GetType().Name} — {exc.Message}"); }
            });
        };
        Closed += onClosed;
        Hide();
    }

    // ===== 主按钮 · 发送诊断 =====

    private async void OnPrimaryClick(object sender, RoutedEventArgs e)
    {
        // Logs index and description length only, not the text itself.
        Logger.Log("GetHelpDialog", $"OnPrimaryClick: idx={CategoryCombo?.SelectedIndex} desc.len={DescriptionBox?.Text?.Length}");
        // Inline validation BEFORE consent / upload. Reveals TextBlock hint
        // instead of silently doing nothing. Rules:
        //  1) category MUST NOT be placeholder (SelectedIndex < 1).
        //  2) if category == 'other', description MUST be >= 4 chars (Trim'd).
        //  3) email MUST be present and well-formed.
        var idx = CategoryCombo?.SelectedIndex ?? -1;
        if (idx < 1)
        {
            if (ValidationHintText is not null)
            {
                ValidationHintText.Text = "⚠ " + L10n.L("diagnose/dialog/category_required_hint");
                ValidationHintText.Visibility = Visibility.Visible;
                ValidationHintText.FontSize = 14;
            }
            try { _viewModel?.ShowToast(L10n.L("diagnose/dialog/category_required_hint")); } catch { /* shutting down */ }
            Logger.Log("GetHelpDialog", "validation: category not chosen → blocked");
            return;
        }
        // Valid because combo index idx maps to CategoryItems[idx] (see the item loop in the
        // constructor).
        if (CategoryItems[idx].Key == "other")
        {
            // Length is measured after trimming: "  hi  " is 2 characters and is blocked, while
            // "abcd" passes.
            if ((DescriptionBox?.Text?.Trim().Length ?? 0) < 4)
            {
                if (ValidationHintText is not null)
                {
                    ValidationHintText.Text = "⚠ " + L10n.L("diagnose/dialog/description_required_hint");
                    ValidationHintText.Visibility = Visibility.Visible;
                    ValidationHintText.FontSize = 14;
                }
                try { _viewModel?.ShowToast(L10n.L("diagnose/dialog/description_required_hint")); } catch { /* shutting down */ }
                Logger.Log("GetHelpDialog", "validation: 'other' selected without description → blocked");
                return;
            }
        }

        // Clear any prior hint
        if (ValidationHintText is not null) ValidationHintText.Visibility = Visibility.Collapsed;

        // 邮箱必填，且需格式合法。
        var email = EmailBox?.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(email))
        {
            if (EmailHintText is not null)
            {
                EmailHintText.Text = "⚠ " + L10n.L("diagnose/dialog/email_required_hint");
                EmailHintText.Visibility = Visibility.Visible;
                EmailHintText.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(0xFF, 0xD3, 0x2F, 0x2F));
            }
            Logger.Log("GetHelpDialog", "validation: email empty (required) → blocked");
            // The empty-email case refocuses the box; the invalid-format case below does not.
            EmailBox?.Focus(FocusState.Programmatic);
            return;
        }
        if (!IsValidEmail(email))
        {
            if (EmailHintText is not null)
            {
                EmailHintText.Text = "⚠ " + L10n.L("diagnose/dialog/email_invalid_hint");
                EmailHintText.Visibility = Visibility.Visible;
                EmailHintText.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                    Windows.UI.Color.FromArgb(0xFF, 0xD3, 0x2F, 0x2F));
            }
            Logger.Log("GetHelpDialog", "validation: email format invalid → blocked");
            return;
        }
        // Clear any prior email hint
        if (EmailHintText is not null) EmailHintText.Visibility = Visibility.Collapsed;
        // Logs only whether an email was given, not the address.
        Logger.Log("GetHelpDialog", $"validation: passed, category={CategoryItems[idx].Key}, email_provided={!string.IsNullOrEmpty(email)}");

        try
        {
            // An inline consent sub-view must be granted before the
            // first upload, whenever the announcement changes or every 90 days.
            if (!HasValidConsent())
            {
                Logger.Log("GetHelpDialog", "consent: switching to inline ConsentPanel");
                // The tab strip and ticket list are not touched here; they keep whatever
                // visibility RefreshState last gave them.
                IdlePanel.Visibility = Visibility.Collapsed;
                LoadingPanel.Visibility = Visibility.Collapsed;
                SuccessPanel.Visibility = Visibility.Collapsed;
                ErrorPanel.Visibility = Visibility.Collapsed;
                ConsentPanel.Visibility = Visibility.Visible;
                return;
            }
            Logger.Log("GetHelpDialog", "send: consent valid, starting upload");
            await SendDiagnosticAsync();
            Logger.Log("GetHelpDialog", $"send: returned, state={_uploader.State}");
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "OnPrimaryClick crashed");
            try { _viewModel?.ShowToast(L10n.L("windows/help/diagnose_send_failed", ex.Message)); }
            catch { /* shutting down */ }
        }
    }

    // 用户在内联 Consent 面板点"同意并发送"：持久化授权 + 隐藏 Consent 面板 + 立即触发上传。
    private async void OnConsentAcceptClick(object sender, RoutedEventArgs e)
    {
        Logger.Log("GetHelpDialog", "consent: user accepted, persisting + sending");
        // Persisted before sending, so the next OnPrimaryClick passes HasValidConsent without
        // showing the panel again.
        GrantConsent();
        // Only the consent panel is collapsed. The uploader's state events then bring up the
        // progress panel through RefreshState.
        ConsentPanel.Visibility = Visibility.Collapsed;
        try
        {
            await SendDiagnosticAsync();
            Logger.Log("GetHelpDialog", $"send: returned (post-consent), state={_uploader.State}");
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "post-consent send crashed");
            try { _viewModel?.ShowToast(L10n.L("windows/help/diagnose_send_failed", ex.Message)); }
            catch { /* shutting down */ }
        }
    }

    // 用户拒绝授权：回到发送面板（未授权时不上传诊断材料）。
    private void OnConsentDeclineClick(object sender, RoutedEventArgs e)
    {
        Logger.Log("GetHelpDialog", "consent: user declined → back to Idle");
        // Nothing is persisted, so the next send shows the consent panel again.
        ConsentPanel.Visibility = Visibility.Collapsed;
        IdlePanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Reads the form controls again instead of taking values from OnPrimaryClick, because the
    /// consent path calls it later from a different handler.
    /// </summary>
    private async Task SendDiagnosticAsync()
    {
        // Capture the most recent Sentry event id (if any issue were captured
        // during this app session) so the diagnose report can reference the exact Sentry event.
        // Silent fail when Sentry SDK is disabled (no DSN) / not initialized yet.
        string? sentryEventId = null;
        try
        {
            // LastEventId is SentryId.Empty when no event was captured in this session, and then
            // no id is attached.
            var lastEventId = Sentry.SentrySdk.LastEventId;
            if (lastEventId != Sentry.SentryId.Empty)
            {
                sentryEventId = lastEventId.ToString();
            }
        }
        catch (Exception ex)
        {
            Logger.Log("GetHelpDialog", $"Sentry.LastEventId failed: {ex.Message}");
        }

        // Math.Max maps an unselected combo (-1) to the placeholder entry, whose key is "".
        var category = CategoryItems[Math.Max(0, CategoryCombo.SelectedIndex)].Key;
        // The description is sent untrimmed, unlike the email.
        var description = DescriptionBox.Text;
        var email = EmailBox?.Text?.Trim() ?? string.Empty;
        // Remember the last email typed by the user for next diagnose open.
        if (!string.IsNullOrEmpty(email))
        {
            // Saved before the upload starts, so the address is remembered even if the upload
            // fails.
            try { AppSettings.Instance.SetLastEmail(email); }
            catch { /* AppSettings dead-simple setter; ignore */ }
        }
        var scene = (string?)null;

        // 收集诊断输入（含 ViewModel 当前状态快照）。
        var inputs = DiagnoseUploader.GatherInputs(_viewModel, description, category, email, scene,
            sentryEventId, null);

        byte[] logBytes;
        try
        {
            // Reads the whole log file into memory.
            logBytes = File.ReadAllBytes(Helpers.Logger.FilePath);
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "read log failed");
            // A failed read substitutes a short UTF-8 placeholder so the upload still goes ahead
            // without the log.
            logBytes = System.Text.Encoding.UTF8.GetBytes("(log unavailable)");
        }

        // The outcome is reported through the uploader's state events, not through a return value.
        await _uploader.SendAsync(inputs, logBytes);
    }

    // ===== 复制日志（最近 200 行）=====

    private void OnCopyLogClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Copies only the last 200 log lines, not the full file.
            var text = Helpers.Logger.RecentLines(200);
            var package = new DataPackage();
            package.SetText(text);
            Clipboard.SetContent(package);
            _viewModel?.ShowToast(L10n.L("toast/log_copied_clipboard"));
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "copy log failed");
        }
        // The dialog closes whether or not the copy succeeded; a failure only reaches the log.
        Hide();
    }

    private async void OnEmailClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var subject = Uri.EscapeDataString(L10n.L("feedback/subject"));
            // body 顶部放 App 版本 / OS / 当前采集设备 3 行，方便直接定位环境。
            var firstLine = $"App: ElreRio v{AppVersion.Current}\nOS: {Environment.OSVersion}\nCapture: {_viewModel?.SelectedVideoDevice?.Name ?? "N/A"}";
            var descriptionText = (DescriptionBox.Text ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(descriptionText))
            {
                // Truncate to 1200 chars to keep the mailto: URL short.
                if (descriptionText.Length > 1200)
                    descriptionText = descriptionText[..1200] + "...";
                firstLine += "\n\nDetails:\n" + descriptionText;
            }
            // The localized body template wraps the environment block. Subject and body are
            // percent-escaped so line breaks and symbols survive in the mailto query.
            var body = Uri.EscapeDataString(L10n.L("feedback/email_body", firstLine));
            var mailto = $"mailto:support@studio-helpdesk.example?subject={subject}&body={body}";
            await Launcher.LaunchUriAsync(new Uri(mailto));
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "mailto failed");
        }
        // Runs even if launching the mail client threw.
        Hide();
    }

    private void OnOpenLogFolderClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens the folder that contains the log file. An empty directory name skips the
            // launch.
            var dir = Path.GetDirectoryName(Helpers.Logger.FilePath);
            if (!string.IsNullOrEmpty(dir))
            {
                // The path is quoted so folders with spaces reach explorer.exe as a single
                // argument.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = "\"" + dir + "\"",
                    UseShellExecute = true,
                });
            }
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "open folder failed");
        }
    }

    private void OnCopyTicketClick(object sender, RoutedEventArgs e)
    {
        // Copies nothing when the uploader has no ticket id.
        var id = _uploader.TicketId;
        if (!string.IsNullOrEmpty(id))
        {
            var package = new DataPackage();
            package.SetText(id);
            Clipboard.SetContent(package);
        }
    }

    private async void OnErrorMailtoClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Uses the full local zip path, or "(unknown)" when none was recorded.
            var zipName = _uploader.LastZipPath ?? "(unknown)";
            var subject = Uri.EscapeDataString(L10n.L("diagnose/state/error_mail_subject"));
            var body = Uri.EscapeDataString(
                $"Hi support team,\n\nMy diagnostic upload failed.\nLocal file: {zipName}\n\nIssue: {DescriptionBox.Text}\n\n— Sent from ElreRio (Windows)");
            await Launcher.LaunchUriAsync(new Uri($"mailto:support@studio-helpdesk.example?subject={subject}&body={body}"));
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "error mailto failed");
        }
    }

    /// <summary>
    /// Re-sends with the current field values straight from the error panel, without repeating
    /// OnPrimaryClick's validation or consent check.
    /// </summary>
    private async void OnRetryClick(object sender, RoutedEventArgs e)
    {
        await SendDiagnosticAsync();
    }

    // 轻量邮箱客户端校验：单 '@'、域名段非空、顶级域 >= 2 字符。不强制大小写，长度 <= 254。
    private static bool IsValidEmail(string s)
    {
        // Rejects blank input and anything over 254 characters before the regex runs.
        if (string.IsNullOrWhiteSpace(s) || s.Length > 254) return false;
        return System.Text.RegularExpressions.Regex.IsMatch(
            s.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]{2,}$");
    }

    // ===== 内联诊断日志查看器 =====

    private bool _inlineLogVisible;

    /// <summary>
    /// 「查看日志」按钮 → 内联 expandable 日志面板。
    /// 点击切换：折叠时展开并拉最新 120 行；展开时折叠 + 按钮文本归位。
    /// 日志读取走线程池；构建号走 assembly attribute。
    /// </summary>
    private async void OnToggleInlineLogClick(object sender, RoutedEventArgs e)
    {
        // A second click collapses the panel and restores the button label and icon, without
        // reading the log again.
        if (_inlineLogVisible)
        {
            InlineLogPanel.Visibility = Visibility.Collapsed;
            ViewLogText.Text = L10n.L("diagnose/dialog/view_log");
            ViewLogIcon.Glyph = "\uE7B3";
            _inlineLogVisible = false;
            return;
        }

        try
        {
            // File reading and splitting run on the thread pool, keeping the UI responsive with
            // large logs.
            await Task.Run(() =>
            {
                var logPath = Helpers.Logger.FilePath;
                string fullText;
                // A missing file gives an empty tail, shown as "(empty)"; a read error shows a
                // placeholder line instead.
                try { fullText = File.Exists(logPath) ? File.ReadAllText(logPath) : string.Empty; }
                catch { fullText = "(failed to read log)"; }

                // Splits on '\n' only, so a trailing newline yields an empty last element that
                // counts among the 120 kept lines.
                var allLines = fullText.Split('\n');
                var tail = allLines.Length > 120 ? allLines[^120..] : allLines;
                var lastTail = string.Join("\n", tail);

                // Build info 作为 header 副标题
                var ver = AppVersion.Current;
                var buildLine = $"v{ver} · {GetInformationalVersion()}";

                // Uses the control's own DispatcherQueue to get back to the UI thread from inside
                // Task.Run.
                DispatcherQueue.TryEnqueue(() =>
                {
                    InlineLogHeader.Text = "📜 " + L10n.L("diagnose/dialog/log_inline_header");
                    InlineLogBuild.Text = buildLine;
                    InlineLogContent.Text = lastTail.Length == 0 ? "(empty)" : lastTail;
                    InlineLogPanel.Visibility = Visibility.Visible;
                    ViewLogText.Text = L10n.L("diagnose/dialog/hide_log");
                    ViewLogIcon.Glyph = "\uED1A";
                });
            });
            // Set only after the background work returns without throwing, so a failed read leaves
            // the toggle collapsed.
            _inlineLogVisible = true;
        }
        catch (Exception exc)
        {
            Logger.Error("GetHelpDialog", exc, "inline-log toggle failed");
        }
    }

    /// <summary>
    /// Returns "?" when the attribute is missing or reflection throws, so the log header always has
    /// a value.
    /// </summary>
    private static string GetInformationalVersion()
    {
        try
        {
            var attr = System.Reflection.Assembly.GetExecutingAssembly()
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
            return attr?.InformationalVersion ?? "?";
        }
        catch { return "?"; }
    }
}
