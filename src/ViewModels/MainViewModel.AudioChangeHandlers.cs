/*
 * Reacts to changes of observable view-model properties and pushes each new value into the
 * entitlement store, the highlight slicer, the capture-format choice or the native audio engine.
 * Most audio handlers share one pattern: clamp the value, and if it was out of range write the
 * clamped value back and return, so the handler runs again with a valid value. After that they
 * persist the setting and call CaptureCore, ignoring or logging native failures. Flags such as
 * _isLoading, _suppressFormatRestart and _isSyncingMonitorBoost stop re-entrant or load-time
 * changes from restarting capture or writing settings back.
 */
#pragma warning disable MVVMTK0034
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using static SelvoNor.Helpers.L10n;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using System.Threading;
using Windows.Storage;
using Windows.Storage.Pickers;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Tasks;
using SelvoNor.Entitlement;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    partial void OnIsPririliaDeviceChanged(bool value)
    {
        // The grant is applied before the notifications below, so every dependent getter re-read
        // by bindings sees the updated entitlement state.
        _entitlementStore.ApplyHardwareGrant(value, _companionDeviceKey);
        OnPropertyChanged(nameof(IsProUnlocked));
        OnPropertyChanged(nameof(HasProMembership));
        OnPropertyChanged(nameof(HasPririliaLinkAccess));
        OnPropertyChanged(nameof(HasVerifiedPririliaDevice));
        OnPropertyChanged(nameof(BrandBadgeText));
        OnPropertyChanged(nameof(UpgradeBannerText));
        OnPropertyChanged(nameof(LearnMoreText));
        OnPropertyChanged(nameof(IsV21EnhancementUnlocked));
        OnPropertyChanged(nameof(IsV21HighlightUnlocked));

        NotifyMembershipPresentation();
        SyncV21EnhancementEntitlement();
        EvaluateHardwareGiftPrompt();

        Logger.Log("Brand", $"IsPririliaDevice={value}, IsProUnlocked={IsProUnlocked}");
    }

    partial void OnHlAutoSliceEnabledChanged(bool value)
    {
        // While settings are being loaded, the toggle is only restored; it is not saved and
        // detection is not reconciled.
        if (_isLoading) return;
        SaveSettings();
        ReconcileHighlightDetectionState();
        // The slicer starts only when the toggle is on and the shadow flag is set. It is started
        // before pending work is processed, and nothing here stops it when the toggle goes off.
        if (value && HighlightDetectionService.ShadowV21Enabled)
        {
            HighlightAutoSlicer.Shared.Start();
            HighlightAutoSlicer.Shared.ProcessPending();
        }
    }


    /// <summary>
    /// Handle pixel-format selector changes.
    ///
    /// "Auto" picks the format closest to the current fps, then by subtype preference.
    /// A concrete FourCC picks the exact subtype match at the current resolution.
    /// If capture is running, it is restarted with the chosen format.
    /// </summary>
    partial void OnSelectedPixelFormatChanged(string value)
    {
        if (_isUpdatingPixelFormats || _suppressFormatRestart) return;
        if (string.IsNullOrWhiteSpace(value) || SelectedVideoDevice == null || SelectedFormat == null) return;

        if (IsRecording)
        {
            ShowToast(L10n.L("error/cannot_switch_format_recording"));
            return;
        }

        // Only formats at the current resolution are considered. If the device offers none, the
        // selection change is ignored.
        var candidates = SelectedVideoDevice.SupportedFormats
            .Where(f => f.Width == SelectedFormat.Width && f.Height == SelectedFormat.Height)
            .ToList();
        if (candidates.Count == 0) return;

        MediaFormat? chosen;
        // Example for Auto at SelectedFps 60 with candidates 30 fps, 60 fps and 60 fps: both 60
        // fps formats have distance 0, and the one with the higher PreferredSubtypeRank wins.
        if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase))
        {
            // Pick the format closest to current fps, then by subtype preference.
            chosen = candidates
                .OrderBy(f => Math.Abs(f.MaxFrameRate - SelectedFps))
                .ThenByDescending(f => GenericUvcBaselinePolicy.PreferredSubtypeRank(f.PixelFormat))
                .FirstOrDefault();
        }
        else
        {
            // Exact subtype match for the current resolution, closest to current fps
            chosen = candidates
                .Where(f => string.Equals(f.PixelFormat, value, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Math.Abs(f.MaxFrameRate - SelectedFps))
                .FirstOrDefault();
        }

        if (chosen == null) return;

        // While the flag is set, this handler and any other that checks it ignore the cascading
        // SelectedFormat, SelectedFpsOption and SelectedFps changes. The flag is cleared in
        // finally even if a setter throws.
        _suppressFormatRestart = true;
        try
        {
            SelectedFormat = chosen;
            if (!string.IsNullOrEmpty(chosen.DisplayFrameRate))
                SelectedFpsOption = chosen.DisplayFrameRate;
            // A MaxFrameRate of 0 leaves the current SelectedFps unchanged.
            if (chosen.MaxFrameRate > 0)
                SelectedFps = chosen.MaxFrameRate;
        }
        finally
        {
            _suppressFormatRestart = false;
        }

        if (IsCapturing)
        {
            Logger.Log("VM", $"PixelFormat switched to {value} ({chosen.Width}x{chosen.Height}@{SelectedFps:F0} {chosen.PixelFormat}), restarting capture...");
            // Capture is restarted once, after all format properties are set. The task is not
            // awaited.
            _ = RestartCaptureWithFormatAsync(chosen);
        }
    }

    partial void OnMonitorBoostPercentChanged(int value)
    {
        var clamped = Math.Clamp(value, 0, 300);
        if (clamped != value)
        {
            // Writing the clamped value re-enters this handler, which does the real work, so this
            // call returns to avoid doing it twice.
            MonitorBoostPercent = clamped;
            return;
        }

        OnPropertyChanged(nameof(IsMonitorBoostHighGain));
        // Set below while PassthroughVolumePercent is written, so a change that loops back into
        // this handler stops here after refreshing IsMonitorBoostHighGain.
        if (_isSyncingMonitorBoost)
            return;

        // The boost percent is split into a passthrough volume percent and a separate gain. The
        // volume is sent as a fraction, for example 80 becomes 0.8f.
        var (oldVolumePercent, gain) = V21WindowsProPolicy.MapMonitorBoostPercent(clamped);
        _isSyncingMonitorBoost = true;
        try
        {
            PassthroughVolumePercent = oldVolumePercent;
            _audioService.SetPassthroughVolume(oldVolumePercent / 100f);
            AppSettings.Instance.Set<double>("PassthroughGain", gain);
            // A missing native library or entry point is ignored silently, so the setting still
            // applies to the managed audio service. Any other failure is logged.
            try { CaptureCore.cc_set_audio_volume(oldVolumePercent / 100f); CaptureCore.cc_set_audio_gain(gain); }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
            catch (Exception ex) { Logger.Error("VM", ex, "cc_set_audio_volume/gain from MonitorBoostPercent failed"); }
        }
        finally
        {
            _isSyncingMonitorBoost = false;
        }

        // Skipped during load, so restoring settings does not write them straight back.
        if (!_isLoading)
            SaveSettings();
    }

    partial void OnAudioMonitorDelayMsChanged(int value)
    {
        var clamped = Math.Clamp(value, 0, 250);
        if (clamped != value)
        {
            AudioMonitorDelayMs = clamped;
            return;
        }
        // The delay is in milliseconds within 0–250, and native failures are handled as for
        // monitor boost.
        try { CaptureCore.cc_set_audio_monitor_delay_ms(clamped); }
        catch (DllNotFoundException) { }
        catch (EntryPointNotFoundException) { }
        catch (Exception ex) { Logger.Error("VM", ex, "cc_set_audio_monitor_delay_ms failed"); }
        if (!_isLoading)
            SaveSettings();
    }


    partial void OnSelectedAudioRenderDeviceChanged(AudioRenderDeviceItem? value)
    {
        // A null selection, or a change made while the device list is being synced, is ignored.
        if (_isSyncingRenderDevices || value is null) return;
        // The choice is stored before the native call, so it persists even if that call throws,
        // and the exception is swallowed.
        AppSettings.Instance.Set("v21_pro_audio_render_device_id", value.Id);
        // An empty Id is sent as null instead of an empty string.
        try { CaptureCore.cc_set_audio_render_device(string.IsNullOrEmpty(value.Id)
            ? null : value.Id); }
        catch { }
        OnPropertyChanged(nameof(MonitorRenderDeviceDisplayName));
    }

    partial void OnAudioInputGainPercentChanged(int value)
    {
        var clamped = Math.Clamp(value, 50, 200);
        if (clamped != value) { AudioInputGainPercent = clamped; return; }
        // Unlike monitor boost, this and the handlers below store the setting whether or not
        // _isLoading is set.
        AppSettings.Instance.Set("v21_pro_audio_input_gain_pct", clamped);
        // The percent becomes a multiplier, so 50–200 maps to 0.5–2.0.
        try { CaptureCore.cc_set_audio_input_gain(clamped / 100f); }
        catch { }
    }

    partial void OnAudioLimiterEnabledChanged(bool value)
    {
        AppSettings.Instance.Set("v21_pro_audio_limiter", value);
        // The native call takes an int flag, 1 for on and 0 for off.
        try { CaptureCore.cc_set_audio_limiter_enabled(value ? 1 : 0); }
        catch { }
    }

    partial void OnAudioChannelModeIndexChanged(int value)
    {
        var clamped = Math.Clamp(value, 0, 2);
        // Only the indices 0, 1 and 2 are accepted.
        if (clamped != value) { AudioChannelModeIndex = clamped; return; }
        AppSettings.Instance.Set("v21_pro_audio_channel_mode", clamped);
        try { CaptureCore.cc_set_audio_channel_mode(clamped); } catch { }
    }

    partial void OnAudioNoiseGateDbChanged(int value)
    {
        var clamped = Math.Clamp(value, -80, -20);
        if (clamped != value) { AudioNoiseGateDb = clamped; return; }
        AppSettings.Instance.Set("v21_pro_audio_noise_gate_db", clamped);
        // The two lowest settings, -80 and -79 dB, are both sent as -120 dB. For example, -60 is
        // sent as -60, but -79 is sent as -120.
        try { CaptureCore.cc_set_audio_noise_gate_db(clamped <= -79 ? -120f : clamped); }
        catch { }
    }

    partial void OnAudioRecordDelayMsChanged(int value)
    {
        var clamped = Math.Clamp(value, 0, 500);
        // The record delay is limited to 0–500 ms.
        if (clamped != value) { AudioRecordDelayMs = clamped; return; }
        AppSettings.Instance.Set("v21_pro_audio_record_delay_ms", clamped);
        try { CaptureCore.cc_set_audio_record_delay_ms(clamped); }
        catch { }
    }

    partial void OnHasFourKThirtyCapabilityChanged(bool value)
    {
        // CanTestFourK30 depends on this capability, so bindings are told to re-read it.
        OnPropertyChanged(nameof(CanTestFourK30));
    }

    partial void OnHasFourKSixtyCapabilityChanged(bool value)
    {
        OnPropertyChanged(nameof(CanTestFourK60));
    }
