/*
 * Lets the user add a capture source to the studio scene through a dialog that lists video-capture
 * devices. A workspace epoch is taken first and rechecked after every await, so a dialog that
 * outlives its workspace changes nothing. The first list entry reveals the draft's existing Camera
 * layer. A device entry narrows the camera picker to that device, and the camera is added only
 * after the picker flag is cleared.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task AddCaptureSourceAsync()
    {
        _addSourceFlyout?.Hide();
        var workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0
            || _busy
            || _pickerOpen
            || !_started
            || _closed
            || XamlRoot is null)
            return;
        // Set before the first await so that a second call made while the query or dialog is
        // pending returns at the check above; the finally always clears it.
        _pickerOpen = true;
        DeviceInformationCollection cameras;
        DeviceInformation? choice = null;
        try
        {
            cameras = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            var cameraChoice = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, MinWidth = 180 };
            cameraChoice.Items.Add(T("s_a7c8051c25"));
            // Simulated production and test cameras are left out, so only real devices follow the
            // first entry.
            foreach (var camera in cameras.Where(camera =>
                         camera.Id is not SimulatedCameraDevice.ProductionCameraId
                         and not SimulatedCameraDevice.TestCameraId))
                cameraChoice.Items.Add(new ComboBoxItem { Content = camera.Name, Tag = camera });
            cameraChoice.SelectedIndex = 0;
            var panel = new StackPanel { Spacing = 12 };
            panel.Children.Add(cameraChoice);
            panel.Children.Add(new TextBlock
            {
                Text = T("s_b75a00e9ed"),
                TextWrapping = TextWrapping.Wrap, MaxWidth = 420
            });
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = T("s_488cc2bedd"),
                Content = panel,
                PrimaryButtonText = T("s_a4b28692ca"),
                CloseButtonText = T("s_7436e49a03")
            };
            var result = await DialogHelper.ShowAsync(dialog, null);
            if (result != ContentDialogResult.Primary
                || !IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (cameraChoice.SelectedIndex == 0)
            {
                // Single throws unless exactly one Camera layer exists, and the catch below then
                // shows a status message instead.
                var screen = _scene.Draft.Layers.Single(layer => layer.Source == StudioSceneSource.Camera);
                _selectedSource = StudioSceneSource.Camera;
                ShowDraft();
                _scene.Update(screen with { Visible = true });
                RefreshDraft(true);
            }
            else
            {
                choice = (cameraChoice.SelectedItem as ComboBoxItem)?.Tag as DeviceInformation;
                // The picker ends up holding and selecting only the chosen device, which the later
                // camera add works from.
                _cameraPicker.ItemsSource = cameras.Where(camera => camera.Id == choice!.Id).ToArray();
                _cameraPicker.SelectedItem = (_cameraPicker.ItemsSource as DeviceInformation[])?
                    .FirstOrDefault(camera => camera.Id == choice!.Id);
            }
        }
        catch
        {
            if (IsDirectorWorkspaceCurrent(workspaceEpoch))
                _draftStatus.Text = T("s_944430680d");
        }
        finally
        {
            _pickerOpen = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch))
            {
                UpdateSourceButtons();
                QueueIdleSynchronization();
            }
        }
        // This runs after the finally, so the picker flag and source buttons are reset before the
        // camera is added.
        if (choice is not null && IsDirectorWorkspaceCurrent(workspaceEpoch))
            await AddCameraAsync();
    }
}
