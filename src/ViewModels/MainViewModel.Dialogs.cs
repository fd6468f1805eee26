using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    /// <summary>
    /// Shows a plain message dialog over the main window; nothing is shown when the window has no
    /// XamlRoot yet or another dialog is open.
    /// </summary>
    private async Task ShowDialog(string title, string content, string closeButtonText)
    {
        var xamlRoot = App.MainWindow?.Content?.XamlRoot;
        if (xamlRoot == null) return;
        await Helpers.DialogHelper.ShowAsync(new ContentDialog
        {
            Title = title,
            Content = content,
            CloseButtonText = closeButtonText,
            XamlRoot = xamlRoot,
        });
    }
}
