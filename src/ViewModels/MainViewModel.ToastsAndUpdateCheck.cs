/*
 * Keeps the view model's status, notices and update state in step with the capture, recording and
 * update services. After a capture-card selection, a delayed retry loop pairs the card with its
 * audio input, but only while the captured session and selection generation still hold. A periodic
 * status pass copies capture metrics and adopts a late-negotiated frame size without restarting
 * capture. Toasts go through a wrapper that stops exceptions and retries on the dispatcher.
 * Disconnect toasts are debounced per device under a lock, and the update check turns one JSON
 * response into deprecation, forced-update or optional-update state.
 */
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
    /// Best-effort UI sync of the selected audio device after a capture-card selection.
    /// It retries a bounded number of times, updates only the selected audio device,
    /// and never starts or restarts capture.
    /// </summary>
    private async Task UpdateSelectedAudioDeviceAsync(CaptureDevice videoDevice)
    {
        if (videoDevice is null)
            return;
        if (!videoDevice.IsCaptureCard)
            return;

        // The session snapshot and selection generation are captured once, before any delay, so
        // each later check can tell whether a newer selection or session has replaced this one.
        var videoDeviceName = videoDevice.Name;
        var session = CaptureActiveSessionSnapshot();
        var selectionIntent = _captureSelectionIntentGate.CurrentGeneration;

        for (int attempt = 0; attempt < 6; attempt++)
        {
            // Give the dispatcher a chance to render the per-selection audio reset
            // before each retry (0.5s, 1s, ..., 3s).
            await Task.Delay(500);

            // Each attempt stops the whole sync as soon as the device, session or generation
            // captured above no longer matches, so a slow loop cannot overwrite a newer choice.
            if (!IsCurrentAudioSyncTarget(videoDevice, session, selectionIntent))
            {
                Helpers.Logger.Log("VM", "UI audio sync cancelled for stale video device: " + videoDeviceName);
                return;
            }

            // When the match is missing, is not in AudioDevices, or is already selected, nothing
            // is queued and the loop goes on to its next attempt; after six misses it ends at the
            // timeout log.
            var matched = FindMatchingAudioDevice(videoDevice);
            if (matched is not null && AudioDevices.Contains(matched) && !ReferenceEquals(matched, SelectedAudioDevice))
            {
                // The queue result is discarded and the method returns at once, so a null queue or
                // a failed enqueue still ends the retries without any selection change.
                _ = (_dispatcherQueue?.TryEnqueue(() =>
                {
                    // Re-checked on the UI thread, because the selection or the device list can
                    // change between queuing this work and running it.
                    if (!IsCurrentAudioSyncTarget(videoDevice, session, selectionIntent))
                        return;
                    var currentMatch = FindMatchingAudioDevice(videoDevice);
                    if (currentMatch is null || !AudioDevices.Contains(currentMatch))
                        return;
                    // The flag is raised only for this assignment and cleared in finally even if
                    // the setter throws, so code reacting to the change can tell this sync from a
                    // user pick.
                    _isUpdatingAudioUI = true;
                    try
                    {
                        SelectedAudioDevice = currentMatch;
                        Helpers.Logger.Log("VM", $"UI audio device synced: {currentMatch.Name}");
                    }
                    finally { _isUpdatingAudioUI = false; }
                }));
                return;
            }
        }

        // Bounded video/audio pairing never falls back to an arbitrary microphone.
        Helpers.Logger.Log("VM", videoDevice.IsCaptureCard
            ? "UI capture-card audio sync timeout for: " + videoDeviceName + "; no arbitrary fallback selected"
            : "UI audio device sync timeout for: " + videoDeviceName);
    }

    /// <summary>
    /// Refreshes diagnostics, copies live capture metrics or zeroes them when idle, refreshes
    /// signal health, and updates recording text while recording.
    /// </summary>
    private void UpdateStatus()
    {
        // Runtime diagnostic evidence is refreshed regardless of capture/recording state.
        RefreshRuntimeDiagnosticEvidence(false);

        if (IsCapturing)
        {
            MeasuredFps = _captureService.MeasuredFps;
            LatencyMs = _captureService.LatencyMs;
            // Pixel format and color space come straight from the capture
            // service's native outputs. Read-only diagnostics surface —
            // intentionally not wired to any gate or processing pipeline.
            PixelFormat = _captureService.PixelFormat;
            ColorSpace = _captureService.ColorSpace;
            // Raised by hand because the diagnostic text depends on values read from the capture
            // service rather than on a setter of its own.
            OnPropertyChanged(nameof(StreamResolutionDiagnosticText));
            // A zero width or height means no frame size is known yet, so the last actual size is
            // kept.
            if (_captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0)
            {
                ActualFrameWidth = _captureService.CurrentWidth;
                ActualFrameHeight = _captureService.CurrentHeight;

                // One-shot per flag: the log is written once, and the first entry of
                // AvailableFormats is reported as the device maximum.
                if (!_hasShownResolutionMismatchToast && IsResolutionMismatch)
                {
                    _hasShownResolutionMismatchToast = true;
                    var maxFmt = AvailableFormats[0];
                    Helpers.Logger.Log("VM", $"Resolution info: actual {ActualFrameWidth}x{ActualFrameHeight}, device max {maxFmt.Width}x{maxFmt.Height} (signal source may output lower resolution)");
                }

                // Runs once, and never during a 4K switch or a planned capture launch, whose own
                // format choice must not be overwritten.
                if (!_hasUpdatedFormatFromCapture && !IsSwitchingTo4k && _activePlannedCaptureLaunch is null &&
                    _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0)
                {
                    // Late-negotiated format from the device.
                    // Set _suppressFormatRestart so that changing SelectedFormat here
                    // does not restart capture and start another negotiation loop.
                    if (SelectedFormat is null ||
                        SelectedFormat.Width != _captureService.CurrentWidth ||
                        SelectedFormat.Height != _captureService.CurrentHeight)
                    {
                        // For example, with 1920x1080 selected and the device delivering 1280x720,
                        // the format with exactly 1280x720 is chosen; with no such entry the
                        // selection stays, but the one-shot flag is still set so the search is not
                        // repeated.
                        var matchedFormat = AvailableFormats.FirstOrDefault(f =>
                            f.Width == _captureService.CurrentWidth && f.Height == _captureService.CurrentHeight);
                        if (matchedFormat is not null)
                        {
                            _suppressFormatRestart = true;
                            try
                            {
                                SelectedFormat = matchedFormat;
                            }
                            finally
                            {
                                _suppressFormatRestart = false;
                            }
                        }
                        _hasUpdatedFormatFromCapture = true;
                    }
                }
            }
        }
        else
        {
            MeasuredFps = 0;
            LatencyMs = 0;
        }

        RefreshSignalHealth();

        if (IsRecording)
        {
            // The format prints hours, minutes and seconds with two digits each, so a duration of
            // 1 h 2 min 3 s shows as 01:02:03.
            RecordingDuration = _recordingService.RecordingDuration.ToString(@"hh\:mm\:ss");
            RecordingFileSize = EstimatedFileSize;
        }
    }

    public void ShowToast(string message, string? filePath = null)
    {
        // Plain toasts pass no membership notice; only ShowMembershipGateTip supplies one.
        ShowToastSafe(message, filePath, null);
    }

    public void ShowMembershipGateTip(MembershipGateNotice notice)
    {
        ShowToastSafe(notice.Message, null, notice);
    }

    /// <summary>
    /// No exception leaves this method. A COM error with this HRESULT is retried once through the
    /// dispatcher queue and is dropped if there is no queue. Any other error is only logged.
    /// </summary>
    private void ShowToastSafe(string message, string? filePath, MembershipGateNotice? gate)
    {
        try
        {
            ShowToastCore(message, filePath, gate);
            return;
        }
        catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x8001010E))
        {
            Helpers.Logger.Log("VM", $"ShowToast HRESULT 0x8001010E — redispatching to UI thread: '{message}'");
            var dq = _dispatcherQueue;
            if (dq != null)
            {
                // The enqueue result is ignored, and a failure inside the queued retry is logged,
                // not rethrown.
                dq.TryEnqueue(() =>
                {
                    try { ShowToastCore(message, filePath, gate); }
                    catch (Exception ex2) { Helpers.Logger.Error("VM", ex2, "ShowToast redispatch"); }
                });
            }
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, $"ShowToast '{message}'");
        }
    }

    private void ShowDisconnectedToastDedup(string deviceName, string source)
    {
        // While the disconnected overlay is showing, it takes the place of the toast, so any
        // visible toast is dismissed instead of adding a second notice.
        if (IsDeviceDisconnected)
        {
            Helpers.Logger.Log("VM", $"Disconnected toast suppressed by authoritative overlay (source='{source}', device='{deviceName}')");
            DismissToast();
            return;
        }
        var now = DateTime.UtcNow;
        // The key is trimmed and blank names share one key, so " Cam " and "Cam" debounce
        // together; the toast text still uses the raw name.
        var deviceKey = string.IsNullOrWhiteSpace(deviceName) ? "(unknown)" : deviceName.Trim();
        bool allowShow;
        int deltaMs;
        // The timestamp and key are read and written together under the lock, so two
        // near-simultaneous reports cannot both pass the check.
        lock (_disconnectedToastGate)
        {
            deltaMs = (int)(now - _lastDisconnectedToastUtc).TotalMilliseconds;
            // Per-device debounce: suppress only same (deviceKey, window) repeats.
            allowShow = deviceKey != _lastDisconnectedToastDeviceKey || (now - _lastDisconnectedToastUtc) >= DisconnectedToastDedupe;
            // Only a shown toast moves the window. Device A twice inside DisconnectedToastDedupe
            // shows once, while device B right after A shows at once and starts a new window.
            if (allowShow)
            {
                _lastDisconnectedToastUtc = now;
                _lastDisconnectedToastDeviceKey = deviceKey;
            }
        }
        if (!allowShow)
        {
            Helpers.Logger.Log("VM", $"Disconnected toast deduped ({deltaMs}ms since last; source='{source}')");
            return;
        }
        try
        {
            // The toast must be shown on the UI thread.
            var dq = _dispatcherQueue;
            // On the UI thread the toast is shown directly, otherwise it is queued; with no
            // dispatcher queue nothing is shown and nothing is logged.
            if (dq?.HasThreadAccess == true)
                ShowToast(string.Format(Helpers.L10n.L("toast/device_disconnected"), deviceName));
            else if (dq != null && !dq.TryEnqueue(() => ShowToast(string.Format(Helpers.L10n.L("toast/device_disconnected"), deviceName))))
                Helpers.Logger.Log("VM", "Disconnected toast UI dispatch unavailable");
        }
        catch (Exception ex) { Helpers.Logger.Error("VM", ex, "ShowDisconnectedToastDedup dispatch"); }
    }

    private static void TrackLaunch()
    {
        var settings = Helpers.AppSettings.Instance;
        // The launch count starts at 0 when the setting is absent and goes up by one on each call.
        var count = settings.Get("LaunchCount", 0);
        settings.Set("LaunchCount", count + 1);
        // The install date is written only once, in round-trip "O" format, and is never replaced
        // later.
        if (!settings.ContainsKey("InstallDate"))
            settings.Set("InstallDate", DateTime.UtcNow.ToString("O"));
    }

    // The badge decision is delegated to UpdateCheckPolicy.
    public bool HasUpdateBadge
        => UpdateCheckPolicy.ShouldShowUpdateBadge(HasUpdate, ForceUpdate, IsDeprecated);

    // Never publish a version when no badge is shown.
    public string UpdateBadgeVersion => HasUpdateBadge ? LatestVersion : "";

    /// <summary>
    /// Any failure, whether network, timeout, JSON shape or property access, is caught and logged,
    /// leaving earlier update state unchanged. Otherwise there are three outcomes checked in order:
    /// deprecated, forced (current below minimum), then optional (current below latest).
    /// </summary>
    private async Task CheckForUpdateAsync(bool isAutomaticCheck)
    {
        try
        {
            // Wait for UI to be fully rendered before showing toast
            await Task.Delay(3000);

            using var http = new HttpClient();
            http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/1.0");
            http.Timeout = TimeSpan.FromSeconds(10);
            var json = await http.GetStringAsync("https://updates.example/api/version?platform=windows");
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            System.Text.Json.JsonElement root = doc.RootElement;
            // The body must be an object, and must have either a true "deprecated" flag or a
            // "latest" string that Version.TryParse accepts; anything else counts as a failed
            // check.
            if (root.ValueKind != System.Text.Json.JsonValueKind.Object)
                throw new System.Text.Json.JsonException("Update response must be an object.");
            // Either a deprecation flag or a parseable latest version is required.
            bool deprecatedFlag=root.TryGetProperty("deprecated", out var deprEl)&&deprEl.ValueKind==System.Text.Json.JsonValueKind.True,hasValidLatest=
                root.TryGetProperty("latest", out var latestEl)&&latestEl.ValueKind==System.Text.Json.JsonValueKind.String
                &&Version.TryParse(latestEl.GetString(), out _);
            if(!deprecatedFlag&&!hasValidLatest)
                throw new System.Text.Json.JsonException("Update response has no valid latest version.");
            // The automatic-check time is saved only after the response passes validation, so
            // failed automatic checks do not count as done.
            if (isAutomaticCheck)
                Helpers.AppSettings.Instance.Set(
                    LastAutomaticUpdateCheckUtcSetting,
                    DateTimeOffset.UtcNow);

            var current = Helpers.AppVersion.Current;

            // Deprecation wins over every version comparison and sets no download artifact or
            // toast here.
            if (deprecatedFlag)
            {
                // Server-side deprecation: app version is below the deprecation threshold
                UpdateMessage = GetLocalizedMessage(root);
                UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
                UpdateUrl = GetDownloadPageUrl(root, "https://updates.example/download");
                // "latest" is optional in a deprecated response and falls back to an empty string
                // when absent.
                LatestVersion = root.TryGetProperty("latest", out var existingLatest) ? existingLatest.GetString() ?? "" : "";
                IsDeprecated = true;
                Helpers.Logger.Log("Update", $"App deprecated (current: {current})");
                return;
            }

            // Safe to dereference, because a response without the deprecated flag has already
            // passed the latest-version check above.
            var latest = latestEl.GetString()!;
            // A missing minimum defaults to 0.0.0, which no parseable installed version is below,
            // so no forced update follows.
            string minimum=root.TryGetProperty("minimum", out var minimumEl)?(minimumEl.GetString()??"0.0.0"):"0.0.0";
            var downloadUrl = root.TryGetProperty("url", out var urlEl) ? (urlEl.GetString()?? "https://updates.example/download") : "https://updates.example/download";
            var downloadPageUrl = GetDownloadPageUrl(root, downloadUrl);
            var (artifactUrl, artifactSha256, artifactSize) = GetWindowsUpdateArtifact(root, downloadUrl);

            // An unparseable installed version cannot be compared.
            if (!Version.TryParse(current, out var currentVersion))
                return;

            // Check minimum version — if below, force update (ignore frequency)
            if (Version.TryParse(minimum, out var minVer) && currentVersion < minVer)
            {
                // Force update required
                UpdateUrl = downloadPageUrl;
                UpdateArtifactUrl = artifactUrl;
                UpdateSha256 = artifactSha256;
                UpdateSize = artifactSize;
                LatestVersion = latest;
                UpdateMessage = GetLocalizedMessage(root);
                UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
                ForceUpdate = true;
                // Telemetry is fire-and-forget and uses the same event name for forced and
                // optional updates.
                _ = TelemetryService.ReportUpdateEventAsync("update_available", current, latest);
                Helpers.Logger.Log("Update", $"Force update required: {current} < minimum {minimum}");
                return;
            }

            // New version available (but not forced)
            if (Version.TryParse(latest, out var latestVersion) && currentVersion < latestVersion)
            {
                LatestVersion = latest;
                UpdateUrl = downloadPageUrl;
                UpdateArtifactUrl = artifactUrl;
                UpdateSha256 = artifactSha256;
                UpdateSize = artifactSize;
                UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
                HasUpdate = true;
                ShowToast(Helpers.L10n.L("toast/update_available", latest));
                _ = TelemetryService.ReportUpdateEventAsync("update_available", current, latest);
                Helpers.Logger.Log("Update", $"New version available: {latest} (current: {current})");
            }
        }
        catch (Exception ex)
        {
            Helpers.Logger.Log("Update", $"Check failed (non-critical): {ex.Message}");
        }
    }

    /// <summary>
    /// Returns an empty URL, empty digest and size 0 when no usable artifact is described, which
    /// callers receive as-is in the update properties.
    /// </summary>
    private static (string releaseUrl, string sha256, long size) GetWindowsUpdateArtifact(
        System.Text.Json.JsonElement root, string legacyUrl)
    {
        // Select by process architecture: WOW64 must keep selecting x64.
        var architecture = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
        // A per-architecture entry is used only when its URL is non-blank; otherwise the universal
        // fields are tried.
        if (root.TryGetProperty("artifacts", out var artifacts)
            && artifacts.ValueKind == System.Text.Json.JsonValueKind.Object
            && artifacts.TryGetProperty(architecture, out var selected))
        {
            var url = selected.TryGetProperty("url", out var urlEl) ? urlEl.GetString() ?? "" : "";
            var sha = selected.TryGetProperty("sha256", out var shaEl) ? shaEl.GetString() ?? "" : "";
            // A missing or non-numeric size becomes 0.
            var size = selected.TryGetProperty("size", out var sizeEl) && sizeEl.ValueKind == System.Text.Json.JsonValueKind.Number
                ? sizeEl.GetInt64() : 0L;
            if (!string.IsNullOrWhiteSpace(url)) return (url, sha, size);
        }

        // Universal fields are read only when "artifact_architecture" is "any" in any letter case;
        // for example, an arm64 process whose "artifacts" lists only x64 gets the empty result
        // unless the response is marked "any".
        var isUniversal = root.TryGetProperty("artifact_architecture", out var archEl)
            && string.Equals(archEl.GetString(), "any", StringComparison.OrdinalIgnoreCase);
        if (!isUniversal)
            return ("", "", 0L);

        // Universal artifact; the legacy URL is used only when it points at an .exe.
        var releaseUrl = root.TryGetProperty("artifact_url", out var artifactUrlEl) ? artifactUrlEl.GetString() ?? "" : "";
        // The fallback keeps an empty URL when the legacy link is a page rather than an .exe.
        if (string.IsNullOrWhiteSpace(releaseUrl) && legacyUrl.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            releaseUrl = legacyUrl;
        var digest = root.TryGetProperty("sha256", out var digestEl) ? digestEl.GetString() ?? "" : "";
        var fileSize = root.TryGetProperty("size", out var fileSizeEl) && fileSizeEl.ValueKind == System.Text.Json.JsonValueKind.Number
            ? fileSizeEl.GetInt64() : 0L;
        // The digest and size come from top-level fields and can be empty or 0 even when a URL was
        // found.
        return (releaseUrl, digest, fileSize);
    }

    /// <summary>
    /// Text is chosen for the current UI language by UpdatePackageValidator.GetLocalizedText from
    /// the "message" property.
    /// </summary>
    private static string GetLocalizedMessage(System.Text.Json.JsonElement root)
        => UpdatePackageValidator.GetLocalizedText(root, "message", Helpers.L10n.GetCurrentLanguage());

    /// <summary>
    /// Release notes use the same language lookup, applied to "release_notes".
    /// </summary>
    private static string GetLocalizedReleaseNotes(System.Text.Json.JsonElement root)
        => UpdatePackageValidator.GetLocalizedText(root, "release_notes", Helpers.L10n.GetCurrentLanguage());
}
