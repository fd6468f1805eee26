/*
 * Holds small accessors that expose capture, recording, link and membership state, and handlers
 * that react to property changes, most of which save settings only when not loading. Device
 * sessions are opened and closed through a coordinator that hands out a generation and device key.
 * That generation and key are bound into the capture service, and long-running device work checks
 * them before it continues. Per-device 4K preferences are read as a stored map, changed through a
 * policy and written back as one serialized string. The 4K availability and capability text are
 * derived from the selected device's formats.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Studio;
using Microsoft.UI.Windowing;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private static readonly TimeSpan ManualRescanEnumerationPoll = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan AutoRecoveredToastDedupe = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan DisconnectedToastDedupe = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan ManagedUhdStartDeadline = TimeSpan.FromSeconds(12);

private bool HasLinkAccess() => HasPririliaLinkAccess;

    /// <summary>
    /// Recording counts as active if either the view-model flag or the recording service reports
    /// it.
    /// </summary>
    private bool IsRecordingCore() => IsRecording || _recordingService.IsRecording;

    private bool HasLinkControlAccess() => HasPririliaLinkAccess;

    private int LinkIngressSourceLimit() => CreationAllowance.LinkIngressSources;

    private Func<bool> AndroidControlAdmission(string serial) =>
        CaptureMembershipAdmission(WindowsMembershipAccess.AndroidControlFeature(serial));

    private Func<bool> IosControlAdmission() =>
        CaptureMembershipAdmission(WindowsMembershipFeature.IosControl);

    private DateTime LastVideoFrameTime() => _captureService.LastVideoFrameTime;

    private bool IsCaptureActive() => _captureService.IsCapturing;

    private bool IsDisconnected() => IsDeviceDisconnected;

    private DateTime CaptureStartedAt() => _captureService.CaptureStartedAt;

    /// <summary>
    /// Picks the counter that matches the running pipeline: the preview heartbeat sequence when the
    /// native core is active, otherwise the delivered-frame sequence, so callers read one number
    /// either way.
    /// </summary>
    private long CurrentFrameSequence() =>
        _captureService.IsNativeCoreActive
            ? _captureService.PreviewFrameHeartbeatSequence
            : _captureService.DeliveredFrameSequence;

    private bool IsPreviewOccluded() => _captureService.IsNativePreviewOccluded;

    partial void OnPreviewScaleModeChanged(int value)
    {
        StudioWindow.UpdatePreviewScale(this, value);
        // While settings are loading, the restored value is not marked as a user override and
        // nothing is saved.
        if (!_isLoading)
        {
            AppSettings.Instance.Set(PreviewScaleModeUserOverrideKey, true);
            SaveSettings();
        }
        try
        {
            // The scale mode is pushed into the native core only when the capture service is set
            // to use it.
            if (_captureService.UseNativeCore)
            {
                CaptureCore.cc_set_scale_mode(value);
            }
        }
        catch (DllNotFoundException)
        {
            // 原生采集核心不可用时忽略缩放模式同步
        }
    }

    partial void OnIsAlwaysOnTopChanged(bool value)
    {
        var window = App.MainWindow;
        if (window != null)
        {
            // In compact preview mode the presenter is left alone and only the setting is saved.
            if (window.IsCompactPreviewMode)
            {
                if (!_isLoading)
                {
                    SaveSettings();
                }
                return;
            }
            // Only OverlappedPresenter exposes IsAlwaysOnTop, so any other presenter is first
            // swapped for the default one, and the size captured beforehand is re-applied.
            if (window.AppWindow.Presenter is not OverlappedPresenter)
            {
                var size = window.AppWindow.Size;
                window.AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                window.AppWindow.Resize(size);
            }
            if (window.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.IsAlwaysOnTop = value;
            }
        }
        if (!_isLoading)
        {
            SaveSettings();
        }
    }

    partial void OnHudPinModeChanged(int value)
    {
        if (!_isLoading)
        {
            SaveSettings();
        }
    }

    partial void OnOrganizeMediaByDateChanged(bool value)
    {
        // The settings object is updated even during loading, but the stored value is written only
        // outside loading.
        Settings.OrganizeMediaByDate = value;
        if (!_isLoading)
        {
            AppSettings.Instance.Set("media.organizeByDate.v1", value);
        }
    }

    partial void OnIsAutomaticUpdateCheckEnabledChanged(bool value)
    {
        if (!_isLoading)
        {
            AppSettings.Instance.Set(AutomaticUpdateCheckEnabledSetting, value);
        }
    }

    partial void OnVerifiedFourKFpsTierChanged(int value)
    {
        // These computed properties depend on the verified tier, so bindings are told to re-read
        // them.
        OnPropertyChanged(nameof(IsFourKVerified));
        OnPropertyChanged(nameof(CanRestore1080p));
        OnPropertyChanged(nameof(CanTestFourK60));
    }

    partial void OnIsFourKControlAvailableChanged(bool value)
    {
        OnPropertyChanged(nameof(CanTestFourK30));
        OnPropertyChanged(nameof(CanTestFourK60));
    }

    /// <summary>V1.1 progressive 4K feature flag (default OFF). Reads AppSettings "v1_1_progressive_4k".</summary>
    public static bool IsProgressive4kEnabled
    {
        get { return SelvoNor.Helpers.AppSettings.Instance.Get<bool>("v1_1_progressive_4k", false); }
    }


    /// <summary>
    /// Any tier above zero counts as verified; zero or a negative tier does not.
    /// </summary>
    public bool IsFourKVerified => VerifiedFourKFpsTier > 0;


    /// <summary>
    /// The LUT transition lease is held for the whole call and released by the using block, even on
    /// an exception. Admission is checked both before and after start runs on the thread pool,
    /// because it can change while start runs. The height from start is returned only if admission
    /// still holds afterwards.
    /// </summary>
    internal async Task<int> StartStudioUnderOutputAdmissionAsync(
        Func<int> start,
        Func<bool> colorAdmission)
    {
        using Lut.LutOutputTransitionGate.LutOutputTransitionLease transition =
            await _lutOutputTransitionGate.EnterAsync(default);
        if (!StudioCanEnter)
            throw new InvalidOperationException("Capture output is busy.");
        if (!colorAdmission())
            throw new UnauthorizedAccessException(
                "Program style admission changed.");

        int height = await Task.Run(start);
        if (!colorAdmission())
            throw new UnauthorizedAccessException(
                "Program style admission changed.");
        return height;
    }


    private CoreLogic.DeviceSessionTransition BeginDeviceSession(
        CaptureDevice device)
    {
        CoreLogic.CaptureUsbIdentity identity =
            CaptureDeviceIdentityResolver.Resolve(device);
        // The coordinator receives ResetDeviceScopedRuntimeEvidence as a callback to use during
        // the transition.
        CoreLogic.DeviceSessionTransition transition =
            _deviceSessionCoordinator.BeginSession(
                identity,
                ResetDeviceScopedRuntimeEvidence);

        // Binding the new generation and key lets the capture service tag its work with the
        // current session.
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


    /// <summary>
    /// Mirrors BeginDeviceSession for disconnect: it gets a new transition from the coordinator,
    /// rebinds the capture service and traces the previous key.
    /// </summary>
    private CoreLogic.DeviceSessionTransition DisconnectDeviceSession()
    {
        CoreLogic.DeviceSessionTransition transition =
            _deviceSessionCoordinator.Disconnect(
                ResetDeviceScopedRuntimeEvidence);
        _captureService.BindDeviceSession(
            transition.Generation,
            transition.DeviceKey);
        PnpTrace.Event("VM", "device-session.disconnected",
            $"generation={transition.Generation} " +
            $"previousKey='{transition.PreviousDeviceKey ?? "unresolved"}'");
        return transition;
    }


    private bool ContinueCurrentDeviceOperation(
        CaptureDevice device,
        long generation,
        string? exactDeviceKey,
        string stage)
    {
        string? currentKey = GetDeviceFourKPreferenceKey(device);
        // A mismatch is declared only when both keys are known and differ ordinally. For example,
        // session "A" and device "B" returns false here. A null on either side leaves the decision
        // to the generation check.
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
    /// Follows a read-modify-write pattern. It loads the stored map, asks the policy to record the
    /// tier for this device's key, then serializes the whole map back under one settings key.
    /// </summary>
    private static void RememberVerifiedFourKPreference(
        CaptureDevice device,
        int tier,
        bool userExplicitlyConfirmed)
    {
        string? key = GetDeviceFourKPreferenceKey(device);
        // A device with no supported formats is passed as an empty list, so the policy never
        // receives the formats collection in that case.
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
    /// Uses the same load, change and save pattern as RememberVerifiedFourKPreference, with the
    /// policy removing the device's entry.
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


    /// <summary>
    /// 30 fps 4K is offered only when the controls are visible and the policy finds a baseline
    /// format among the device's delivery formats.
    /// </summary>
    public bool IsFourK30Available => IsFourKControlsVisible &&
        CoreLogic.FourKDeliveryPolicy.SelectThirtyFpsBaseline(
            FourKDeliveryFormats(SelectedVideoDevice)) != null;


    /// <summary>
    /// The chip family passed to the 60 fps selection comes from a profile keyed by DevicePath,
    /// falling back to WinRTDeviceId and then Id. The device name defaults to empty when no device
    /// is selected.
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


    public string FourKCapabilityText
    {
        get
        {
            // Hidden controls yield empty text. Otherwise 60 fps availability wins over 30, and
            // neither gives the unsupported text.
            if (!IsFourKControlsVisible)
                return string.Empty;

            if (IsFourK60Available)
                return L10n.L("res4k/capability_available_60");
            if (IsFourK30Available)
                return L10n.L("res4k/capability_available_30");
            return L10n.L("res4k/status/unsupported");
        }
    }


    /// <summary>
    /// Lets a multi-step 4K switch abort at a named stage once the selected device is no longer the
    /// one it started with. In that case it logs both device names and throws
    /// FourKDeviceChangedException.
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
