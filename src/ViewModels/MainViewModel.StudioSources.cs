/*
 * Connects the main view model to the Studio workspace. It picks the primary source for single
 * view and director scenes, and gives the current primary a stable identity and a display name. It
 * settles camera ownership conflicts, mirrors Studio colour adjustments into the active filter,
 * and runs Studio entry and preview while holding the LUT output transition gate. It also clears
 * per-device 4K and format state and throws away results from stale device sessions. The
 * membership refresh chain runs entitlement, policy, profile and summary requests in order, and a
 * summary-currency check compares a summary against the latest login, region and entitlement
 * revision.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Timers;
using System.Security.Principal;
using Windows.Graphics.Imaging;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using CoreLogic = SelvoNor.CoreLogic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Lut;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using SelvoNor.Controls;
using Windows.UI;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Storage.Streams;
using Windows.System;
using WinRT;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Switches single view to a physical capture device in this order: detach the single-link
        /// program, refuse in director mode or while the main source is busy, stop the phone source
        /// if needed, confirm it is inactive, then select the device. Each refusal returns false;
        /// only a failed detach returns without a toast here.
        /// </summary>
        internal async Task<bool> SelectSingleViewPhysicalSourceAsync(CaptureDevice target)
        {
            ArgumentNullException.ThrowIfNull(target);
            if (!await Studio.StudioWindow.DetachSingleLinkProgramAsync(this))
            {
                return false;
            }
            if (IsDirectorMode || IsMainSourceReplacementBusy)
            {
                ShowToast(Studio.StudioText.Key("s_654dafdc2e"));
                return false;
            }
            // This is worked out before stopping, so the final failure toast can tell a selection
            // that followed a phone-source stop from a plain one.
            var needsLinkStop = _captureService.IsPhoneSourceActive ||
                _captureService.PhoneSourceService.IsRunning;
            if (needsLinkStop)
            {
                try
                {
                    await _captureService.PhoneSourceService.StopAsync().ConfigureAwait(true);
                }
                catch (CoreLogic.NativeRestartRequiredException exception)
                {
                    // A restart-required failure leaves the native layer unable to continue, so a
                    // process restart is requested with the phone's device label and the selection
                    // is abandoned.
                    Logger.Error("Studio", exception,
                        "Single-view source picker could not safely stop PRIRILIA Link");
                    RequestNativeProcessRestart(
                        "single-source-picker-link-stop",
                        _captureService.PhoneSourceService.CurrentStatus.DeviceLabel);
                    return false;
                }
                catch (Exception exception)
                {
                    // Any other stop failure logs only the exception type name, then shows a toast
                    // and aborts.
                    Logger.Log(
                        "Studio",
                        "Single-view source picker Link stop failed (" +
                        exception.GetType().Name + ")");
                    ShowToast(Studio.StudioText.Key("s_1ce0603a1f"));
                    return false;
                }
            }
            // Checked again after the stop, because the phone source may still report itself
            // active; the selection is not attempted in that case.
            if (_captureService.IsPhoneSourceActive)
            {
                ShowToast(Studio.StudioText.Key("s_83e4cd4a1c"));
                return false;
            }
            // The "single-source-picker" tag goes with the request so the shared selection path
            // can tell where the request came from.
            var selected = await SelectStudioWorkspaceDeviceAsync(
                StudioDeviceIdentity(target),
                target.Name,
                "single-source-picker").ConfigureAwait(true);
            if (!selected)
            {
                ShowToast(needsLinkStop
                    ? Studio.StudioText.Key("s_e503027a5c")
                    : Studio.StudioText.Key("s_37abedc5b1"));
            }
            return selected;
        }

        /// <summary>
        /// Returns the identity and display name of the current Studio primary. A running phone
        /// source gets a generated identity; otherwise the identity comes from the current or
        /// selected capture device. With no source the result is ("", "").
        /// </summary>
        internal (string Identity, string Name) CurrentStudioPrimaryDescriptor()
        {
            if (_captureService.IsPhoneSourceActive &&
                _captureService.PhoneSourceService.IsRunning)
            {
                var phoneService = _captureService.PhoneSourceService;
                // The identity is prefix plus a new GUID, made again only when AIControlRevision
                // changes, so repeated calls within one revision return the same identity.
                if (_studioPrimaryLinkRevision != phoneService.AIControlRevision)
                {
                    _studioPrimaryLinkRevision = phoneService.AIControlRevision;
                    _studioPrimaryLinkIdentity = StudioLinkIdentityPrefix +
                        Guid.NewGuid().ToString("N");
                }
                // The label, or fallback text when it is null, has control characters removed and
                // is cut to 110 characters. A 150-character label keeps its first 110 printable
                // characters before it is localized.
                var name = new string((phoneService.CurrentStatus.DeviceLabel ??
                    SelvoNor.Studio.StudioText.Key("s_2455c004d1"))
                    .Where(value => !char.IsControl(value)).Take(110).ToArray());
                return (_studioPrimaryLinkIdentity,
                    Helpers.L10n.L("windows/link_hub/connected_source", name));
            }
            var device = _captureService.CurrentDevice ?? SelectedVideoDevice;
            // The active capture device comes before the selected one, because selection can
            // differ from what is actually capturing.
            return device == null ? ("", "") : (StudioDeviceIdentity(device), device.Name);
        }

        /// <summary>
        /// Selects a director scene's primary. Identities with the link prefix are not saved, since
        /// they are rebuilt on every phone revision. For physical sources the device actually in
        /// use after selection, not the passed identity, is saved as the director primary.
        /// </summary>
        internal async Task<bool> SelectDirectorScenePrimaryAsync(string identity, string name)
        {
            if (!await SelectStudioWorkspaceDeviceAsync(
                identity, name, "apply-director-scene").ConfigureAwait(true))
            {
                return false;
            }
            if (identity.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal))
            {
                return true;
            }
            var selected = _captureService.CurrentDevice ?? SelectedVideoDevice;
            if (selected != null)
            {
                AppSettings.Instance.Set(
                    DirectorPrimaryIdentityKey, StudioDeviceIdentity(selected));
                AppSettings.Instance.Set(DirectorPrimaryNameKey, selected.Name);
            }
            return true;
        }

        /// <summary>
        /// Returns true, and restores the prior selection, when the device is the Studio's own
        /// virtual camera or is already held as an auxiliary Studio camera. False means the caller
        /// may go on using the device.
        /// </summary>
        private bool RejectStudioAuxiliaryCameraSelection(CaptureDevice device)
        {
            if (!Studio.StudioVirtualCamera.IsOwnDevice(device.Name) &&
                !Studio.StudioCameraOwnership.HasAuxiliary(
                    StudioCameraIdentities(device)))
            {
                return false;
            }
            RestoreSelectionAfterStudioCameraConflict(device);
            return true;
        }

        /// <summary>
        /// Tries to reserve the device's identities for raw capture. On success the reservation is
        /// handed to the caller through the out parameter. On conflict the previous selection is
        /// restored and false is returned.
        /// </summary>
        private bool TryReserveStudioRawCamera(
            CaptureDevice device,
            out IDisposable? reservation)
        {
            if (Studio.StudioCameraOwnership.TryReserveRaw(
                StudioCameraIdentities(device), out reservation))
            {
                return true;
            }
            RestoreSelectionAfterStudioCameraConflict(device);
            return false;
        }

        /// <summary>
        /// Volatile.Read lets callers on any thread read the latest epoch without taking a lock.
        /// </summary>
        internal long StudioModeEpoch => Volatile.Read(ref _studioModeEpoch);

        internal void SynchronizeStudioCalibration(
            Studio.StudioPrimaryAdjustments value)
        {
            // Runs only in director mode with valid adjustments, and does nothing when brightness,
            // contrast and saturation already match, so an unchanged Studio value does not replace
            // the filter.
            if (!IsDirectorMode || !value.IsValid) return;
            if (ActiveFilter.Brightness == value.Brightness &&
                ActiveFilter.Contrast == value.Contrast &&
                ActiveFilter.Saturation == value.Saturation) return;
            // The flag marks the filter change as coming from Studio while the index and preset
            // are replaced; finally clears it even if a setter throws.
            _synchronizingStudioCalibration = true;
            try
            {
                ActiveFilterIndex = 0;
                ActiveFilter = new FilterPreset
                {
                    Name = "custom",
                    Brightness = value.Brightness,
                    Contrast = value.Contrast,
                    Saturation = value.Saturation
                };
                OnPropertyChanged(nameof(IsMirrored));
            }
            finally { _synchronizingStudioCalibration = false; }
        }
        public string StopStudioLiveLabel =>
            Studio.StudioText.Key("s_153646b231");
        /// <summary>
        /// Each indicator shows only while its text is non-empty.
        /// </summary>
        public bool ShowStudioLiveIndicator => StudioLiveIndicator.Length != 0;
        public bool ShowStudioCameraIndicator => StudioCameraIndicator.Length != 0;
        public string StopStudioCameraLabel =>
            Studio.StudioText.Key("s_51479610ff");
        public async Task StopStudioCameraAsync() =>
            await Studio.StudioWindow.StopCameraFromMainAsync(this);
        public async Task StopStudioLiveAsync() => await Studio.StudioWindow.StopLiveFromMainAsync(this);

        /// <summary>
        /// No-op when ownership is unchanged, so the audio routing is applied only on real
        /// transitions.
        /// </summary>
        internal void SetSingleLinkProgramAudioOwned(bool owned)
        {
            if (_singleLinkProgramAudioOwned == owned) return;
            _singleLinkProgramAudioOwned = owned;
            ApplyStudioProgramAudioOwnership();
        }

        public string PreviewModeLabel => Studio.StudioText.Key(
            IsDirectorMode ? "s_546af6d77e" : "s_0fed71b7dd");

        internal bool IsStudioProgramRecording => StudioProgramHasRecording;

        /// <summary>
        /// Returns false only when no Studio path applies: not in director mode, no Studio
        /// recording, and no single-link program selection. Otherwise it returns true, which means
        /// the Studio path took the request whether or not the toggle succeeded, with a toast when
        /// it failed.
        /// </summary>
        internal async Task<bool> RouteStudioProgramRecordingAsync()
        {
            if (!IsDirectorMode && !StudioProgramHasRecording &&
                !Studio.StudioWindow.HasSingleLinkProgramSelection(this))
            {
                return false;
            }
            if (await Studio.StudioWindow.ToggleProgramRecordingFromMainAsync(this)) return true;
            ShowToast(Studio.StudioText.Key("s_1b27fe1981"));
            return true;
        }

        internal AudioService StudioAudioService => _audioService;
        internal CaptureDevice? StudioPrimaryVideoDevice => _captureService.CurrentDevice;
        internal bool StudioNeedsWatermark => !IsWatermarkRemovalUnlocked;
        /// <summary>
        /// Preview is refused during a device switch, recovery or lost-stream handling.
        /// </summary>
        internal bool StudioCanPreview => !_isDeviceSwitching && !_recoveryInProgress && !_streamingLostInProgress;
        /// <summary>
        /// Any capture transition, recording, replay, pending media finalization, Studio output
        /// ownership, or a blocked recording lifetime makes replacing the main source unsafe.
        /// </summary>
        internal bool IsMainSourceReplacementBusy => _isDeviceSwitching ||
            _recoveryInProgress || _streamingLostInProgress || IsRecording ||
            _recordingService.IsRecording ||
            _recordingService.HasPendingMediaFinalization ||
            _instantReplay.IsRunning ||
            _instantReplay.HasPendingMediaFinalization ||
            Studio.StudioSession.HasOutputOwnership ||
            !Studio.StudioRecordingLifetime.CanStart;

        /// <summary>
        /// Holds the LUT output transition gate across the whole entry, so the appearance capture,
        /// the director primary preparation and the enter callback run without another transition
        /// between them. The appearance is captured before the primary is prepared. If preparation
        /// fails, it throws and enter is never called; the gate is released by the using
        /// declaration.
        /// </summary>
        internal async Task EnterStudioModeUnderAdmissionAsync(
            Action<Studio.StudioSingleViewAppearance> enter)
        {
            using var transition = await _lutOutputTransitionGate.EnterAsync();
            var singleViewAppearance = CaptureSingleViewAppearance();
            if (!await PrepareDirectorPrimaryAsync())
            {
                throw new InvalidOperationException(
                    "The saved Production primary source is unavailable or busy.");
            }
            enter(singleViewAppearance);
        }

        /// <summary>
        /// Same gate as Studio entry, but it only checks that preview is possible, because the
        /// retained workspace keeps its current link source.
        /// </summary>
        internal async Task EnterRetainedLinkWorkspaceUnderAdmissionAsync(
            Action<Studio.StudioSingleViewAppearance> enter)
        {
            using var transition = await _lutOutputTransitionGate.EnterAsync();
            if (!StudioCanPreview) throw new InvalidOperationException(
                "Capture preview is unavailable.");
            enter(CaptureSingleViewAppearance());
        }

        public string LiveStudioEntryLabel =>
            Studio.StudioText.Key("s_cd0871edd0");

        /// <summary>
        /// In director mode this acts as a return: the host page goes back to raw preview.
        /// Otherwise opening is refused with a Busy toast only when preview is unavailable and no
        /// workspace exists, so an existing workspace can be reopened while capture is busy.
        /// </summary>
        public async void OpenLiveStudio()
        {
            if (IsDirectorMode)
            {
                var root = App.MainWindow?.Content;
                if (root != null)
                {
                    var page = Studio.StudioWindow.FindHostPage(root);
                    if (page is not null) await page.ReturnToRawPreviewAsync().ConfigureAwait(true);
                }
                return;
            }
            if (!StudioCanPreview && !Studio.StudioWindow.HasWorkspace(this))
            {
                ShowToast(Studio.StudioText.Busy); return;
            }
            Studio.StudioWindow.Open(this);
        }
        public void ShowDirectorControls()
        {
            if (!StudioCanPreview && !Studio.StudioWindow.HasWorkspace(this))
            {
                ShowToast(Studio.StudioText.Busy); return;
            }
            // The second argument opens the workspace with director controls.
            Studio.StudioWindow.Open(this, true);
        }
        public async Task ToggleDirectorReviewAsync() =>
            await Studio.StudioWindow.ToggleReviewFromMainAsync(this);
        /// <summary>
        /// Runs the start delegate on the thread pool while the gate stays held, and returns its
        /// integer result to the caller.
        /// </summary>
        internal async Task<int> StartStudioPreviewUnderAdmissionAsync(
            Func<int> start)
        {
            using var transition = await _lutOutputTransitionGate.EnterAsync();
            if (!StudioCanPreview) throw new InvalidOperationException(
                "Capture preview is unavailable.");
            return await Task.Run(start);
        }

        public bool IsSwitchingTo4k { get; private set; }
        public bool IsFourKReleaseCertified => false;
        public bool CanTestFourK30 =>
            IsFourKControlAvailable && HasFourKThirtyCapability && IsCapturing && !IsSwitchingTo4k;
        public bool CanRestore1080p => IsCapturing && IsFourKVerified && !IsSwitchingTo4k;
        /// <summary>
        /// A 4K60 test is offered only after 30 fps has been verified as the 4K tier.
        /// </summary>
        public bool CanTestFourK60 =>
            IsFourKControlAvailable && HasFourKSixtyCapability && VerifiedFourKFpsTier == 30 && !IsSwitchingTo4k;

        private static bool IsExactWindowsMs2130S(CaptureDevice device)
        {
            return CoreLogic.CaptureDeviceIdentityPolicy.Resolve(
                device.DevicePath, device.WinRTDeviceId, device.Id).IsExactWindowsMs2130S;
        }

        /// <summary>
        /// The key can be null when the resolved identity yields none; callers must handle a
        /// missing key.
        /// </summary>
        private static string? GetDeviceFourKPreferenceKey(CaptureDevice device)
        {
            return CoreLogic.DeviceFourKPreferencePolicy.BuildDeviceKey(
                Services.CaptureDeviceIdentityResolver.Resolve(device));
        }

        private bool IsCurrentDeviceSession(long generation, string? exactDeviceKey)
        {
            return _deviceSessionCoordinator.IsCurrent(generation, exactDeviceKey);
        }

        /// <summary>
        /// Returns true while the generation and device key are still current. Otherwise it records
        /// a trace event with the stage, both generations and the key ("unresolved" when null), and
        /// returns false so the caller drops the result.
        /// </summary>
        private bool ContinueCurrentDeviceSession(long generation, string? exactDeviceKey, string stage)
        {
            if (IsCurrentDeviceSession(generation, exactDeviceKey))
            {
                return true;
            }
            PnpTrace.Event("VM", "device-session.stale-operation-discarded",
                $"stage={stage} generation={generation} " +
                $"current={_deviceSessionCoordinator.CurrentGeneration} " +
                $"key='{exactDeviceKey ?? "unresolved"}'");
            return false;
        }

        /// <summary>
        /// Clears every piece of device-scoped 4K evidence, format and fps options, audio selection
        /// and live measurements, so nothing from the previous device carries over to the next.
        /// </summary>
        private void ResetDeviceScopedRuntimeEvidence()
        {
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
            // The flag is raised only while the format and fps lists and selections are cleared,
            // and finally lowers it even if a setter throws.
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
            AudioLevel = 0f;
            ActualFrameWidth = 0;
            ActualFrameHeight = 0;
            MeasuredFps = 0;
            LatencyMs = 0;
            PixelFormat = "";
            ColorSpace = "";
            _hasShownResolutionMismatchToast = false;

            // These computed properties derive from the values reset above, so they are notified
            // explicitly to refresh bindings.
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
        /// Reads a versioned settings key that defaults to "{}", so a missing setting yields an
        /// empty preference map.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyDictionary<string, int> LoadDeviceFourKPreferences()
            => CoreLogic.DeviceFourKPreferencePolicy.Deserialize(
                AppSettings.Instance.Get("device_four_k_preferences_v1", "{}"));


    /// <summary>The published membership policy is read through RefreshPublishedMembershipPolicyAsync.</summary>
    public Task RefreshMembershipPolicyAsync(
        CancellationToken cancellationToken = default)
        => RefreshPublishedMembershipPolicyAsync(cancellationToken);


    /// <summary>
    /// Runs entitlement sync, policy refresh, profile refresh and the summary fetch in that order.
    /// Cancellation is checked between steps, so a cancelled refresh returns quietly before
    /// starting the next request.
    /// </summary>
    public async Task RefreshMembershipAccessAsync(
        CancellationToken cancellationToken = default)
    {
        await SyncEntitlementsAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        await RefreshMembershipPolicyAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        await RefreshAccountProfileAsync(cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        // Manual refresh updates the user-facing access snapshot in the same bounded step.
        await GetMembershipSummaryAsync(cancellationToken);
    }


    /// <summary>
    /// Empty until a published policy has been loaded.
    /// </summary>
    public IReadOnlyList<WindowsPublishedMembershipFeature> PublishedMembershipFeatures =>
        _publishedMembershipPolicy?.Features
        ?? Array.Empty<WindowsPublishedMembershipFeature>();


    /// <summary>
    /// Under the membership request lock, a summary counts as current only if it is the same
    /// instance as the badge summary, its login epoch exists and is still current, and the region
    /// and snapshot revision are unchanged. The reconciliation policy must also accept its
    /// entitlement revision. A re-login or region switch therefore makes any earlier summary stale.
    /// </summary>
    public bool IsCurrentMembershipSummary(MembershipSummary summary)
    {
        lock (_membershipRequestGate)
        {
            return ReferenceEquals(summary, _badgeSummary)
                   && _badgeLoginEpoch is not null
                   && _accessTokenProvider.IsCurrentLoginEpoch(_badgeLoginEpoch)
                   && _badgeRegion == AccountEndpoint.Region
                   && _badgeSnapshotRevision == _entitlementStore.SnapshotRevision
                   && WindowsMembershipReconciliationPolicy.IsSummaryCurrent(
                       summary.EntitlementRevision, _entitlementStore.SnapshotRevision,
                       _entitlementStore.Verified);
        }
    }

    }
}
