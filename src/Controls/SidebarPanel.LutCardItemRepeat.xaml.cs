/*
 * Confirms and carries out removing a retained link-hub source. After the user confirms in a
 * dialog, it disconnects the live director target or stops the running single phone session, then
 * clears stored network routes from the pairing credential store. It then drops the retained
 * director or session record and reports the outcome in a toast. Most failure paths show a toast
 * and return before any later step runs. The file also defines the record for a built-in LUT row,
 * which raises change notifications for its selection state and loads preview thumbnails through a
 * shared cache keyed by file name and decode width.
 */
using System;
using System.Collections.Generic;
using Microsoft.Windows.ApplicationModel.Resources;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using Windows.UI.Core;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private async Task ConfirmRetainedPririliaLinkSourceRemovalAsync(Views.PririliaLinkHubRow row, XamlRoot ownerRoot, MainViewModel viewModel)
    {
        ContentDialog dialog = new()
        {
            XamlRoot = ownerRoot,
            Title = L10n.L("windows/link_hub/remove_confirm_title"),
            Content = new TextBlock { Text = L10n.L("windows/link_hub/remove_confirm_body", row.Entry.DisplayName), TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = L10n.L("windows/link_hub/remove"),
            CloseButtonText = L10n.L("common/cancel"),
            DefaultButton = ContentDialogButton.Close
        };
        AutomationProperties.SetAutomationId(dialog, "PririliaLinkRemoveConfirmation");
        // Any result other than the primary button, such as cancel or dismissing the dialog, ends
        // without changing anything.
        if (await DialogHelper.ShowAsync(dialog, this) != ContentDialogResult.Primary)
        {
            return;
        }

        SelvoNor.Studio.PririliaLinkDirectorTarget? liveDirectorTarget = row.DirectorTarget;
        if (liveDirectorTarget.HasValue)
        {
            // The disconnect returns the target that is revoked later. A null result is treated as
            // the source having changed since the row was shown, so removal stops here.
            liveDirectorTarget = await SelvoNor.Studio.StudioWindow.DisconnectLinkDirectorySourceAsync(viewModel, liveDirectorTarget.Value);
            if (!liveDirectorTarget.HasValue)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"), null);
                return;
            }
        }
        else if (row.IsSingleSession)
        {
            SelvoNor.Services.AndroidPhoneSourceService androidSource = viewModel.CaptureService.PhoneSourceService;
            // The session is checked before it is stopped, so a session that has since replaced
            // this row's session is left running.
            if (!IsCurrentSingleLinkHubSession(viewModel, row))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"), null);
                return;
            }

            if (androidSource.IsRunning)
            {
                await androidSource.StopAsync();
            }
        }

        AndroidPhonePairingCredentialStore credentialStore = new(SelvoNor.CoreLogic.DistributionChannel.LocalDataRoot);
        AndroidPhonePairingCredentials? credentials = await Task.Run(credentialStore.Load);
        // A null load while a protected record exists is treated as a failure, not as an empty
        // store with no endpoints.
        if (credentials is null && credentialStore.ProtectedRecordExists)
        {
            viewModel.ShowToast(L10n.L("windows/link_hub/remove_failed"), null);
            return;
        }

        int connectedOnTheSameNetwork = credentials?.RecentEndpoints.Count(endpoint => endpoint.NetworkId == row.Entry.NetworkId) ?? 0;
        if (connectedOnTheSameNetwork > 0)
        {
            // Routes are cleared only when exactly one recent endpoint matches this network. With
            // two or more matches, the short-circuit skips ClearNetworkRoutes and the removal
            // fails.
            bool cleared = connectedOnTheSameNetwork == 1 && await Task.Run(AndroidPhonePairingCredentialStore.ClearNetworkRoutes);
            if (!cleared)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/remove_failed"), null);
                return;
            }
        }

        // This starts true so a row with neither a director target nor a single session reports
        // success. The &= below lets either revocation returning false switch the toast to
        // source_changed.
        bool directorRevocation = true;
        if (liveDirectorTarget is { } revoke)
        {
            directorRevocation = SelvoNor.Studio.StudioWindow.RemoveRetainedLinkDirectorySource(viewModel, revoke);
        }

        if (row.IsSingleSession)
        {
            directorRevocation &= viewModel.CaptureService.PhoneSourceService.ClearRetainedPririliaLinkSession(row.SingleSessionGeneration);
        }

        viewModel.ShowToast(L10n.L(directorRevocation ? "windows/link_hub/removed" : "windows/link_hub/source_changed"), null);
    }

}

