/*
 * Declares private helper types, nested in the view model, that carry state between its
 * operations: records for session projections, membership requests, capture-launch plans,
 * validation results and 4K stage outcomes, plus a class that bundles one capture-device switch.
 * The switch object pairs a cancellation source, an optional selection lease and a publication
 * owner so one call can retire all three, and it exposes a task for awaiting the switch's outcome.
 * The 4K exception derives from OperationCanceledException, so handlers that catch cancellation
 * also catch a device change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Models;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private sealed partial record UserDataSessionProjection
    {
        /// <summary>
        /// Lets callers write var (binding, login, epoch) = projection; the out parameters are
        /// always filled in the order Binding, Login, Epoch.
        /// </summary>
        public void Deconstruct(out UserDataBinding Binding, out AccountLoginEpoch Login, out long Epoch)
        {
            Binding = this.Binding;
            Login = this.Login;
            Epoch = this.Epoch;
        }
    }
    private readonly record struct MembershipSummaryRequest(
        WindowsMembershipRequestIdentity Identity,
        CancellationToken CancellationToken);
    private sealed class DeviceSwitchOperation
    {
        internal DeviceSwitchOperation(
            CaptureDevice target,
            int switchEpoch,
            long sessionGeneration,
            string sessionDeviceKey,
            CancellationTokenSource cancellation,
            CaptureSelectionIntentGate.CaptureSelectionIntentLease? selectionLease,
            CaptureStartPublicationOwner publicationOwner)
        {
            Target = target;
            SwitchEpoch = switchEpoch;
            SessionGeneration = sessionGeneration;
            SessionDeviceKey = sessionDeviceKey;
            Cancellation = cancellation;
            SelectionLease = selectionLease;
            PublicationOwner = publicationOwner;
        }

        internal CaptureDevice Target { get; }
        internal int SwitchEpoch { get; }
        internal long SessionGeneration { get; }
        internal string SessionDeviceKey { get; }
        internal CancellationTokenSource Cancellation { get; }
        internal CaptureSelectionIntentGate.CaptureSelectionIntentLease? SelectionLease { get; }
        internal CaptureStartPublicationOwner PublicationOwner { get; }
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting Completion from running inline on the
        /// thread that sets the result.
        /// </summary>
        internal TaskCompletionSource<bool> CompletionSource { get; } = new(
            TaskCreationOptions.RunContinuationsAsynchronously);
        internal Task<bool> Completion => CompletionSource.Task;

        /// <summary>
        /// Invalidates the publication owner, releases the lease if one was given, then cancels. An
        /// ObjectDisposedException from Cancel is swallowed, so a late call on a disposed source
        /// still runs the first two steps without throwing. The completion source is not set here.
        /// </summary>
        internal void InvalidateAndCancel()
        {
            PublicationOwner.TryInvalidate();
            SelectionLease?.Dispose();
            try
            {
                Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
    private readonly record struct AudioReadinessBaseline(
        long NativeRenderWrites,
        long ManagedCallbacks,
        long ManagedSessionGeneration,
        long MfCallbacks,
        long MfSessionGeneration,
        bool NativeTelemetryAvailable);
    private sealed record PlannedCaptureLaunchContext(
        PlannedCaptureLaunchRequest Request,
        PlannedCaptureLaunchClaim Claim,
        CaptureDevice Device);
    private sealed record PlannedOuterValidationResult(
        string DevicePath,
        long PreviousGeneration,
        bool Succeeded);
    private sealed class FourKDeviceChangedException : OperationCanceledException
    {
        public FourKDeviceChangedException()
            : base("The selected capture device changed during the 4K transaction.")
        {
        }
    }
    /// <summary>
    /// PersistSafeMode defaults to true, so a result built without naming it reports true.
    /// </summary>
    private sealed record FourKStageResult(
        bool Healthy,
        double MeasuredFps,
        double MaxPtsGapMs,
        long FrameCount,
        string Reason,
        bool PersistSafeMode = true);
    private sealed partial record WebStoreOwner
    {
        /// <summary>
        /// Parameter names match the property names, so each assignment uses this. to reach the
        /// property.
        /// </summary>
        public WebStoreOwner(
            AccountLoginEpoch Epoch,
            AccountRegion Region,
            bool HadPro,
            DateTimeOffset? ValidUntil)
        {
            this.Epoch = Epoch;
            this.Region = Region;
            this.HadPro = HadPro;
            this.ValidUntil = ValidUntil;
        }

        public AccountLoginEpoch Epoch { get; init; }
        public AccountRegion Region { get; init; }
        public bool HadPro { get; init; }
    }
}
