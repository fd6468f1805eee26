/*
 * Checks for and starts app updates, waits out or observes background shutdown work, and applies
 * device-selection defaults. On direct (non-Store) builds the update check downloads version JSON
 * and compares the running version with the latest one. It then ends in one of several places: a
 * toast, a forced-update dialog, a browser fallback, or an UpdateProgressDialog that receives the
 * installer URL, hash and size. The shutdown helpers put a time limit on waits or observe dispose
 * tasks, so faults are logged rather than left unobserved. The OBS warning and resolution default
 * change UI state through the main window's DispatcherQueue.
 */
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
using System.Net.Http;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;

namespace SelvoNor.ViewModels;

/// <summary>
/// Main application ViewModel — manages devices, capture, recording, and playback state.
/// </summary>

public partial class MainViewModel
{

    /// <summary>
    /// When force is true, the failure and incomplete-metadata paths show ForceUpdateDialog instead
    /// of opening a browser page, and force is passed on to the progress dialog.
    /// </summary>
    public async Task TriggerInAppUpdateAsync(bool force = false)
    {
        // Store builds never contact the update endpoint. The toast only reports whether the Store
        // page could be opened.
        if (CoreLogic.DistributionChannel.IsStore)
        {
            Helpers.Logger.Log("InAppUpdater", "Store channel requested update — opening Microsoft Store instead of direct EXE updater");
            var opened = await CoreLogic.DistributionChannel.OpenStorePageAsync();
            ShowToast(opened ? Helpers.L10n.L("toast/store_update_opened") : Helpers.L10n.L("update/store_check"));
            return;
        }

        try
        {
            // A new HttpClient is made and disposed on every call. A 10-second timeout or a failed
            // request throws into the catch block below.
            using var http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(10);
            http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/InAppUpdater");
            string json = await http.GetStringAsync(
                "https://updates.example/api/version?platform=windows");

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // A missing or null field becomes "0.0.0", and download_page_url falls back to url.
            // For example, a payload without "latest" parses as version 0.0.0, so the later
            // comparison reports no update.
            string latest = root.TryGetProperty("latest", out var l) ? l.GetString() ?? "0.0.0" : "0.0.0";
            string minimum = root.TryGetProperty("minimum", out var m) ? m.GetString() ?? "0.0.0" : "0.0.0";
            string updateUrl = root.TryGetProperty("url", out var url) ? url.GetString() ?? "" : "";
            string downloadPageUrl = root.TryGetProperty("download_page_url", out var dpage) ? dpage.GetString() ?? updateUrl : updateUrl;
            var artifact = GetWindowsUpdateArtifact(root, updateUrl);
            string installerUrl = artifact.releaseUrl;
            string installerSha256 = artifact.sha256;
            long installerSize = artifact.size;

            // These properties are set before any version check, so they keep the latest payload's
            // notes, hash and size even when no update follows.
            UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
            UpdateSha256 = installerSha256;
            UpdateSize = installerSize;

            string current = Helpers.AppVersion.Current;

            // An unparseable current or latest version ends the check with the same no-update
            // toast as an up-to-date install.
            if (!Version.TryParse(current, out var currentVer)
                || !Version.TryParse(latest, out var latestVer))
            {
                ShowToast(Helpers.L10n.L("toast/check_update_no_update"));
                Helpers.Logger.Log("InAppUpdater", $"Already up-to-date: current={current} latest={latest}");
                return;
            }


            // An unparseable minimum is passed as null. When the validator keeps the block, the
            // dialog uses the stored UpdateUrl and UpdateMessage properties rather than fields
            // from this payload.
            bool minOk = Version.TryParse(minimum, out var minVer);
            if (UpdatePackageValidator.MustKeepForcedUpdateBlocked(force, currentVer, minOk ? minVer : null))
            {
                Helpers.Logger.Log("InAppUpdater", $"Force-update state changed on recheck; preserving fail-closed dialog. current={current} minimum={minimum} latest={latest}");
                var forceXamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
                if (forceXamlRoot != null)
                {
                    await SelvoNor.Views.ForceUpdateDialog.ShowForceUpdate(
                        forceXamlRoot,
                        string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl,
                        UpdateMessage,
                        UpdateReleaseNotes);
                }
                return;
            }

            // Version compares component by component. For example, current 1.4.2 against latest
            // 1.5.0 goes on to the download path, while 1.5.0 against 1.5.0 stops here.
            if (currentVer >= latestVer)
            {
                ShowToast(Helpers.L10n.L("toast/check_update_no_update"));
                Helpers.Logger.Log("InAppUpdater", $"Already up-to-date: current={current} latest={latest}");
                return;
            }

            // Without a complete URL, hash and size the installer is not downloaded in-app. If
            // force is off, a valid page that opens gets a toast, an invalid URI gets a failure
            // toast, and a valid URI that fails to open shows nothing.
            if (!UpdatePackageValidator.IsComplete(installerUrl, installerSha256, installerSize))
            {
                Helpers.Logger.Log("InAppUpdater", "Update package metadata incomplete, fallback to browser");
                string fallbackUrl = string.IsNullOrWhiteSpace(downloadPageUrl) ? "https://updates.example/download" : downloadPageUrl;
                var fallbackXamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
                if (force && fallbackXamlRoot != null)
                {
                    await SelvoNor.Views.ForceUpdateDialog.ShowForceUpdate(
                        fallbackXamlRoot, fallbackUrl, GetLocalizedMessage(root), UpdateReleaseNotes);
                }
                else if (Uri.TryCreate(fallbackUrl, UriKind.Absolute, out _) && await TryOpenUpdatePageAsync(new Uri(fallbackUrl)))
                {
                    ShowToast(Helpers.L10n.L("toast/update_fallback_browser"));
                }
                else if (!Uri.TryCreate(fallbackUrl, UriKind.Absolute, out _))
                {
                    ShowToast(Helpers.L10n.L("update/open_page_failed"));
                }
                return;
            }

            // The progress dialog needs a XamlRoot. With no main window or content, the check ends
            // silently.
            var xamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
            if (xamlRoot is null) return;

            string downloadUrl = string.IsNullOrWhiteSpace(downloadPageUrl) ? "https://updates.example/download" : downloadPageUrl;

            var dialog = new SelvoNor.Views.UpdateProgressDialog(
                installerUrl,
                installerSha256,
                installerSize,
                latest,
                downloadUrl,
                force,
                UpdateReleaseNotes)
            {
                XamlRoot = xamlRoot
            };

            // Awaiting here keeps the method pending until the progress dialog closes.
            await Helpers.DialogHelper.ShowAsync(dialog);
        }
        catch (Exception ex)
        {
            // Any exception lands here, including the HTTP timeout and JSON parse errors. The
            // fallback uses the stored UpdateUrl property, since the payload may never have been
            // read.
            Helpers.Logger.Log("InAppUpdater", $"TriggerInAppUpdateAsync failed: {ex.Message}");
            string fallback = string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl;
            var xamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
            if (force && xamlRoot is not null)
            {
                await SelvoNor.Views.ForceUpdateDialog.ShowForceUpdate(
                    xamlRoot, fallback, UpdateMessage, UpdateReleaseNotes);
            }
            else if (Uri.TryCreate(fallback, UriKind.Absolute, out _) && await TryOpenUpdatePageAsync(new Uri(fallback)))
            {
                ShowToast(Helpers.L10n.L("toast/update_fallback_browser"));
            }
            else if (!Uri.TryCreate(fallback, UriKind.Absolute, out _))
            {
                ShowToast(Helpers.L10n.L("update/open_page_failed"));
            }
        }
    }
}


