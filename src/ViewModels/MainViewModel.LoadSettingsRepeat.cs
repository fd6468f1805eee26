// Repeat piece, left out of the build: MainViewModel.ToastsAndUpdateCheck.cs's copy of LoadSettings. The fuller
// copy (recording/screenshot formats, highlight sensitivity and auto-slice, the replay service's
// settings, the highlight collectors) stands in MainViewModel.SettingsUpdatesAndLut.cs.
using System;
using Microsoft.UI.Dispatching;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using NAudio.Wave;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    /// <summary>
    /// _isLoading stays true for the whole load so that property setters can tell restored values
    /// apart. An exception before the last line leaves it true.
    /// </summary>
    private void LoadSettings()
    {
        _isLoading = true;
        var settings = Helpers.AppSettings.Instance;

        // Load recording settings
        var defaultRoot = RecordingSettings.DefaultRoot;
        var savedRoot = settings.Get("RootDirectory", "");
        var savedOutput = settings.Get("OutputDirectory", "");
        if (string.IsNullOrEmpty(savedRoot) && !string.IsNullOrEmpty(savedOutput))
        {
            // Backward compat: derive the root from a legacy {root}\MOV output
            // folder when that folder's parent still exists.
            var legacyRoot = savedOutput;
            // Strips exactly "\MOV" (4 characters), so "D:\Media\MOV" becomes "D:\Media". The
            // legacy root is adopted only when that folder exists.
            if (legacyRoot.EndsWith("\\MOV", StringComparison.OrdinalIgnoreCase))
                legacyRoot = legacyRoot.Substring(0, legacyRoot.Length - 4);
            if (!string.IsNullOrEmpty(legacyRoot) && System.IO.Directory.Exists(legacyRoot))
                savedRoot = legacyRoot;
        }
        if (string.IsNullOrEmpty(savedRoot))
            savedRoot = defaultRoot;

        // Per-type sub-path defaults follow the possibly-migrated RootDirectory.
        Settings = new RecordingSettings
        {
            Codec = (VideoCodec)settings.Get("Codec", 0),
            Bitrate = (BitrateLevel)settings.Get("Bitrate", 1),
            Container = (ContainerFormat)settings.Get("Container", 0),
            ResolutionLimit = settings.Get("RecordingResolutionLimit", 1),
            // The by-date flag is hydrated before EnsureDirectories().
            OrganizeMediaByDate = settings.Get("media.organizeByDate.v1", false),
            RootDirectory = savedRoot,
            OutputDirectory = settings.Get("OutputDirectory", System.IO.Path.Combine(savedRoot, "MOV")) ?? System.IO.Path.Combine(savedRoot, "MOV"),
            ScreenshotDirectory = settings.Get("ScreenshotDirectory", System.IO.Path.Combine(savedRoot, "PNG")) ?? System.IO.Path.Combine(savedRoot, "PNG"),
            ReplayDirectory = settings.Get("ReplayDirectory", System.IO.Path.Combine(savedRoot, "Replay")) ?? System.IO.Path.Combine(savedRoot, "Replay"),
            GifDirectory = settings.Get("GifDirectory", System.IO.Path.Combine(savedRoot, "GIF")) ?? System.IO.Path.Combine(savedRoot, "GIF"),
            LogDirectory = settings.Get("LogDirectory", System.IO.Path.Combine(savedRoot, "Logs")) ?? System.IO.Path.Combine(savedRoot, "Logs"),
            FilePrefix = settings.Get("FilePrefix", "JD") ?? "JD",
        };
        OrganizeMediaByDate = Settings.OrganizeMediaByDate;
        // Directories are created after OrganizeMediaByDate is set on Settings and before logs are
        // redirected into LogDirectory.
        Settings.EnsureDirectories();

        // Redirect logs to configured directory
        Helpers.Logger.RedirectTo(Settings.LogDirectory);

        RecordingMode = (RecordingMode)settings.Get("RecordingMode", 0);
        // Silent Replay always runs with instant replay enabled.
        if (RecordingMode == RecordingMode.SilentReplay)
            IsInstantReplayEnabled = true;
        IsAudioEnabled = settings.Get("IsAudioEnabled", true);
        IsAudioMuted = settings.Get("IsAudioMuted", false);
        IsAudioPassthroughEnabled = settings.Get("IsAudioPassthroughEnabled", true);
        // Out-of-range stored values are clamped, so 150 becomes 100 (gain 1.0f) and 50 becomes
        // 0.5f.
        PassthroughVolumePercent = Math.Clamp(settings.Get("PassthroughVolumePercent", 100), 0, 100);
        _audioService.SetPassthroughVolume(PassthroughVolumePercent / 100f);
        IsHighlightDetectionEnabled = settings.Get("IsHighlightDetectionEnabled", false);
        HlAudioEnabled = settings.Get("HlAudioEnabled", true);
        HlVisualEnabled = settings.Get("HlVisualEnabled", true);
        HlAutoSave = settings.Get("HlAutoSave", true);
        HlCooldownSeconds = settings.Get("HlCooldownSeconds", 60);
        HlExtendSeconds = settings.Get("HlExtendSeconds", 3);
        IsHlHourlyLimitEnabled = settings.Get("HlHourlyLimitEnabled", true);
        HlHourlyLimitCount = settings.Get("HlHourlyLimitCount", 20);
        // Sync to detection service
        _highlightDetection.HlHourlyLimitEnabled = IsHlHourlyLimitEnabled;
        _highlightDetection.HlHourlyLimitCount = HlHourlyLimitCount;
        _highlightDetection.HlAudioEnabled = HlAudioEnabled;
        _highlightDetection.HlVisualEnabled = HlVisualEnabled;
        _highlightDetection.HlAutoSave = HlAutoSave;
        HlOcrEnabled = settings.Get("HlOcrEnabled", true);
        _highlightDetection.HlOcrEnabled = HlOcrEnabled;
        // Sync cooldown to detection service immediately
        _highlightDetection.CooldownSeconds = HlCooldownSeconds;
        _highlightDetection.AudioSensitivity = settings.Get("HlAudioSensitivity", 0.5f);
        _highlightDetection.VisualSensitivity = settings.Get("HlVisualSensitivity", 0.5f);

        // Language — restore the stored language preference. An unmapped stored
        // value selects index 0 in the picker, while L10n still resolves from the
        // stored value.
        var storedLanguage = settings.Get("AppLanguage", "zh-Hans");
        var storedLanguageIndex = UserDataLanguagePreference.PickerIndex(storedLanguage);
        SelectedLanguageIndex = storedLanguageIndex >= 0 ? storedLanguageIndex : 0;
        Helpers.L10n.Refresh(LanguageResolver.Rendered(storedLanguage, System.Globalization.CultureInfo.CurrentUICulture.Name));

        // Quick Settings / Replay Buffer
        _instantReplay.Duration = (ReplayDuration)settings.Get("ReplayDuration", 0);
        _instantReplay.ResolutionLimit = Settings.ResolutionLimit;
        // A stored value of 1 written without the user-override flag is a legacy
        // value; it is migrated back to the default (0).
        var loadedPreviewScaleMode = settings.Get("PreviewScaleMode", 0);
        // The value is reset only when 1 was actually stored and no user-override flag exists. The
        // reset is written back, so the migration runs once.
        if (loadedPreviewScaleMode == 1
            && settings.ContainsKey("PreviewScaleMode")
            && !settings.Get(PreviewScaleModeUserOverrideKey, false))
        {
            loadedPreviewScaleMode = 0;
            settings.Set("PreviewScaleMode", loadedPreviewScaleMode);
        }
        PreviewScaleMode = loadedPreviewScaleMode;
        IsAlwaysOnTop = settings.Get("IsAlwaysOnTop", false);
        HudPinMode = settings.Get("HudPinMode", 0);
        SkipModeSwitchConfirm = settings.Get("SkipModeSwitchConfirm", false);
        // The automatic-update preference defaults to ON when missing.
        IsAutomaticUpdateCheckEnabled = settings.Get(
            AutomaticUpdateCheckEnabledSetting,
            true);

        _isLoading = false;
    }
}
