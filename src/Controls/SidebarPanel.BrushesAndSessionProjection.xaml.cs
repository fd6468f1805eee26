/*
 * Defines fixed colour brushes shared by every SidebarPanel, a private record that bundles one
 * link-device directory session with its destination, capability flags, control health, generation
 * number, director target, status and connection metrics, and a LUT-card reload that clears
 * _lutCardGroups, calls RefreshWorkshopCards(true) and then updates bindings.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private static readonly SolidColorBrush _accentBrush = new(Windows.UI.Color.FromArgb(255, 0, 120, 212));
    /// <summary>
    /// Alpha 15 of 255 makes this black fill about 6% opaque, giving a faint tint rather than a
    /// solid background.
    /// </summary>
    private static readonly SolidColorBrush _subtleBgBrush = new(Windows.UI.Color.FromArgb(15, 0, 0, 0));
    private static readonly SolidColorBrush _whiteFgBrush = new(Windows.UI.Color.FromArgb(255, 255, 255, 255));
    private static readonly SolidColorBrush _defaultFgBrush = new(Windows.UI.Color.FromArgb(255, 60, 60, 67));

    private sealed partial record LinkHubSessionProjection(
        CoreLogic.PririliaLinkDeviceDirectorySession Session,
        string Destination,
        bool IsBackgroundDirectorSession,
        bool IsSingleSession,
        bool CanLocateDirectorSource,
        bool CanAddToDirectorSource,
        bool CanConfigureControl,
        Studio.PririliaLinkControlHealthSnapshot Control,
        long SingleSessionGeneration,
        Studio.PririliaLinkDirectorTarget? DirectorTarget,
        AndroidPhoneSourceStatus Status,
        CoreLogic.PririliaLinkConnectionSnapshot Metrics);

    /// <summary>
    /// The call order matters: the groups are cleared before the refresh runs, and bindings are
    /// pushed only after the refresh finishes.
    /// </summary>
    private void ReloadLutCards()
    {
        // Clearing first means RefreshWorkshopCards runs with no entries left in _lutCardGroups.
        _lutCardGroups.Clear();
        RefreshWorkshopCards(true);
        SafeUpdateBindings();
    }
}