public partial class MainViewModel
{

    /// <summary>
    /// Waits at most 3 seconds for the reservation release tied to media finalization. WaitAsync
    /// only stops the waiting; the release task itself keeps running after a timeout.
    /// </summary>
    private async Task ReleaseSingleRecordingReservationForShutdownAsync(
        CreationReservation owner)
    {
        var release = ReleaseSingleRecordingReservationAsync(
            owner,
            _recordingService.MediaFinalizationCompletion);
        try
        {
            await release.WaitAsync(TimeSpan.FromSeconds(3));
        }
        catch (TimeoutException)
        {
            Helpers.Logger.Log("VM",
                "Recording finalization still owns its reservation after shutdown deadline");
        }
    }

    /// <summary>
    /// Passes the outcome of DisposeCoreAsync to completion as success, cancellation or fault. The
    /// Try* setters do not throw if completion has already been settled. After
    /// ConfigureAwait(false) the continuation may run off the UI thread.
    /// </summary>
    private async Task CompleteDisposeAsync(TaskCompletionSource completion)
    {
        try
        {
            await DisposeCoreAsync().ConfigureAwait(false);
            completion.TrySetResult();
        }
        catch (OperationCanceledException cancelled)
        {
            completion.TrySetCanceled(cancelled.CancellationToken);
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
        }
    }

