using Microsoft.UI.Xaml.Data;
using SelvoNor.Helpers;

namespace SelvoNor;

/// <summary>
/// Colors a status by its tone (JDThemeBrushes.Tone): the tone's foreground brush, so a bound status text
/// follows theme switches like the rest of the app. The XAML type tables (SelvoNor_XamlTypeInfo) list it as
/// SelvoNor.StatusToColorConverter.
/// </summary>
public sealed class StatusToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return JDThemeBrushes.Fg(value is JDThemeBrushes.Tone tone ? tone : JDThemeBrushes.Tone.Neutral);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
