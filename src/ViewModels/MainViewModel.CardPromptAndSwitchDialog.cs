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
    private void CancelStableCaptureCardPrompt(string reason)
    {
        // Swapping the field to null first means only one caller ever cancels a given source; a
        // second cancel for the same prompt finds null and returns without tracing.
        var cts = Interlocked.Exchange(ref _newCaptureCardPromptCts, null);
        if (cts is null) return;
        // The source can already be disposed by the finally block of its own settle task, so a
        // late cancel is tolerated rather than thrown.
        try { cts.Cancel(); }
        catch (ObjectDisposedException) { }
        PnpTrace.Event("VM", "prompt.candidate.cancelled",
            $"reason='{reason}' generation={Volatile.Read(ref _newCaptureCardPromptGeneration)}");
    }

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

    /// <summary>Null-safe capture-device identity comparison.</summary>
    private static bool IsSameCaptureDevice(CaptureDevice? a, CaptureDevice? b)
    {
        // Null never equals anything, not even another null.
        if (a is null || b is null) return false;
        // A known VID/PID conflict overrides every later check, so two such devices are never
        // treated as the same card even if their names match.
        if (CaptureDeviceIdentityPolicy.HasKnownVidPidConflict(
            a.DevicePath, a.WinRTDeviceId, a.Id,
            b.DevicePath, b.WinRTDeviceId, b.Id)) return false;
        var aId = DeviceSessionStateCoordinator.BuildExactDeviceKey(
            CaptureDeviceIdentityResolver.Resolve(a));
        var bId = DeviceSessionStateCoordinator.BuildExactDeviceKey(
            CaptureDeviceIdentityResolver.Resolve(b));
        // Exact keys are compared only when both sides resolve to one; otherwise the looser
        // name/path policy decides.
        if (aId is not null && bId is not null)
            return string.Equals(aId, bId, StringComparison.Ordinal);
        return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
            a.Name, a.IsCaptureCard, a.DevicePath, a.WinRTDeviceId, a.Id,
            b.Name, b.IsCaptureCard, b.DevicePath, b.WinRTDeviceId, b.Id);
    }

    private bool MatchesRememberedCaptureCard(CaptureDevice device)
    {
        // With neither a remembered name nor path there is nothing to match, so every device
        // counts as unremembered.
        if (!device.IsCaptureCard ||
            (string.IsNullOrEmpty(_lastCaptureCardName) &&
             string.IsNullOrEmpty(_lastCaptureCardDevicePath)))
            return false;

        return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
            _lastCaptureCardName, isCaptureCardA: true,
            _lastCaptureCardDevicePath, null, _lastCaptureCardDevicePath,
            device.Name, device.IsCaptureCard, device.DevicePath,
            device.WinRTDeviceId, device.Id);
    }

    /// <summary>
    /// True when <paramref name="device"/> is the same physical device currently
    /// represented by <see cref="SelectedVideoDevice"/>.
    /// </summary>
    public bool IsSameSelectedVideoDevice(CaptureDevice? device) =>
        IsSameCaptureDevice(SelectedVideoDevice, device);

    private static CaptureDeviceIdentity ToCaptureDeviceIdentity(CaptureDevice device) =>
        new(device.Name, device.IsCaptureCard, device.DevicePath,
            device.WinRTDeviceId, device.Id);

    private void RefreshCaptureDevicePresenceSnapshot()
    {
        var devices = VideoDevices;
        // An empty list still marks the snapshot as known, so presence checks treat every device
        // as absent rather than as unknown.
        if (devices.Count == 0)
        {
            _presentCaptureDevices = Array.Empty<CaptureDeviceIdentity>();
            _presentCaptureDevicesSnapshotKnown = true;
            return;
        }

        var identities = new CaptureDeviceIdentity[devices.Count];
        for (var i = 0; i < devices.Count; i++)
            identities[i] = ToCaptureDeviceIdentity(devices[i]);
        _presentCaptureDevices = identities;
        _presentCaptureDevicesSnapshotKnown = true;
    }

    /// <summary>
    /// Before the first refresh the known flag is false, and the presence policy gets that flag so
    /// it can tell "no snapshot yet" from "not present".
    /// </summary>
    private bool IsCaptureDevicePresentForStart(CaptureDevice device) =>
        CaptureDevicePresencePolicy.IsPresent(
            ToCaptureDeviceIdentity(device), _presentCaptureDevices,
            _presentCaptureDevicesSnapshotKnown);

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
    /// Returns the single capture card in the current list when it is neither the
    /// previous selection nor the remembered card. Zero or several cards yield null.
    /// </summary>
    private CaptureDevice? FindUniqueUnmatchedCaptureCard(CaptureDevice? selectedBeforeRefresh)
    {
        var captureCards = VideoDevices.Where(d => d.IsCaptureCard).ToList();
        if (captureCards.Count != 1)
            return null;

        var candidate = captureCards[0];
        // The previous selection only blocks the candidate when it was itself a capture card.
        if (selectedBeforeRefresh is not null && selectedBeforeRefresh.IsCaptureCard &&
            IsSameCaptureDevice(candidate, selectedBeforeRefresh))
            return null;

        if (MatchesRememberedCaptureCard(candidate))
            return null;

        return candidate;
    }

    /// <summary>Only an active UVC stream may follow the PC camera for mirroring.</summary>
    private bool IsCurrentStreamingDevice(CaptureDevice? device) =>
        !IsPhoneSourceActive && IsSameCaptureDevice(_captureService.CurrentDevice, device);

    /// <summary>
    /// "User declined this card's switch prompt". Direct comparison
    /// against the remembered declined name/path.
    /// Prevents the new-card popup from re-firing for a card they already said no to.
    /// </summary>
    private bool MatchesDeclinedCaptureCard(CaptureDevice device)
    {
        // With no declined name nothing counts as declined, even when a declined path is still
        // stored.
        if (string.IsNullOrEmpty(_declinedDeviceName)) return false;
        return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
            _declinedDeviceName, isCaptureCardA: true,
            _declinedDevicePath, null, _declinedDevicePath,
            device.Name, device.IsCaptureCard, device.DevicePath,
            device.WinRTDeviceId, device.Id);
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

    private async Task ShowDeviceSwitchDialogAsync(CaptureDevice device)
    {
        // Re-entrancy gate — never open a second switch dialog while one is showing.
        if (_isShowingDeviceDialog)
        {
            Logger.Log("VM", $"Device dialog already showing, skip: {device.Name}");
            return;
        }

        // XamlRoot availability: MainWindow may be between init steps (e.g.,
        // during InitializeComponent or background refresh before first activation).
        // Calling ShowAsync without a XamlRoot throws InvalidOperationException.
        var xamlRoot = App.MainWindow?.Content.XamlRoot;
        if (xamlRoot is null)
        {
            // Without a window no prompt can be shown; while disconnected, switching without the
            // user's consent is refused.
            if (IsDeviceDisconnected)
            {
                // No XamlRoot and the previous device disappeared, so never
                // auto-switch.
                Logger.Log("VM", $"No XamlRoot while disconnected; deferring switch confirmation for '{device.Name}'");
                PnpTrace.Event("VM", "prompt.switch.deferred", $"name='{device.Name}' reason='xaml-root-unavailable-disconnected'");
                return;
            }

            // Connected but no window yet: the card is remembered and selected automatically,
            // since no prompt can be shown.
            Logger.Log("VM", $"No XamlRoot, auto-switching to capture card: {device.Name}");
            _lastCaptureCardName = device.Name;
            _lastCaptureCardDevicePath = device.DevicePath ?? "";
            SetAutomaticallySelectedVideoDevice(device);
            return;
        }

        // Whether the current selection is already a capture card.
        bool currentIsCapCard = SelectedVideoDevice != null && SelectedVideoDevice.IsCaptureCard;

        // The three-button variant (with "don't ask again this session")
        // is offered only when the current selection is not a capture card, the
        // device is connected, and the prompt was not dismissed this session.
        bool useThreeButtonPrompt = !currentIsCapCard && !IsDeviceDisconnected
                                    && !_switchPromptDismissedThisSession;

        // Session-dismissal gate (once per app session).
        if (!currentIsCapCard && _switchPromptDismissedThisSession)
        {
            PnpTrace.Event("VM", "prompt.switch.skipped", $"name='{device.Name}' reason='session-dismissed'");
            Logger.Log("VM", $"Skipping switch prompt (session-dismissed): {device.Name}");
            return;
        }

        // Set only after the early returns, so a skipped prompt never leaves the gate closed; the
        // finally block always reopens it.
        _isShowingDeviceDialog = true;
        try
        {
            // WinUI 3 path: native ContentDialog — returns ContentDialogResult?.
            //   null = already-a-dialog-open (helper conflict)
            //   Primary = switch
            //   Secondary = don't ask again this session (three-button variant)
            //   None = close button / Esc
            var dialog = new ContentDialog
            {
                Title = L10n.L("device/detected_title"),
                Content = L10n.L("device/detected_message", device.Name),
                PrimaryButtonText = L10n.L("device/switch"),
                CloseButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = xamlRoot,
            };
            if (useThreeButtonPrompt)
            {
                // 3-button mode — switch + cancel + don't-ask-this-session.
                // Only when not disconnected.
                dialog.SecondaryButtonText = L10n.L("device/dismiss_this_session");
                PnpTrace.Event("VM", "prompt.switch.shown", $"name='{device.Name}' variant=three-button");
            }
            else
            {
                PnpTrace.Event("VM", "prompt.switch.shown", $"name='{device.Name}' variant=two-button");
            }

            // A null result means the helper refused to open the dialog, handled below without
            // recording a decline.
            var result = await DialogHelper.ShowAsync(dialog);
            Logger.Log("VM", $"Dialog result for '{device.Name}': {result?.ToString() ?? "null"} " +
                               $"(threeButton={useThreeButtonPrompt})");
            if (result == ContentDialogResult.Primary)
            {
                // The UI dialog is deliberately outside the capture lease so a
                // publish event during modal display may open a newer request.
                // Acquiring the lease only after confirmation keeps that older
                // prompt from claiming the device opened by the user's decision.
                using var selectionLease = _captureSelectionIntentGate.BeginExplicitSelection();
                var selectionIntent = selectionLease.Generation;
                // User approved explicitly. Refresh the capture-device list
                // before mutating selection so a stale `device` reference is
                // not used for the switch.
                await _deviceWatcher.RefreshDevicesAsync();

                // A failed refresh throws into the outer catch, which logs it and never switches.
                var liveInstance = VideoDevices.FirstOrDefault(d => IsSameCaptureDevice(d, device));
                if (liveInstance is null)
                {
                    Logger.Log("VM", $"User confirmed switch but '{device.Name}' is no longer in current VideoDevices; deferring stale selection");
                    PnpTrace.Event("VM", "prompt.switch.confirmed-but-stale",
                                   $"name='{device.Name}' path='{device.DevicePath ?? ""}'");
                    return;
                }
                // The live instance is used from here on because the dialog may have been open
                // across a list refresh that replaced the objects.
                if (!ReferenceEquals(liveInstance, device))
                {
                    Logger.Log("VM", $"★ Bug F fix — rebinding '{device.Name}' from stale reference to live VideoDevices instance");
                    PnpTrace.Event("VM", "prompt.switch.confirmed-rebound",
                                   $"name='{device.Name}' rebound=true");
                }

                // Require the identity to stay stable with a DirectShow path
                // before switching.
                liveInstance = await WaitForStableDirectShowCaptureCardAsync(
                    liveInstance, context: "user-confirmed-selection", requireDirectShow: true);
                if (liveInstance is null)
                {
                    Logger.Log("VM", $"User-confirmed switch deferred: '{device.Name}' did not remain stable");
                    PnpTrace.Event("VM", "prompt.switch.deferred",
                                   $"name='{device.Name}' reason='hardware-identity-not-stable'");
                    return;
                }

                Logger.Log("VM", $"User confirmed switch to: {liveInstance.Name}");
                PnpTrace.Event("VM", "prompt.switch.confirmed", $"name='{liveInstance.Name}'");

                _captureService.ClearAudioRebootRequiredForNewSession();
                AdvanceManagedAudioRecoveryGeneration(
                    liveInstance,
                    "user-confirmed-selection",
                    clearAttempt: true);

                // Remember the chosen device so a later reconnect of the
                // same card is recognized.
                _lastCaptureCardName = liveInstance.Name;
                // Cleared together with the decline, so approving a card lifts any earlier decline
                // of it.
                _lastCaptureCardDevicePath = liveInstance.DevicePath ?? "";
                _declinedDeviceName = null;
                _declinedDevicePath = null;   // user now approving this device

                int recoveryOwnerWaitMs = 0;
                bool ownsRecoverySlot = false;
                // Wait up to 15 s for the recovery slot; if it cannot be
                // claimed, request a native process restart instead.
                while (recoveryOwnerWaitMs < 15000)
                {
                    // The slot is a 0/1 flag claimed atomically, so only one recovery or switch
                    // reassigns the device at a time.
                    if (Interlocked.CompareExchange(ref _recoveryReassignInProgress, 1, 0) == 0)
                    {
                        ownsRecoverySlot = true;
                        break;
                    }
                    await Task.Delay(250);
                    recoveryOwnerWaitMs += 250;
                }
                if (!ownsRecoverySlot)
                {
                    PnpTrace.Event("VM", "prompt.switch.recovery-owner-timeout",
                        $"name='{liveInstance.Name}' waitedMs={recoveryOwnerWaitMs}");
                    // On timeout the process restart is requested instead of switching without
                    // owning the slot.
                    RequestNativeProcessRestart(
                        "user-confirmed-switch-recovery-owner-timeout",
                        liveInstance.Name);
                    return;
                }

                try
                {
                    // The selection intent from the lease is passed so the switch can tell whether
                    // a newer explicit selection has replaced this one.
                    if (!await SwitchToValidatedNewPhysicalDeviceAsync(
                        liveInstance, "user-confirmed-selection", selectionIntent))
                    {
                        PnpTrace.Event("VM", "prompt.switch.recovery-failed",
                            $"name='{liveInstance.Name}'");
                        RequestNativeProcessRestart(
                            "user-confirmed-switch-validation-failed",
                            liveInstance.Name);
                    }
                    return;
                }
                finally
                {
                    // Released in finally so a throwing switch cannot hold the slot and make every
                    // later confirmation wait out the 15 s.
                    Volatile.Write(ref _recoveryReassignInProgress, 0);
                }
            }

            // Dismissal options. Secondary = don't ask again this
            // session (three-button variant only).
            if (useThreeButtonPrompt && result == ContentDialogResult.Secondary)
            {
                Logger.Log("VM", $"User chose 'dismiss this session': {device.Name}");
                PnpTrace.Event("VM", "prompt.switch.dismissed-session", $"name='{device.Name}'");
                _switchPromptDismissedThisSession = true;
                return;
            }

            if (result is null)
            {
                // Helper firewall case: dialog was rejected due to another
                // ContentDialog already being open. Don't mark this device as
                // declined; we haven't actually asked the user.
                Logger.Log("VM", $"Device dialog skipped (helper conflict) for: {device.Name} — NOT marking declined");
                PnpTrace.Event("VM", "prompt.switch.skipped-helper-conflict", $"name='{device.Name}'");
                return;
            }

            // Primary NOT pressed (CloseButton or Esc) — user declined
            // the switch explicitly. Remember this device (by path, since the
            // user is choosing this particular device) so we don't re-prompt
            // for it.
            Logger.Log("VM", $"User declined device switch: {device.Name} (result={result})");
            PnpTrace.Event("VM", "prompt.switch.declined", $"name='{device.Name}' result={result}");
            // The decline falls back to the WinRT id when there is no DirectShow path, or to an
            // empty string when neither is known.
            _declinedDeviceName = device.Name;
            _declinedDevicePath = device.DevicePath ?? device.WinRTDeviceId ?? "";
        }
        catch (Exception ex)
        {
            // Errors are logged and reported; never auto-switch here.
            Logger.Log("VM", $"Device switch dialog error (ignored, NOT auto-switching): {ex.Message}");
            // Reporting must never rethrow out of the error handler.
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
        finally
        {
            _isShowingDeviceDialog = false;
        }
    }

    private void OnCaptureStateChanged(object? s, CaptureStateChangedEventArgs e)
    {
        IsCapturing = e.IsCapturing;
        // Measured FPS is reset when capture stops so a stale rate is not shown.
        if (!e.IsCapturing) MeasuredFps = 0;
        RefreshSignalHealth();
        ConfigurePortraitBeauty();
        if (!e.IsCapturing) ObserveUserDataActivity(false);
        ReconcileHighlightDetectionState();

        NotifyLutStateChanged();

        // Only an active local UVC stream determines mirroring. Do
        // not apply it when capture has stopped or when the live source is phone.
        if (e.IsCapturing && !IsPhoneSourceActive && SelectedVideoDevice is not null)
        {
            _captureService.IsMirrored = SelectedVideoDevice.IsBuiltInCamera;
            OnPropertyChanged(nameof(IsMirrored));
        }

        // Reapply the LUT once capture has started.
        if (e.IsCapturing) ReapplyLutAfterCaptureStart();
    }

    /// <summary>
    /// Current mirror state. In Director Mode the primary studio window's mirror
    /// setting wins when it has one; otherwise the capture service's value is used.
    /// </summary>
    public bool IsMirrored
    {
        get
        {
            if (!IsDirectorMode) return _captureService.IsMirrored;
            // A null from the studio window means it has no mirror setting, so the capture service
            // value is used.
            return Studio.StudioWindow.PrimaryMirror(this) ?? _captureService.IsMirrored;
        }
    }
}
