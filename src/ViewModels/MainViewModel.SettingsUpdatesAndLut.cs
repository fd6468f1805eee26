/*
 * Loads persisted settings into the recording settings and view-model properties, wires the
 * highlight detection, auto-slicer and replay collector to them, checks a remote version manifest
 * for updates, drives the store or in-app updater, runs a shared disposal task, and applies
 * colour-recipe LUTs to the live preview. The update path runs through
 * FetchWindowsVersionJsonAsync, which both CheckForUpdateAsync and TriggerInAppUpdateAsync use;
 * the check fills UpdateUrl, UpdateMessage and LatestVersion, which the trigger's dialogs later
 * fall back on. LUT work is serialized: strength changes and built-in selections are each
 * coalesced so the latest request wins, both wait for _lutStrengthUpdateTask, and both mutate the
 * renderer only inside _lutOutputTransitionGate. Every renderer result passes through
 * PublishLutResult, which sets the status text and decides success.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using System.Linq;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Lut;
using WinRT;

namespace SelvoNor.ViewModels;

/// <summary>
/// VM_MainViewModel_Lifecycle.cs — 主 ViewModel 的设置载入、启动次数统计、
/// 更新检查(含强制更新 / 应用内更新的触发)以及 Dispose 的释放逻辑。
/// </summary>
public partial class MainViewModel
{
    /// <summary>从 AppSettings 载入设置,缺项则使用默认值。</summary>
    private void LoadSettings()
    {
        // _isLoading stays raised while every property below is assigned and is lowered as the
        // last step of this method.
        _isLoading = true;
        var s = SelvoNor.Helpers.AppSettings.Instance;

        var defaultRoot = RecordingSettings.DefaultRoot;
        // An empty RootDirectory with a non-empty legacy OutputDirectory means the root is
        // inferred from the legacy path below; otherwise it falls back to the default root.
        var savedRoot = s.Get("RootDirectory", "");
        var legacyOutputDirectory = s.Get("OutputDirectory", "");
        if (string.IsNullOrEmpty(savedRoot) && !string.IsNullOrEmpty(legacyOutputDirectory))
        {
            var inferredRoot = legacyOutputDirectory;
            // Strips a trailing "\MOV" (four characters, any case), e.g. "D:\Rec\MOV" becomes
            // "D:\Rec"; the inferred root is adopted only if that directory exists.
            if (inferredRoot.EndsWith("\\MOV", StringComparison.OrdinalIgnoreCase))
                inferredRoot = inferredRoot[..^4];
            if (!string.IsNullOrEmpty(inferredRoot) && Directory.Exists(inferredRoot))
                savedRoot = inferredRoot;
        }
        if (string.IsNullOrEmpty(savedRoot))
            savedRoot = defaultRoot;

        // Stored enum values are clamped into the valid range, so a stored Codec of 5 becomes 2
        // and -1 becomes 0. AudioBitrateKbps accepts only 128, 192, 256 or 320; any other stored
        // value, e.g. 160, becomes 192. Each media directory defaults to a subfolder of the
        // resolved root, and the ?? covers a null returned from storage.
        var settings = new RecordingSettings
        {
            Codec = (VideoCodec)Math.Clamp(s.Get("Codec", 0), 0, 2),
            Bitrate = (BitrateLevel)Math.Clamp(s.Get("Bitrate", 1), 0, 2),
            Container = (ContainerFormat)Math.Clamp(s.Get("Container", 0), 0, 1),
            RateControl = (VideoRateControl)Math.Clamp(s.Get("RateControl", 0), 0, 2),
            MaxFps = Math.Max(0.0, s.Get("MaxRecordingFps", 0.0)),
            AudioBitrateKbps = s.Get("AudioBitrateKbps", 192) is 128 or 192 or 256 or 320
                ? s.Get("AudioBitrateKbps", 192)
                : 192,
            ScreenshotFormat = (ScreenshotFileFormat)Math.Clamp(s.Get("ScreenshotFormat", 0), 0, 1),
            ResolutionLimit = s.Get("RecordingResolutionLimit", 1),
            OrganizeMediaByDate = s.Get("media.organizeByDate.v1", false),
            RootDirectory = savedRoot,
            OutputDirectory = s.Get("OutputDirectory", Path.Combine(savedRoot, "MOV")) ?? Path.Combine(savedRoot, "MOV"),
            ScreenshotDirectory = s.Get("ScreenshotDirectory", Path.Combine(savedRoot, "PNG")) ?? Path.Combine(savedRoot, "PNG"),
            ReplayDirectory = s.Get("ReplayDirectory", Path.Combine(savedRoot, "Replay")) ?? Path.Combine(savedRoot, "Replay"),
            GifDirectory = s.Get("GifDirectory", Path.Combine(savedRoot, "GIF")) ?? Path.Combine(savedRoot, "GIF"),
            LogDirectory = s.Get("LogDirectory", Path.Combine(savedRoot, "Logs")) ?? Path.Combine(savedRoot, "Logs"),
            FilePrefix = s.Get("FilePrefix", "JD") ?? "JD"
        };
        // OrganizeMediaByDate is copied from the freshly built settings so the view-model property
        // matches the stored flag.
        Settings = settings;
        OrganizeMediaByDate = Settings.OrganizeMediaByDate;
        Settings.EnsureDirectories();
        // Instant replay is given the same Settings instance, so it sees the directories and
        // limits loaded here.
        _instantReplay.RecordingSettings = Settings;
        // Logging is redirected only after EnsureDirectories has run on the loaded settings.
        Logger.RedirectTo(Settings.LogDirectory);

        RecordingMode = (RecordingMode)s.Get("RecordingMode", 0);
        // SilentReplay mode forces instant replay on, whatever its own stored state.
        if (RecordingMode == RecordingMode.SilentReplay)
            IsInstantReplayEnabled = true;
        IsAudioEnabled = s.Get("IsAudioEnabled", true);
        IsAudioMuted = s.Get("IsAudioMuted", false);
        IsAudioPassthroughEnabled = s.Get("IsAudioPassthroughEnabled", true);
        PassthroughVolumePercent = Math.Clamp(s.Get("PassthroughVolumePercent", 100), 0, 100);
        // The stored percent, clamped to 0..100, is passed as a 0..1 factor, e.g. 75 becomes
        // 0.75f.
        _audioService.SetPassthroughVolume(PassthroughVolumePercent / 100f);
        InitializeAudioProFromSettings(s);
        // 游戏内精彩瞬间检测:独立开关,从持久化恢复(默认关)。
        IsHighlightDetectionEnabled = s.Get("IsHighlightDetectionEnabled", false);
        HlAudioEnabled = s.Get("HlAudioEnabled", true);
        HlVisualEnabled = s.Get("HlVisualEnabled", true);
        HlAutoSave = s.Get("HlAutoSave", true);
        HlAutoSliceEnabled = s.Get("HlAutoSliceEnabled", true);
        HlCooldownSeconds = s.Get("HlCooldownSeconds", 60);
        HlExtendSeconds = s.Get("HlExtendSeconds", 3);
        IsHlHourlyLimitEnabled = s.Get("HlHourlyLimitEnabled", true);
        HlHourlyLimitCount = s.Get("HlHourlyLimitCount", 20);
        // The detection service gets its own copies of the loaded highlight flags and limits; it
        // reads them from these fields, not from the view-model properties.
        _highlightDetection.HlHourlyLimitEnabled = IsHlHourlyLimitEnabled;
        _highlightDetection.HlHourlyLimitCount = HlHourlyLimitCount;
        _highlightDetection.HlAudioEnabled = HlAudioEnabled;
        _highlightDetection.HlVisualEnabled = HlVisualEnabled;
        _highlightDetection.HlAutoSave = HlAutoSave;
        HlOcrEnabled = s.Get("HlOcrEnabled", true);
        _highlightDetection.HlOcrEnabled = HlOcrEnabled;
        _highlightDetection.CooldownSeconds = HlCooldownSeconds;
        // The stored sensitivity index goes through Normalize before the cast, so out-of-range
        // stored values are not cast directly.
        _highlightDetection.Sensitivity = (HighlightSensitivity)HighlightSensitivitySetting.Normalize(
            s.Get("HighlightSensitivity", 1));
        _highlightDetection.AudioSensitivity = s.Get("HlAudioSensitivity", 0.5f);
        _highlightDetection.VisualSensitivity = s.Get("HlVisualSensitivity", 0.5f);
        // The shadow V2.1 pipeline flag falls back to the service's default when no stored value
        // exists; it decides below whether the auto-slicer starts.
        HighlightDetectionService.ShadowV21Enabled = s.Get("HlV21ShadowEnabled", HighlightDetectionService.IsV21DefaultEnabled);
        // AutoSlicer 需要知道录制根目录,以便找到回放目录。
        HighlightAutoSlicer.Shared.RecordingRootProvider = () => Settings.RootDirectory;
        // Interlocked.Exchange returns 0 only on the first call, so SessionSliced is subscribed
        // once even if LoadSettings runs again.
        if (Interlocked.Exchange(ref _sliceNoticeSubscribed, 1) == 0)
            HighlightAutoSlicer.Shared.SessionSliced += OnHighlightSessionSliced;
        // The auto-slicer is started only when the shadow V2.1 pipeline is enabled.
        if (HighlightDetectionService.ShadowV21Enabled)
            HighlightAutoSlicer.Shared.Start();
        // Assigns the method group, so the shadow detector asks for the rolling buffer length each
        // time it needs it.
        HighlightDetectionService.Shadow.ReplayBufferSecondsProvider = HighlightRollingBufferSeconds;
        // 切片收集器:存档目录与 AutoSlicer 相同(RootDirectory);
        // 导出复用 SaveReplayAsync,与用户手动存档走同一条管线。
        HighlightReplayCollector.Shared.RecordingRootProvider = () => Settings.RootDirectory;
        // The collector saves clips through the instant-replay buffer, passing the target
        // directory and number of last seconds straight through.
        HighlightReplayCollector.Shared.DumpProvider = (directory, lastSec) =>
            _instantReplay.SaveReplayAsync(directory, lastSec, true);
        // The toast is queued on the dispatcher queue so ShowToast runs on the UI thread; nothing
        // is queued when no dispatcher queue is set.
        HighlightReplayCollector.Shared.ClipSaved += path =>
            _dispatcherQueue?.TryEnqueue(() => ShowToast(L10n.L("highlight/live/saved_to_library"), path));
        HighlightReplayCollector.Shared.Start();
        // HighlightInboxWindow 的造片按钮由 MainViewModel 负责打开 GIF 造片窗口。
        HighlightInboxWindow.GifMaker = ShowGifMakerForHighlightAsync;
        // 应用程序语言设置(默认跟随系统语言)
        var savedAppLanguage = s.Get("AppLanguage", "system");
        // An unknown stored language gives a negative picker index, which falls back to entry 0.
        var pickerIndex = UserDataLanguagePreference.PickerIndex(savedAppLanguage);
        SelectedLanguageIndex = pickerIndex >= 0 ? pickerIndex : 0;
        // The displayed language is resolved from the stored choice and the current UI culture, so
        // "system" follows the OS language.
        L10n.Refresh(LanguageResolver.Rendered(savedAppLanguage, CultureInfo.CurrentUICulture.Name));

        _instantReplay.Duration = (ReplayDuration)s.Get("ReplayDuration", 0);
        _instantReplay.ResolutionLimit = Settings.ResolutionLimit;
        // 没有显式选择标记时,把遗留的 1(Balanced)迁回默认值 0。
        var previewScaleMode = s.Get("PreviewScaleMode", 0);
        // Migration runs only when the key was actually stored as 1 and the user-override flag is
        // not set; e.g. a stored 1 without the flag becomes 0 and is written back, so it is not
        // migrated again.
        if (previewScaleMode == 1 && s.ContainsKey("PreviewScaleMode") &&
            !s.Get(PreviewScaleModeUserOverrideKey, false))
        {
            previewScaleMode = 0;
            s.Set("PreviewScaleMode", previewScaleMode);
        }
        PreviewScaleMode = previewScaleMode;
        IsAlwaysOnTop = s.Get("IsAlwaysOnTop", false);
        HudPinMode = s.Get("HudPinMode", 0);
        SkipModeSwitchConfirm = s.Get("SkipModeSwitchConfirm", false);
        // Stored flag for the automatic update check, defaulting to on.
        IsAutomaticUpdateCheckEnabled = s.Get(AutomaticUpdateCheckEnabledSetting, true);
        _isLoading = false;
    }


    /// <summary>
    /// Tries each endpoint in order and returns the body of the first that succeeds, logging each
    /// failure. When all fail, the last error is thrown; an empty endpoint list throws
    /// HttpRequestException instead.
    /// </summary>
    private static async Task<string> FetchWindowsVersionJsonAsync(HttpClient http)
    {
        Exception? lastError = null;
        foreach (var endpoint in WindowsVersionEndpoints)
        {
            try
            {
                return await http.GetStringAsync(endpoint);
            }
            catch (Exception ex)
            {
                lastError = ex;
                Logger.Log("Update", $"Version endpoint failed ({endpoint}): {ex.Message}");
            }
        }

        throw lastError ?? new HttpRequestException("All Windows version endpoints failed.");
    }

    /// <summary>
    /// A manual refresh skips the startup delay and does not record the automatic-check timestamp.
    /// </summary>
    public Task RefreshVersionCheckNowAsync() => CheckForUpdateAsync(isAutomaticCheck: false, delayStartup: false);

    private async Task CheckForUpdateAsync(bool isAutomaticCheck, bool delayStartup = true)
    {
        try
        {
            // Automatic checks wait 3 seconds before contacting the server.
            if (delayStartup)
                await Task.Delay(3000);

            using var http = new HttpClient();
            http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/1.0");
            // Each endpoint request is limited to 8 seconds.
            http.Timeout = TimeSpan.FromSeconds(8);

            var json = await FetchWindowsVersionJsonAsync(http);

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // The response is accepted only if it is a JSON object and is either marked deprecated
            // or carries a "latest" string that parses as a Version; anything else is thrown and
            // counted as check_failed below.
            if (root.ValueKind != JsonValueKind.Object)
                throw new JsonException("Update response must be an object.");

            var deprecated = root.TryGetProperty("deprecated", out var dep) &&
                             dep.ValueKind == JsonValueKind.True;
            var hasValidLatest = root.TryGetProperty("latest", out var latest) &&
                                 latest.ValueKind == JsonValueKind.String &&
                                 Version.TryParse(latest.GetString(), out _);
            if (!deprecated && !hasValidLatest)
                throw new JsonException("Update response has no valid latest version.");

            // The timestamp is written only for automatic checks and only after a valid response,
            // so failed checks leave the last success time unchanged.
            if (isAutomaticCheck)
                AppSettings.Instance.Set(LastAutomaticUpdateCheckUtcSetting, DateTimeOffset.UtcNow);

            var currentStr = AppVersion.Current;

            // 废弃检测
            if (deprecated)
            {
                // Deprecation wins over version comparison: the deprecated flag is raised with the
                // server's message, notes and page, and the method returns before any force or
                // optional update logic runs.
                UpdateMessage = GetLocalizedMessage(root);
                UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
                UpdateUrl = GetDownloadPageUrl(root);
                LatestVersion = root.TryGetProperty("latest", out var depLatest) ? depLatest.GetString() ?? "" : "";
                IsDeprecated = true;
                _ = TelemetryService.ReportUpdateCheckedAsync("available", LatestVersion, "direct");
                Logger.Log("Update", $"App deprecated (current: {currentStr})");
                return;
            }

            // Safe to dereference here because hasValidLatest was true whenever deprecated is
            // false.
            var latestStr = latest.GetString()!;
            // A missing "minimum" becomes "0.0.0", which no parsed current version is below, so no
            // forced update results.
            var minimumStr = root.TryGetProperty("minimum", out var minimumElement)
                ? minimumElement.GetString() ?? "0.0.0"
                : "0.0.0";
            var legacyUrl = root.TryGetProperty("url", out var urlElement)
                ? urlElement.GetString() ?? "https://updates.example/download"
                : "https://updates.example/download";
            var downloadPage = GetDownloadPageUrl(root, legacyUrl);
            var (artifactUrl, sha256, size) = GetWindowsUpdateArtifact(root, legacyUrl);
            // An unparseable local version ends the check silently, with no flags set and no
            // telemetry.
            if (!Version.TryParse(currentStr, out var current))
                return;

            // Example: current 1.2.0 with minimum 1.3.0 forces an update; current 1.4.0, minimum
            // 1.3.0 and latest 1.5.0 takes the optional branch; current 1.5.0 reports up_to_date.
            // An unparseable minimum skips the forced branch.
            if (Version.TryParse(minimumStr, out var minimum) && current < minimum)
            {
                // 最低版本不满足 → 强制更新(不可关闭)
                UpdateUrl = downloadPage;
                UpdateArtifactUrl = artifactUrl;
                UpdateSha256 = sha256;
                UpdateSize = size;
                LatestVersion = latestStr;
                UpdateMessage = GetLocalizedMessage(root);
                UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
                ForceUpdate = true;
                _ = TelemetryService.ReportUpdateCheckedAsync("available", latestStr, "direct");
                _ = TelemetryService.ReportUpdateEventAsync("update_available", currentStr, latestStr, "direct");
                Logger.Log("Update", $"Force update required: {currentStr} < minimum {minimumStr}");
            }
            else if (Version.TryParse(latestStr, out var latest2) && current < latest2)
            {
                // 有新版本但非强制
                LatestVersion = latestStr;
                UpdateUrl = downloadPage;
                UpdateArtifactUrl = artifactUrl;
                UpdateSha256 = sha256;
                UpdateSize = size;
                UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
                HasUpdate = true;
                ShowToast(L10n.L("toast/update_available", latestStr));
                _ = TelemetryService.ReportUpdateCheckedAsync("available", latestStr, "direct");
                _ = TelemetryService.ReportUpdateEventAsync("update_available", currentStr, latestStr, "direct");
                Logger.Log("Update", $"New version available: {latestStr} (current: {currentStr})");
            }
            else
            {
                // Reached when current is at least latest.
                _ = TelemetryService.ReportUpdateCheckedAsync("up_to_date", null, "direct");
            }
        }
        catch (Exception ex)
        {
            // Any failure, including network, JSON or validation errors, is reported and logged
            // without being rethrown.
            _ = TelemetryService.ReportUpdateCheckedAsync("check_failed", null, "direct");
            Logger.Log("Update", "Check failed (non-critical): " + ex.Message);
        }
    }

    /// <summary>
    /// Uses "download_page_url" when present and not blank; otherwise uses the fallback.
    /// </summary>
    private static string GetDownloadPageUrl(JsonElement root, string fallback = "https://updates.example/download")
        => root.TryGetProperty("download_page_url", out var page) && !string.IsNullOrWhiteSpace(page.GetString())
            ? page.GetString()!
            : fallback;

    /// <summary>
    /// force keeps the user blocked in a dialog on every path except a successful up-to-date
    /// result; autoStart and force are passed to the progress dialog; showUpToDateMessage only
    /// controls the "no update" toast.
    /// </summary>
    public async Task TriggerInAppUpdateAsync(bool force = false, bool autoStart = false, bool showUpToDateMessage = true)
    {
        // Store builds never download an installer: they open the store page, toast whether that
        // worked, and for forced updates show the blocking dialog with the values from the last
        // check.
        if (DistributionChannel.IsStore)
        {
            // Store 版构建:不自行下载/执行 exe 更新器,改为打开 Microsoft Store;
            // 强制更新时再显示不可关闭的阻塞弹窗。
            Logger.Log("InAppUpdater", "Store channel requested update — opening Microsoft Store instead of direct EXE updater");
            var ok = await DistributionChannel.OpenStorePageAsync();
            ShowToast(ok ? L10n.L("toast/store_update_opened") : L10n.L("update/store_check"));
            if (force)
            {
                var storeXamlRoot = App.MainWindow?.Content.XamlRoot;
                if (storeXamlRoot != null)
                    await Views.ForceUpdateDialog.ShowForceUpdate(
                        storeXamlRoot,
                        string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl,
                        UpdateMessage,
                        UpdateReleaseNotes,
                        LatestVersion);
            }
            return;
        }

        try
        {
            // The manifest is fetched again rather than reusing the earlier check, so the decision
            // below reflects the server's current state.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/InAppUpdater");

            var json = await FetchWindowsVersionJsonAsync(http);

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // Unlike CheckForUpdateAsync, a missing "latest" becomes "0.0.0" and a missing "url"
            // becomes empty, and no object or deprecated validation is done.
            var latestStr = root.TryGetProperty("latest", out var lat) ? lat.GetString() ?? "0.0.0" : "0.0.0";
            var minimumStr = root.TryGetProperty("minimum", out var minimumElement)
                ? minimumElement.GetString() ?? "0.0.0"
                : "0.0.0";
            var legacyUrl = root.TryGetProperty("url", out var urlElement) ? urlElement.GetString() ?? "" : "";
            // A present but blank "download_page_url" is kept here; the blank case is replaced
            // with the default page where it is used.
            var downloadPage = root.TryGetProperty("download_page_url", out var pageElement)
                ? pageElement.GetString() ?? legacyUrl
                : legacyUrl;
            var (artifactUrl, sha256, size) = GetWindowsUpdateArtifact(root, legacyUrl);
            // Notes, hash and size are stored before any comparison, so they are refreshed even on
            // the early-return paths.
            UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
            UpdateSha256 = sha256;
            UpdateSize = size;

            // 当前本地版本与服务端比较:已是最新 → 提示无需更新
            var currentStr = AppVersion.Current;
            // If either version cannot be parsed, the result is treated as up to date, with the
            // optional toast.
            if (!Version.TryParse(currentStr, out var current) || !Version.TryParse(latestStr, out var latest))
            {
                if (showUpToDateMessage) ShowToast(L10n.L("toast/check_update_no_update"));
                Logger.Log("InAppUpdater", $"Already up-to-date: current={currentStr} latest={latestStr}");
                return;
            }

            var minimumIsValid = Version.TryParse(minimumStr, out var minimum);
            // The validator decides from force, the current version and the parsed minimum (null
            // when invalid) whether the blocking dialog must be shown again instead of continuing.
            if (UpdatePackageValidator.MustKeepForcedUpdateBlocked(
                    force, current, minimumIsValid ? minimum : (Version?)null))
            {
                Logger.Log(
                    "InAppUpdater",
                    $"Force-update state changed on recheck; preserving fail-closed dialog. current={currentStr} minimum={minimumStr} latest={latestStr}");
                var forceXamlRoot = App.MainWindow?.Content.XamlRoot;
                if (forceXamlRoot is not null)
                    await Views.ForceUpdateDialog.ShowForceUpdate(
                        forceXamlRoot,
                        string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl,
                        UpdateMessage,
                        UpdateReleaseNotes,
                        latestStr);
                return;
            }

            // Up to date: HasUpdate is cleared so an earlier "update available" state does not
            // linger.
            if (current >= latest)
            {
                LatestVersion = latestStr;
                HasUpdate = false;
                if (showUpToDateMessage) ShowToast(L10n.L("toast/check_update_no_update"));
                Logger.Log("InAppUpdater", $"Already up-to-date: current={currentStr} latest={latestStr}");
                return;
            }

            LatestVersion = latestStr;
            // Without a complete artifact URL, hash and size, nothing is downloaded: forced
            // updates show the blocking dialog pointing at the download page, otherwise the page
            // is opened in the browser if it is an absolute URI.
            if (!UpdatePackageValidator.IsComplete(artifactUrl, sha256, size))
            {
                Logger.Log("InAppUpdater", "Update package metadata incomplete, fallback to browser");
                var fallbackPage = string.IsNullOrWhiteSpace(downloadPage)
                    ? "https://updates.example/download"
                    : downloadPage;
                var fallbackXamlRoot = App.MainWindow?.Content.XamlRoot;
                if (force && fallbackXamlRoot is not null)
                {
                    await Views.ForceUpdateDialog.ShowForceUpdate(
                        fallbackXamlRoot,
                        fallbackPage,
                        GetLocalizedMessage(root),
                        UpdateReleaseNotes,
                        latestStr);
                }
                else if (Uri.TryCreate(fallbackPage, UriKind.Absolute, out var uri))
                {
                    if (await TryOpenUpdatePageAsync(uri))
                        ShowToast(L10n.L("toast/update_fallback_browser"));
                }
                else
                {
                    ShowToast(L10n.L("update/open_page_failed"));
                }
                return;
            }

            var xamlRoot = App.MainWindow?.Content.XamlRoot;
            // No window content to host the dialog means the update is silently skipped.
            if (xamlRoot is null)
                return;

            var dlg = new Views.UpdateProgressDialog(
                artifactUrl,
                sha256,
                size,
                latestStr,
                string.IsNullOrWhiteSpace(downloadPage) ? "https://updates.example/download" : downloadPage,
                force,
                UpdateReleaseNotes,
                autoStart)
            { XamlRoot = xamlRoot };
            // The progress dialog gets the artifact URL, expected SHA-256 and size, plus the
            // download page for its own fallback.
            await DialogHelper.ShowAsync(dlg);
        }
        catch (Exception ex)
        {
            Logger.Log("InAppUpdater", "TriggerInAppUpdateAsync failed: " + ex.Message);
            // 异常路径兜底:强制更新保持阻塞弹窗,否则尝试打开下载页
            var fallback = string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl;
            var xamlRoot = App.MainWindow?.Content.XamlRoot;
            if (force && xamlRoot is not null)
            {
                await Views.ForceUpdateDialog.ShowForceUpdate(xamlRoot, fallback, UpdateMessage, UpdateReleaseNotes, LatestVersion);
            }
            else if (Uri.TryCreate(fallback, UriKind.Absolute, out var uri))
            {
                if (await TryOpenUpdatePageAsync(uri))
                    ShowToast(L10n.L("toast/update_fallback_browser"));
            }
            else
            {
                ShowToast(L10n.L("update/open_page_failed"));
            }
        }
    }

    /// <summary>
    /// Waits for the recording's finalization, ignoring its failure, and then always disposes the
    /// reservation.
    /// </summary>
    private async Task ReleaseSingleRecordingReservationAsync(
        CreationReservation owner,
        Task finalization)
    {
        try
        {
            try { await finalization.ConfigureAwait(false); }
            catch
            {
                // Releasing the owner must still happen when finalization fails.
            }
        }
        finally
        {
            await owner.DisposeAsync().ConfigureAwait(false);
            // Clears the shared field only if it still holds this owner, so a newer reservation
            // stored meanwhile is not wiped.
            Interlocked.CompareExchange(ref _singleRecordingReservation, null, owner);
        }
    }

    /// <summary>
    /// Does not await here; the shared task is handed to ObserveDisposeTask.
    /// </summary>
    public void Dispose()
    {
        // Synchronous and asynchronous callers share the same idempotent cleanup.
        ObserveDisposeTask(GetOrStartDisposeTask());
    }

    public ValueTask DisposeAsync()
    {
        // Wraps the same shared task, so awaiting DisposeAsync after Dispose waits for the one
        // cleanup already running.
        return new ValueTask(GetOrStartDisposeTask());
    }

    private Task GetOrStartDisposeTask()
    {
        TaskCompletionSource completion;
        // Under the lock only the first caller creates the completion source; every later caller,
        // sync or async, gets the same task.
        lock (_disposeGate)
        {
            if (_disposeTask != null)
                return _disposeTask;
            // RunContinuationsAsynchronously keeps awaiters' continuations from running inline
            // when CompleteDisposeAsync completes the source.
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _disposeTask = completion.Task;
            // Written inside the lock with Volatile.Write so other threads can read the started
            // flag without taking _disposeGate.
            Volatile.Write(ref _disposeStarted, 1);
        }

        // Cleanup starts outside the lock, so the disposal work never runs while _disposeGate is
        // held.
        _ = CompleteDisposeAsync(completion);
        return completion.Task;
    }


    /// <summary>
    /// With no software style session (0) and no active native core, the controller is not called
    /// and RendererUnavailable with zeroed fields is returned at once. Otherwise the session is
    /// read once, so the check and the Apply call use the same value, and Apply runs on the thread
    /// pool.
    /// </summary>
    private Task<Lut.LutNativeApplyResult> ApplyColorRecipeAsync(
        byte[] bytes, float strength, float smoothing = 0f)
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return Task.FromResult(new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0));
        return Task.Run(() => _lutPreviewController.Apply(bytes, strength, smoothing, softwareSession));
    }


    /// <summary>
    /// Same renderer check as ApplyColorRecipeAsync, but the clear runs synchronously on the
    /// caller's thread.
    /// </summary>
    private Lut.LutNativeApplyResult ClearColorRecipe()
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
        return _lutPreviewController.Clear(softwareSession);
    }


    /// <summary>
    /// Same renderer check; used both for slider changes and, with 0, for turning the LUT off.
    /// </summary>
    private Lut.LutNativeApplyResult SetColorRecipeStrength(float strength)
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
        return _lutPreviewController.SetStrength(strength, softwareSession);
    }


    /// <summary>
    /// Returns early if the state already matches; otherwise the toggle runs without being awaited.
    /// </summary>
    public void SetLutEnabled(bool enabled)
    {
        if (enabled == _isLutEnabled)
            return;
        _ = SetLutEnabledAsync(enabled);
    }


    private async Task SetLutEnabledAsync(bool enabled)
    {
        // Pending slider changes finish first, then the state is checked again because the drain
        // may have taken time during which another toggle landed.
        await _lutStrengthUpdateTask;
        if (enabled == _isLutEnabled)
            return;
        // Enabling requires that the current recipe or built-in look is permitted; a denied
        // request is reported and changes nothing.
        if (enabled && !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
        // If the operation cannot begin, listeners are still notified so the UI toggle returns to
        // the actual state.
        if (!TryBeginLutOperation(out var intent,
                lookId: enabled ? _lutSelectedBuiltinId : null,
                recipe: enabled ? _lutDraft : null))
        {
            NotifyLutStateChanged();
            return;
        }
        try
        {
            if (enabled && _lutDraft is null)
            {
                ShowToast(L10n.L("lut/import_first"), null);
                return;
            }
            Lut.LutNativeApplyResult result;
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, true))
                return;
            // Disabling sets strength to 0 instead of clearing, so the draft recipe stays loaded
            // for a later re-enable.
            result = enabled
                ? await ApplyColorRecipeAsync(_lutDraft!.Bytes, _lutStrength,
                    _lutDraft.SkinSmoothingAmount)
                : SetColorRecipeStrength(0f);
            // _isLutEnabled changes only if the intent is still current after the native call and
            // the renderer accepted the result.
            if (CompleteLutNativeOperation(intent)
                && PublishLutResult(result, showFailureToast: true))
                _isLutEnabled = enabled;
            }
        }
        finally
        {
            // Runs on every path, including the early returns inside the gate, so the operation
            // slot is always released.
            EndLutOperation(intent);
            NotifyLutStateChanged();
        }
    }


    /// <summary>
    /// Only the latest value is kept; while a drain loop runs, new values just overwrite it. The
    /// drain task is stored so toggles and built-in selections can await it.
    /// </summary>
    private void QueueLutStrength(float next)
    {
        _pendingLutStrength = next;
        if (_updatingLutStrength)
            return;
        _updatingLutStrength = true;
        _lutStrengthUpdateTask = DrainLutStrengthAsync();
    }


    private async Task DrainLutStrengthAsync()
    {
        // The identity check captured here lets the loop stop if the selected LUT changes while a
        // value is pending.
        var current = CaptureLutIdentity();
        try
        {
            while (_pendingLutStrength is { } value)
            {
                // The 16 ms pause coalesces rapid slider moves: values 0.3, 0.4 and 0.5 arriving
                // within it are applied once, as 0.5.
                await Task.Delay(16);
                value = _pendingLutStrength ?? value;
                _pendingLutStrength = null;
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                // Drops pending values and stops if mutations are locked, the LUT identity
                // changed, the recipe is no longer allowed, or membership V2 is in use and does
                // not allow "image.lut_strength".
                if (IsLutMutationLocked || !current()
                    || !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId)
                    || (_entitlementStore.UsesMembershipV2
                        && (!_entitlementStore.TryGetMembershipV2(out var strengthMembership, out var strengthEvaluatedAt)
                            || !strengthMembership.Allows("image.lut_strength", strengthEvaluatedAt))))
                {
                    _pendingLutStrength = null;
                    return;
                }
                // The renderer is touched only while capturing with the LUT enabled and a draft
                // loaded; otherwise only the stored strength changes.
                if (_captureService.IsCapturing && _isLutEnabled && _lutDraft is not null)
                {
                    var result = SetColorRecipeStrength(value);
                    // A rejected value is not stored; the loop goes on only if a newer value is
                    // pending, and no failure toast is shown.
                    if (!PublishLutResult(result, false))
                        continue;
                }
                _lutStrength = value;
                // Dirty when the draft differs from the committed recipe or the strength moved by
                // at least 0.0001, e.g. committed 0.8 and new 0.80005 is not dirty.
                _lutDraftDirty = _lutDraft != _lutCommitted
                    || MathF.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
                NotifyLutStateChanged();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ColorStyle", ex, "strength update failed");
        }
        finally
        {
            _updatingLutStrength = false;
        }
    }


    /// <summary>
    /// The latest requested id wins and only one loop runs; later calls just replace the pending id
    /// and return. A null id clears any queued request without selecting anything.
    /// </summary>
    public async Task SelectBuiltinLutAsync(string? id)
    {
        _pendingBuiltinLook = id;
        if (_selectingBuiltinLook)
            return;
        _selectingBuiltinLook = true;
        try
        {
            while (_pendingBuiltinLook is { } next)
            {
                _pendingBuiltinLook = null;
                // Polls every 16 ms until no LUT operation is in flight, then takes any id that
                // arrived meanwhile instead of the older one.
                while (Volatile.Read(ref _lutOperationInFlight) != 0)
                    await Task.Delay(16);
                if (_pendingBuiltinLook is { } latest)
                {
                    next = latest;
                    _pendingBuiltinLook = null;
                }
                await SelectBuiltinLutCoreAsync(next);
            }
        }
        finally
        {
            _selectingBuiltinLook = false;
        }
    }


    private async Task SelectBuiltinLutCoreAsync(string? id)
    {
        await _lutStrengthUpdateTask;
        // Looks the id up in the built-in looks first, then the monitor check looks; an unknown id
        // does nothing.
        var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(candidate => candidate.Id == id)
            ?? MonitorColorChecks.Looks.FirstOrDefault(candidate => candidate.Id == id);
        if (look is null)
            return;
        if (!RequireBuiltinLook(id, null))
            return;
        // requireCapturing: false lets a look be chosen before the preview runs; it is stored and
        // shown as waiting for the preview.
        if (!TryBeginLutOperation(out var intent, requireCapturing: false,
                lookId: id))
            return;
        try
        {
            var bytes = await File.ReadAllBytesAsync(Path.Combine(
                AppContext.BaseDirectory, "LUTPreviews", look.CanonicalFileName));
            // Files under 36 bytes are rejected before the 16-bit dimension is read at byte offset
            // 10.
            if (bytes.Length < 36)
                throw new FormatException("builtin LUT is truncated");
            var dimension = BitConverter.ToUInt16(bytes, 10);
            // The display-name key uses dots while localization keys use slashes, e.g. "a.b"
            // becomes "a/b".
            var name = L10n.L(look.DisplayNameKey.Replace('.', '/'));
            var payload = new Lut.CanonicalLutPayload(bytes, name, dimension,
                bytes.Length, SkinSmoothingPolicy.AmountForBuiltin(look.Id));
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, false))
                return;
            // While capturing, the look is applied with its default strength and stored only if
            // the intent is still current and the renderer accepted it.
            if (_captureService.IsCapturing)
            {
                var result = await ApplyColorRecipeAsync(payload.Bytes,
                    look.DefaultStrength, payload.SkinSmoothingAmount);
                if (!CompleteLutNativeOperation(intent)
                    || !PublishLutResult(result, true))
                    return;
            }
            else
            {
                _lutStatus = L10n.L("lut/status_start_preview");
            }
            // These fields are set together inside the gate, so the drain and toggle paths never
            // see a new recipe with an old id or strength.
            _lutDraft = payload;
            _lutSelectedBuiltinId = look.Id;
            _lutStrength = look.DefaultStrength;
            // Marked enabled even when not capturing, so the look is in effect once the preview
            // starts.
            _isLutEnabled = true;
            RecordRecentLut(look.Id);
            _lutDraftDirty = _lutDraft != _lutCommitted
                || MathF.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
            Logger.Log("ColorStyle", $"builtin selection ready id={look.Id} dimension={dimension}");
            }
        }
        catch (Exception ex)
        {
            // Read or format failures, such as a missing or truncated file, set the failed status
            // and show it as a toast.
            Logger.Error("LUT", ex, "builtin LUT failed");
            _lutStatus = L10n.L("lut/status_failed");
            ShowToast(_lutStatus, null);
        }
        finally
        {
            EndLutOperation(intent);
        }
    }


    private bool PublishLutResult(Lut.LutNativeApplyResult result, bool showFailureToast)
    {
        // Maps each renderer status to a status text; any status not listed falls back to the
        // generic failure text.
        _lutStatus = result.Status switch
        {
            Lut.LutNativeApplyStatus.Applied => L10n.L("lut/status_preview"),
            Lut.LutNativeApplyStatus.Cleared => L10n.L("lut/status_neutral"),
            Lut.LutNativeApplyStatus.HardwareUnsupported =>
                L10n.L("lut/status_hardware_unavailable"),
            Lut.LutNativeApplyStatus.RendererUnavailable =>
                L10n.L("lut/status_start_preview"),
            Lut.LutNativeApplyStatus.Superseded => L10n.L("lut/status_retry"),
            Lut.LutNativeApplyStatus.NativeUnavailable => L10n.L("lut/status_update_required"),
            _ => L10n.L("lut/status_failed"),
        };
        // IsSuccess alone decides the return value; the status text is set either way.
        if (result.IsSuccess)
        {
            Logger.Log("LUT", $"renderer accepted status={result.Status} session_or_epoch={result.RendererEpoch} generation={result.Generation}");
            return true;
        }
        // The HRESULT is logged as eight hexadecimal digits together with the renderer epoch and
        // generation.
        Logger.Log("LUT", $"native mutation rejected status={result.Status} hr=0x{result.HResult:X8} " +
            $"epoch={result.RendererEpoch} generation={result.Generation}");
        // Callers on the slider path pass false, so repeated rejections while dragging do not
        // raise toasts.
        if (showFailureToast)
            ShowToast(_lutStatus, null);
        return false;
    }

}
