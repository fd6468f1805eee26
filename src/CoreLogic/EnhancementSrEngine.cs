namespace SelvoNor.CoreLogic;

/// <summary>
/// The super-resolution engine the renderer reports as active (the probe's ActiveSrEngine):
/// 1 is RTX VSR; 0, the default, is the Lanczos shader path.
/// </summary>
public enum EnhancementSrEngine
{
    Lanczos = 0,
    Rtx = 1,
    Amd = 2,
    Intel = 3
}