/// <summary>One built-in LUT row.</summary>
public sealed record LutCardItem(
    string Id,
    string Name,
    string Goal,
    string AccessText,
    Brush AccessBrush,
    string PreviewFileName,
    Brush PreviewBrush,
    Brush PreviewBorderBrush,
    Thickness PreviewBorderThickness) : INotifyPropertyChanged
{
    /// <summary>
    /// Both images go through the shared cache at width 130, so repeated bindings reuse the same
    /// BitmapImage.
    /// </summary>
    public ImageSource OriginalImage => PreviewImageFor("lut_neutral_reference_v1.jpg", 130);
    public ImageSource? PreviewImage => PreviewImageFor(PreviewFileName, 130);

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// These redeclare the positional parameters with private setters so SetSelected can change
    /// them. They start from the constructor values.
    /// </summary>
    public Brush PreviewBorderBrush { get; private set; } = PreviewBorderBrush;

    public Thickness PreviewBorderThickness { get; private set; } = PreviewBorderThickness;

    public string SelectedText { get; private set; } = "";

    public void SetSelected(bool selected, Brush accent, Brush transparent)
    {
        string selectedText = selected ? L10n.L("lut/selected") : "";
        // Comparing the text skips changes that would not alter the text and so avoids redundant
        // notifications.
        if (SelectedText == selectedText)
        {
            return;
        }

        SelectedText = selectedText;
        PreviewBorderBrush = selected ? accent : transparent;
        PreviewBorderThickness = new Thickness(selected ? 3 : 0);
        foreach (string propertyName in new[] { nameof(SelectedText), nameof(PreviewBorderBrush), nameof(PreviewBorderThickness) })
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static ImageSource? ReferenceImageFor(string sceneId) => PreviewImageFor($"lut_scene_{sceneId}.jpg", 320);

    /// <summary>
    /// For example, "warm__streamer.jpg" with scene "night" becomes "warm__night.jpg". Names
    /// without that suffix pass through unchanged.
    /// </summary>
    public static ImageSource? PreviewImageForScene(string fileName, string sceneId) => PreviewImageFor(fileName.Replace("__streamer.jpg", $"__{sceneId}.jpg", StringComparison.Ordinal), 320);

    // Only a bounded set of thumbnails can be alive at once.
    private static readonly Dictionary<(string FileName, int LogicalWidth), ImageSource?> _images = [];

    public static ImageSource? PreviewImageFor(string fileName, int logicalWidth = 320)
    {
        try
        {
            var key = (fileName, logicalWidth);
            if (_images.TryGetValue(key, out var existing))
            {
                return existing;
            }

            var decoded = new BitmapImage { DecodePixelType = DecodePixelType.Logical, DecodePixelWidth = logicalWidth, UriSource = new Uri("ms-appx:///LUTPreviews/" + Uri.EscapeDataString(fileName)) };
            // At 160 cached entries, the key the dictionary enumerates first is dropped before the
            // new one is added, keeping the count at 160.
            if (_images.Count >= 160)
            {
                _images.Remove(_images.Keys.First());
            }
            _images[key] = decoded;
            return decoded;
        }
        catch
        {
            // Any exception while building the URI or bitmap yields null, and nothing is cached
            // for that key.
            return null;
        }
    }

    public static Brush PreviewBrushFor(IReadOnlyList<string> previewHexes)
    {
        LinearGradientBrush brush = new()
        {
            StartPoint = new Windows.Foundation.Point(0, 0),
            EndPoint = new Windows.Foundation.Point(1, 1)
        };
        // An empty list falls back to three default colors.
        IReadOnlyList<string> hexes = previewHexes.Count <= 0 ? ["#2563EB", "#7C3AED", "#DB2777"] : previewHexes;
        for (int index = 0; index < hexes.Count; index++)
        {
            string hex = hexes[index].TrimStart('#');
            // An entry that is not six characters after trimming '#' adds no stop but still takes
            // an offset slot. With three valid colors the offsets are 0, 0.5 and 1, and a single
            // color sits at 0.
            if (hex.Length == 6)
            {
                brush.GradientStops.Add(new GradientStop
                {
                    Color = global::Windows.UI.Color.FromArgb(
                        255,
                        Convert.ToByte(hex.Substring(0, 2), 16),
                        Convert.ToByte(hex.Substring(2, 2), 16),
                        Convert.ToByte(hex.Substring(4, 2), 16)),
                    Offset = hexes.Count == 1 ? 0 : index / (double)(hexes.Count - 1)
                });
            }
        }
        return brush;
    }
}
