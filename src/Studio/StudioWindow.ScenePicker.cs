/*
 * Shows a rename dialog prefilled with the selected scene's name and, if the user confirms, copies
 * the text into the scene-name box and saves the scene. A flag blocks a second dialog while one is
 * open.
 */
using CommunityToolkit.WinUI.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Pickers;

namespace SelvoNor.Studio;

sealed partial class StudioWindow : UserControl
{
    async Task PickSceneAsync()
    {
        if (_sceneLibrary is null || _pickerOpen) return;
        // The id is kept so that, after the dialog closes, the code can check that the same scene
        // is still selected.
        var selectedId = _sceneLibrary.SelectedId;
        // First throws if no scene has the selected id.
        var input = new TextBox { Text = _sceneLibrary.Scenes.First(x => x.Id == selectedId).Name, MaxLength = 64 };
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = T("s_785536c7dc"),
            Content = input,
            PrimaryButtonText = T("s_cb0628efb8"),
            CloseButtonText = T("")
        };
        _pickerOpen = true;
        try
        {
            // Saves only if the window is still open and the selection has not changed, so a
            // rename never lands on another scene.
            if (await DialogHelper.ShowAsync(dialog) == ContentDialogResult.Primary && !_closed && _sceneLibrary?.SelectedId == selectedId)
            {
                _sceneName.Text = input.Text;
                await SaveNamedSceneAsync();
            }
        }
        finally
        {
            // Runs even if the dialog or save throws, so the picker never stays locked.
            _pickerOpen = false;
            UpdateDraftAction();
        }
    }
}
