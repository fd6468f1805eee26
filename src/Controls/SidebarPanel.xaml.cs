/*
 * Backs a sidebar user control. It hands other code internal handles to named XAML elements and
 * computes the bound visibility, text and icon properties from the ViewModel and localized
 * strings, raising PropertyChanged on request. It attaches slider assists once and follows the
 * system monitor's change notifications only while the control is loaded. Refresh requests are
 * merged by a 120 ms DispatcherTimer into a single binding update or a lighter audio-level
 * notification. Expanders found in the visual tree are hooked so that, once expanded, they scroll
 * themselves into view.
 */
using Windows.Storage.Pickers;
using WinRT.Interop;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using NAudio.Wave;

namespace SelvoNor.Controls
{
public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private bool _iaSlidersAttached;
    private bool _openFavoriteLuts;
    private UserDataReplicaContext _userDataDialogContext;
    /// <summary>
    /// Collects whether any refresh request since the last timer tick asked for a full binding
    /// update; the tick reads it and then clears it.
    /// </summary>
    private bool _sidebarFullRefreshPending;
    private bool _openProAfterWorkshop;
    private MembershipGateNotice _workshopGateNotice;
    private WindowsMembershipTier? _workshopPlanFocus;

    /// <summary>
    /// Collapsed only when the view is single-view and the V21 lab hub is active; every other
    /// combination shows the status card.
    /// </summary>
    public Visibility StatusCardVisibility =>
        !IsSingleViewMode || !V21HubCoordinator.IsV21LabHubActive ? Visibility.Visible : Visibility.Collapsed;

    internal Action RevealSoftwareSection { get; set; }

    internal Action RevealDiagnosticsSection { get; set; }

    internal StackPanel IaRoot => SidebarRoot;
    internal Button MonitoringToolsElement => MonitoringToolsButton;
    internal V21CaptureQuickCardsPanel QuickCardsElement => CaptureQuickCards;
    internal Expander RecordingModeElement => RecordingModeExpander;
    internal StackPanel RecordingSettingsElement => RecordingSettingsPanel;
    internal Expander AdjustmentElement => AdjustmentExpander;
    internal Border PortraitBeautyElement => PortraitBeautySection;
    internal StackPanel FourKElement => FourKControlsPanel;
    internal ContentControl ClassicAdjustmentElement => ClassicAdjustmentHost;
    internal Expander AudioExpanderElement => SingleViewAudioExpander;
    internal StackPanel AudioSettingsElement => AudioSettingsPanel;
    internal Button ShortcutsRowElement => ShortcutsRowButton;
    internal Expander DeviceSystemElement => DeviceSystemExpander;
    internal StackPanel GameStatsElement => GameStatsPanel;
    internal TextBlock ManufacturerElement => ManufacturerTextBlock;
    internal StackPanel StorageElement => StoragePanel;
    internal StackPanel PreferencesElement => PreferencesPanel;
    internal StackPanel UpdateHelpElement => UpdateHelpPanel;
    internal FrameworkElement LegalLinksElement => LegalLinksPanel;
    internal VideoEnhancementControls LegacyEnhancementElement => V21VideoEnhancementSection;

    internal string AdjustmentTitle => AdjustmentHeader;
    internal string ShortcutsTitle => ShortcutsLabel;
    internal string AudioTitle => AudioSectionHeader;

    /// <summary>
    /// False when no ViewModel is set.
    /// </summary>
    internal bool HasUpdate => ViewModel?.HasUpdateBadge ?? false;

    internal string FilterSummary => $"{BrightnessDisplayText} · {ContrastDisplayText} · {SaturationDisplayText}";

    /// <summary>
    /// Searches only the direct children of SidebarRoot, so a nested expander with this automation
    /// id is not found and the result is null.
    /// </summary>
    internal Expander CaptureSettingsElement =>
        SidebarRoot.Children.OfType<Expander>()
            .FirstOrDefault(e => AutomationProperties.GetAutomationId(e) == "CaptureSettingsExpander");

    internal void OpenScreenshotDirectory()
    {
        // Passes null when no ViewModel is set.
        OpenDirectory(ViewModel?.Settings.ScreenshotDirectory);
    }

