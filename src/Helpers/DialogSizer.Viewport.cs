using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers
{
    public static partial class DialogSizer
    {
        /// <summary>
        /// Caps a dialog to the size of the window it opens in, so that a long body scrolls inside the
        /// dialog instead of pushing its buttons off screen. Before the dialog has a XamlRoot, the cap is
        /// applied once it has loaded.
        /// </summary>
        public static void FitContentToViewport(ContentDialog dialog)
        {
            void Fit()
            {
                if (dialog.XamlRoot is not { } root) return;
                var layout = DesktopDialogLayout.ForViewport(root.Size.Width, root.Size.Height, double.PositiveInfinity, double.PositiveInfinity);
                dialog.Resources["ContentDialogMaxHeight"] = layout.ContentHeight;
                if (dialog.Content is FrameworkElement content)
                {
                    content.MaxWidth = layout.ContentWidth;
                    content.MaxHeight = layout.ContentHeight;
                }
            }

            if (dialog.XamlRoot is not null)
            {
                Fit();
                return;
            }
            RoutedEventHandler onLoaded = null;
            onLoaded = (_, _) =>
            {
                dialog.Loaded -= onLoaded;
                Fit();
            };
            dialog.Loaded += onLoaded;
        }
    }
}
