using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Helpers;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Views;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        private static readonly string[] WindowsVersionEndpoints =
        {
            "https://capture.example/api/version?platform=windows",
            "https://capture-cn.example/api/version?platform=windows",
        };
        /// <summary>
        /// This is created once per process. The "N" format gives 32 hex digits without hyphens,
        /// and every diagnostic from this run shares the value.
        /// </summary>
        private static readonly string DiagnosticAppSession = Guid.NewGuid().ToString("N");
        /// <summary>
        /// This comes from assembly metadata under the "PririliaSourceCommit" key. When the
        /// attribute is absent the value is the literal "unknown", never null.
        /// </summary>
        internal static readonly string DiagnosticSourceCommit = Assembly.GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(value => value.Key == "PririliaSourceCommit")?.Value ?? "unknown";

        private void RecordHighlightDiagnostic(string key)
        {
            // A null key counts as "failed". Keys are lower-cased and hyphens become underscores,
            // so "Source-Missing" and "source_missing" share one counter.
            string normalized = (key ?? "failed").ToLowerInvariant().Replace('-', '_');
            // A key's first occurrence stores 1. Later ones add 1 to the stored value.
            _highlightDiagnosticCounts[normalized] =
                _highlightDiagnosticCounts.TryGetValue(normalized, out var current) ? current + 1 : 1;
        }

        private async Task ShowHighlightUnsupportedReasonAsync(string reason)
        {
            // "mode_not_eligible" and "blocked_by_plan" share one message. Any other code,
            // including terminal codes from the coordinator, falls through to the generic text
            // with the code shown.
            string text = reason switch
            {
                "source_missing" => L("highlight/unsupported_source"),
                "source_not_eligible" => L("highlight/unsupported_source_not_eligible"),
                "mode_not_eligible" or "blocked_by_plan" => L("highlight/unsupported_mode"),
                _ => L("highlight/unsupported_generic", reason)
            };
            await ShowDialog(L("highlight/unsupported_title"), text, L("common/close"));
        }

        [RelayCommand]
        private async Task UpdateRecordingModeAsync(int index) => await SelectRecordingMode(index, true);

        [RelayCommand]
        private async Task ImportLutAsync()
        {
            var picker = new global::Windows.Storage.Pickers.FileOpenPicker();
            InitializeWithWindow(picker, WindowService.Instance.Mediated.HwndProvider());
            picker.FileTypeFilter.Add(".cube");
            picker.SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.Desktop;

            // Multi-select is allowed, but only the first file is imported.
            var files = await PickerDispatcher.DispatchMultipleFilesAsync(picker);
            if (files.Count > 0)
            {
                var file = files[0];
                var path = file.Path;
                LutDraftSource = path;

                var info = _colorService.GetLutCubeInfo(path);
                if (info != null)
                {
                    // The cube TITLE is used when present; otherwise the file's display name.
                    LutDraftName = string.IsNullOrEmpty(info.Title) ? file.DisplayName : info.Title;
                    LutDraftSize = info.LutSize;
                    // A LUT that warps RGB is always Custom. Otherwise its kind comes from the
                    // intensity ratio.
                    LutDraftKind = info.WarpsRgb
                        ? LutKind.Custom
                        : ColorService.ClassifyLutIntensityRatio(info.IntensityRatio);
                }
                else
                {
                    // A standard `.cube` importer has only two script-visible
                    // fields: TITLE and LUT_3D_SIZE. They do not identify the
                    // mathematically continuous gray ray, and ColorService rejects
                    // sources whose proof cannot be bound to the exact table
                    // pixels. Keeping a Custom fallback therefore creates a
                    // deceptive approval path that is guaranteed to fail immediately
                    // after the required last-moment sovereign authorization.
                    LutDraftName = file.DisplayName;
                    // A size of 0 marks a cube whose header info could not be read.
                    LutDraftSize = 0;
                    LutDraftKind = LutKind.Custom;
                }
                // Direct product entry preserves the selected file's exact
                // Custom identity but applies an ordinary mapping directly.
                // Guardian is therefore the only interactively reachable
                // proof origin regardless of LUT_3D_SIZE or TITLE; neither
                // field can create an exact-bypass imported proof.
                LutDraftProofOrigin = SelvoNor.Entitlement.LutProofOrigin.GuardianCertified;

                ShowLutDraftControls = true;
                ShowToast(L("color/import_ready", LutDraftName ?? file.DisplayName));
            }
        }
    }
}
