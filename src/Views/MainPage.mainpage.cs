using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

// MainPage members that its pieces call but no piece held.
public sealed partial class MainPage : Page
{
    // Theme changes while the page is loaded re-apply the toolbar and sidebar appearance.
    private void OnStudioActualThemeChanged(FrameworkElement sender, object args) => ApplyStudioAppearance();
}
