/*
 * Handles two buttons: one builds a diagnostic feedback report and shows its package path, the
 * other exports logs to a chosen .zip with live progress. Export first checks the session and
 * recovery state. It then runs CopyLogsAsync, whose samples set _activePhase, StatusText and
 * Progress. The copy races a 45-minute delay, and _cts is cancelled if the delay wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI;
using Microsoft.Win32;

namespace SelvoNor.Views
{
public sealed partial class HubFirmwareWindow : Window {
private async void OnSendFeedback(object sender, RoutedEventArgs args) {
        try {
        string package = Path.Combine(Path.GetTempPath(), $"ElreRio-hub-diag-latest.zip");
    // Falls back to "toph" when no device environment is detected from _status.
    string deviceEnv = HubFirmwareClient.DetectedDeviceEnv(_status) ?? "toph";
    JsonNode report = await _client.CreateFeedbackReportAsync("", "", "", deviceEnv);
        string diagPackage = HubFirmwareClient.Text(report, "diagnostic_package_path");
        // Uses the report's package path only if that file exists; otherwise it uses the fixed
        // name in the temp folder.
        string outPackage = File.Exists(diagPackage) ? diagPackage : package;
        // Keeps at most the first 1024 characters before trimming, so a 1500-character path shows
        // only its first 1024.
        string safePackage = (outPackage.Length <= 1024 ? outPackage : outPackage[..1024]).Trim();
    string val = (safePackage.Length > 0) ? safePackage : "package path unavailable";
        TextBlock content = new TextBlock {
            Text = string.Format(L("copyied_msg"), val),
            TextWrapping = TextWrapping.Wrap,
            IsTextSelectionEnabled = true
        };
        try {
            DataPackage dp = new DataPackage();
            dp.SetText(val);
            Clipboard.SetContent(dp);
        } catch {
            // Clipboard may be unavailable in some environments; path stays visible.
        }
        ContentDialog dialog = new ContentDialog {
            Title = L("copyied_msg_title"),
            Content = content,
            CloseButtonText = L("close"),
            XamlRoot = Root.XamlRoot
        };
        await dialog.ShowAsync();
    } catch (Exception ex) {
            // Any failure here, including the dialog, becomes a friendly message instead of an
            // unhandled async void exception.
            await Dialog(FriendlyErrorService.GetUserMessage(ex.Message, "hub_firmware"));
    }
}

private async void OnExport(object sender, RoutedEventArgs args)
{
    try
    {
        // A true result means credentials need a restart, so no file is picked.
        bool restartRequired = await _client.EnsureCurrentSessionAsync();
        if (restartRequired)
        {
            ReportCredentialRestart();
            return;
        }
        if (_client.RecoveryRequired)
        {
            ShowError(new HubFirmwareException("RECOVERY_REQUIRED"));
            return;
        }

        string path = await LocalPickerService.PickSingleFilePathAsync(this, new[] { ".zip" });
        if (string.IsNullOrWhiteSpace(path))
        {
            StatusText.Text = L("export_cancelled");
            return;
        }

        // A sample updates the UI only while done is false. It starts true if a download is
        // already active, which skips the first sample's UI update. After that, it reflects
        // whether the previous sample was "complete".
        bool done = _client.ActiveDownload;
        int percent = 0;
        Task copy = _client.CopyLogsAsync(
            path,
            sample =>
            {
                _activePhase = HubFirmwareClient.Text(sample, "phase");
                if (!done)
                {
                    // A missing, non-integer or non-positive total gives 0, which leaves percent
                    // unchanged. Values above int.MaxValue are clamped.
                    int total = sample.TryGetProperty("bytes_total", out JsonElement t) && t.TryGetInt64(out long total64) && total64 > 0
                        ? (int)Math.Min(total64, int.MaxValue)
                        : 0;
                    int copied = sample.TryGetProperty("bytes_copied", out JsonElement c) && c.TryGetInt64(out long copied64) && copied64 >= 0
                        ? (int)Math.Min(copied64, int.MaxValue)
                        : 0;
                    if (total > 0)
                    {
                        // Binary search for the largest p in [previous percent, 100] with p*total
                        // <= copied*100, so progress never moves backwards. For example, total 300
                        // and copied 100 give 33, since 33*300=9900 fits and 34*300=10200 does
                        // not. The long products cannot overflow.
                        long low = percent;
                        long high = 100;
                        while (low < high)
                        {
                            long middle = (low + high + 1) / 2;
                            if (middle * total <= (long)copied * 100) { low = middle; } else { high = middle - 1; }
                        }
                        percent = (int)low;
                    }
                    // Recovery keys carry a two-digit percent, so 7% looks up status_recovery_07.
                    string key = _activePhase switch
                    {
                        "download_inventory" => "status_resume",
                        "activation_recovery" => $"status_recovery_{percent:00}",
                        "complete" => "status_manifest",
                        _ => "status_blob",
                    };
                    StatusText.Text = L(key);
                    Progress.IsIndeterminate = string.Equals(_activePhase, "download_inventory", StringComparison.Ordinal);
                    Progress.Minimum = 0;
                    Progress.Value = Progress.IsIndeterminate ? 0 : percent;
                    Progress.Maximum = 100;
                }
                // Updated after the UI step, so a "complete" sample is still shown before later
                // samples are ignored.
                done = string.Equals(_activePhase, "complete", StringComparison.Ordinal);
            },
            _cts.Token);
        SetBusy(true);
        Task timeout = Task.Delay(TimeSpan.FromMinutes(45));
        Task finished = await Task.WhenAny(copy, timeout);
        // The timeout is turned into TRANSACTION_TIMEOUT by the final catch.
        if (!ReferenceEquals(finished, copy)) { _cts.Cancel(); throw new TimeoutException("copy"); }
        // Awaiting the finished task rethrows its failure, so the catch blocks can sort it into an
        // error, a cancellation or a timeout.
        await copy;
        StatusText.Text = L("export_ok");
        SetBusy(false);
    }
    catch (HubFirmwareException ex) { SetBusy(false); ShowError(ex); }
    catch (OperationCanceledException) { SetBusy(false); _activePhase = "cancelled"; StatusText.Text = L("cancelled"); }
    catch { SetBusy(false); ShowError(new HubFirmwareException("TRANSACTION_TIMEOUT")); }
}
}
}