    /// <summary>
    /// Disposes the transport only after the coordinator's dispose task has finished, whatever its
    /// outcome. Cancellation is ignored and other failures are logged, so neither step faults the
    /// returned task.
    /// </summary>
    private static async Task DisposeUserDataTransportAfterCoordinatorAsync(
        Task coordinatorDispose,
        UserDataHttpTransport transport)
    {
        try
        {
            await coordinatorDispose.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "User data coordinator background shutdown failed");
        }
        finally
        {
            try { transport.Dispose(); }
            catch (Exception ex) { Helpers.Logger.Error("VM", ex, "User data transport shutdown failed"); }
        }
    }

    /// <summary>
    /// Awaits the task so its exception is observed. Cancellation is ignored and any other failure
    /// is logged instead of being rethrown.
    /// </summary>
    private static async Task ObserveDisposeTaskCoreAsync(Task task)
    {
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Helpers.Logger.Error("VM", ex, "Asynchronous shutdown failed"); }
    }
}


public partial class MainViewModel
{

    /// <summary>
    /// Pick a real native format for the Safe Mode fallback (post-watchdog).
    /// Uses the generic UVC baseline policy, else 1920×1080@60fps.
    /// </summary>
    private static Models.MediaFormat PickLegacyFallback(
        IReadOnlyList<Models.MediaFormat> available,
        CaptureUsbIdentity identity)
    {
        // With no formats the policy is not called, and a new 1920x1080 at 60 fps format is
        // returned.
        if (available.Count == 0)
            return new Models.MediaFormat { Width = 1920, Height = 1080, MaxFrameRate = 60.0, MinFrameRate = 60.0 };

        // A null result from the baseline policy falls back to the same 1920x1080 at 60 fps
        // format.
        var baseline = GenericUvcBaselinePolicy.SelectForDevice(available, identity);
        return baseline ?? new Models.MediaFormat
        {
            Width = 1920,
            Height = 1080,
            MaxFrameRate = 60.0,
            MinFrameRate = 60.0,
        };
    }

    /// <summary>
    /// Same fallback keyed by raw USB ids; both default to 0 when the caller has no identity.
    /// </summary>
    private static Models.MediaFormat PickLegacyFallback(
        IReadOnlyList<Models.MediaFormat> available,
        int vendorId = 0,
        int productId = 0)
    {
        if (available.Count == 0)
            return new Models.MediaFormat { Width = 1920, Height = 1080, MaxFrameRate = 60.0, MinFrameRate = 60.0 };

        var baseline = GenericUvcBaselinePolicy.SelectForDevice(available, vendorId, productId);
        return baseline ?? new Models.MediaFormat
        {
            Width = 1920,
            Height = 1080,
            MaxFrameRate = 60.0,
            MinFrameRate = 60.0,
        };
    }

