/*
 * Displays an integer as text: the Value dependency property, default 0, copies each change into
 * the ValueText element through a static callback.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Controls;

public sealed partial class CountdownOverlay : UserControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(int), typeof(CountdownOverlay), new PropertyMetadata(0, OnValueChanged));

    public int Value { get => (int)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public CountdownOverlay() => InitializeComponent();
    static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The static callback gets the owner and the new value boxed, so both are type-checked
        // before use.
        if (d is CountdownOverlay overlay && e.NewValue is int value) overlay.ValueText.Text = value.ToString();
    }
}
