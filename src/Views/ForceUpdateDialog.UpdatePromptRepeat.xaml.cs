/*
 * Shows an update prompt that the user cannot dismiss, in either a forced-update mode or a
 * deprecated-version mode, each built by its own static factory. Both factories fill the same
 * template, attach the same two handlers and then await display. The primary button opens the
 * stored link and cancels its own click, so the dialog stays open. The closing handler blocks
 * every close in deprecated mode and allows only a Primary result in forced mode.
 */
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using System;
using System.Threading.Tasks;
using Windows.System;

namespace SelvoNor.Views;

public sealed partial class ForceUpdateDialog : ContentDialog
{
    /// <summary>
    /// Link opened by the primary button; it is launched only if it parses as an absolute URI.
    /// </summary>
    private string _updateUrl = "";
    /// <summary>
    /// Chooses the closing rule in OnDialogClosing: true blocks every close, false allows only a
    /// Primary result.
    /// </summary>
    private bool _isDeprecatedMode = false;

    public ForceUpdateDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 显示强制更新弹窗（不可关闭，只能更新）。
    /// </summary>
    public static async Task ShowForceUpdate(
        Microsoft.UI.Xaml.XamlRoot xamlRoot,
        string url,
        string message,
        string releaseNotes = "")
    {
        // The constructor runs before this initializer, so TitleText already exists when the
        // nested initializer sets its Text.
        var dialog = new ForceUpdateDialog
        {
            XamlRoot = xamlRoot,
            _updateUrl = url,
            _isDeprecatedMode = false,
            Title = SelvoNor.Helpers.L10n.L("update/force_title"),
            PrimaryButtonText = SelvoNor.Helpers.L10n.L("update/force_button"),
            TitleText = { Text = SelvoNor.Helpers.L10n.L("update/force_title") }
        };

        // A null or empty message falls back to the localized default, but a whitespace-only
        // message is shown as given.
        dialog.MessageText.Text = string.IsNullOrEmpty(message) ? SelvoNor.Helpers.L10n.L("update/force_message") : message;

        // 处理更新日志
        dialog.SetReleaseNotes(releaseNotes);

        // Both handlers are attached before the dialog is shown, so they apply from the first
        // display.
        dialog.Closing += dialog.OnDialogClosing;
        dialog.PrimaryButtonClick += dialog.OnPrimaryButtonClick;

        await Helpers.DialogHelper.ShowAsync(dialog);
    }

    /// <summary>
    /// 显示废弃版本提示。
    /// </summary>
    public static async Task ShowDeprecated(
        Microsoft.UI.Xaml.XamlRoot xamlRoot,
        string message,
        string supportUrl,
        string releaseNotes = "")
    {
        // In this mode the primary button, labelled download, opens supportUrl.
        var dialog = new ForceUpdateDialog
        {
            XamlRoot = xamlRoot,
            _isDeprecatedMode = true,
            _updateUrl = supportUrl,
            Title = SelvoNor.Helpers.L10n.L("update/deprecated_title"),
            PrimaryButtonText = SelvoNor.Helpers.L10n.L("update/download"),
            TitleText = { Text = SelvoNor.Helpers.L10n.L("update/deprecated_title") }
        };

        dialog.MessageText.Text = string.IsNullOrEmpty(message) ? SelvoNor.Helpers.L10n.L("update/deprecated_message") : message;

        // 处理更新日志
        dialog.SetReleaseNotes(releaseNotes);

        dialog.Closing += dialog.OnDialogClosing;
        dialog.PrimaryButtonClick += dialog.OnPrimaryButtonClick;

        await Helpers.DialogHelper.ShowAsync(dialog);
    }

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // 打开更新/支持链接（阻止 ContentDialog 默认关闭行为）
        if (Uri.TryCreate(_updateUrl, UriKind.Absolute, out var uri))
        {
            // The launch result is discarded, so a failed launch is never reported.
            _ = Windows.System.Launcher.LaunchUriAsync(uri);
        }
        // Cancelling the click keeps the dialog open, so the user can press the button again.
        args.Cancel = true;
    }

    private void OnDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // 废弃模式：始终取消关闭。
        if (_isDeprecatedMode)
        {
            args.Cancel = true;
            return;
        }

        // 强制升级模式：仅允许主按钮结果关闭
        if (args.Result != ContentDialogResult.Primary)
        {
            // For example, Escape gives a None result, so the close is cancelled.
            args.Cancel = true;
        }
    }

    /// <summary>
    /// 设置当前版本的更新亮点。
    /// 无内容时隐藏区块。
    /// </summary>
    private void SetReleaseNotes(string releaseNotes)
    {
        ReleaseNotesText.Text = releaseNotes;
        // Whitespace-only notes such as " " are still assigned but collapse the block.
        ReleaseNotesText.Visibility = string.IsNullOrWhiteSpace(releaseNotes)
            ? Microsoft.UI.Xaml.Visibility.Collapsed
            : Microsoft.UI.Xaml.Visibility.Visible;
    }
}
