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
        /// Allows positional deconstruction, as in var (binding, login, epoch) = projection.
        /// </summary>
        public void Deconstruct(out UserDataBinding Binding, out AccountLoginEpoch Login, out long Epoch)
        {
            Binding = this.Binding;
            Login = this.Login;
            Epoch = this.Epoch;
        }
    }
    /// <summary>
    /// Derives from OperationCanceledException so existing cancellation handlers also treat a
    /// mid-transaction device change as a cancel rather than a failure.
    /// </summary>
    private sealed class FourKDeviceChangedException : OperationCanceledException
    {
        public FourKDeviceChangedException()
            : base("The selected capture device changed during the 4K transaction.")
        {
        }
    }
    /// <summary>
    /// When omitted, PersistSafeMode is true.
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
