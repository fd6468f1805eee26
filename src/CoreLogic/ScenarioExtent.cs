namespace SelvoNor.CoreLogic;

/// <summary>
/// A frame size in pixels. Zero is the unknown size.
/// </summary>
public readonly record struct ScenarioExtent(int Width, int Height)
{
    public static ScenarioExtent Zero { get; } = new(0, 0);

    public bool IsValid => Width > 0 && Height > 0;

    /// <summary>
    /// True once either side fills the 3840x2160 box.
    /// </summary>
    public bool IsFourKOrAbove => IsValid && (Width >= 3840 || Height >= 2160);
}
