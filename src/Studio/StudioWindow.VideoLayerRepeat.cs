using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using MF = Vortice.MediaFoundation.MediaFactory;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace SelvoNor.Studio;

// Repeats AddVideoLayerAsync of StudioWindow.MediaLayers.cs (the fuller add-video, which the button now runs): left out of the build.
internal sealed partial class StudioWindow : UserControl
{
    private async Task AddVideoAsync()
    {
        var picker = new FileOpenPicker { CommitButtonText = T("s_4deebcc0f6"), ViewMode = PickerViewMode.List };
        picker.FileTypeFilter.Add(".mp4");
        picker.FileTypeFilter.Add(".mov");
        picker.FileTypeFilter.Add(".mkv");
        picker.FileTypeFilter.Add(".webm");
        WindowNative.SetOwner(picker, App.M.MainWindow);
        var picked = await picker.PickSingleFileAsync();
        if (picked is null || _closed)
        {
            return;
        }

        if (!string.Equals(Path.GetExtension(picked.Path), ".mp4", StringComparison.OrdinalIgnoreCase))
        {
            _draftStatus.Text = T("s_d91d18baa8");
            return;
        }

        _busy = true;
        int source = _scene.NextSourceId;
        try
        {
            var video = await StudioVideoFileSource.OpenAsync(picked.Path, StudioOutput.Width, StudioOutput.Height);
            if (_closed)
            {
                video.Dispose();
                return;
            }

            _videos[source] = video;
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Video file import did not complete");
            _draftStatus.Text = T("s_d91d18baa8");
            return;
        }
        finally
        {
            _busy = false;
        }

        ShowDraft();
        _scene.AddVideo(picked.Path, source);
        _selectedSource = source;
        RefreshDraft(true);
    }
}