    internal void AttachIaSliderAssists()
    {
        // Makes the method a one-time setup, so repeated calls don't attach the assists to the
        // same sliders a second time.
        if (_iaSlidersAttached)
            return;
        _iaSlidersAttached = true;

        JDSliderAssist.AttachWithLabel(BeautyStrengthSlider, BeautyStrengthLabelText, GetBeautyStrengthDefault, 1d, 1d, null, null, this);
        JDSliderAssist.AttachWithLabel(BeautyLiftSlider, BeautyLiftLabelText, GetBeautyLiftDefault, 1d, 1d, null, null, this);
        JDSliderAssist.AttachWithLabel(BeautyWarmthSlider, BeautyWarmthLabelText, GetBeautyWarmthDefault, 1d, 1d, 0d, null, this);
        JDSliderAssist.AttachWithLabel(BeautyContrastSlider, BeautyContrastLabelText, GetBeautyContrastDefault, 1d, 1d, 0d, null, this);
        JDSliderAssist.AttachWithLabel(BeautyRosinessSlider, BeautyRosinessLabelText, GetBeautyRosinessDefault, 1d, 1d, null, null, this);
        JDSliderAssist.AttachPercent(BrightnessSlider, BrightnessValueText, GetBrightnessDefault, 0.01, 1d, 0d, null, this);
        JDSliderAssist.AttachPercent(ContrastSlider, ContrastValueText, GetContrastDefault, 0.01, 1d, 1d, null, this);
        JDSliderAssist.AttachPercent(SaturationSlider, SaturationValueText, GetSaturationDefault, 0.01, 1d, 1d, null, this);
    }

