using SelvoNor.CoreLogic;

namespace SelvoNor.Studio;

/// <summary>
/// The visual-source quota of the studio: how many pictures (the Primary included) a scene may
/// hold under the member's creation allowance. An allowance outside 1 to 8 admits nothing.
/// </summary>
internal static class StudioCapacity
{
    internal static int VisualLimit(WindowsCreationAllowance allowance) =>
        allowance.Pictures is >= 1 and <= 8 ? allowance.Pictures : 0;

    internal static bool Admits(StudioScene scene, WindowsCreationAllowance allowance) =>
        scene.IsValid && scene.Layers.Length <= VisualLimit(allowance);
}
