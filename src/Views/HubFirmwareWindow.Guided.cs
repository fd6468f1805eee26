using System.Text.Json;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

public sealed partial class HubFirmwareWindow
{
    /// <summary>
    /// One release of the guided version list: name, version, a badge when the device already
    /// runs it, the release notes, and (when the status holds exactly one installable automatic
    /// offer for it) the button that starts the guided update for that offer.
    /// </summary>
    private UIElement GuidedReleaseCard(JsonElement release, ref JsonElement device)
    {
        var deviceId = HubFirmwareClient.Text(device, "device_id");
        var sourceVersion = HubFirmwareClient.Text(device, "firmware_version");
        var card = new StackPanel { Spacing = 8 };
        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        header.Children.Add(new TextBlock
        {
            Text = LocalizedProductName(release) + " · " + HubFirmwareClient.Text(release, "version"),
            FontSize = 15,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        });
        if (HubFirmwareClient.ReleaseIsCurrent(release, device))
            header.Children.Add(PillBadge(
                L("simple_current"),
                Windows.UI.Color.FromArgb(55, 0x3B, 0x82, 0xF6),
                Windows.UI.Color.FromArgb(255, 0xBF, 0xDB, 0xFE)));
        card.Children.Add(header);
        var notesPanel = new StackPanel { Spacing = 6 };
        foreach (var note in Notes(release, "notes")) notesPanel.Children.Add(Text("• " + note));
        card.Children.Add(new Expander { Header = L("release_details"), Content = notesPanel, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch });
        if (HubFirmwareClient.FindUniqueAutomaticOffer(_status, deviceId, release, _client.MappingLabMode) is { } offer)
        {
            var action = new GuidedOfferAction(
                deviceId,
                HubFirmwareClient.Text(release, "release_id"),
                HubFirmwareClient.Text(release, "product_id"),
                HubFirmwareClient.Text(offer, "action"),
                HubFirmwareClient.Text(offer, "transition_kind"),
                LocalizedProductName(release),
                HubFirmwareClient.Text(release, "version"),
                sourceVersion,
                HubFirmwareClient.HardwareIdentityKey(_status));
            var spec = HubFirmwareClient.DetectedSpecification(_status);
            var specDisplay = HubFirmwareClient.DetectedSpecificationDisplay(_status);
            // The Tag lets SetBusy find this button and disable it while work runs or recovery
            // blocks the device.
            var button = new Button
            {
                Content = L(HubFirmwarePresentationPolicy.ActionLabelKey(action.Action, action.TransitionKind)),
                Tag = action
            };
            button.Click += async (_, _) => await StartGuidedUpdateAsync(action, spec, specDisplay);
            card.Children.Add(button);
        }
        return new Border
        {
            Padding = new Thickness(16, 12, 16, 12),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            Child = card
        };
    }

    /// <summary>
    /// Leaves the finished screen for the version list: the completed marker is dropped, the
    /// held status is drawn again and the device is read anew.
    /// </summary>
    private async Task BackToVersionChoice()
    {
        _completedVersion = "";
        if (_status.ValueKind == JsonValueKind.Object) Render(_status);
        await RefreshAsync();
    }
}
