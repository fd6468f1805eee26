/*
 * Lets the user rename the selected scene in a modal dialog prefilled with its current name, then
 * puts the entered text in the scene name field and saves. A shared _pickerOpen flag blocks
 * reentry while the dialog is up, and the finally block clears it and refreshes the draft action
 * on every outcome.
 */
namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : Microsoft.UI.Xaml.Controls.UserControl
    {
        private async System.Threading.Tasks.Task RenameSceneAsync()
        {
            if (_sceneLibrary == null || _pickerOpen)
            {
                return;
            }

            // Captured so the selection can be rechecked after the dialog closes.
            var id = _sceneLibrary.SelectedId;
            var nameBox = new Microsoft.UI.Xaml.Controls.TextBox
            {
                Text = System.Linq.Enumerable.First(_sceneLibrary.Scenes, s => s.Id == id).Name,
                MaxLength = 64
            };
            var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = T("s_785536c7dc"),
                Content = nameBox,
                PrimaryButtonText = T("s_cb0628efb8"),
                CloseButtonText = T("")
            };
            _pickerOpen = true;

            try
            {
                var result = await SelvoNor.Helpers.DialogHelper.ShowAsync(dialog, null);
                if (result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary && !_closed)
                {
                    var library = _sceneLibrary;
                    // Skips saving if the library went away or another scene was selected while
                    // the dialog was open.
                    if (library != null && library.SelectedId == id)
                    {
                        _sceneName.Text = nameBox.Text;
                        await SaveNamedSceneAsync();
                    }
                }
            }
            finally
            {
                _pickerOpen = false;
                UpdateDraftAction();
            }
        }
    }
}
