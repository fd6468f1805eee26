/*
 * Runs a help dialog that collects a problem category, a description and a required email, checks
 * diagnostic-upload consent, and passes these inputs and the log file to a DiagnoseUploader. The
 * uploader's property changes are posted to the UI thread. There, RefreshState shows one panel for
 * the current upload state, or the ticket history panel when the history tab is active and the
 * uploader is Idle. Consent is stored in AppSettings as a version string and a UTC timestamp; if
 * either is missing or too old, the form is replaced by an inline consent panel before any send.
 * Fallback buttons copy the log, open its folder or start a mail. Opening an old ticket or the
 * email recovery dialog first hides this dialog, and the child dialog opens only after Closed
 * fires.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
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
using Windows.Foundation;
using Windows.Storage;

namespace SelvoNor.Views;

public sealed partial class GetHelpDialog : ContentDialog, INotifyPropertyChanged
{
    /// <summary>
    /// Created for each dialog with the view model's access-token provider. Its State chooses the
    /// panel in RefreshState, and its TicketId and LastZipPath fill the success and error panels.
    /// </summary>
    private readonly DiagnoseUploader _uploader;
    /// <summary>
    /// May be null: every use goes through ?., so toasts are skipped and the capture device name
    /// falls back to N/A.
    /// </summary>
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Holds the queue of the thread that ran the constructor; uploader events and deferred child
    /// dialogs are posted back onto it.
    /// </summary>
    private readonly DispatcherQueue _dispatcher;

    // Diagnostic-upload consent persistence; consent is requested again after 90 days.
    private const string ConsentVersion = "1.0";
    /// <summary>
    /// A stored version different from ConsentVersion counts as no consent, whatever the timestamp
    /// says.
    /// </summary>
    private const string KeyConsentVersion = "ccdp.consent.version";
    private const string KeyConsentGrantedAt = "ccdp.consent.granted_at";
    /// <summary>
    /// Checked in HasValidConsent with a strict less-than: consent granted 89 days ago passes, and
    /// consent granted 90 days ago or earlier is asked for again.
    /// </summary>
    private static readonly TimeSpan ConsentValidity = TimeSpan.FromDays(90);

    // Index 0 is the "choose a category" placeholder.
    private static readonly (string Key, string Title)[] CategoryItems =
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
        ("ui-bug", "diagnose/category/ui_bug"),
        ("other", "diagnose/category/other"),
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// InitializeComponent must run first because every later line sets text on generated controls.
    /// The uploader subscription is attached last, once all controls that RefreshState touches
    /// exist.
    /// </summary>
    public GetHelpDialog(MainViewModel viewModel, XamlRoot xamlRoot)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // A null view model gives both the uploader and the shared tickets client a null token
        // provider.
        _uploader = new DiagnoseUploader(viewModel?.AccessTokenProvider);
        // Let MyTicketsClient reuse the same MainViewModel access-token provider.
        MyTicketsClient.Instance.ConfigureAccessTokenProvider(viewModel?.AccessTokenProvider);
        _dispatcher = DispatcherQueue.GetForCurrentThread();
        // The caller's XamlRoot is required before ShowAsync can display a ContentDialog in WinUI.
        XamlRoot = xamlRoot;

        Title = L10n.L("diagnose/dialog/title");
        CloseButtonText = L10n.L("diagnose/dialog/cancel");

        DescriptionLabel.Text = L10n.L("diagnose/dialog/description_label");
        DescriptionBox.PlaceholderText = L10n.L("diagnose/dialog/description_label");
        // 邮箱必填
        EmailLabel.Text = "✉️ " + L10n.L("diagnose/dialog/email_required");
        EmailBox.PlaceholderText = L10n.L("diagnose/dialog/email_placeholder");
        // 默认填上次输入的邮箱（首次打开时为空，用户输一次下次自动回填）
        var lastEmail = AppSettings.Instance.GetLastEmail();
        if (!string.IsNullOrEmpty(lastEmail))
        {
            EmailBox.Text = lastEmail;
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

        // Combo item 0 is the localized prompt, and items 1 to n follow CategoryItems 1 to n, so
        // SelectedIndex indexes CategoryItems directly; for example, index 3 selects
        // "audio-distortion".
        CategoryCombo.Items.Add(L10n.L("diagnose/dialog/category_label"));
        for (int i = 1; i < CategoryItems.Length; i++)
        {
            CategoryCombo.Items.Add(L10n.L(CategoryItems[i].Title));
        }
        // Starting on the prompt forces an explicit choice, because OnPrimaryClick blocks any
        // index below 1.
        CategoryCombo.SelectedIndex = 0;

        LoadingTitle.Text = L10n.L("diagnose/state/loading");
        SuccessTitle.Text = L10n.L("diagnose/state/success_title");
        CopyTicketText.Text = L10n.L("diagnose/state/success_copy");
        ViewHistoryAfterSendText.Text = L10n.L("diagnose/state/success_view_history");
        ErrorTitle.Text = L10n.L("diagnose/state/error_title");
        ErrorOpenFolderText.Text = L10n.L("diagnose/state/error_open_folder");
        ErrorMailtoText.Text = L10n.L("diagnose/state/error_mailto");
        RetryText.Text = L10n.L("diagnose/state/error_retry");

        // Consent panel content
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
        ConsentDeclineText.Text = L10n.L("diagnose/dialog/cancel");
        ConsentAcceptText.Text = L10n.L("diagnose/consent/agree_send");

        _uploader.PropertyChanged += OnUploaderStateChanged;
    }

    /// <summary>Returns true if the user has accepted the diagnostic-upload consent
    /// (current version) within the last 90 days.</summary>
    public static bool HasValidConsent()
    {
        var settings = AppSettings.Instance;
        // A missing version key reads as null and fails this comparison, so the timestamp is never
        // parsed in that case.
        if (settings.Get<string>(KeyConsentVersion, null) != ConsentVersion) return false;
        var visitedAt = settings.Get<string>(KeyConsentGrantedAt, null);
        if (string.IsNullOrEmpty(visitedAt)) return false;
        // A timestamp that cannot be parsed counts as no consent.
        if (!DateTime.TryParse(visitedAt, out var granted)) return false;
        // Converting to UTC before subtracting keeps the result independent of how the string was
        // parsed; a grant 30 days ago gives 30 days and passes, while one 120 days ago fails.
        return DateTime.UtcNow - granted.ToUniversalTime() < ConsentValidity;
    }

    /// <summary>Saves the user's consent acceptance to AppSettings.</summary>
    public static void GrantConsent()
    {
        // Both keys are needed, because HasValidConsent rejects a record missing either one.
        AppSettings.Instance.Set(KeyConsentVersion, ConsentVersion);
        // The round-trip "O" format keeps the UTC marker, so HasValidConsent parses back the same
        // instant.
        AppSettings.Instance.Set(KeyConsentGrantedAt, DateTime.UtcNow.ToString("O"));
    }

    /// <summary>
    /// May run on whatever thread the uploader raises its event on, so it only filters property
    /// names and posts RefreshState to the UI queue. Changes to other properties, such as
    /// LastZipPath, trigger no refresh on their own.
    /// </summary>
    private void OnUploaderStateChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(DiagnoseUploader.State)
            or nameof(DiagnoseUploader.Progress)
            or nameof(DiagnoseUploader.TicketId)
            or nameof(DiagnoseUploader.ErrorMessage))
        {
            _dispatcher.TryEnqueue(RefreshState);
        }
    }

    /// <summary>
    /// Collapses every panel first and then shows one for the current state, so the result never
    /// depends on what was visible before. Loading and Partial share the loading view.
    /// </summary>
    private void RefreshState()
    {
        // Also hide ConsentPanel when transitioning states
        IdlePanel.Visibility = Visibility.Collapsed;
        LoadingPanel.Visibility = Visibility.Collapsed;
        SuccessPanel.Visibility = Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Collapsed;
        ConsentPanel.Visibility = Visibility.Collapsed;

        // Hide history panel; it is shown again only for the Idle state on the history tab
        if (MyTicketsPanelInline is not null) MyTicketsPanelInline.Visibility = Visibility.Collapsed;

        // Tab strip visible only when uploader is Idle (so user can switch tabs without
        // interrupting an in-flight upload or losing the success/error result)
        if (TabStrip is not null)
        {
            TabStrip.Visibility = _uploader.State == DiagnoseUploader.StateKind.Idle
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        switch (_uploader.State)
        {
            case DiagnoseUploader.StateKind.Idle:
                // In Idle, the history tab replaces the form. If the history panel is null, the
                // form shows even on the history tab.
                if (_isHistoryTab && MyTicketsPanelInline is not null)
                    MyTicketsPanelInline.Visibility = Visibility.Visible;
                else
                    IdlePanel.Visibility = Visibility.Visible;
                break;

            case DiagnoseUploader.StateKind.Loading:
            case DiagnoseUploader.StateKind.Partial:
                LoadingPanel.Visibility = Visibility.Visible;
                LoadingProgress.Value = _uploader.Progress;
                // Progress is treated as a fraction: 0.42 formats as 42. The int cast truncates,
                // so 0.999 shows 99.
                LoadingPercent.Text = string.Format(L10n.L("diagnose/state/loading_progress"), (int)(_uploader.Progress * 100));
                break;

            case DiagnoseUploader.StateKind.Success:
                SuccessPanel.Visibility = Visibility.Visible;
                // A null ticket id becomes empty text, so string.Format still gets a value.
                TicketIdText.Text = _uploader.TicketId ?? "";
                SuccessBody.Text = string.Format(L10n.L("diagnose/state/success_body"), _uploader.TicketId ?? "");
                break;

            case DiagnoseUploader.StateKind.Error:
                ErrorPanel.Visibility = Visibility.Visible;
                // Without an uploader message, the error title is reused. The body names only the
                // zip file, without its folder, and stays empty when no zip path was recorded.
                ErrorMessageText.Text = _uploader.ErrorMessage ?? L10n.L("diagnose/state/error_title");
                ErrorBody.Text = !string.IsNullOrEmpty(_uploader.LastZipPath)
                    ? string.Format(L10n.L("diagnose/state/error_body"), Path.GetFileName(_uploader.LastZipPath!))
                    : "";
                break;
        }
    }

    // ========= EmailBox 后缀辅助 =========

    private void OnEmailChanged(object sender, TextChangedEventArgs e)
    {
        if (EmailSuffixScroller is null || EmailBox is null) return;
        var text = EmailBox.Text ?? string.Empty;
        // 已经输入 @ 就隐藏后缀tag
        EmailSuffixScroller.Visibility = string.IsNullOrEmpty(text) || text.Contains('@')
            ? Visibility.Collapsed
            : Visibility.Visible;
        // Any edit hides the email hint that OnPrimaryClick shows; it appears again only after the
        // next blocked send.
        if (EmailHintText is not null)
            EmailHintText.Visibility = Visibility.Collapsed;
    }

    private void OnEmailSuffixClick(object sender, RoutedEventArgs e)
    {
        if (sender is Microsoft.UI.Xaml.Controls.Button btn && btn.Tag is string suffix
            && EmailBox is not null)
        {
            EmailBox.Text = (EmailBox.Text ?? string.Empty) + suffix;
            if (EmailSuffixScroller is not null)
                EmailSuffixScroller.Visibility = Visibility.Collapsed;
            // Focus goes back to the box so the user can keep typing after the click.
            EmailBox.Focus(FocusState.Programmatic);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: category, then a description for "other", then email presence,
    /// then email format. The first failure shows its hint and returns; only after all checks pass
    /// is consent checked and the upload started. Because this is async void, the try/catch keeps
    /// send exceptions from escaping to the dispatcher.
    /// </summary>
    private async void OnPrimaryClick(object sender, RoutedEventArgs e)
    {
        Logger.Log("GetHelpDialog", $"OnPrimaryClick: idx={CategoryCombo?.SelectedIndex} desc.len={DescriptionBox?.Text?.Length}");

        // Inline validation: category must be selected (not the placeholder),
        // and for "other" the Description must be ≥ 4 chars.
        int idx = CategoryCombo?.SelectedIndex ?? -1;
        // Index 0 is the prompt, and -1 means no selection or no combo, so both block the send.
        if (idx < 1)
        {
            if (ValidationHintText is not null)
            {
                ValidationHintText.Text = "⚠ " + L10n.L("diagnose/dialog/category_required_hint");
                ValidationHintText.Visibility = Visibility.Visible;
                ValidationHintText.FontSize = 14;
            }
            // The toast is best effort: an exception while showing it is swallowed, and the method
            // still returns.
            try { _viewModel?.ShowToast(L10n.L("diagnose/dialog/category_required_hint"), null); } catch { }
            Logger.Log("GetHelpDialog", "validation: category not chosen → blocked");
            return;
        }
        // Only "other" needs a description, and the trimmed length counts: "  ab  " (2 characters)
        // is blocked, "abcd" passes.
        if (CategoryItems[idx].Key == "other" && (DescriptionBox?.Text?.Trim().Length ?? 0) < 4)
        {
            if (ValidationHintText is not null)
            {
                ValidationHintText.Text = "⚠ " + L10n.L("diagnose/dialog/description_required_hint");
                ValidationHintText.Visibility = Visibility.Visible;
                ValidationHintText.FontSize = 14;
            }
            try { _viewModel?.ShowToast(L10n.L("diagnose/dialog/description_required_hint"), null); } catch { }
            Logger.Log("GetHelpDialog", "validation: 'other' selected without description → blocked");
            return;
        }
        if (ValidationHintText is not null)
            ValidationHintText.Visibility = Visibility.Collapsed;

        // 邮箱必填，且格式必须有效
        string emailVal = EmailBox?.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(emailVal))
        {
            if (EmailHintText is not null)
            {
                EmailHintText.Text = "⚠ " + L10n.L("diagnose/dialog/email_required_hint");
                EmailHintText.Visibility = Visibility.Visible;
                EmailHintText.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(0xFF, 0xD3, 0x2F, 0x2F));
            }
            Logger.Log("GetHelpDialog", "validation: email empty (required) → blocked");
            EmailBox?.Focus(FocusState.Programmatic);
            return;
        }
        // Format is checked by IsValidEmail. Unlike the empty case, focus is not moved.
        if (!IsValidEmail(emailVal))
        {
            if (EmailHintText is not null)
            {
                EmailHintText.Text = "⚠ " + L10n.L("diagnose/dialog/email_invalid_hint");
                EmailHintText.Visibility = Visibility.Visible;
                EmailHintText.Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(0xFF, 0xD3, 0x2F, 0x2F));
            }
            Logger.Log("GetHelpDialog", "validation: email format invalid → blocked");
            return;
        }
        if (EmailHintText is not null)
            EmailHintText.Visibility = Visibility.Collapsed;
        Logger.Log("GetHelpDialog", $"validation: passed, category={CategoryItems[idx].Key}, email_provided={!string.IsNullOrEmpty(emailVal)}");

        try
        {
            // Check consent — switch inline to ConsentPanel if not valid
            if (!HasValidConsent())
            {
                Logger.Log("GetHelpDialog", "consent: switching to inline ConsentPanel");
                // Hide other panels, show consent
                IdlePanel.Visibility = Visibility.Collapsed;
                LoadingPanel.Visibility = Visibility.Collapsed;
                SuccessPanel.Visibility = Visibility.Collapsed;
                ErrorPanel.Visibility = Visibility.Collapsed;
                ConsentPanel.Visibility = Visibility.Visible;
                // The send resumes only through OnConsentAcceptClick, which saves consent and
                // sends. OnConsentDeclineClick brings back the form instead.
                return;
            }

            Logger.Log("GetHelpDialog", "send: consent valid, starting upload");
            // Awaits the whole upload; panel changes during it arrive through
            // OnUploaderStateChanged, not from this method.
            await SendDiagnosticAsync();
            Logger.Log("GetHelpDialog", $"send: returned, state={_uploader.State}");
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "OnPrimaryClick crashed");
            // The failure is reported as a toast carrying the exception message, and the dialog
            // stays open.
            try { _viewModel?.ShowToast(L10n.L("windows/help/diagnose_send_failed", ex.Message), null); } catch { }
        }
    }

    /// <summary>
    /// Consent is saved before sending, so even if this upload fails, the next send within 90 days
    /// skips the consent panel.
    /// </summary>
    private async void OnConsentAcceptClick(object sender, RoutedEventArgs e)
    {
        Logger.Log("GetHelpDialog", "consent: user accepted, persisting + sending");
        GrantConsent();
        // Only the consent panel is hidden here; the loading view appears through RefreshState
        // when the uploader raises a State or Progress change.
        ConsentPanel.Visibility = Visibility.Collapsed;
        try
        {
            await SendDiagnosticAsync();
            Logger.Log("GetHelpDialog", $"send: returned (post-consent), state={_uploader.State}");
        }
        catch (Exception ex)
        {
            Logger.Error("GetHelpDialog", ex, "post-consent send crashed");
            try { _viewModel?.ShowToast(L10n.L("windows/help/diagnose_send_failed", ex.Message), null); } catch { }
        }
    }

    /// <summary>
    /// Nothing is saved, so the next send attempt shows the consent panel again.
    /// </summary>
    private void OnConsentDeclineClick(object sender, RoutedEventArgs e)
    {
        Logger.Log("GetHelpDialog", "consent: user declined → back to Idle");
        ConsentPanel.Visibility = Visibility.Collapsed;
        IdlePanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Reads the category, an optional Sentry event id, the email, the description and the whole
    /// log file, then hands them to the uploader. State changes during the upload reach the UI
    /// through OnUploaderStateChanged.
    /// </summary>
    private async Task SendDiagnosticAsync()
    {
        // Math.Max clamps -1 (no selection) to index 0, the prompt entry, so the array index stays
        // in range.
        string categoryKey = CategoryItems[Math.Max(0, CategoryCombo.SelectedIndex)].Key;
        // Attach Sentry's last event id when one exists; otherwise the field is left out.
        string? sentryEventId = null;
        // Reading from the SDK is wrapped, so a failure there is only logged and never stops the
        // send.
        try
        {
            var last = Sentry.SentrySdk.LastEventId;
            if (last != Sentry.SentryId.Empty)
                sentryEventId = last.ToString();
        }
        catch (Exception ex) { Logger.Log("GetHelpDialog", $"Sentry.LastEventId failed: {ex.Message}"); }

        string email = EmailBox?.Text?.Trim() ?? string.Empty;
        // 持久化本次输入的邮箱，下次打开时自动回填
        if (!string.IsNullOrEmpty(email))
        {
            // Saving is best effort and happens before the upload, so the email is remembered even
            // if the upload fails.
            try { AppSettings.Instance.SetLastEmail(email); } catch { }
        }
        var inputs = DiagnoseUploader.GatherInputs(_viewModel, DescriptionBox.Text, categoryKey, email, null, sentryEventId, null);
        byte[] logBytes;
        // The full log file is read into memory. If that fails, a short placeholder text is sent
        // instead, so the upload still goes ahead.
        try { logBytes = File.ReadAllBytes(Logger.FilePath); }
        catch (Exception ex) { Logger.Error("GetHelpDialog", ex, "read log failed"); logBytes = Encoding.UTF8.GetBytes("(log unavailable)"); }

        await _uploader.SendAsync(inputs, logBytes);
    }

    /// <summary>
    /// Copies the last 200 log lines and shows a toast. The dialog closes even if copying failed.
    /// </summary>
    private void OnCopyLogClick(object sender, RoutedEventArgs e)
    {
        // Fallback when the upload is not possible: the user can paste the log elsewhere.
        try
        {
            string log = Logger.RecentLines(200);
            var pkg = new DataPackage();
            pkg.SetText(log);
            Clipboard.SetContent(pkg);
            _viewModel?.ShowToast(L10n.L("toast/log_copied_clipboard"), null);
        }
        catch (Exception ex) { Logger.Error("GetHelpDialog", ex, "copy log failed"); }
        // Hide is outside the try, so the dialog closes whether or not the copy worked.
        Hide();
    }

    /// <summary>
    /// Builds a mailto URI from a localized subject and a body holding the app version, OS version
    /// and selected capture device. Both parts are escaped with Uri.EscapeDataString, so newlines
    /// and ampersands survive in the query. The dialog then closes.
    /// </summary>
    private async void OnEmailClick(object sender, RoutedEventArgs e)
    {
        try
        {
            string subject = Uri.EscapeDataString(L10n.L("feedback/subject"));
            string machine = $"App: ElreRio v{AppVersion.Current}\nOS: {Environment.OSVersion}\nCapture: {_viewModel?.SelectedVideoDevice?.Name ?? "N/A"}";
            string body = Uri.EscapeDataString(L10n.L("feedback/email_body", machine));
            await Windows.System.Launcher.LaunchUriAsync(new Uri($"mailto:support@helpdesk.example?subject={subject}&body={body}"));
        }
        catch (Exception ex) { Logger.Error("GetHelpDialog", ex, "mailto failed"); }
        Hide();
    }

    /// <summary>
    /// Opens the log directory in Explorer. The path is quoted, so a folder name with spaces stays
    /// one argument. The dialog stays open.
    /// </summary>
    private void OnOpenLogFolderClick(object sender, RoutedEventArgs e)
    {
        try
        {
            string? dir = Path.GetDirectoryName(Logger.FilePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Process.Start(new ProcessStartInfo { FileName = "explorer.exe", Arguments = $"\"{dir}\"", UseShellExecute = true });
            }
        }
        catch (Exception ex) { Logger.Error("GetHelpDialog", ex, "open folder failed"); }
    }

    /// <summary>
    /// Does nothing when no ticket id has been set yet.
    /// </summary>
    private void OnCopyTicketClick(object sender, RoutedEventArgs e)
    {
        string? id = _uploader.TicketId;
        if (!string.IsNullOrEmpty(id))
        {
            var pkg = new DataPackage();
            pkg.SetText(id);
            Clipboard.SetContent(pkg);
        }
    }

    /// <summary>
    /// Unlike OnEmailClick, the body names the local zip path and the typed description, and the
    /// dialog stays open so the retry button remains available.
    /// </summary>
    private async void OnErrorMailtoClick(object sender, RoutedEventArgs e)
    {
        try
        {
            string subject = Uri.EscapeDataString(L10n.L("diagnose/state/error_mail_subject"));
            string logPath = _uploader.LastZipPath ?? "(unknown)";
            string body = Uri.EscapeDataString(
                $"Hi support team,\n\nMy diagnostic upload failed.\nLocal file: {logPath}\n\nIssue: {DescriptionBox.Text}\n\n— Sent from ElreRio (Windows)");
            await Windows.System.Launcher.LaunchUriAsync(new Uri($"mailto:support@helpdesk.example?subject={subject}&body={body}"));
        }
        catch (Exception ex) { Logger.Error("GetHelpDialog", ex, "error mailto failed"); }
    }

    /// <summary>
    /// Reuses the category, description and email still in the form by calling SendDiagnosticAsync
    /// directly.
    /// </summary>
    private async void OnRetryClick(object sender, RoutedEventArgs e)
    {
        await SendDiagnosticAsync();
    }

    /// <summary>inline-log toggle 按钮处理函数 — 在当前 dialog 内部展开/折叠日志预览，
    /// 让用户能直接看到日志内容，不需要离开 dialog。</summary>
    private async void OnToggleInlineLogClick(object sender, RoutedEventArgs e)
    {
        // When the log is already showing, the click collapses it and restores the "view log"
        // label without reading the file.
        if (_inlineLogVisible)
        {
            InlineLogPanel.Visibility = Visibility.Collapsed;
            ViewLogText.Text = Helpers.L10n.L("diagnose/dialog/view_log");
            ViewLogIcon.Glyph = "\uE7B3";
            _inlineLogVisible = false;
            return;
        }

        try
        {
            // 异步读取日志末尾 120 行 + 版本信息
            string tail = string.Empty;
            string buildLine = string.Empty;
            // Reading and splitting the file run on a worker thread; control updates are posted
            // back through the dispatcher queue.
            await Task.Run(() =>
            {
                string p = Helpers.Logger.FilePath;
                string content = string.Empty;
                try { content = File.Exists(p) ? File.ReadAllText(p) : string.Empty; }
                catch { content = "(failed to read log)"; }
                string[] lines = content.Split('\n');
                tail = string.Join("\n", lines.Length > 120 ? lines[^120..] : lines);

                // 用户面版本字符串 + 程序集 informational version
                {
                    string uiVersion = Helpers.AppVersion.Current;
                    buildLine = $"v{uiVersion} · {GetInformationalVersion()}";
                }

                // A missing or empty file yields an empty tail, which displays as "(empty)". A
                // read failure displays its own message text instead.
                DispatcherQueue.TryEnqueue(() =>
                {
                    InlineLogHeader.Text = "📜 " + Helpers.L10n.L("diagnose/dialog/log_inline_header");
                    InlineLogBuild.Text = buildLine;
                    InlineLogContent.Text = tail.Length == 0 ? "(empty)" : tail;
                    InlineLogPanel.Visibility = Visibility.Visible;
                    ViewLogText.Text = Helpers.L10n.L("diagnose/dialog/hide_log");
                    ViewLogIcon.Glyph = "\uED1A";
                });
            });
            // The flag is set once Task.Run finishes, and the posted UI update may still be
            // waiting in the queue at that point.
            _inlineLogVisible = true;
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("GetHelpDialog", ex, "inline-log toggle failed");
        }
    }

    /// <summary>Reads AssemblyInformationalVersionAttribute at runtime (project-file value).</summary>
    private static string GetInformationalVersion()
    {
        try
        {
            var attr = System.Reflection.Assembly.GetExecutingAssembly()
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
            // Returns "?" when the attribute is absent or reflection throws.
            return attr?.InformationalVersion ?? "?";
        }
        catch { return "?"; }
    }

    // ========= Tab 切换 =========

    private bool _isHistoryTab = false;
    /// <summary>
    /// Set once the history panel's events are attached, so switching tabs repeatedly adds no
    /// duplicate handlers.
    /// </summary>
    private bool _myTicketsWired = false;
    /// <summary>
    /// Tracks which branch OnToggleInlineLogClick takes on the next click.
    /// </summary>
    private bool _inlineLogVisible = false;

    /// <summary>
    /// Only the flag and the tab styles change here; RefreshState then picks the panel from the
    /// flag and the uploader state.
    /// </summary>
    private void OnTabSendClick(object? sender, RoutedEventArgs e)
    {
        _isHistoryTab = false;
        UpdateTabButtonStyles();
        RefreshState();
    }

    /// <summary>The "查看历史记录" button on SuccessPanel: resets the uploader to Idle
    /// (history is only shown in the Idle state) and switches to the history tab.</summary>
    private void OnViewHistoryAfterSendClick(object? sender, RoutedEventArgs e)
    {
        // RefreshState shows history only in Idle, so the uploader is reset first. An exception
        // from Reset is ignored, and the tab switch still happens.
        try { _uploader?.Reset(); } catch { }
        OnTabHistoryClick(sender, e);
    }

    private void OnTabHistoryClick(object? sender, RoutedEventArgs e)
    {
        _isHistoryTab = true;
        UpdateTabButtonStyles();

        // Wire inline panel events on first switch (lazy — panel exists in XAML)
        if (MyTicketsPanelInline is not null && !_myTicketsWired)
        {
            MyTicketsPanelInline.TicketSelected += OnMyTicketSelected;
            MyTicketsPanelInline.RecoverByEmailRequested += OnRecoverByEmailRequested;
            // "Send new" from the history panel behaves exactly like clicking the send tab.
            MyTicketsPanelInline.SendNewRequested += (s, _) => OnTabSendClick(s, new RoutedEventArgs());
            _myTicketsWired = true;
        }

        RefreshState();
    }

    /// <summary>
    /// Creates new brushes on every call. The active tab gets the accent foreground and a matching
    /// border; the other tab gets the gray foreground and a transparent border.
    /// </summary>
    private void UpdateTabButtonStyles()
    {
        // Active = branded orange; inactive = neutral gray with no border
        var active = new SolidColorBrush(ColorHelper.FromArgb(0xFF, 0xFF, 0x6B, 0x00));  // #FF6B00
        var inactive = new SolidColorBrush(ColorHelper.FromArgb(0xFF, 0x71, 0x71, 0x7A));
        var transparent = new SolidColorBrush(Colors.Transparent);

        if (TabSendButton is not null)
        {
            TabSendButton.Foreground = _isHistoryTab ? inactive : active;
            TabSendButton.BorderBrush = _isHistoryTab ? transparent : active;
        }
        if (TabHistoryButton is not null)
        {
            TabHistoryButton.Foreground = _isHistoryTab ? active : inactive;
            TabHistoryButton.BorderBrush = _isHistoryTab ? active : transparent;
        }
    }

    // When the user opens an old ticket from history, show its messages in a
    // TicketThreadDialog. This dialog is hidden first; the child opens after Closed fires.
    private void OnMyTicketSelected(object? sender, MyTicketSummary t)
    {
        Logger.Log("GetHelpDialog", $"OnMyTicketSelected ticket={t.TicketId} — Hide() + defer child");
        // The handler is held in a variable so it can remove itself from Closed.
        TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs>? onClosed = null;
        onClosed = (s, args) =>
        {
            // Unsubscribing first means a later close of this dialog does not open the thread
            // dialog again.
            Closed -= onClosed;
            Logger.Log("GetHelpDialog", "Closed fired, scheduling TicketThreadDialog on next dispatcher tick");
            // Opening waits for a later dispatcher item after Closed, because WinUI allows only
            // one ContentDialog to be open at a time.
            _dispatcher.TryEnqueue(DispatcherQueuePriority.Normal, async () =>
            {
                try
                {
                    // The child uses the main window's root rather than this dialog's, since this
                    // dialog has closed.
                    var xamlRoot = App.MainWindow?.Content?.XamlRoot;
                    if (xamlRoot == null) { Logger.Log("GetHelpDialog", "abort: MainWindow.Content.XamlRoot is null"); return; }

                    Logger.Log("GetHelpDialog", $"creating TicketThreadDialog ticket={t.TicketId}");
                    var thread = new TicketThreadDialog(t, xamlRoot);
                    DialogHelper.ApplyOwnerTheme(thread);
                    var result = await thread.ShowAsync();
                    Logger.Log("GetHelpDialog", $"TicketThreadDialog closed result={result}");
                }
                catch (Exception ex)
                {
                    Logger.Log("GetHelpDialog", $"TicketThreadDialog FAILED: {ex.GetType().Name} — {ex.Message}\n{ex.StackTrace}");
                    // If the error dialog also fails to show, that exception is dropped.
                    try
                    {
                        var xamlRoot = App.MainWindow?.Content?.XamlRoot;
                        if (xamlRoot != null)
                        {
                            var errDlg = new ContentDialog
                            {
                                Title = Helpers.L10n.L("windows/help/open_failed_title"),
                                Content = Helpers.L10n.L("windows/help/open_failed_body", ex.Message),
                                CloseButtonText = Helpers.L10n.L("common/ok"),
                                XamlRoot = xamlRoot,
                            };
                            DialogHelper.ApplyOwnerTheme(errDlg);
                            await errDlg.ShowAsync();
                        }
                    }
                    catch { }
                }
            });
        };
        // Subscribing before Hide ensures the handler is attached when Closed fires.
        Closed += onClosed;
        Hide();
    }

    // "通过邮箱找回工单" → opens ClaimDialog after this dialog has closed.
    private void OnRecoverByEmailRequested(object? sender, EventArgs e)
    {
        // Uses the same hide-then-open pattern as OnMyTicketSelected, but a failure here is only
        // logged, with no error dialog.
        Logger.Log("GetHelpDialog", "OnRecoverByEmailRequested — Hide() + defer ClaimDialog");
        TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs>? onClosed = null;
        onClosed = (s, args) =>
        {
            Closed -= onClosed;
            _dispatcher.TryEnqueue(DispatcherQueuePriority.Normal, async () =>
            {
                try
                {
                    var xamlRoot = App.MainWindow?.Content?.XamlRoot;
                    if (xamlRoot == null) { Logger.Log("GetHelpDialog", "abort: MainWindow.Content.XamlRoot is null"); return; }

                    var claim = new ClaimDialog(xamlRoot);
                    DialogHelper.ApplyOwnerTheme(claim);
                    await claim.ShowAsync();
                }
                catch (Exception ex) { Logger.Log("GetHelpDialog", $"ClaimDialog FAILED: {ex.GetType().Name} — {ex.Message}"); }
            });
        };
        Closed += onClosed;
        Hide();
    }

    private static bool IsValidEmail(string? s)
    {
        // Whitespace-only input and input over 254 characters fail before the regex runs; the
        // length is measured on the untrimmed string.
        if (string.IsNullOrWhiteSpace(s) || s.Length > 254) return false;
        // Reasonable RFC 5322 'mailbox' approximation: <local>@<host>.<tld>
        return System.Text.RegularExpressions.Regex.IsMatch(
            s.Trim(),
            @"^[^@\s]+@[^@\s]+\.[^@\s]{2,}$");
    }
}
