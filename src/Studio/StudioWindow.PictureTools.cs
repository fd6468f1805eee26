using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{
    private static string PictureLookName(Lut.LutBuiltinLook look) => L10n.L(look.DisplayNameKey.Replace('.', '/'));

    /// <summary>A picture named in the apply-to list of the picture dialog: its name and its look.</summary>
    private UIElement BuildScope(StudioSceneLayer layer) => new TextBlock
    {
        Text = DisplayLayerName(layer) + " · " + PictureLookName(layer),
        TextTrimming = TextTrimming.CharacterEllipsis
    };
}

/// <summary>Shows a beauty recipe on the picture dialog's five beauty sliders (strength in steps of 0.006, the rest in percent).</summary>
internal static class StudioBeautySliders
{
    internal static void Apply(this PortraitBeautyRecipeV2 recipe, Slider strength, Slider lift, Slider warmth, Slider contrast, Slider rosiness)
    {
        strength.Value = Math.Round(recipe.Smoothing / 0.006);
        lift.Value = Math.Round(recipe.Lift * 100d);
        warmth.Value = Math.Round(recipe.Warmth * 100d);
        contrast.Value = Math.Round(recipe.Contrast * 100d);
        rosiness.Value = Math.Round(recipe.Rosiness * 100d);
    }
}
