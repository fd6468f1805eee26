/*
 * Manages the progressive 4K feature for the main view model: device-session tracking, per-device
 * remembered 4K tiers, and the computed properties that gate the 4K controls. BeginDeviceSession
 * and DisconnectDeviceSession move the session coordinator to a new generation and bind the
 * capture service to the same generation and key. Async work records that generation and key when
 * it starts, then calls ContinueCurrentDeviceOperation after each await so that work for a
 * replaced device is dropped. Remembered tiers are stored as one serialized map in app settings,
 * which is read, changed and written back on every update. On device arrival,
 * TryApplyRememberedFourKPreferenceAsync replays a stored tier through a 1080p warm-up, then 4K30
 * and, if stored, 4K60, and it forgets the tier when a step fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>V1.1 progressive 4K feature flag (default OFF). Reads AppSettings "v1_1_progressive_4k".</summary>
    public static bool IsProgressive4kEnabled
    {
        // Read from settings on every access with no caching, so a changed setting takes effect at
        // the next read; false when the key is absent.
        get { return SelvoNor.Helpers.AppSettings.Instance.Get<bool>("v1_1_progressive_4k", false); }
    }

    /// <summary>
    /// Written only through SetSwitchingTo4k, which raises the change notifications; a plain
    /// assignment would leave bindings stale.
    /// </summary>
    public bool IsSwitchingTo4k { get; private set; }

    /// <summary>
    /// Any positive tier counts as verified; 0 is the "none" value that
    /// ResetDeviceScopedRuntimeEvidence restores.
    /// </summary>
    public bool IsFourKVerified => VerifiedFourKFpsTier > 0;
    /// <summary>
    /// Constant false whatever the runtime state.
    /// </summary>
    public bool IsFourKReleaseCertified => false;

    public bool CanTestFourK30 => IsFourKControlAvailable && HasFourKThirtyCapability && IsCapturing && !IsSwitchingTo4k;
    public bool CanRestore1080p => IsCapturing && IsFourKVerified && !IsSwitchingTo4k;
    /// <summary>
    /// Requires the verified tier to be exactly 30, so 4K60 can only be tried after 4K30 is proven;
    /// unlike the 30 test it does not check IsCapturing.
    /// </summary>
    public bool CanTestFourK60 => IsFourKControlAvailable && HasFourKSixtyCapability && VerifiedFourKFpsTier == 30 && !IsSwitchingTo4k;

    /// <summary>
    /// Holds a LUT output transition lease for the whole call, including while start runs on the
    /// thread pool, and disposes it on every exit path, including throws. Colour admission is
    /// checked both before and after start, because it can change while start runs. The int from
    /// start is returned only if both checks pass.
    /// </summary>
    internal async Task<int> StartStudioUnderOutputAdmissionAsync(
        Func<int> start,
        Func<bool> colorAdmission)
    {
        using Lut.LutOutputTransitionGate.LutOutputTransitionLease transition =
            await _lutOutputTransitionGate.EnterAsync(default);
        // Fails fast before start runs when the studio cannot enter.
        if (!StudioCanEnter)
            throw new InvalidOperationException("Capture output is busy.");
        if (!colorAdmission())
            throw new UnauthorizedAccessException(
                "Program style admission changed.");

        int height = await Task.Run(start);
        // If admission was lost during start, this throws even though start already ran, and its
        // result is discarded.
        if (!colorAdmission())
            throw new UnauthorizedAccessException(
                "Program style admission changed.");
        return height;
    }

    /// <summary>
    /// Resolves identity from path, WinRT id and Id together, so one field alone need not match.
    /// </summary>
    private static bool IsExactWindowsMs2130S(CaptureDevice device)
        => CoreLogic.CaptureDeviceIdentityPolicy.Resolve(
            device.DevicePath,
            device.WinRTDeviceId,
            device.Id).IsExactWindowsMs2130S;

    /// <summary>
    /// Returns null when the identity cannot be resolved; callers log such keys as "unresolved".
    /// </summary>
    private static string? GetDeviceFourKPreferenceKey(CaptureDevice device)
        => CoreLogic.DeviceFourKPreferencePolicy.BuildDeviceKey(
            CaptureDeviceIdentityResolver.Resolve(device));

    private CoreLogic.DeviceSessionTransition BeginDeviceSession(
        CaptureDevice device)
    {
        CoreLogic.CaptureUsbIdentity identity =
            CaptureDeviceIdentityResolver.Resolve(device);
        // ResetDeviceScopedRuntimeEvidence is passed as a callback, so the coordinator decides
        // whether the previous device's evidence is cleared.
        CoreLogic.DeviceSessionTransition transition =
            _deviceSessionCoordinator.BeginSession(
                identity,
                ResetDeviceScopedRuntimeEvidence);

        // Binds the capture service to this generation and key before anything else, so frames and
        // results carry the new session stamp.
        _captureService.BindDeviceSession(
            transition.Generation,
            transition.DeviceKey);

        PnpTrace.Event("VM", "device-session.begin",
            $"generation={transition.Generation} " +
            $"changed={transition.DeviceChanged} " +
            $"key='{transition.DeviceKey ?? "unresolved"}' " +
            $"{CaptureDeviceIdentityResolver.Describe(identity)} " +
            $"reportedName='{device.Name}'");

        TestHarnessExporter.Instance.BeginArrivalEvidenceSession(
            device,
            identity,
            transition.Generation,
            transition.DeviceChanged);
        return transition;
    }

    private CoreLogic.DeviceSessionTransition DisconnectDeviceSession()
    {
        CoreLogic.DeviceSessionTransition transition =
            _deviceSessionCoordinator.Disconnect(
                ResetDeviceScopedRuntimeEvidence);
        // After a disconnect the capture service is rebound to the post-disconnect generation, so
        // work still stamped with the old generation is treated as stale.
        _captureService.BindDeviceSession(
            transition.Generation,
            transition.DeviceKey);
        PnpTrace.Event("VM", "device-session.disconnected",
            $"generation={transition.Generation} " +
            $"previousKey='{transition.PreviousDeviceKey ?? "unresolved"}'");
        return transition;
    }

    private bool IsCurrentDeviceSession(long generation, string? exactDeviceKey)
        => _deviceSessionCoordinator.IsCurrent(generation, exactDeviceKey);

    /// <summary>
    /// Returns true for the live session; otherwise traces the dropped stage with both generations
    /// and returns false, and every caller then stops its work.
    /// </summary>
    private bool ContinueCurrentDeviceSession(
        long generation,
        string? exactDeviceKey,
        string stage)
    {
        if (IsCurrentDeviceSession(generation, exactDeviceKey))
            return true;

        PnpTrace.Event("VM", "device-session.stale-operation-discarded",
            $"stage={stage} generation={generation} " +
            $"current={_deviceSessionCoordinator.CurrentGeneration} " +
            $"key='{exactDeviceKey ?? "unresolved"}'");
        return false;
    }

    private bool ContinueCurrentDeviceOperation(
        CaptureDevice device,
        long generation,
        string? exactDeviceKey,
        string stage)
    {
        // Re-resolves the key from the device now. A mismatch counts only when both keys are
        // non-null and differ ordinally; for example, session "A" and device "B" are dropped even
        // with a matching generation. A null on either side falls through to the generation check.
        string? currentKey = GetDeviceFourKPreferenceKey(device);
        if (exactDeviceKey != null &&
            currentKey != null &&
            !string.Equals(exactDeviceKey, currentKey, StringComparison.Ordinal))
        {
            PnpTrace.Event("VM", "device-session.device-mismatch-discarded",
                $"stage={stage} generation={generation} " +
                $"sessionKey='{exactDeviceKey}' operationKey='{currentKey}'");
            return false;
        }

        return ContinueCurrentDeviceSession(generation, exactDeviceKey, stage);
    }

    /// <summary>
    /// Clear all UI/status proof that belongs to the previous physical USB
    /// capture device.
    /// </summary>
    private void ResetDeviceScopedRuntimeEvidence()
    {
        // Cleared first so its notifications fire while the rest of the evidence is being reset.
        SetSwitchingTo4k(false);
        VerifiedFourKFpsTier = 0;
        HasFailed4k60AndRecovered30 = false;
        FourKFallbackReason = "—";
        FourKVerificationSummary = "—";
        IsFourKControlAvailable = false;
        HasFourKThirtyCapability = false;
        HasFourKSixtyCapability = false;
        IsFourKUsb3GuidanceVisible = false;
        IsRecommend4kBannerVisible = false;
        Recommend4kSignalWidth = 0;
        Recommend4kSignalHeight = 0;
        Recommend4kTargetDevice = null;

        // Held true while the format lists and selections are replaced; the finally block resets
        // it even if a setter throws, so later format changes are not silently suppressed.
        _suppressFormatRestart = true;
        try
        {
            AvailableFormats = new ObservableCollection<MediaFormat>();
            AvailableFpsOptions = new ObservableCollection<string>();
            SelectedFormat = null;
            SelectedFpsOption = null;
        }
        finally
        {
            _suppressFormatRestart = false;
        }

        UsbDeviceDetails = null;
        SelectedAudioDevice = null;
        AudioLevel = 0;
        ActualFrameWidth = 0;
        ActualFrameHeight = 0;
        MeasuredFps = 0;
        LatencyMs = 0;
        PixelFormat = "";
        ColorSpace = "";
        _hasShownResolutionMismatchToast = false;

        // These computed properties read fields changed above that raise no notifications for
        // them, so they are raised explicitly at the end.
        OnPropertyChanged(nameof(IsFourKVerified));
        OnPropertyChanged(nameof(CanRestore1080p));
        OnPropertyChanged(nameof(CanTestFourK30));
        OnPropertyChanged(nameof(CanTestFourK60));
        OnPropertyChanged(nameof(CurrentResolution));
        OnPropertyChanged(nameof(ActualResolutionText));
        OnPropertyChanged(nameof(StreamResolutionDiagnosticText));
        OnPropertyChanged(nameof(MaxCapabilityText));
        OnPropertyChanged(nameof(IsResolutionMismatch));
    }

    /// <summary>
    /// Reloaded fresh on each call; "{}" is the default when nothing has been stored yet.
    /// </summary>
    private static IReadOnlyDictionary<string, int>
        LoadDeviceFourKPreferences()
        => CoreLogic.DeviceFourKPreferencePolicy.Deserialize(
            Helpers.AppSettings.Instance.Get<string>(
                "device_four_k_preferences_v1",
                "{}"));

    /// <summary>
    /// A read-modify-write of the whole map: load, let the policy merge this device's tier against
    /// its 4K availability, then serialize and overwrite the setting.
    /// </summary>
    private static void RememberVerifiedFourKPreference(
        CaptureDevice device,
        int tier,
        bool userExplicitlyConfirmed)
    {
        string? key = GetDeviceFourKPreferenceKey(device);
        // A new empty list is passed when the device reports no formats.
        CoreLogic.FourKControlAvailability availability =
            CoreLogic.CaptureDeviceIdentityPolicy.GetFourKControlAvailability(
                device.SupportedFormats.Count > 0
                    ? device.SupportedFormats
                    : new List<MediaFormat>());
        IReadOnlyDictionary<string, int> remembered =
            CoreLogic.DeviceFourKPreferencePolicy.RememberVerified(
                LoadDeviceFourKPreferences(),
                key,
                tier,
                userExplicitlyConfirmed,
                true,
                availability);
        Helpers.AppSettings.Instance.Set<string>(
            "device_four_k_preferences_v1",
            CoreLogic.DeviceFourKPreferencePolicy.Serialize(remembered));
        Helpers.Logger.Log(
            "Switch4k",
            $"device preference persisted key={key ?? "unresolved"} tier={tier} " +
            $"explicit={userExplicitlyConfirmed}");
    }

    /// <summary>
    /// The same read-modify-write as RememberVerifiedFourKPreference, removing this device's entry;
    /// the reason is only logged.
    /// </summary>
    private static void ForgetDeviceFourKPreference(
        CaptureDevice device,
        string reason)
    {
        string? key = GetDeviceFourKPreferenceKey(device);
        IReadOnlyDictionary<string, int> remembered =
            CoreLogic.DeviceFourKPreferencePolicy.Forget(
                LoadDeviceFourKPreferences(),
                key);
        Helpers.AppSettings.Instance.Set<string>(
            "device_four_k_preferences_v1",
            CoreLogic.DeviceFourKPreferencePolicy.Serialize(remembered));
        Helpers.Logger.Log(
            "Switch4k",
            $"device preference cleared key={key ?? "unresolved"} reason={reason}");
    }

    private async Task TryApplyRememberedFourKPreferenceAsync(
        CaptureDevice device,
        CancellationToken cancellationToken,
        int deviceSwitchEpoch)
    {
        // Generation and key are captured once here, and every later stale check compares against
        // these values, so a device change during any await ends the replay.
        long sessionGeneration =
            _deviceSessionCoordinator.CurrentGeneration;
        string? sessionDeviceKey =
            _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(
            device, sessionGeneration, sessionDeviceKey,
            "remembered-4k-entry"))
            return;
        // Devices in safe mode never get an automatic 4K upgrade.
        if (CaptureService.IsSafeModeActive(device.DevicePath, device.Name))
        {
            Helpers.Logger.Log(
                "Switch4k",
                $"remembered preference skipped: safe_mode device='{device.Name}'");
            return;
        }

        string? key = GetDeviceFourKPreferenceKey(device);
        CoreLogic.FourKControlAvailability availability =
            CoreLogic.CaptureDeviceIdentityPolicy.GetFourKControlAvailability(
                device.SupportedFormats.Count > 0
                    ? device.SupportedFormats
                    : new List<MediaFormat>());
        int rememberedTier =
            CoreLogic.DeviceFourKPreferencePolicy.ResolveStartupTier(
                LoadDeviceFourKPreferences(),
                key,
                availability);
        // A resolved tier of 0 means there is nothing to replay for this device.
        if (rememberedTier == 0)
            return;

        Helpers.Logger.Log(
            "Switch4k",
            $"remembered preference found key={key} tier={rememberedTier}; " +
            "warming generic 1080p baseline for 1500ms");
        // A fixed 1500 ms warm-up on the 1080p baseline. Task.Delay throws if the token is
        // cancelled during the wait. ConfigureAwait(true) resumes on the captured context before
        // view-model properties are touched.
        await Task.Delay(1500, cancellationToken).ConfigureAwait(true);
        // Stops on cancellation, a changed audio-watcher switch epoch, or a stale session. Because
        // of ||, the session check and its trace run only when the epoch still matches.
        if (CoreLogic.DeviceApplicationCancellationPolicy.ShouldStopAfterCancellation(
            cancellationToken.IsCancellationRequested,
            true,
            deviceSwitchEpoch != Discovery.AudioDeviceWatcher.CurrentDeviceSwitchEpoch ||
            !ContinueCurrentDeviceOperation(
                device, sessionGeneration, sessionDeviceKey,
                "remembered-4k-baseline"),
            cancellationToken.IsCancellationRequested))
            return;
        // No frame during warm-up means there is no 1080p anchor; the tier is forgotten so the
        // next arrival does not retry it.
        if (!_captureService.HasReceivedFrame)
        {
            ForgetDeviceFourKPreference(device, "remembered_upgrade_no_1080_anchor");
            Helpers.Logger.Log(
                "Switch4k",
                "remembered preference aborted: no 1080p first-frame anchor");
            return;
        }

        // Always climbs through 30 first, even for a remembered 60, and marks the attempt as not
        // user-confirmed.
        await SwitchTo4kAsync(
            device, userExplicitlyConfirmed: false, targetFpsTier: 30)
            .ConfigureAwait(true);
        if (CoreLogic.DeviceApplicationCancellationPolicy.ShouldStopAfterCancellation(
            cancellationToken.IsCancellationRequested,
            false,
            deviceSwitchEpoch != Discovery.AudioDeviceWatcher.CurrentDeviceSwitchEpoch ||
            !ContinueCurrentDeviceOperation(
                device, sessionGeneration, sessionDeviceKey,
                "remembered-4k30-entry"),
            cancellationToken.IsCancellationRequested))
            return;
        // A failed 4K30 forgets the preference and returns without a rollback here.
        if (VerifiedFourKFpsTier != 30)
        {
            ForgetDeviceFourKPreference(device, "remembered_4k30_not_verified");
            return;
        }

        // 4K60 is attempted only after 4K30 verified above.
        if (rememberedTier == 60)
        {
            await SwitchTo4k60Async(device, userExplicitlyConfirmed: false)
                .ConfigureAwait(true);
            if (CoreLogic.DeviceApplicationCancellationPolicy.ShouldStopAfterCancellation(
                cancellationToken.IsCancellationRequested,
                false,
                deviceSwitchEpoch != Discovery.AudioDeviceWatcher.CurrentDeviceSwitchEpoch ||
                !ContinueCurrentDeviceOperation(
                    device, sessionGeneration, sessionDeviceKey,
                    "remembered-4k60-entry"),
                cancellationToken.IsCancellationRequested))
                return;
        }

        // Catches a remembered 60 that ended at 30. For example, rememberedTier 60 with
        // VerifiedFourKFpsTier 30 gives the reason "remembered_tier_60_failed_actual_30"; the tier
        // is forgotten and the device rolls back to 1080p.
        if (VerifiedFourKFpsTier != rememberedTier)
        {
            int actual = VerifiedFourKFpsTier;
            string reason = $"remembered_tier_{rememberedTier}_failed_actual_{actual}";
            ForgetDeviceFourKPreference(device, reason);
            await Rollback1080pFromFailedSwitchAsync(device, reason, userExplicitlyConfirmed: true)
                .ConfigureAwait(true);
            if (CoreLogic.DeviceApplicationCancellationPolicy.ShouldStopAfterCancellation(
                cancellationToken.IsCancellationRequested,
                false,
                deviceSwitchEpoch != Discovery.AudioDeviceWatcher.CurrentDeviceSwitchEpoch ||
                !ContinueCurrentDeviceOperation(
                    device, sessionGeneration, sessionDeviceKey,
                    "remembered-roll-back"),
                cancellationToken.IsCancellationRequested))
                return;
            // Ends either way; the check above only adds the stale trace.
            return;
        }
        // Reached only when the verified tier equals the remembered one.
        Helpers.Logger.Log(
            "Switch4k",
            $"remembered preference ACT verified key={key} tier={rememberedTier}");
    }

    /// <summary>
    /// Uses the device's own formats when it has any. The lifted comparison is false for a null
    /// device, so null or an empty list falls back to AvailableFormats.
    /// </summary>
    private IReadOnlyList<MediaFormat> FourKDeliveryFormats(CaptureDevice? device)
        => device?.SupportedFormats.Count > 0
            ? device.SupportedFormats
            : AvailableFormats;

    public bool IsFourKControlsVisible => IsProgressive4kEnabled &&
        (SelectedVideoDevice?.IsCaptureCard ?? false);

    public bool IsFourK30Available => IsFourKControlsVisible &&
        CoreLogic.FourKDeliveryPolicy.SelectThirtyFpsBaseline(
            FourKDeliveryFormats(SelectedVideoDevice)) != null;

    /// <summary>
    /// The profile path uses ?? across path, WinRT id and Id, so an empty string is not skipped,
    /// only null.
    /// </summary>
    public bool IsFourK60Available => IsFourKControlsVisible &&
        CoreLogic.FourKDeliveryPolicy.SelectSixtyFpsCandidate(
            FourKDeliveryFormats(SelectedVideoDevice),
            Services.DeviceProfile.From(
                SelectedVideoDevice?.DevicePath ??
                    SelectedVideoDevice?.WinRTDeviceId ??
                    SelectedVideoDevice?.Id,
                SelectedVideoDevice?.Name ?? string.Empty).ChipFamily)
            != null;

    public bool IsFourK1080Available => IsFourKControlsVisible && !IsSwitchingTo4k;

    public string FourKCapabilityText
    {
        get
        {
            if (!IsFourKControlsVisible)
                return string.Empty;

            // 60 is checked first so a device capable of both shows the higher label.
            if (IsFourK60Available)
                return L10n.L("res4k/capability_available_60");
            if (IsFourK30Available)
                return L10n.L("res4k/capability_available_30");
            return L10n.L("res4k/status/unsupported");
        }
    }

    public string FourK30Tooltip =>
        IsFourK30Available
        ? L10n.L("res4k/capability_available_30")
        : L10n.L("res4k/status/unsupported");

    public string FourK60Tooltip =>
        IsFourK60Available
        ? L10n.L("res4k/capability_available_60")
        : L10n.L("res4k/status/unsupported");

    /// <summary>
    /// A no-op when the value is unchanged; the Can* properties that read IsSwitchingTo4k are not
    /// notified here.
    /// </summary>
    private void SetSwitchingTo4k(bool value)
    {
        if (IsSwitchingTo4k != value)
        {
            IsSwitchingTo4k = value;
            OnPropertyChanged(nameof(IsSwitchingTo4k));
            OnPropertyChanged(nameof(IsFourK1080Available));
        }
    }

    /// <summary>
    /// The public entry always counts as user-confirmed, unlike the remembered replay.
    /// </summary>
    public Task SwitchToFourKTierAsync(CaptureDevice device, int targetTier)
        => SwitchTo4kAsync(device, userExplicitlyConfirmed: true, targetFpsTier: targetTier);

    /// <summary>
    /// The device must still be the selection. When not capturing, that is enough. While capturing,
    /// the streaming identity must case-insensitively equal one of the non-blank path, WinRT id or
    /// Id; a blank identity fails.
    /// </summary>
    private bool IsCurrentFourKSwitchDevice(CaptureDevice device)
    {
        if (!IsSameSelectedVideoDevice(device))
            return false;

        if (!_captureService.IsCapturing)
            return true;

        string streamingIdentity = _captureService.CurrentDeviceIdentity;
        if (string.IsNullOrWhiteSpace(streamingIdentity))
            return false;

        return new[]
        {
            device.DevicePath,
            device.WinRTDeviceId,
            device.Id
        }.Where(value => !string.IsNullOrWhiteSpace(value))
         .Any(value => string.Equals(
             value,
             streamingIdentity,
             StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Throws to abort a 4K transaction whose device was replaced mid-switch, after logging both
    /// device names.
    /// </summary>
    private void ThrowIfFourKSwitchDeviceChanged(CaptureDevice device, string stage)
    {
        if (IsCurrentFourKSwitchDevice(device))
            return;

        string requested = device.Name;
        string current = SelectedVideoDevice?.Name ?? "(none)";
        Logger.Log("Switch4k",
            $"★ stale 4K transaction cancelled at {stage}; " +
            $"requested='{requested}' current='{current}'");
        throw new FourKDeviceChangedException();
    }
}
