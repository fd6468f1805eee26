namespace SelvoNor.Services;

public sealed partial class CaptureService
{
    /// <summary>The capture backend now in use; MainPage re-applies its preview surface from it when it loads.</summary>
    internal CaptureBackend ActiveBackend => _activeBackend;
}
