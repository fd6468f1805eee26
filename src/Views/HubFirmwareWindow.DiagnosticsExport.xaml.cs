/*
 * Exports diagnostics to a JSON file the user picks. It combines the client's "export_diagnostics"
 * response with three optional local additions: a redacted probe snapshot, display EDID details,
 * and a redacted tail of the runtime log. Each addition is best effort, and a failure leaves it
 * null or falls back to a cached copy. The window's _interaction flag and SetBusy bracket the
 * whole export, as they do for the guided update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using Windows.UI;

namespace SelvoNor.Views;

public sealed partial class HubFirmwareWindow : Window
{
    private async void OnExport(object sender, RoutedEventArgs e)
    {
        if (_interaction || _client.IsBusy || _closed) return;
        _interaction = true;
        SetBusy(true);
        _activePhase = "export_diagnostics";
        try
        {
            var diag = await _client.RequestAsync("export_diagnostics", null).ConfigureAwait(true);
            // Uses the same precedence as the feedback report: mapping lab, then OEM, then trial,
            // otherwise production.
            var runMode = _client.MappingLabMode ? "mapping_lab" : _client.OemMode ? "oem" : _client.TrialMode ? "trial" : "production";
            JsonNode? mappingLabProbeSnapshot = null;
            try
            {
                var localAppRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelvoNor");
                // The folder for the current mode is tried first; the first file that parses to a
                // non-null node wins.
                foreach (var folderName in _client.MappingLabMode
                    ? new[] { "HubFirmwareMappingLab-20261111", "HubFirmware" }
                    : new[] { "HubFirmware", "HubFirmwareMappingLab-20261111" })
                {
                    var snapshotPath = Path.Combine(localAppRoot, folderName, "last-probe-snapshot.json");
                    if (!File.Exists(snapshotPath)) continue;
                    var bytes = File.ReadAllBytes(snapshotPath);
                    // Empty files and files over 65536 bytes are skipped, and the next folder is
                    // tried.
                    if (bytes.Length == 0 || bytes.Length > 65536) continue;
                    // Redaction runs on the raw bytes before parsing. A parse exception jumps to
                    // the catch below, so no later folder is tried.
                    var redactedSnapshot = JsonNode.Parse(PiiRedactor.RedactBytes(bytes));
                    if (redactedSnapshot is not null)
                    {
                        mappingLabProbeSnapshot = redactedSnapshot;
                        break;
                    }
                }
            }
            catch
            {
                // Best-effort probe.last_probe_snapshot; failures must not block diagnostics export.
            }

            // Collect display EDID diagnostics off the UI thread; fall back to the cached copy on failure.
            JsonNode? displayEdidDiag;
            try
            {
                // The collection runs on a worker thread and resumes on the UI thread. A null
                // result is passed on as null, and the cache is used only when the call throws.
                displayEdidDiag = await Task.Run(() => DiagnoseUploader.CollectDisplayEdidDiagnostics()).ConfigureAwait(true);
                if (displayEdidDiag is not null) _cachedDisplayEdidDiag = displayEdidDiag;
            }
            catch
            {
                displayEdidDiag = _cachedDisplayEdidDiag;
            }

            string? runtimeLogTail = null;
            // The last 100 log lines are redacted first; any failure leaves the tail null.
            try { runtimeLogTail = PiiRedactor.Redact(Logger.RecentLines(100)); }
            catch { }

            var extra = HubFirmwarePresentationPolicy.BuildEnrichedDiagnostics(
                diag,
                _status,
                runMode,
                AppVersion.Current,
                Environment.OSVersion.ToString(),
                L10n.GetCurrentLanguage() ?? "en",
                _userDisplayModelNote,
                mappingLabProbeSnapshot,
                displayEdidDiag,
                runtimeLogTail,
                _client.MappingLabMode);
            var picker = new FileSavePicker { SuggestedFileName = "pririlia-hub-diagnostics" };
            picker.FileTypeChoices.Add("JSON", new List<string> { ".json" });
            // A desktop WinUI picker must be given the window handle before it is shown.
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
            var file = await picker.PickSaveFileAsync();
            // A null file means the picker was cancelled, so nothing is written and the status
            // text stays as it was.
            if (file is not null)
            {
                await FileIO.WriteTextAsync(file, extra.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                StatusText.Text = L("diagnostics_saved");
            }
        }
        catch (HubFirmwareException ex)
        {
            ShowError(ex);
        }
        catch (Exception ex)
        {
            Logger.Error("HubFirmware", ex, "Diagnostics export failed");
            StatusText.Text = L("error");
        }
        finally
        {
            _interaction = false;
            SetBusy(false);
        }
    }
}
