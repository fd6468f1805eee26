/*
 * Shows a modal camera chooser in the studio window. It lists enabled video capture devices below
 * a leading entry, then either reveals the draft scene's camera layer or selects the chosen device
 * in the camera picker and adds it. A workspace epoch taken at the start is rechecked after each
 * await, so a result from a stale workspace is dropped. A picker-open flag blocks a second picker
 * until the finally block clears it.
 */
using global::Windows.Devices.Enumeration;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>Lets the user choose a camera device, or reveal the default camera layer, then adds the chosen camera.</summary>
    private async Task PickCameraAsync()
    {
        _addSourceFlyout?.Hide();
        long epoch = CaptureDirectorWorkspaceEpoch();
        // An epoch of zero, a busy, unstarted or closed window, an open picker, or a missing
        // XamlRoot stops here before any state changes.
        if (epoch == 0 || _busy || _pickerOpen || !_started || _closed || XamlRoot is null)
            return;
        _pickerOpen = true;
        DeviceInformation? choice = null;
        try
        {
            try
            {
                DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                if (!IsDirectorWorkspaceCurrent(epoch))
                    return;
                var picker = new ComboBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    MinWidth = 180
                };
                // Index 0 is this leading entry, not a device, and selecting it later reveals the
                // camera layer instead of adding a device.
                picker.Items.Add(T(""));
                foreach (DeviceInformation device in devices.Where(device => device.IsEnabled))
                    picker.Items.Add(new ComboBoxItem { Content = device.Name, Tag = device });
                picker.SelectedIndex = 0;
                var panel = new StackPanel { Spacing = 12 };
                panel.Children.Add(picker);
                panel.Children.Add(new TextBlock { Text = T(""), TextWrapping = TextWrapping.Wrap, MaxWidth = 420 });
                ContentDialogResult? result = await DialogHelper.ShowAsync(new ContentDialog
                {
                    XamlRoot = XamlRoot,
                    Title = T("s_488cc2bedd"),
                    Content = panel,
                    PrimaryButtonText = T(""),
                    CloseButtonText = T("")
                }, null);
                if (result != ContentDialogResult.Primary || !IsDirectorWorkspaceCurrent(epoch))
                    return;
                if (picker.SelectedIndex == 0)
                {
                    // Single throws if the draft has no camera layer or more than one, and the
                    // catch below then shows the error status.
                    StudioSceneLayer cameraLayer = _scene.Draft.Layers.Single(layer => layer.Source == StudioSceneSource.Camera);
                    _selectedSource = StudioSceneSource.Camera;
                    ShowDraft();
                    // The with expression builds a copy of the layer with Visible set, and Update
                    // applies it.
                    _scene.Update(cameraLayer with { Visible = true });
                    RefreshDraft(true);
                }
                else
                {
                    choice = (picker.SelectedItem as ComboBoxItem)?.Tag as DeviceInformation;
                    // The list is rebuilt from the same enabled devices, so the chosen entry is
                    // matched by Id rather than by reference.
                    _cameraPicker.ItemsSource = devices.Where(device => device.IsEnabled).ToArray();
                    _cameraPicker.SelectedItem = (_cameraPicker.ItemsSource as DeviceInformation[])?.FirstOrDefault(device => device.Id == choice?.Id);
                }
            }
            catch
            {
                if (IsDirectorWorkspaceCurrent(epoch))
                    _draftStatus.Text = T("s_944430680d");
            }
        }
        finally
        {
            // This runs on every exit, including early returns and exceptions.
            _pickerOpen = false;
            if (IsDirectorWorkspaceCurrent(epoch))
            {
                UpdateSourceButtons();
                QueueIdleSynchronization();
            }
        }
        // The camera is added after the finally block, so the flag is already cleared and the
        // buttons are refreshed before AddCameraAsync starts.
        if (choice is not null && IsDirectorWorkspaceCurrent(epoch))
            await AddCameraAsync();
    }
}