    /// <summary>
    /// Shows or hides the OBS conflict InfoBar depending on whether an OBS process is found. All
    /// failures, including dispatcher failures, are logged as non-fatal. The boolean result of
    /// TryEnqueue is not checked.
    /// </summary>
    private void WarnIfObsConflict()
    {
        try
        {
            var obsLabel = Helpers.ObsConflictDetector.GetRunningObsProcessLabel();
            if (obsLabel is null)
            {
                // This visibility check runs on the calling thread, so the clear is queued only
                // when the InfoBar was shown.
                if (IsObsConflictWarningVisible)
                {
                    try
                    {
                        App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                        {
                            IsObsConflictWarningVisible = false;
                        });
                    }
                    catch (Exception ex2)
                    {
                        Helpers.Logger.Error("VM", ex2, "Clear ObsConflict InfoBar (non-fatal)");
                    }
                }
                return;
            }

            Helpers.Logger.Log("VM", $"★ OBS detected at device selection — {obsLabel}; surfacing persistent InfoBar");

            try
            {
                App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                {
                    // The detected process label is formatted into the localized body text.
                    ObsConflictWarningMessage = Helpers.L10n.L("infobar/obs_conflict/body", obsLabel);
                    IsObsConflictWarningVisible = true;
                });
            }
            catch (Exception ex1)
            {
                Helpers.Logger.Error("VM", ex1, "Show ObsConflict InfoBar (non-fatal)");
            }
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "WarnIfObsConflict (non-fatal)");
        }
    }

    /// <summary>
    /// Switches the recording resolution automatically only when the recommendation is index 0 and
    /// the user has never chosen one. For example, recommendation 0 with ResolutionLimit 2 runs the
    /// command, while recommendation 2 returns without a change. Any failure is logged as
    /// non-fatal.
    /// </summary>
    private void ApplyRecordingResolutionSmartDefault()
    {
        try
        {
            int captureWidth = _captureService.CurrentWidth;
            int captureHeight = _captureService.CurrentHeight;

            var rec = Helpers.RecommendRecordingResolution.Recommend(captureWidth, captureHeight);
            // A null recommendation means there is nothing to suggest for this capture size.
            if (rec is null) return;
            int recommendIndex = rec.Value;

            // An explicit user choice always wins. The recommendation is only logged.
            if (Helpers.RecommendRecordingResolution.UserHasChosen())
            {
                Helpers.Logger.Log("VM", $"Recording-resolution recommendation skipped (user already chose " +
                                         $"index={Settings.ResolutionLimit}); recommendation would have been " +
                                         $"{Helpers.ResolutionLimiter.LabelForIndex(recommendIndex)} for {captureWidth}x{captureHeight}");
                return;
            }

            // The recommendation already matches the current setting.
            if (recommendIndex == Settings.ResolutionLimit) return;

            if (recommendIndex != 0) return;

            Helpers.Logger.Log("VM", $"★ Auto-recommending recording resolution Native (capture is {captureWidth}x{captureHeight} > 1080p)");
            UpdateRecordingResolutionCommand.Execute(recommendIndex);

            // The toast is queued on the UI thread and gated separately, so the resolution can
            // change without a toast.
            if (Helpers.RecommendRecordingResolution.ShouldShowAutoNativeToast())
            {
                try
                {
                    App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                    {
                        ShowToast(Helpers.L10n.L("toast/recording_auto_native"));
                    });
                }
                catch (Exception ex1)
                {
                    Helpers.Logger.Error("VM", ex1, "ShowToast recording_auto_native");
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "ApplyRecordingResolutionSmartDefault (non-fatal)");
        }
    }

    /// <summary>
    /// Gives internal callers read-only access to the diagnostic session id.
    /// </summary>
    internal string DiagnosticAppSessionId => DiagnosticAppSession;
}
