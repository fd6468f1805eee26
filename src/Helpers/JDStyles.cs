using Microsoft.UI.Xaml;

namespace SelvoNor.Helpers;

/// <summary>Applies a shared style from the app resources to an element built in code.</summary>
public static class JDStyles
{
    /// <summary>
    /// Sets the element's Style to the resource with the given key and returns the element, so it
    /// can wrap a constructor. A missing key leaves the element's style as it is.
    /// </summary>
    public static T WithStyle<T>(this T element, string key) where T : FrameworkElement
    {
        if ((Application.Current?.Resources.TryGetValue(key, out var value) ?? false) && value is Style style)
        {
            element.Style = style;
        }
        return element;
    }
}
