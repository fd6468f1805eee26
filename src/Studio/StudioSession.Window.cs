using SelvoNor.ViewModels;

namespace SelvoNor.Studio;

internal sealed partial class StudioSession
{
    /// <summary>The studio window's session: outputs pass the view model's membership admission.</summary>
    internal StudioSession(MainViewModel vm) : this(vm.CaptureMembershipAdmission)
    {
    }
}
