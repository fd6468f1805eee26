namespace SelvoNor.Studio;

/// <summary>
/// Maps gain 0..4 onto a slider 0..1: gain up to unity uses the first 75%, the rest covers 1..4.
/// Example: gain 1 gives 0.75, gain 2.5 gives 0.875, gain 4 gives 1.
/// </summary>
internal static class StudioGainControl
{
    internal static double ToPosition(double gain)
    {
        gain = Math.Clamp(gain, 0, 4);
        return gain <= 1 ? Math.Clamp(gain,
            0, 1) * 0.75 : 0.75 + (Math.Clamp(gain,
            1, 4) - 1) / 12;
    }

    /// <summary>
    /// Inverse of ToPosition: position 0.5 gives gain 0.667, position 0.875 gives 2.5.
    /// </summary>
    internal static double FromPosition(double position)
    {
        position = Math.Clamp(position, 0, 1);
        return position <= 0.75 ? Math.Clamp(position,
            0, 0.75) / 0.75 : 1 + (Math.Clamp(position,
            0.75, 1) - 0.75) * 12;
    }

    /// <summary>The linear gain a slider position stands for.</summary>
    internal static float ToLinear(double position) => (float)FromPosition(position);

    /// <summary>Page Up/Down move a gain slider by its large step.</summary>
    internal static void Key(Windows.System.VirtualKey key, Microsoft.UI.Xaml.Controls.Slider slider)
    {
        if (key is not (Windows.System.VirtualKey.PageUp or Windows.System.VirtualKey.PageDown)) return;
        slider.Value = Math.Clamp(slider.Value + (key == Windows.System.VirtualKey.PageUp ? slider.LargeChange : -slider.LargeChange),
            slider.Minimum, slider.Maximum);
    }

    /// <summary>Each wheel notch moves a gain slider by its small step.</summary>
    internal static void Wheel(Microsoft.UI.Xaml.Input.PointerRoutedEventArgs args, Microsoft.UI.Xaml.Controls.Slider slider)
    {
        int delta = args.GetCurrentPoint(slider).Properties.MouseWheelDelta;
        if (delta == 0) return;
        slider.Value = Math.Clamp(slider.Value + Math.Sign(delta) * slider.SmallChange, slider.Minimum, slider.Maximum);
        args.Handled = true;
    }

    /// <summary>Puts a gain slider back at unity gain.</summary>
    internal static void Reset(Microsoft.UI.Xaml.Controls.Slider slider) => slider.Value = ToPosition(1);
}