#pragma warning restore MVVMTK0034

        private static readonly string[] WindowsVersionEndpoints =
        {
            "https://capture.example/api/version?platform=windows",
            "https://capture-cn.example/api/version?platform=windows",
        };

        /// <summary>
        /// A new 32-hex-digit GUID with no hyphens, created once per process, so every diagnostic
        /// in one run shares it.
        /// </summary>
        private static readonly string DiagnosticAppSession = Guid.NewGuid().ToString("N");

        /// <summary>
        /// This comes from assembly metadata under the "PririliaSourceCommit" key. When the
        /// attribute is absent the value is the literal "unknown", never null.
        /// </summary>
        internal static readonly string DiagnosticSourceCommit = Assembly.GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(value => value.Key == "PririliaSourceCommit")?.Value ?? "unknown";


        /// <summary>
        /// Holds counts keyed by the normalized diagnostic key, filled by
        /// RecordHighlightDiagnostic.
        /// </summary>
        private readonly Dictionary<string, int> _highlightDiagnosticCounts = new();

        private void RecordHighlightDiagnostic(string key)
        {
            // A null key counts as "failed". Keys are lower-cased and hyphens become underscores,
            // so "Source-Missing" and "source_missing" share one counter.
            string normalized = (key ?? "failed").ToLowerInvariant().Replace('-', '_');
            _highlightDiagnosticCounts[normalized] =
                _highlightDiagnosticCounts.TryGetValue(normalized, out var current) ? current + 1 : 1;
        }


        private async Task ShowHighlightUnsupportedReasonAsync(string reason)
        {
            // Matching is exact and case-sensitive. Any other reason is passed into the generic
            // message, so the user still sees the raw reason.
            string text = reason switch
            {
                "source_missing" => L("highlight/unsupported_source"),
                "source_not_eligible" => L("highlight/unsupported_source_not_eligible"),
                "mode_not_eligible" or "blocked_by_plan" => L("highlight/unsupported_mode"),
                _ => L("highlight/unsupported_generic", reason)
            };
            await ShowDialog(L("highlight/unsupported_title"), text, L("common/close"));
        }




        /// <summary>A .cube import is the custom LUT import.</summary>
        [RelayCommand]
        private Task ImportLutAsync() => ImportCustomLutAsync();


        private sealed partial record UserDataSessionProjection(
            SelvoNor.CoreLogic.UserDataBinding Binding,
            SelvoNor.Entitlement.AccountLoginEpoch Login,
            long Epoch);

}
