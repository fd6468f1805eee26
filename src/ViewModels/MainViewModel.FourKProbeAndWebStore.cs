/*
 * Decides, from a capture device's enumerated formats alone, whether to offer a 4K upgrade banner,
 * USB 3 guidance or red FPS controls, without ever probing the device. It also re-checks
 * entitlements, profile and membership after the user comes back from the web storefront, and
 * declares the observable device and capture state that the view binds to. The 4K method reads the
 * current device session generation once at entry. It then either returns early on descriptor
 * evidence or schedules a banner for the best enumerated UHD format. Web store returns are handled
 * one attempt at a time through _webStoreReturn, which CancelWebStoreReturn can cancel.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Endpoint;
using SelvoNor.Models;
using SelvoNor.Services;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using SelvoNor.Diagnostics;
using SelvoNor.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    /// <summary>Active FPS probing is intentionally absent.</summary>
    public async Task MaybeRunProgressive4kProbeAsync(
        CaptureDevice device,
        CancellationToken ct = default,
        int deviceSwitchEpoch = 0)
    {
        ArgumentNullException.ThrowIfNull(device);
        ct.ThrowIfCancellationRequested();
        // The generation and device key are captured once, so ContinueCurrentDeviceOperation can
        // reject a call made for a device that is no longer the current session.
        int sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        string? sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(
                device, sessionGeneration, sessionDeviceKey, "progressive-probe-entry"))
        {
            return;
        }

        // When the device reports no formats of its own, the view model's AvailableFormats stands
        // in as the capability list for both policy calls.
        var enumeratedCaps = device.SupportedFormats.Count > 0
            ? device.SupportedFormats
            : AvailableFormats;
        var meteredFourKDecision = CaptureDeviceIdentityPolicy.DecideFourK(
            device.DevicePath,
            device.WinRTDeviceId,
            device.Id,
            enumeratedCaps);
        // Control availability is computed apart from the decision, so the FPS controls stay
        // visible even on the SkipProbe path where no banner is offered.
        var meteredFourKControl = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(enumeratedCaps);
        // Keep the control permanently visible once its CAP exists. Runtime limitations appear as red status,
        // not by deleting the user's click target.
        IsFourKControlAvailable = meteredFourKControl.ShowControls;
        HasFourKThirtyCapability = meteredFourKControl.HasThirtyFpsCapability;
        HasFourKSixtyCapability = meteredFourKControl.HasSixtyFpsCapability;

        // On the SkipProbe path the outcome rests on descriptors alone, and this branch always
        // returns before the user-toggle and dismissal checks below.
        if (meteredFourKDecision.SkipProbe)
        {
            // UVC BOS/CAP presence is metadata, not the final truth about the current USB link. A stale
            // descriptor-only result must not override the state of a newer device switch.
            if (ShouldDiscardDescriptorFourKDecision(meteredFourKDecision, deviceSwitchEpoch))
            {
                Logger.Log(
                    "Switch4k",
                    $"descriptor-only result ignored for stale probe epoch={deviceSwitchEpoch}");
                return;
            }

            if (meteredFourKDecision.HasFourKUvcDescriptor)
            {
                IsFourKUsb3GuidanceVisible = false;
                // Picks the largest UHD format by pixel area and breaks ties with the higher
                // MaxFrameRate. For example, 4096x2160 (8,847,360 pixels) beats 3840x2160
                // (8,294,400 pixels), and 3840x2160@60 beats 3840x2160@30. The long cast keeps the
                // area product out of int overflow. This branch reads AvailableFormats, not
                // enumeratedCaps.
                var preferred4k = AvailableFormats
                    .Where(format => format.Width >= 3840 && format.Height >= 2160)
                    .OrderByDescending(format => (long)format.Width * format.Height)
                    .ThenByDescending(format => format.MaxFrameRate)
                    .FirstOrDefault();
                if (preferred4k != null)
                {
                    ScheduleRecommend4kBanner(
                        device,
                        preferred4k.Width,
                        preferred4k.Height,
                        FirstFrameWatchdogMs,
                        meteredFourKDecision.HasFourKUvcDescriptor);
                }
            }
            else
            {
                IsRecommend4kBannerVisible = false;
                // The reason is matched by exact ordinal text, so any other reason string falls
                // through to hiding the guidance.
                if (string.Equals(
                        meteredFourKDecision.Reason,
                        "ms2130s_missing_4k_cap_check_usb3",
                        StringComparison.Ordinal))
                {
                    // Preserve the red FPS controls. Their presence is stable hardware identity; transient
                    // USB speed, negotiation or frame-delivery failures are runtime status and are not CAPs.
                    FourKFallbackReason = meteredFourKDecision.UsbMaximumText ?? "No 4K CAP on the current USB link";
                    Logger.Log(
                        "Switch4k",
                        "Known MS2130S has no UHD CAP on the current link; prompting USB 3.x reconnection without exposing a false 4K action");
                    // Guidance is raised only once per session generation. A later call in the
                    // same generation does not set it visible again after it has been hidden.
                    if (_fourKUsb3GuidanceShownGeneration != sessionGeneration)
                    {
                        _fourKUsb3GuidanceShownGeneration = sessionGeneration;
                        IsFourKUsb3GuidanceVisible = true;
                    }
                }
                else
                {
                    IsFourKUsb3GuidanceVisible = false;
                }
            }

            Logger.Log(
                "Switch4k",
                $"CAP identity={meteredFourKDecision.Identity.VidPid} " +
                $"4kUvc={meteredFourKDecision.HasFourKUvcDescriptor} " +
                $"decision={meteredFourKDecision.Reason} usbMax={meteredFourKDecision.UsbMaximumText}; " +
                "active probe skipped, highest real stable 1080p mode preserved");
            return;
        }

        // With the upgrade disabled, only enumeratedCaps are searched, using the same
        // area-then-frame-rate ordering, and the banner is still scheduled with the descriptor
        // flag set to true.
        if (!IsProgressive4kEnabled)
        {
            // The user disabled the CAP-only upgrade. Retain only already-enumerated UHD CAPs; never synthesize
            // a device format.
            if (meteredFourKDecision.HasFourKUvcDescriptor)
            {
                var explicit4k = enumeratedCaps
                    .Where(format => format.Width >= 3840 && format.Height >= 2160)
                    .OrderByDescending(format => (long)format.Width * format.Height)
                    .ThenByDescending(format => format.MaxFrameRate)
                    .FirstOrDefault();
                if (explicit4k != null)
                {
                    ScheduleRecommend4kBanner(
                        device,
                        explicit4k.Width,
                        explicit4k.Height,
                        FirstFrameWatchdogMs,
                        true);
                }
            }

            return;
        }

        // Dismissal is looked up by both device path and name, and it suppresses the
        // recommendation for this device.
        if (CaptureService.HasUserDismissed4kFor(device.DevicePath, device.Name))
        {
            Logger.Log("Switch4k",
                $"MaybeRunProgressive4kProbeAsync skipped — user dismissed (device='{device.Name}')");
            return;
        }

        // The token is checked only at entry and here, because no awaited work runs between those
        // points.
        if (ct.IsCancellationRequested)
        {
            Logger.Log("Switch4k",
                $"4K capability recommendation cancelled (device='{device.Name}')");
            return;
        }

        // Resets the fallback reason to a dash before a new candidate is chosen on this path.
        FourKFallbackReason = "—";

        // Ignore legacy "UHD30 supported" styling as a recommendation gate. The user upgrade must be an enumerated
        // UHD CAP; otherwise keep the real 1080p session and expose a clean diagnostic instead of synthesizing 4K.
        var thirtyFpsBaseline = FourKDeliveryPolicy.SelectThirtyFpsBaseline(device.SupportedFormats);
        if (thirtyFpsBaseline == null)
        {
            Logger.Log("Switch4k",
                $"4K recommendation skipped — no safe enumerated UHD@30 CAP (device='{device.Name}')");
            return;
        }

        Logger.Log("Switch4k",
            $"★ 4K capability candidate (CAP-only, no native probe): device='{device.Name}' " +
            $"cap={thirtyFpsBaseline.Width}x{thirtyFpsBaseline.Height}@{thirtyFpsBaseline.MaxFrameRate:F1}");
        ScheduleRecommend4kBanner(
            device,
            thirtyFpsBaseline.Width,
            thirtyFpsBaseline.Height,
            FirstFrameWatchdogMs,
            false);
        // Nothing asynchronous runs here, so the returned task is already complete when the method
        // returns.
        await Task.CompletedTask;
    }

    /// <summary>
    /// True when the current build points its storefront/checkout/lease/download APIs at the isolated
    /// sandbox environment. Such a build must not reuse a production session on sandbox evidence.
    /// </summary>
    public bool UsesStagingWebsite =>
        CommerceEnvironment == "sandbox"
        || _accountEndpointResolver.ArtifactBoundLeaseStaging;

    /// <summary>Compatibility alias; opens the Pro plan page rather than a different store.</summary>
    public Task<bool> OpenProWebStoreAsync() =>
        OpenMembershipWebsiteAsync(MembershipWebsiteDestination.ComparePlans);

    /// <summary>
    /// Reports whether the storefront window is currently foreground. Transition timing is intentionally not
    /// required: a browser may defer Deactivated until a click moves focus into its dialog/file picker.
    /// </summary>
    public void NotifyProWebStoreWindowActive(bool active)
    {
        // Only the latest foreground state is recorded, so the order and timing of activation
        // events do not matter.
        if (active)
            _webStoreReturn.MarkWindowActivated();
        else
            _webStoreReturn.MarkWindowDeactivated();
    }

    /// <summary>
    /// Processes queued storefront-return attempts one after another until TryBegin yields no more.
    /// Each attempt runs sync, profile refresh and membership summary in that order. The attempt is
    /// re-validated between steps, and continue abandons the remaining steps for a stale attempt.
    /// </summary>
    public async Task ReconcileWebStoreReturnAsync()
    {
        // Once disposal has begun, no new reconciliation starts. The volatile read sees a flag set
        // on another thread.
        if (Volatile.Read(ref _disposeStarted) != 0)
            return;
        while (_webStoreReturn.TryBegin(out var attempt))
        {
            var keepPending = false;
            // Each attempt gets its own 15-second deadline, linked to the store lifetime so
            // CancelWebStoreReturn also aborts in-flight calls. The using declaration disposes it
            // at the end of every loop iteration.
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(_webStoreLifetime.Token);
            deadline.CancelAfter(TimeSpan.FromSeconds(15));
            try
            {
                if (!ShouldContinueWebStoreReturn(attempt, "start"))
                    continue;
                var synced = await SyncEntitlementsAsync(deadline.Token);
                if (!ShouldContinueWebStoreReturn(attempt, "after-sync"))
                    continue;
                await RefreshAccountProfileAsync(deadline.Token);
                if (!ShouldContinueWebStoreReturn(attempt, "after-profile"))
                    continue;
                await GetMembershipSummaryAsync(deadline.Token);
                if (!ShouldContinueWebStoreReturn(attempt, "after-membership"))
                    continue;
                // Compares the Pro state and expiry recorded when the attempt began with the
                // current membership values to decide whether the return should stay pending for a
                // later attempt.
                keepPending = WebStoreReturnPolicy.ShouldKeepPending(
                    synced, attempt.Owner.HadPro, attempt.Owner.ValidUntil, HasProMembership, ProMembershipValidUntil);
                ShowToast(L10n.L(synced ? "account/membership/synced" : "pro/web_store_pending"));
            }
            catch (Exception ex)
            {
                // A failed attempt stays pending only if it is still the current one. Its toast is
                // re-checked separately because the attempt may be superseded while logging.
                keepPending = ShouldContinueWebStoreReturn(attempt, "deferred-failure");
                Logger.Log("Account", "Website return verification deferred: " + ex.GetType().Name);
                if (ShouldContinueWebStoreReturn(attempt, "before-deferred-toast"))
                    ShowToast(L10n.L("pro/web_store_pending"));
            }
            finally
            {
                // Runs on every exit, including a stale continue, where keepPending is still
                // false, so each begun attempt is always completed.
                _webStoreReturn.Complete(attempt, keepPending);
            }
        }
    }

    /// <summary>
    /// Pending attempts are cancelled first, then the lifetime token is cancelled, which trips
    /// every linked per-attempt deadline.
    /// </summary>
    private void CancelWebStoreReturn()
    {
        _webStoreReturn.CancelAll();
        _webStoreLifetime.Cancel();
    }

    /// <summary>
    /// Each [ObservableProperty] field generates a public property, here IsRefreshingDevices, that
    /// raises change notification when its value changes.
    /// </summary>
    [ObservableProperty]
    private bool _isRefreshingDevices;

    [ObservableProperty]
    private CaptureDevice? _selectedVideoDevice;

    [ObservableProperty]
    private CaptureDevice? _selectedAudioDevice;

    [ObservableProperty]
    private MediaFormat? _selectedFormat;

    [ObservableProperty]
    private double _selectedFps;

    [ObservableProperty]
    private UsbDeviceDetails? _usbDeviceDetails;

    [ObservableProperty]
    private bool _isDeviceDisconnected;

    [ObservableProperty]
    private string _disconnectedDeviceName;

    [ObservableProperty]
    private ObservableCollection<MediaFormat> _availableFormats;

    [ObservableProperty]
    private ObservableCollection<string> _availableFpsOptions;

    [ObservableProperty]
    private string? _selectedFpsOption;

    [ObservableProperty]
    private bool _isCapturing;

    [ObservableProperty]
    private double _measuredFps;

    /// <summary>
    /// A change in signal health also raises change notification for StatusText and
    /// CaptureSignalStatusText, since both derive from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(CaptureSignalStatusText))]
    private CaptureSignalHealthState _signalHealthState;

    /// <summary>
    /// Starts as Unknown, and any change also re-notifies the frame content warning visibility and
    /// text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFrameContentWarningVisible))]
    [NotifyPropertyChangedFor(nameof(FrameContentWarningText))]
    private CaptureFrameContentState _frameContentState = CaptureFrameContentState.Unknown;

    [ObservableProperty]
    private double _latencyMs;

    [ObservableProperty]
    private string _pixelFormat;

    [ObservableProperty]
    private string _colorSpace;

    [ObservableProperty]
    private int _actualFrameWidth;

    [ObservableProperty]
    private int _actualFrameHeight;
}
