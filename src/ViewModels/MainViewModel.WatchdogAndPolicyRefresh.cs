/*
 * Keeps the view model's state consistent after asynchronous events: it re-checks the LUT preview
 * against entitlement once a pending task ends, accepts a refreshed membership policy only when it
 * is newer and not contradictory, and after a delay marks a capture device as working or failed
 * depending on whether a frame arrived. The file also declares the audio render device record
 * shown in pickers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Sentry;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.ViewModels;

/// <summary>
/// Owns the app's UI state.
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private enum PhysicalDeviceColdHandoffResult
    {
        NotApplicable = 0,
        Accepted = 1,
        Failed = 2,
    }

    /// <summary>
    /// Any failure of the awaited task is swallowed, because the entitlement check below must run
    /// either way.
    /// </summary>
    private async Task ReconcileLutEntitlementAtBoundaryAsync(Task? completion)
    {
        try
        {
            if (completion is not null)
            {
                try
                {
                    await completion.ConfigureAwait(false);
                }
                catch
                {
                }
            }

            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // Off the UI thread the method re-queues itself with a null task, so the second run
            // skips the wait; if there is no dispatcher queue, nothing is re-checked.
            if (_dispatcherQueue?.HasThreadAccess != true)
            {
                _dispatcherQueue?.TryEnqueue(() => _ = ReconcileLutEntitlementAtBoundaryAsync(null));
                return;
            }

            using var lease = await _lutOutputTransitionGate.EnterAsync(default);
            // Disposal may have started while this call was waiting on the gate, so the flag is
            // read again.
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // The preview is paused only when LUT is on, a draft exists, that recipe is no longer
            // allowed and no frozen output stands in for it.
            if (_isLutEnabled
                && _lutDraft is not null
                && !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId)
                && !HasFrozenLutOutput)
            {
                PauseLutPreviewUnderGate();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("LUT", ex, "Entitlement preview reconciliation failed");
        }
    }

    private async Task RefreshPublishedMembershipPolicyAsync(CancellationToken cancellationToken)
    {
        var endpoint = AccountEndpoint;
        // Each call takes a new generation number; if a later call has started by the time this
        // response arrives, the generation differs and this response is dropped.
        var generation = Interlocked.Increment(ref _policyRequestGeneration);
        try
        {
            var policy = await _accountProfileClient.GetPublishedMembershipPolicyAsync(cancellationToken);
            if (generation != _policyRequestGeneration
                || endpoint != AccountEndpoint
                || Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // A held revision 5 rejects a response with revision 4; a response with revision 5 and
            // a different hash is also rejected, so the first hash seen for a revision stays.
            if (_publishedMembershipPolicy is not null
                && policy.Revision < _publishedMembershipPolicy.Revision)
            {
                return;
            }

            if (_publishedMembershipPolicy is not null
                && policy.Revision == _publishedMembershipPolicy.Revision
                && policy.Sha256 != _publishedMembershipPolicy.Sha256)
            {
                return;
            }

            _publishedMembershipPolicy = policy;
            // The presentation refresh runs on the UI thread through the queue, since this code
            // may resume off it.
            _dispatcherQueue?.TryEnqueue(NotifyMembershipPresentation);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Published policy refresh unavailable type={ex.GetType().Name}");
        }
    }

    private async Task RunFirstFrameWatchdogAsync(CaptureDevice device, MediaFormat? picked)
    {
        // Only a format flagged as the device default is checked; any other choice returns at
        // once.
        if (picked is null || !picked.IsDeviceDefault)
        {
            return;
        }

        await Task.Delay(FirstFrameWatchdogMs).ConfigureAwait(false);
        // One check after the delay decides: any frame received counts as success, none marks the
        // device as failed.
        if (_captureService.HasReceivedFrame)
        {
            CaptureService.MarkProbeSuccess(device.DevicePath, device.Name);
            Logger.Log("VM", $"★ First-frame watchdog SUCCESS — device='{device.Name}' delivered a frame within {FirstFrameWatchdogMs}ms");
            ApplyRecordingResolutionSmartDefault();
        }
        else
        {
            CaptureService.RecordFailure(device.DevicePath, device.Name, "no_first_frame_5s");
            Logger.Log("VM", $"★ First-frame watchdog FAIL — device='{device.Name}' produced no frames in {FirstFrameWatchdogMs}ms; "
                + "quarantined → next session uses legacy 1080p60");
            try
            {
                App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                    ShowToast(L10n.L("toast/capture_safe_mode_engaged"), null));
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "ShowToast capture_safe_mode_engaged");
            }
        }
    }
}

public sealed record AudioRenderDeviceItem(string Id, string Name)
{
    /// <summary>
    /// The name alone is shown wherever the item is turned into text.
    /// </summary>
    public override string ToString() => Name;
};