    private void NotifyDisplayProperties(params string[] names)
    {
        // An empty name list raises nothing.
        foreach (var name in names)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    private void ObserveSystemMonitor()
    {
        // Treats an unloaded control as having no monitor, so calling this after unload drops the
        // existing subscription.
        var monitor = IsLoaded ? ViewModel?.SystemMonitor : null;
        // Skips the work when the monitor is unchanged, which keeps the handler from being added
        // twice to the same monitor.
        if (ReferenceEquals(_observedSystemMonitor, monitor))
            return;

        // Unsubscribes from the old monitor before replacing the reference, because afterwards it
        // could no longer be reached.
        if (_observedSystemMonitor != null)
            _observedSystemMonitor.PropertyChanged -= OnSystemMonitorChanged;

        _observedSystemMonitor = monitor;

        if (monitor != null)
            monitor.PropertyChanged += OnSystemMonitorChanged;
    }

    public Geometry PictureAdjustmentsIconGeometry => Icons.GetFluentGeometry(FluentMediaIcon.PictureAdjustments);

    public Geometry BeautyIconGeometry => Icons.GetFluentGeometry(FluentMediaIcon.Beauty);

    public string MonitoringToolsText => L10n.L("guides/title");

    public FrameworkElement MonitoringToolsAnchor => MonitoringToolsButton;

    public string BeautyTitle => L10n.L("lut/beauty_title");
    public string BeautyScope => L10n.L("beauty/scope");
    public string BeautyStrengthLabel => L10n.L("beauty/strength");
    public string BeautyLiftLabel => L10n.L("beauty/lift");
    public string BeautyWarmthLabel => L10n.L("beauty/warmth");
    public string BeautyContrastLabel => L10n.L("beauty/contrast");
    public string BeautyRosinessLabel => L10n.L("beauty/rosiness");

    /// <summary>
    /// The badge shows whenever beauty isn't unlocked, including when there is no ViewModel.
    /// </summary>
    public Visibility BeautyProBadgeVisibility =>
        !(ViewModel?.IsBeautyUnlocked ?? false) ? Visibility.Visible : Visibility.Collapsed;

    public Visibility BeautyTierBadgeVisibility =>
        string.IsNullOrEmpty(ViewModel?.BeautyAccessBadge) ? Visibility.Collapsed : Visibility.Visible;

    private void OnBeautyToggled(object sender, RoutedEventArgs e)
    {
        // Returns early when the switch already matches the ViewModel, which also ends the
        // re-entry caused by the write-back below.
        if (sender is not ToggleSwitch toggle || ViewModel == null || toggle.IsOn == ViewModel.IsBeautyEnabled)
            return;

        ViewModel.SetBeautyEnabled(toggle.IsOn);
        // Copies back the state the ViewModel actually accepted, so the switch snaps back if
        // SetBeautyEnabled left beauty unchanged; the Toggled event this raises then hits the
        // early return.
        toggle.IsOn = ViewModel.IsBeautyEnabled;
    }

    private void OnMonitoringToolsClick(object sender, RoutedEventArgs e)
    {
        // The clicked element is passed on as the anchor; other senders raise nothing.
        if (sender is FrameworkElement anchor)
            OpenMonitoringToolsRequested?.Invoke(anchor);
    }

    /// <summary>
    /// A null ViewModel also counts as single-view, because the comparison is with true.
    /// </summary>
    public bool IsSingleViewMode => ViewModel?.IsDirectorMode != true;

    public Visibility SingleViewVisibility => IsSingleViewMode ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SingleViewLegacyHighlightVisibility =>
        !IsSingleViewMode || V21HubCoordinator.IsV21LabHubActive ? Visibility.Collapsed : Visibility.Visible;

    public Visibility DirectorVisibility => !IsSingleViewMode ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Defaults to true when no ViewModel is set.
    /// </summary>
    public bool CanEditCapturePicture => ViewModel?.CanEditCapturePicture ?? true;

    public string InputStatusScope => L10n.L("windows/director/input_status");

    public string SingleViewToolScope => L10n.L("windows/director/single_view_only");

    public string CapturePictureScope => ViewModel?.PictureControlScope ?? "";

    public string DirectorPictureToolsScope => L10n.L("windows/director/picture/workspace_scope");

    public string DirectorPictureToolsAction => L10n.L("windows/director/picture/workspace_action");

    private void ScheduleSidebarRefresh(bool fullBindings = true)
    {
        // Requests made while unloaded are dropped and do not set the pending flag.
        if (!IsLoaded)
            return;

        // OR-ing means one full request wins over any number of light ones: a light call followed
        // by a full one within 120 ms produces a single tick that does a full update.
        _sidebarFullRefreshPending |= fullBindings;

        if (_sidebarRefreshTimer == null)
        {
            // The timer is created once and reused for every later refresh request.
            _sidebarRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
            _sidebarRefreshTimer.Tick += (_, _) =>
            {
                // Stopping inside the tick makes the timer one-shot per batch of requests.
                _sidebarRefreshTimer.Stop();
                bool full = _sidebarFullRefreshPending;
                // Clears the flag before the loaded check, so a tick that fires after unload
                // discards the pending request.
                _sidebarFullRefreshPending = false;
                if (!IsLoaded)
                    return;

                if (full)
                {
                    SafeUpdateBindings();
                    return;
                }

                // A light refresh only re-reads the audio level rather than every binding.
                NotifyDisplayProperties(nameof(AudioLevelPercent));
            };
        }

        // A running timer isn't restarted, so the tick comes 120 ms after the first pending
        // request, not the last one.
        if (!_sidebarRefreshTimer.IsEnabled)
            _sidebarRefreshTimer.Start();
    }

    private void AttachExpanderBringIntoView(DependencyObject root)
    {
        // Walks the whole visual subtree, including the children of expanders, so nested expanders
        // are found as well.
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            // The set's Add returns false for an expander that is already registered, so each
            // expander gets the handler only once across repeated walks.
            if (child is Expander expander && _bringIntoViewExpanders.Add(expander))
                expander.Expanding += OnSidebarExpanderExpanding;

            AttachExpanderBringIntoView(child);
        }
    }

    private void OnSidebarExpanderExpanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        // Deferred at low priority so the expanding content can be laid out before the scroll.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            // The expander may have been unloaded or collapsed again before this runs.
            if (!sender.IsLoaded || !sender.IsExpanded)
                return;

            // Re-walks the expander because its content may hold nested expanders that have only
            // now entered the visual tree.
            AttachExpanderBringIntoView(sender);
            sender.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = true });
        });
    }
}
}
