using CommunityToolkit.Mvvm.ComponentModel;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    /// <summary>The last one-line status the capture pipeline reported (e.g. a native restart).</summary>
    [ObservableProperty]
    private string? _statusMessage;
}
