using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SelvoNor;

/// <summary>
/// Shows an element for true, collapses it otherwise. SidebarPanel binds with it; the XAML type tables
/// (SelvoNor_XamlTypeInfo) list it as SelvoNor.BoolToVisibilityConverter.
/// </summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Only a boxed true shows the element. False, null or any other type collapses it, so
        // a missing or null source value keeps the element hidden.
        return value is true ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// This runs only for two-way bindings. It maps Visible back to true and anything else,
    /// including a null target value, to false.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value is Visibility visibility && visibility == Visibility.Visible;
    }
}
