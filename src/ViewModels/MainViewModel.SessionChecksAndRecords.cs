/*
 * Holds small helpers for MainViewModel: guards that check whether async work started under an
 * earlier epoch, generation, device session or login is still current, thin wrappers that forward
 * to other members, and private record types. Each guard compares values captured when an
 * operation began with live state, so a late result can be dropped instead of applied. Several
 * guards read shared counters through Volatile.Read to see updates made on other threads.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Input;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        private Task<bool> SyncEntitlementsAsync()
            => SyncEntitlementsAsync(CancellationToken.None);
        /// <summary>
        /// The transport's preparation delegate passes the access token provider, the requested
        /// binding and the current binding to UserDataAccountBridge.PrepareAsync.
        /// </summary>
        private UserDataHttpTransport UserDataTransport()
            => new(
                (binding, ct) => UserDataAccountBridge.PrepareAsync(
                    _accessTokenProvider,
                    binding,
                    CurrentUserDataBinding,
                    ct),
                null);
        private Task<UserDataHttpReply> SendUserDataAsync(
            UserDataBinding binding,
            string method,
            string path,
            byte[]? body,
            CancellationToken ct)
            => _userDataTransport.Value.SendAsync(binding, method, path, body, ct);
        /// <summary>
        /// A capture result counts only if director mode is off, the studio mode epoch and capture
        /// generation still match the values captured at start, and capture is still running.
        /// </summary>
        private bool IsCurrentCapture(
            long modeEpoch,
            uint captureGeneration)
            => !IsDirectorMode
               && StudioModeEpoch == modeEpoch
               && IsCapturing
               && _captureService.DiagnosticCaptureGeneration == captureGeneration;
        private bool ContinueSoftReconnect(
            CaptureDevice device,
            long sessionGeneration,
            string sessionDeviceKey)
            => ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "soft-reconnect");
        private void ShowCaptureSafeModeToast()
            => ShowToast(L10n.L("toast/capture_safe_mode_engaged"), null);
        private void ReconcileLutEntitlementAtBoundary()
        {
            ReconcileLutEntitlementAtBoundaryAsync(null);
        }
        /// <summary>
        /// A zero epoch skips the switch-epoch test, e.g. a switch started at epoch 3 becomes stale
        /// once another switch raises the counter to 4.
        /// </summary>
        private bool IsStaleDeviceSwitch(
            CancellationToken cancellationToken,
            int deviceSwitchEpoch,
            long sessionGeneration,
            string sessionDeviceKey)
            => cancellationToken.IsCancellationRequested
               || (deviceSwitchEpoch != 0 && deviceSwitchEpoch != Volatile.Read(ref _deviceSwitchEpoch))
               || !IsCurrentDeviceSession(sessionGeneration, sessionDeviceKey);
        /// <summary>
        /// Fixed failure result tagged "stale_device_session", returned when a device session was
        /// replaced mid-stage.
        /// </summary>
        private static FourKStageResult StaleDeviceSessionStageResult()
            => new(false, 0d, 0d, 0L, "stale_device_session", true);
        /// <summary>
        /// A store return is honoured only while disposal has not begun, the gate still holds this
        /// attempt, the login epoch is unchanged and the account region matches the owner's.
        /// </summary>
        private bool IsCurrentWebStoreReturn(WebStoreReturnGate<WebStoreOwner>.Attempt attempt, WebStoreOwner owner)
            => Volatile.Read(ref _disposeStarted) == 0
               && _webStoreReturn.IsCurrent(attempt)
               && _accessTokenProvider.IsCurrentLoginEpoch(owner.Epoch)
               && AccountEndpoint.Region == owner.Region;
        private sealed record PlannedCaptureLaunchContext(
            PlannedCaptureLaunchRequest Request,
            PlannedCaptureLaunchClaim Claim,
            CaptureDevice Device);
        private sealed partial record PlannedOuterValidationResult(
            string DevicePath,
            long PreviousGeneration,
            bool Succeeded);

        private bool IsExactSelectedPlannedDevice(CaptureDevice device)
        {
            // _plannedStartupRequest is dereferenced only after IsExactMs2130s accepts the device,
            // and the path match ignores case.
            if (IsExactMs2130s(device))
                return string.Equals(
                    device.DevicePath,
                    _plannedStartupRequest!.DeviceIdentity.DevicePath,
                    StringComparison.OrdinalIgnoreCase);
            return false;
        }
        public sealed record BeautyPresetOption(string Id, string Name);

        private readonly record struct MembershipSummaryRequest(
            WindowsMembershipRequestIdentity Identity,
            CancellationToken CancellationToken);

        private readonly record struct AudioReadinessBaseline(
            long NativeRenderWrites,
            long ManagedCallbacks,
            long ManagedSessionGeneration,
            long MfCallbacks,
            long MfSessionGeneration,
            bool NativeTelemetryAvailable);
    }
}
