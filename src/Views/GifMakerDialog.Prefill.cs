using Microsoft.UI.Xaml.Controls;
using SelvoNor.Entitlement;

namespace SelvoNor.Views;

public sealed partial class GifMakerDialog
{
    /// <summary>A clip to open the dialog on: the file, the segment and the output fps and width.</summary>
    public sealed record Prefill(string Path, double StartSec, double DurationSec, int Fps, int Width);

    /// <summary>Opens the dialog on <paramref name="prefill"/>'s file, segment, fps and width.</summary>
    public GifMakerDialog(
        string recordingDirectory,
        string? gifOutputDir,
        string? replayDirectory,
        bool organizeMediaByDate,
        Func<bool>? creationAdmission,
        Func<Task<CreationReservation>>? reserveCreation,
        Prefill prefill)
        : this(recordingDirectory, gifOutputDir, replayDirectory, organizeMediaByDate, creationAdmission, reserveCreation)
    {
        Loaded += async (_, _) =>
        {
            _selectedFilePath = prefill.Path;
            SourcePathText.Text = prefill.Path;
            SelectByTag(WidthCombo, prefill.Width);
            SelectByTag(FpsCombo, prefill.Fps);
            await LoadVideoAsync(prefill.Path);
            if (_videoDuration <= 0) return;
            StartTimeSlider.Value = Math.Clamp(prefill.StartSec, StartTimeSlider.Minimum, StartTimeSlider.Maximum);
            DurationSlider.Value = Math.Clamp(prefill.DurationSec, DurationSlider.Minimum, DurationSlider.Maximum);
        };
    }

    /// <summary>Selects the item whose Tag is <paramref name="value"/>; the selection stays when none is.</summary>
    private static void SelectByTag(ComboBox combo, int value)
    {
        foreach (var item in combo.Items)
        {
            if (item is ComboBoxItem { Tag: string tag } boxItem && tag == value.ToString())
            {
                combo.SelectedItem = boxItem;
                return;
            }
        }
    }
}
