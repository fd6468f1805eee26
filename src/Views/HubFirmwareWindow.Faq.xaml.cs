/*
 * Shows a modal FAQ dialog with one expander per localized question and answer, stacked in a
 * scroll viewer capped at 460 pixels. The entry matching the requested focus starts expanded, and
 * the task completes once the dialog closes.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Windows.System;

namespace SelvoNor.Views;

public sealed partial class HubFirmwareWindow : Window
{
    private async Task ShowFaqAsync(string? focusId = null)
    {
        // A ContentDialog cannot be shown without a XamlRoot, so nothing is built after the window
        // has closed or before its content is attached.
        if (_closed || Root.XamlRoot == null)
        {
            return;
        }
        var language = L10n.GetCurrentLanguage();
        // With no focus id the version choice entry opens, and an id that matches no item leaves
        // every expander collapsed.
        var selectedId = focusId ?? "version_choice";
        var rows = new StackPanel { Spacing = 8 };
        foreach (var item in HubFirmwarePresentationPolicy.FaqItems(language))
        {
            var answer = Text(item.Answer);
            answer.Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
            rows.Children.Add(new Expander
            {
                Header = item.Question,
                IsExpanded = item.Id == selectedId,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = answer,
            });
        }
        var dialog = new ContentDialog
        {
            XamlRoot = Root.XamlRoot,
            RequestedTheme = Root.ActualTheme,
            Title = HubFirmwarePresentationPolicy.FaqDialogTitle(language),
            CloseButtonText = L10n.L("common/close"),
            DefaultButton = ContentDialogButton.Close,
            Content = new ScrollViewer { MaxHeight = 460, Content = rows },
        };
        DialogSizer.FitContentToViewport(dialog);
        await dialog.ShowAsync();
    }
}
