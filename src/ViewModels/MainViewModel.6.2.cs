using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Views;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.CoreLogic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    /// <summary>
    /// Each call supersedes any pending prompt: the old source is cancelled, a fresh one becomes
    /// the owner, and the generation counter is bumped so an older task that slips past its delay
    /// still sees it is stale.
    /// </summary>
    private void ScheduleStableCaptureCardPrompt(CaptureDevice candidate, int directShowRetry = 0)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        CancelStableCaptureCardPrompt("collection-changed");

        var owner = new CancellationTokenSource();
        // The field is assigned before the settle task starts, so the task's finally block can
        // compare against it and clear it only while it is still the current owner.
        _newCaptureCardPromptCts = owner;
        var generation = Interlocked.Increment(ref _newCaptureCardPromptGeneration);
        PnpTrace.Event("VM", "prompt.candidate.pending",
            $"generation={generation} name='{candidate.Name}' " +
            $"identity='{candidate.DevicePath ?? candidate.WinRTDeviceId ?? candidate.Id}' " +
            $"settleMs={(int)NewCaptureCardPromptStabilization.TotalMilliseconds} " +
            $"directShowRetry={directShowRetry}");
        // Fire-and-forget: the task catches its own exceptions and disposes its own source, so
        // nothing awaits it here.
        _ = StabilizeAndShowCaptureCardPromptAsync(candidate.Name, generation, owner, directShowRetry);
    }

    private async Task StabilizeAndShowCaptureCardPromptAsync(
        string observedName,
        long generation,
        CancellationTokenSource owner,
        int directShowRetry)
    {
        try
        {
            // The settle delay lets a burst of add/remove events collapse into one prompt; any
            // newer schedule cancels this token and ends the task through the cancellation catch.
            await Task.Delay(NewCaptureCardPromptStabilization, owner.Token);
            // A newer generation or a started disposal makes this prompt stale even if
            // cancellation raced past the delay.
            if (owner.IsCancellationRequested ||
                generation != Volatile.Read(ref _newCaptureCardPromptGeneration) ||
                Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // Selection works on a snapshot list, so the chosen index stays valid against that
            // list even if the live collection changes later.
            var before = VideoDevices.Where(device => device.IsCaptureCard).ToList();
            var initialSelection = SelectCaptureCardPromptCandidate(before);
            if (initialSelection.Kind == CaptureCardPromptSelectionKind.None)
            {
                PnpTrace.Event("VM", "prompt.candidate.cancelled-gone",
                    $"generation={generation} observed='{observedName}' " +
                    $"elapsedMs={(int)NewCaptureCardPromptStabilization.TotalMilliseconds}");
                return;
            }

            // A card held back only by a USB 2 rule can still be prompted once the settle period
            // has passed; the deferred index is used as a fallback below.
            if (initialSelection.Kind == CaptureCardPromptSelectionKind.Usb2OnlyDeferred)
            {
                PnpTrace.Event("VM", "prompt.candidate.usb2-settled",
                    $"generation={generation}");
            }

            var preSelectedIndex = initialSelection.SelectedIndex ?? initialSelection.DeferredIndex;
            // With several plausible cards the user is never asked, because guessing the wrong one
            // would switch capture to a card they did not mean.
            if (initialSelection.Kind == CaptureCardPromptSelectionKind.Ambiguous ||
                preSelectedIndex is null)
            {
                PnpTrace.Event("VM", "prompt.candidate.ambiguous",
                    $"generation={generation}");
                return;
            }

            var promptCandidate = before[preSelectedIndex.Value];
            // This can take several seconds while the DirectShow path is looked up and rechecked,
            // which is why the generation checks are repeated after it.
            var identity = await WaitForStableDirectShowCaptureCardAsync(
                promptCandidate, context: "new-card-prompt", requireDirectShow: true);
            if (identity is null)
            {
                PnpTrace.Event("VM", "prompt.candidate.directshow-deferred",
                    $"generation={generation} observed='{observedName}' " +
                    $"retry={directShowRetry}");
                // Only one extra settle round is allowed (retry 0 then 1), so a card that never
                // gets a DirectShow path cannot reschedule itself forever.
                if (directShowRetry < 1 &&
                    !owner.IsCancellationRequested &&
                    generation == Volatile.Read(ref _newCaptureCardPromptGeneration) &&
                    VideoDevices.Contains(promptCandidate))
                {
                    ScheduleStableCaptureCardPrompt(promptCandidate, directShowRetry + 1);
                }
                return;
            }
            // The DirectShow wait is not tied to the owner token, so staleness is checked again
            // before the result is used.
            if (owner.IsCancellationRequested ||
                generation != Volatile.Read(ref _newCaptureCardPromptGeneration) ||
                Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // Apply the same pure selector after the DirectShow hydration delay.
            before = VideoDevices.Where(device => device.IsCaptureCard).ToList();
            // Reselecting after hydration guards against the candidate set having changed during
            // the wait; the prompt shows whatever card wins now, not necessarily the first one
            // found.
            var finalSelection = SelectCaptureCardPromptCandidate(before);
            var finalSelectedIndex = finalSelection.SelectedIndex ?? finalSelection.DeferredIndex;
            if (finalSelectedIndex is null)
            {
                PnpTrace.Event("VM", "prompt.candidate.post-hydration-rejected",
                    $"generation={generation} observed='{observedName}' " +
                    $"kind={finalSelection.Kind} physicalCards={finalSelection.PhysicalCardCount}");
                return;
            }
            identity = before[finalSelectedIndex.Value];
            // The final pick must have a DirectShow path; without one the switch path below would
            // reject it anyway.
            if (string.IsNullOrEmpty(identity.DevicePath))
            {
                PnpTrace.Event("VM", "prompt.candidate.directshow-deferred",
                    $"generation={generation} observed='{observedName}' " +
                    "phase='post-hydration'");
                return;
            }
            // While another dialog, a switch or a manual refresh is under way the prompt is
            // rescheduled with the same retry count; this waits out the busy state without
            // spending the one DirectShow retry.
            if (_isShowingDeviceDialog || _isDeviceSwitching ||
                Volatile.Read(ref _manualRefreshInProgress) != 0)
            {
                PnpTrace.Event("VM", "prompt.candidate.deferred",
                    $"generation={generation} name='{identity.Name}' " +
                    $"dialog={_isShowingDeviceDialog} switching={_isDeviceSwitching} " +
                    $"refresh={Volatile.Read(ref _manualRefreshInProgress) != 0}");
                ScheduleStableCaptureCardPrompt(identity, directShowRetry);
                return;
            }

            Logger.Log("VM", $"Stable capture card detected after prompt settle: {identity.Name}");
            PnpTrace.Event("VM", "prompt.candidate.settled",
                $"generation={generation} name='{identity.Name}' " +
                $"elapsedMs={(int)NewCaptureCardPromptStabilization.TotalMilliseconds}");
            await ShowDeviceSwitchDialogAsync(identity);
        }
        catch (OperationCanceledException) when (owner.IsCancellationRequested)
        {
            // A newer add/remove event or disposal superseded the pending prompt.
        }
        catch (ObjectDisposedException) when (owner.IsCancellationRequested)
        {
            // The ViewModel was disposed while the settle window was pending.
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "stable capture-card prompt");
            PnpTrace.Event("VM", "prompt.candidate.failed",
                $"generation={generation} ex={ex.GetType().Name}");
        }
        finally
        {
            // Only the current owner clears the field; a newer schedule may already have replaced
            // it, and that newer source must not be lost.
            if (ReferenceEquals(_newCaptureCardPromptCts, owner))
                _newCaptureCardPromptCts = null;
            // The source is always disposed here, which is why the cancel path catches
            // ObjectDisposedException.
            owner.Dispose();
        }
    }

    private CaptureCardPromptSelection SelectCaptureCardPromptCandidate(
        IReadOnlyList<CaptureDevice> devices)
    {
        var selected = SelectedVideoDevice is null
            ? (CaptureDeviceIdentity?)null
            : ToCaptureDeviceIdentity(SelectedVideoDevice);
        CaptureDeviceIdentity? streaming = null;
        // The streaming identity is built only when the service reports a name and an identity;
        // the single identity string fills both the path and the fallback slot.
        if (_captureService.IsCapturing &&
            !string.IsNullOrWhiteSpace(_captureService.CurrentDeviceIdentity) &&
            !string.IsNullOrWhiteSpace(_captureService.CurrentDeviceName))
        {
            var identity = _captureService.CurrentDeviceIdentity!;
            streaming = new CaptureDeviceIdentity(
                _captureService.CurrentDeviceName!,
                _captureService.CurrentDeviceIsCaptureCard,
                identity, null, identity);
        }
        CaptureDeviceIdentity? declined = null;
        // A declined entry always counts as a capture card, matching how a decline is recorded in
        // the switch dialog.
        if (!string.IsNullOrWhiteSpace(_declinedDeviceName))
        {
            declined = new CaptureDeviceIdentity(
                _declinedDeviceName!, true, _declinedDevicePath, null,
                _declinedDevicePath);
        }
        return CaptureCardPromptSelectionPolicy.Select(
            devices.Select(ToCaptureDeviceIdentity).ToList(),
            selected, streaming, declined);
    }

    /// <summary>
    /// Hotplug capture-card identity is useful only after its DirectShow device
    /// path is stable. The card may be listed before its DirectShow path is
    /// known; keep that candidate while a bounded lookup hydrates the path.
    /// Re-enumerate by the existing stable matcher and require identity to
    /// survive a short settle delay. A device that disappears or changes
    /// identity meanwhile is rejected here.
    /// </summary>
    private async Task<CaptureDevice?> WaitForStableDirectShowCaptureCardAsync(
        CaptureDevice candidate, string context, bool requireDirectShow)
    {
        // At most 8 rounds with a 250 ms pause between them; each DirectShow lookup can add up to
        // 1 s, so without a path this gives up after roughly 10 s.
        const int maxAttempts = 8;
        // The expected identity is copied up front because the candidate object can be replaced in
        // the list during the waits.
        var expectedName = candidate.Name;
        var expectedIsCaptureCard = candidate.IsCaptureCard;
        var expectedDevicePath = candidate.DevicePath;
        var expectedWinRtDeviceId = candidate.WinRTDeviceId;
        var expectedFallbackId = candidate.Id;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            var live = VideoDevices.FirstOrDefault(d =>
                CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                    expectedName, expectedIsCaptureCard, expectedDevicePath,
                    expectedWinRtDeviceId, expectedFallbackId,
                    d.Name, d.IsCaptureCard, d.DevicePath, d.WinRTDeviceId, d.Id));
            if (live is null)
            {
                PnpTrace.Event("VM", "DirectShowIdentity.gone",
                    $"context='{context}' name='{candidate.Name}' attempt={attempt}");
                return null;
            }

            if (requireDirectShow && string.IsNullOrEmpty(live.DevicePath))
            {
                string? path;
                try
                {
                    // The lookup is not cancellable from here; only its own 1 s timeout bounds it,
                    // and a timeout ends the whole wait rather than retrying.
                    path = await _deviceWatcher.FindDirectShowVideoPathAsync(
                        live, TimeSpan.FromSeconds(1), CancellationToken.None);
                }
                catch (TimeoutException)
                {
                    PnpTrace.Event("VM", "DirectShowIdentity.enumeration-timeout",
                        $"context='{context}' name='{live.Name}' attempt={attempt}");
                    return null;
                }
                if (!string.IsNullOrEmpty(path))
                {
                    // The hydrated path is written onto the live list instance, so later matches
                    // and the caller see it.
                    live.DevicePath = path;
                    PnpTrace.Event("DeviceWatcher", "DirectShowIdentity.hydrated",
                        $"name='{live.Name}'");
                }
            }

            if (!requireDirectShow || !string.IsNullOrEmpty(live.DevicePath))
            {
                // The identity must survive a 500 ms gap; a device that drops out or changes path
                // in that time counts as flapping and is rejected, not retried.
                await Task.Delay(500);

                var stable = VideoDevices.FirstOrDefault(d =>
                    CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                        live.Name, live.IsCaptureCard, live.DevicePath,
                        live.WinRTDeviceId, live.Id,
                        d.Name, d.IsCaptureCard, d.DevicePath, d.WinRTDeviceId, d.Id));
                if (stable is not null)
                {
                    PnpTrace.Event("VM", "CaptureIdentity.stable",
                        $"context='{context}' name='{stable.Name}' attempt={attempt} " +
                        $"directShow={!string.IsNullOrEmpty(stable.DevicePath)}");
                    // The instance returned is the one found after the delay, which may differ
                    // from the candidate the caller passed in.
                    return stable;
                }
                PnpTrace.Event("VM", "CaptureIdentity.flapped",
                    $"context='{context}' name='{candidate.Name}' attempt={attempt}");
                return null;
            }

            // Reached only while a required DirectShow path is still missing.
            await Task.Delay(250);
        }

        PnpTrace.Event("VM", "DirectShowIdentity.timeout",
            $"context='{context}' name='{candidate.Name}' attempts={maxAttempts}");
        return null;
    }
}
