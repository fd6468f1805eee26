/*
 * Sets a ContentDialog's width in two ways: it writes max and min width resources on the dialog,
 * and it sets MaxWidth and MinWidth on the template's background element when that element is
 * found. The layout overload works out a minimum and passes it to the numeric overload. When the
 * background element is not yet in the visual tree, a one-time Loaded handler searches again and
 * applies the same values.
 */
using Microsoft.UI.Xaml;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers
{
    /// <summary>
    /// Applies the shared desktop dialog width to WinUI ContentDialogs, including
    /// the template's BackgroundElement.
    /// </summary>
    public static partial class DialogSizer
    {
        private const string BackgroundPart = "BackgroundElement";

        public static void Apply(
            Microsoft.UI.Xaml.Controls.ContentDialog dialog,
            DesktopDialogLayout layout)
        {
            // The minimum is the smaller of 360 and the layout width, so a 300 width gives a 300
            // minimum and a 600 width gives 360.
            Apply(dialog, layout.DialogWidth, System.Math.Min(360, layout.DialogWidth));
        }

        public static void Apply(
            Microsoft.UI.Xaml.Controls.ContentDialog dialog,
            double dialogWidth,
            double minWidth)
        {
            // A NaN, infinite, zero or negative width leaves the dialog unchanged.
            if (!double.IsFinite(dialogWidth) || dialogWidth <= 0) return;
            // The minimum never exceeds the maximum; for example, a 500 minimum with a 300 width
            // becomes 300.
            minWidth = System.Math.Min(minWidth, dialogWidth);

            // Cap every dialog at the given width.
            dialog.Resources["ContentDialogMaxWidth"] = dialogWidth;
            dialog.Resources["ContentDialogMinWidth"] = minWidth;

            var background = FindPart(dialog);
            if (background != null)
            {
                background.MaxWidth = dialogWidth;
                background.MinWidth = minWidth;
            }
            else
            {
                // The template part is not there yet; apply the width once the
                // dialog has loaded.
                RoutedEventHandler onLoaded = null;
                onLoaded = (_, _) =>
                {
                    // The handler removes itself first so it runs only once; if the element is
                    // still missing, no width is set.
                    dialog.Loaded -= onLoaded;
                    var bg = FindPart(dialog);
                    if (bg != null)
                    {
                        bg.MaxWidth = dialogWidth;
                        bg.MinWidth = minWidth;
                    }
                };
                dialog.Loaded += onLoaded;
            }
        }

        /// <summary>
        /// A depth-first search of the visual tree that returns the first FrameworkElement named
        /// BackgroundPart, or null if none is found.
        /// </summary>
        private static Microsoft.UI.Xaml.FrameworkElement FindPart(DependencyObject root)
        {
            int share = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < share; i++)
            {
                var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
                if (child is Microsoft.UI.Xaml.FrameworkElement fe && fe.Name == BackgroundPart)
                    return fe;
                var deep = FindPart(child);
                if (deep != null) return deep;
            }
            return null;
        }
    }
}
