/*
 * Builds the sidebar's draggable before/after LUT comparison and handles the sidebar's buttons,
 * pickers and sliders, mostly by forwarding them to view model commands. The comparison stacks the
 * filtered image over the reference image and moves a clip edge and a white divider as the pointer
 * is dragged. Several handlers check `_isUpdatingBindings` so that selection changes made by code
 * are not treated as user input, and they call `SafeUpdateBindings` after changing the view model.
 * The static helpers at the end map phone-source status and audio state onto link-directory
 * session states, audio signals and priorities.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MicrosoftUIXamlControls = global::Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Always returns a bordered comparison, never null. Each call replaces the
    /// `_lutDialogOriginalImage`, `_lutDialogFilteredImage` and `_lutDialogClip` fields with the
    /// new elements. The canvas has a fixed size and clips its own bounds, so neither image draws
    /// outside it.
    /// </summary>
    private Border? CreateLutComparison(LutBuiltinLook look)
    {
        var canvas = new Grid
        {
            Width = LutComparisonWidth,
            Height = LutComparisonHeight,
            Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, LutComparisonWidth, LutComparisonHeight) }
        };

        _lutDialogOriginalImage = new Microsoft.UI.Xaml.Controls.Image
        {
            Source = LutCardItem.ReferenceImageFor(_lutDialogSceneId),
            Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill
        };
        canvas.Children.Add(_lutDialogOriginalImage);

        // The clip starts empty. `UpdateClip` sets its rectangle, so only the part of the filtered
        // image left of the split shows over the original.
        _lutDialogClip = new Microsoft.UI.Xaml.Media.RectangleGeometry();
        _lutDialogFilteredImage = new Microsoft.UI.Xaml.Controls.Image
        {
            Source = LutCardItem.PreviewImageForScene(look.PreviewFileName, _lutDialogSceneId),
            Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
            Clip = _lutDialogClip
        };
        canvas.Children.Add(_lutDialogFilteredImage);

        var divider = new Microsoft.UI.Xaml.Controls.Border
        {
            Width = 3,
            Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White),
            HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left
        };
        canvas.Children.Add(divider);

        // Clamps x to the range 0 to `LutComparisonWidth`, so a drag past either edge pins the
        // split there. The divider is 3 wide, so a left margin of x - 1.5 centres it on the split.
        // For x = 100 it covers 98.5 to 101.5.
        void UpdateClip(double x)
        {
            x = Math.Max(0, Math.Min(LutComparisonWidth, x));
            _lutDialogClip!.Rect = new Windows.Foundation.Rect(0, 0, x, LutComparisonHeight);
            divider.Margin = new Thickness(x - 1.5, 0, 0, 0);
        }
        // Starts with the split in the middle, so half of each image shows.
        UpdateClip(LutComparisonWidth * 0.5);

        // This flag belongs to this one comparison and is captured by all three pointer lambdas.
        // Moves only update the split between a press and a release.
        var pressed = false;
        canvas.PointerPressed += (_, e) =>
        {
            pressed = true;
            // Capturing the pointer keeps move and release events coming to the canvas even after
            // the pointer leaves it. `UpdateClip` clamps the positions it then receives.
            canvas.CapturePointer(e.Pointer);
            UpdateClip(e.GetCurrentPoint(canvas).Position.X);
        };
        canvas.PointerMoved += (_, e) =>
        {
            if (pressed)
                UpdateClip(e.GetCurrentPoint(canvas).Position.X);
        };
        canvas.PointerReleased += (_, e) =>
        {
            pressed = false;
            canvas.ReleasePointerCapture(e.Pointer);
        };

        // The Viewbox scales the fixed-size canvas uniformly to the border's width, at most 280.
        // `GetCurrentPoint(canvas)` reports positions in the canvas's own unscaled coordinates, so
        // the clamp range stays correct at any displayed size.
        return new Border
        {
            CornerRadius = new CornerRadius(14),
            BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Windows.UI.Color.FromArgb(45, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            MaxWidth = 280,
            HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
            Child = new Viewbox
            {
                Child = canvas,
                Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
            }
        };
    }

    private void OnNeutralLutClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.SelectNeutralLutCommand.Execute(null);
    }

    private void OnApplyLutClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ApplyLutDraftCommand.Execute(null);
    }

    private void OnCancelLutClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.CancelLutDraftCommand.Execute(null);
    }

    private void OnLutStrengthPresetChanged(object sender, SelectionChangedEventArgs e)
    {
        // Each item's Tag holds a strength parsed with the invariant culture, so a tag like "0.5"
        // reads the same under any locale. Items without a parsable string tag are ignored.
        if (sender is ComboBox combo &&
            combo.SelectedItem is ComboBoxItem item &&
            item.Tag is string tag &&
            double.TryParse(tag, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var strength))
        {
            if (ViewModel != null)
            {
                ViewModel.LutStrength = strength;
                SafeUpdateBindings();
            }
        }
    }

    private void OnBrightnessChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // The order of the checks matters. A missing filter, or a change the interaction policy
        // rejects (given the binding flag and the old and new brightness), returns before the
        // membership gate can prompt.
        if (ViewModel?.ActiveFilter == null) return;
        if (!ImageAdjustmentInteractionPolicy.ShouldApply(_isUpdatingBindings, ViewModel.ActiveFilter.Brightness, e.NewValue)) return;
        if (!ViewModel.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked")) return;
        // Replaces the active preset with one named "custom". Only brightness takes the new value;
        // contrast and saturation are carried over from the current filter.
        ViewModel.ActiveFilter = new FilterPreset
        {
            Name = "custom",
            Brightness = e.NewValue,
            Contrast = ViewModel.ActiveFilter.Contrast,
            Saturation = ViewModel.ActiveFilter.Saturation
        };
        ViewModel.ApplyFilterToCaptureService();
        SafeUpdateBindings();
    }

    private void OnOpenOutputDir(object sender, RoutedEventArgs e)
    {
        OpenDirectory(ViewModel?.Settings.OutputDirectory);
    }

    private void OnOpenScreenshotDir(object sender, RoutedEventArgs e)
    {
        OpenDirectory(ViewModel?.Settings.ScreenshotDirectory);
    }

    private void OnRecordingModeChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores selection changes caused by this handler or by binding updates.
        if (_isUpdatingBindings) return;
        if (sender is RadioButtons rb && rb.SelectedIndex >= 0)
        {
            // Index 1 needs silent replay to be unlocked. When it is not, the selection is put
            // back to 0 with the flag set, so the nested SelectionChanged returns at the guard
            // above. The pro dialog is then started without awaiting it.
            if (rb.SelectedIndex == 1 && ViewModel?.IsSilentReplayUnlocked != true)
            {
                _isUpdatingBindings = true;
                try { rb.SelectedIndex = 0; }
                finally { _isUpdatingBindings = false; }
                _ = ShowProDialogAfterDelay();
                return;
            }
            // The selected index is passed as the command parameter.
            ViewModel?.UpdateRecordingModeCommand.Execute(rb.SelectedIndex);
            SafeUpdateBindings();
        }
    }

    public void CopyDiagnostics()
    {
        var vm = ViewModel;
        if (vm is null) return;
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        // The lines are joined with CRLF. A null assembly version renders as empty text, and a
        // missing device renders as "None".
        var text = $"ElreRio v{version}\r\n" +
                   $"OS: {Environment.OSVersion}\r\n" +
                   $"Arch: {RuntimeInformation.ProcessArchitecture}\r\n" +
                   $"Device: {vm.SelectedVideoDevice?.Name ?? "None"}\r\n" +
                   $"Resolution: {ResolutionText}\r\n" +
                   $"FPS: {FpsText}\r\n" +
                   $"Latency: {LatencyText}\r\n" +
                   $"Mode: {ModeStatusText}\r\n" +
                   $"CPU: {vm.SystemMonitor.CpuDisplay}\r\n" +
                   $"Memory: {vm.SystemMonitor.MemoryDisplay}\r\n" +
                   $"Health: {vm.SystemMonitor.HealthDisplay}";
        var package = new DataPackage();
        package.SetText(text);
        Clipboard.SetContent(package);
        vm.ShowToast(Helpers.L10n.L("status/diag_copied"));
    }

    private void OnCopyDiagnosticsClick(object sender, RoutedEventArgs e)
    {
        CopyDiagnostics();
    }

    private async void OnReviewOnboarding(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel;
        if (vm is null) return;
        // When onboarding should not be shown again, the quick-start command is sent through the
        // main window instead, if there is one.
        if (!OnboardingDialog.ShouldShow())
        {
            App.MainWindow?.RootPageAccess.ExecuteAppCommand(AppCommandId.ShowQuickStart);
            return;
        }
        var dialog = new OnboardingDialog(vm) { XamlRoot = XamlRoot };
        await DialogHelper.ShowAsync(dialog);
    }

    private void OnClearCompatibilityMemoryClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // `ClearAllSafeMode` returns how many entries it removed, and that count goes into
            // both the log and the toast. Any exception is only logged. This handler reads the
            // view model from `DataContext` rather than from `ViewModel`.
            var removed = CaptureService.ClearAllSafeMode();
            Logger.Log("Sidebar", $"OnClearCompatibilityMemoryClick: removed {removed} entries");
            if (DataContext is MainViewModel vm)
                vm.ShowToast(Helpers.L10n.L("toast/clear_compatibility_memory_done", removed));
        }
        catch (Exception ex)
        {
            Logger.Error("Sidebar", ex, "OnClearCompatibilityMemoryClick failed");
        }
    }

    public void OpenAdjustment()
    {
        AdjustmentExpander.IsExpanded = true;
    }

    public void OpenLutStudio()
    {
        // Clears `_openFavoriteLuts` before reusing the workshop click handler.
        _openFavoriteLuts = false;
        OpenLutWorkshop_Click(this, new RoutedEventArgs());
    }

    /// <summary>
    /// The two 4K handlers differ only in the frame rate they pass to the confirmation.
    /// </summary>
    private async void OnSwitch4K30Click(object sender, RoutedEventArgs e)
        => await ConfirmFourKSwitchAsync(30);

    private async void OnSwitch4K60Click(object sender, RoutedEventArgs e)
        => await ConfirmFourKSwitchAsync(60);

    private async void OnSwitch1080pClick(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel;
        var device = vm?.SelectedVideoDevice;
        // Does nothing unless both a view model and a selected device exist.
        if (vm is null || device is null) return;
        await vm.SwitchTo1080pAsync(device);
        SafeUpdateBindings();
    }

    public void OpenLogDirectory()
    {
        // The log folder is the directory of the logger's file path.
        OpenDirectory(Path.GetDirectoryName(Logger.FilePath));
    }

    private static string LinkDirectoryKey(string stableDeviceId, string host, int port)
        => AndroidPhonePairingCredentialStore.DirectoryIdentity(stableDeviceId, host, port);

    /// <summary>
    /// Streaming maps to Connected, and Stopped or Error map to Interrupted. Every other state
    /// counts as Connecting.
    /// </summary>
    private static PririliaLinkDeviceDirectorySessionState LinkDirectorySessionState(
        AndroidPhoneSourceStatus status)
        => status.State switch
        {
            AndroidPhoneSourceState.Streaming => PririliaLinkDeviceDirectorySessionState.Connected,
            AndroidPhoneSourceState.Stopped or AndroidPhoneSourceState.Error
                => PririliaLinkDeviceDirectorySessionState.Interrupted,
            _ => PririliaLinkDeviceDirectorySessionState.Connecting
        };

    private static PririliaLinkHubAudioSignal LinkHubAudioSignal(AndroidPhoneAudioState state)
        => state switch
        {
            AndroidPhoneAudioState.Waiting => PririliaLinkHubAudioSignal.Waiting,
            AndroidPhoneAudioState.Receiving => PririliaLinkHubAudioSignal.Receiving,
            AndroidPhoneAudioState.Unavailable => PririliaLinkHubAudioSignal.Unavailable,
            _ => PririliaLinkHubAudioSignal.Unknown
        };

    /// <summary>
    /// Ranks sessions as Connected 3, Connecting 2, and any other state 1.
    /// </summary>
    private static int LinkHubSessionPriority(PririliaLinkDeviceDirectorySessionState state)
        => state switch
        {
            PririliaLinkDeviceDirectorySessionState.Connected => 3,
            PririliaLinkDeviceDirectorySessionState.Connecting => 2,
            _ => 1
        };

    public async Task ShowFeedbackAsync()
    {
        var xamlRoot = XamlRoot;
        // Without a XamlRoot the dialog has nowhere to attach, so the request is logged and
        // skipped.
        if (xamlRoot is null)
        {
            Logger.Log("Sidebar", "OnFeedbackClick: XamlRoot is null, skipping");
            return;
        }
        // Failures while showing the dialog are logged and not rethrown, so the async void click
        // handler below never sees them.
        try
        {
            var dialog = new GetHelpDialog(ViewModel, xamlRoot);
            await DialogHelper.ShowAsync(dialog, this);
        }
        catch (Exception ex)
        {
            Logger.Error("Sidebar", ex, "GetHelpDialog show failed");
        }
    }

    private async void OnFeedbackClick(object sender, RoutedEventArgs e)
    {
        await ShowFeedbackAsync();
    }
}
