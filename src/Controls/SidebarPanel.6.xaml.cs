using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the before/after preview for a look. It stores both images and the clip in
        /// fields, so UpdateLutDialogComparison can swap their sources later without rebuilding the
        /// canvas.
        /// </summary>
        private Border CreateLutComparison(LutBuiltinLook look)
        {
            var canvas = new Grid
            {
                Width = LutComparisonWidth,
                Height = LutComparisonHeight,
                Clip = new RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, LutComparisonWidth, LutComparisonHeight) }
            };
            // The original image is added before the filtered one, so the clipped filtered image
            // draws on top of it.
            _lutDialogOriginalImage = new Image { Source = LutCardItem.ReferenceImageFor(_lutDialogSceneId), Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill };
            canvas.Children.Add(_lutDialogOriginalImage);
            _lutDialogClip = new RectangleGeometry();
            _lutDialogFilteredImage = new Image { Source = LutCardItem.PreviewImageForScene(look.PreviewFileName, _lutDialogSceneId), Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill, Clip = _lutDialogClip };
            canvas.Children.Add(_lutDialogFilteredImage);
            var divider = new Border { Width = 3, Background = new SolidColorBrush(Windows.UI.Color.FromArgb(0xFF, 255, 255, 255)), HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Left };
            canvas.Children.Add(divider);
            void SetDivider(double offset)
            {
                // Keep the split inside the canvas. Pointer positions can fall outside it while
                // the pointer is captured.
                var clamped = Math.Max(0, Math.Min(offset, LutComparisonWidth));
                // The filtered image is clipped to the area right of the divider, so the original
                // shows on the left and the look on the right. For example, with a width of 400
                // and an offset of 100, the clip is x=100 with width 300. At the far right the
                // width drops to 0 rather than going negative.
                _lutDialogClip!.Rect = new Windows.Foundation.Rect(clamped, 0, Math.Max(0, LutComparisonWidth - clamped), LutComparisonHeight);
                // The divider is 3 wide, so moving it left by 1.5 centres it on the split. It is
                // held at 0 at the left edge so the margin never goes negative.
                divider.Margin = new Thickness(Math.Max(0, clamped - 1.5), 0, 0, 0);
            }
            SetDivider(LutComparisonWidth * 0.5);
            canvas.PointerPressed += (_, e) =>
            {
                // Capturing the pointer keeps PointerMoved and PointerReleased coming to the
                // canvas when a drag leaves its bounds.
                canvas.CapturePointer(e.Pointer);
                var point = e.GetCurrentPoint(canvas);
                SetDivider(point.Position.X);
            };
            canvas.PointerMoved += (_, e) =>
            {
                // Hover moves without a pressed button or touch contact must not move the divider.
                if (!e.Pointer.IsInContact) return;
                var point = e.GetCurrentPoint(canvas);
                var clamped = Math.Max(0, Math.Min(point.Position.X, LutComparisonWidth));
                SetDivider(clamped);
            };
            canvas.PointerReleased += (_, _) =>
            {
                canvas.ReleasePointerCaptures();
            };
            return new Border()
            {
                CornerRadius = new CornerRadius(14),
                BorderBrush = JDThemeBrushes.Stroke,
                BorderThickness = new Thickness(1),
                MaxWidth = 280,
                HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                Child = new Viewbox { Child = canvas, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform }
            };
        }
        /// <summary>
        /// An unknown id leaves the comparison unchanged. Each image or name is updated only if
        /// CreateLutComparison has already built it.
        /// </summary>
        private void UpdateLutDialogComparison(string id)
        {
            var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(candidate => candidate.Id == id);
            if (look is null) return;
            if (_lutDialogOriginalImage is not null) _lutDialogOriginalImage.Source = LutCardItem.ReferenceImageFor(_lutDialogSceneId);
            if (_lutDialogFilteredImage is not null) _lutDialogFilteredImage.Source = LutCardItem.PreviewImageForScene(look.PreviewFileName, _lutDialogSceneId);
            // Look keys use dots, while L10n keys here use slashes, as in "pro/adjustment_locked".
            // So the dots are swapped before lookup.
            if (_lutDialogName is not null) _lutDialogName.Text = L10n.L(look.DisplayNameKey.Replace('.', '/'));
        }
        private void OnNeutralLutClick(object sender, RoutedEventArgs e) => ViewModel?.SelectNeutralLutCommand.Execute(null);

        private void OnApplyLutClick(object sender, RoutedEventArgs e) => ViewModel?.ApplyLutDraftCommand.Execute(null);

        private void OnCancelLutClick(object sender, RoutedEventArgs e) => ViewModel?.CancelLutDraftCommand.Execute(null);

        private void OnLutStrengthChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel is not null)
                ViewModel.LutStrength = e.NewValue;
            SafeUpdateBindings();
        }

        private void OnLutStrengthPresetChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // The tag is parsed with the invariant culture, so a tag like "0.5" reads the same
            // under any system locale.
            if (sender is ComboBox combo && combo.SelectedItem is ComboBoxItem item && item.Tag is string tag
                && double.TryParse(tag, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) && ViewModel is not null)
            {
                ViewModel.LutStrength = value;
                SafeUpdateBindings();
            }
        }

        private void OnUpgradeAdjustmentClick(object sender, RoutedEventArgs args)
        {
            ViewModel?.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked");
        }

        private void OnBrightnessChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel?.ActiveFilter is null) return;
            // The policy gets the binding-update flag and the old and new values. It decides
            // whether this is a real user edit, so programmatic slider sets are not treated as
            // changes.
            if (!ImageAdjustmentInteractionPolicy.ShouldApply(_isUpdatingBindings, ViewModel.ActiveFilter.Brightness, e.NewValue)) return;
            // The membership check comes after the change test, so the locked prompt only appears
            // for real edits and not for binding refreshes.
            if (!ViewModel.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked")) return;
            // A new preset named "custom" is assigned rather than editing the current one. It
            // copies the two values that did not change, so only this slider's value moves.
            ViewModel.ActiveFilter = new FilterPreset
            {
                Name = "custom",
                Brightness = e.NewValue,
                Contrast = ViewModel.ActiveFilter.Contrast,
                Saturation = ViewModel.ActiveFilter.Saturation,
            };
            // The capture pipeline is only told after ActiveFilter has been replaced.
            ViewModel.ApplyFilterToCaptureService();
            SafeUpdateBindings();
        }

        private void OnContrastChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel?.ActiveFilter is null) return;
            if (!ImageAdjustmentInteractionPolicy.ShouldApply(_isUpdatingBindings, ViewModel.ActiveFilter.Contrast, e.NewValue)) return;
            if (!ViewModel.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked")) return;
            ViewModel.ActiveFilter = new FilterPreset
            {
                Name = "custom",
                Brightness = ViewModel.ActiveFilter.Brightness,
                Contrast = e.NewValue,
                Saturation = ViewModel.ActiveFilter.Saturation,
            };
            ViewModel.ApplyFilterToCaptureService();
            SafeUpdateBindings();
        }

        private void OnSaturationChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel?.ActiveFilter is null) return;
            if (!ImageAdjustmentInteractionPolicy.ShouldApply(_isUpdatingBindings, ViewModel.ActiveFilter.Saturation, e.NewValue)) return;
            if (!ViewModel.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked")) return;
            ViewModel.ActiveFilter = new FilterPreset
            {
                Name = "custom",
                Brightness = ViewModel.ActiveFilter.Brightness,
                Contrast = ViewModel.ActiveFilter.Contrast,
                Saturation = e.NewValue,
            };
            ViewModel.ApplyFilterToCaptureService();
            SafeUpdateBindings();
        }

        private void OnResetFilter(object sender, RoutedEventArgs e)
        {
            // Index 0 is passed to SelectFilterCommand as the reset choice.
            ViewModel?.SelectFilterCommand.Execute(0);
            Bindings.Update();
        }

        private void OnAudioSensitivityChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel is null) return;
            // The slider value is a double, while HighlightDetection stores float, so it is
            // narrowed.
            ViewModel.HighlightDetection.AudioSensitivity = (float)e.NewValue;
            ViewModel.NotifySensitivityChanged();
            Bindings.Update();
        }

        private void OnVisualSensitivityChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel is null) return;
            ViewModel.HighlightDetection.VisualSensitivity = (float)e.NewValue;
            ViewModel.NotifySensitivityChanged();
            Bindings.Update();
        }

        private void OnCooldownButtonClick(object sender, RoutedEventArgs e)
        {
            // A tag that is missing or not an integer leaves the setting unchanged.
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out var val) && ViewModel is not null)
            {
                ViewModel.HlCooldownSeconds = val;
                Bindings.Update();
            }
        }

        private void OnHourlyLimitButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out var val) && ViewModel is not null)
            {
                ViewModel.HlHourlyLimitCount = val;
                Bindings.Update();
            }
        }

        private void OnExtendButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out var val) && ViewModel is not null)
            {
                ViewModel.HlExtendSeconds = val;
                Bindings.Update();
            }
        }

        private void OnOpenOutputDir(object sender, RoutedEventArgs e)
            => OpenDirectory(ViewModel?.Settings.OutputDirectory);

        private void OnOpenScreenshotDir(object sender, RoutedEventArgs e)
            => OpenDirectory(ViewModel?.Settings.ScreenshotDirectory);

        private void OnCodecChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // These selection handlers return while bindings are being pushed, so refreshing the
            // UI does not execute a command again.
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateCodecCommand.Execute(c.SelectedIndex);
        }

        private void OnBitrateChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateBitrateCommand.Execute(c.SelectedIndex);
        }

        private void OnRecordingResolutionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateRecordingResolutionCommand.Execute(c.SelectedIndex);
        }

        private void OnContainerChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateContainerCommand.Execute(c.SelectedIndex);
        }

        private void OnRateControlChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateRateControlCommand.Execute(c.SelectedIndex);
        }

        private void OnMaxFpsChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
            {
                // Index 1 means 60 and index 2 means 30. Index 0 and any other index send 0.0.
                double v = c.SelectedIndex switch
                {
                    1 => 60.0,
                    2 => 30.0,
                    _ => 0.0
                };
                ViewModel?.UpdateMaxRecordingFpsCommand.Execute(v);
            }
        }

        private void OnAudioBitrateChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
            {
                // Index 1, and any index not listed, maps to 192.
                int v = c.SelectedIndex switch { 0 => 128, 2 => 256, 3 => 320, _ => 192 };
                ViewModel?.UpdateAudioBitrateCommand.Execute(v);
            }
        }

        private void OnReplayDurationChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateReplayDurationCommand.Execute(c.SelectedIndex);
        }

        private void OnRecordingModeChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is RadioButtons rb && rb.SelectedIndex >= 0)
            {
                // Silent Replay (index 1) requires Pro
                if (rb.SelectedIndex == 1 && ViewModel?.IsSilentReplayUnlocked != true)
                {
                    // Raise the guard before reverting to index 0. The revert fires
                    // SelectionChanged again, and the check at the top of this handler must see
                    // the flag and return, so the locked mode never reaches
                    // UpdateRecordingModeCommand.
                    _isUpdatingBindings = true;
                    try { rb.SelectedIndex = 0; } finally { _isUpdatingBindings = false; }
                    // The Pro prompt is fire-and-forget and delayed. This lets the handler return
                    // and the reverted selection settle before a dialog opens.
                    _ = ShowProDialogAfterDelay();
                    return;
                }
                ViewModel?.UpdateRecordingModeCommand.Execute(rb.SelectedIndex);
                SafeUpdateBindings();
            }
        }

        private async Task ShowProDialogAfterDelay()
        {
            // A short pause so the RadioButtons can show the reverted selection before RequirePro
            // shows its prompt.
            await Task.Delay(150);
            ViewModel?.RequirePro("pro/mode_locked");
        }

        /// <summary>
        /// Builds a plain-text report with CRLF line breaks and puts it on the clipboard. It does
        /// nothing when there is no view model.
        /// </summary>
        public void CopyDiagnostics()
        {
            var vm = ViewModel;
            if (vm is null) return;
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var text = $"ElreRio v{version}\r\n" +
                       $"OS: {System.Environment.OSVersion}\r\n" +
                       $"Arch: {System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}\r\n" +
                       $"Device: {vm.SelectedVideoDevice?.Name ?? "None"}\r\n" +
                       $"Resolution: {ResolutionText}\r\n" +
                       $"FPS: {FpsText}\r\n" +
                       $"Latency: {LatencyText}\r\n" +
                       $"Mode: {ModeStatusText}\r\n" +
                       $"CPU: {vm.SystemMonitor.CpuDisplay}\r\n" +
                       $"Memory: {vm.SystemMonitor.MemoryDisplay}\r\n" +
                       $"Health: {vm.SystemMonitor.HealthDisplay}";
            var pkg = new DataPackage();
            pkg.SetText(text);
            Clipboard.SetContent(pkg);
            vm.ShowToast(L10n.L("status/diag_copied"));
        }

        private void OnCopyDiagnosticsClick(object sender, RoutedEventArgs e) => CopyDiagnostics();

        private async void OnReviewOnboarding(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            if (vm is null) return;
            // When onboarding would not be shown, the quick start command runs instead of the
            // dialog.
            if (!OnboardingDialog.ShouldShow())
            {
                App.MainWindow?.RootPageAccess.ExecuteAppCommand(AppCommandId.ShowQuickStart);
                return;
            }
            await DialogHelper.ShowAsync(new OnboardingDialog(vm) { XamlRoot = XamlRoot });
        }

        /// <summary>
        /// 清除输入兼容性记忆。
        /// 完成后通过 Toast 反馈删除数量；失败时记录 Logger.Error。
        /// </summary>
        private void OnClearCompatibilityMemoryClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The count removed is shown in the toast. Any exception is logged and not
                // rethrown.
                int removed = CaptureService.ClearAllSafeMode();
                Logger.Log("Sidebar", $"OnClearCompatibilityMemoryClick: removed {removed} entries");
                if (DataContext is MainViewModel vm)
                    vm.ShowToast(L10n.L("toast/clear_compatibility_memory_done", removed));
            }
            catch (Exception ex)
            {
                Logger.Error("Sidebar", ex, "OnClearCompatibilityMemoryClick failed");
            }
        }

        public void OpenAdjustment() => AdjustmentExpander.IsExpanded = true;

        public void OpenLutStudio()
        {
            // Clear the favourites flag so the browser opens on all looks.
            _openFavoriteLuts = false;
            OnBrowseAllLutsClick(this, new RoutedEventArgs());
        }

        private async void OnSwitch4K30Click(object sender, RoutedEventArgs e) => await ConfirmFourKSwitchAsync(30);

        private async void OnSwitch4K60Click(object sender, RoutedEventArgs e) => await ConfirmFourKSwitchAsync(60);

        private async void OnSwitch1080pClick(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            var device = vm?.SelectedVideoDevice;
            if (vm is null || device is null) return;
            await vm.SwitchTo1080pAsync(device);
            SafeUpdateBindings();
        }

        private async Task ConfirmFourKSwitchAsync(int tier)
        {
            var vm = ViewModel;
            var device = vm?.SelectedVideoDevice;
            // Nothing happens without a view model, without a selected device, or while
            // progressive 4K is disabled. None of these cases shows a dialog.
            if (vm is null || device is null || !MainViewModel.IsProgressive4kEnabled) return;
            var result = await DialogHelper.ShowAsync(new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L10n.L(tier >= 60 ? "res4k/confirm_60_title" : "res4k/confirm_30_title"),
                Content = new TextBlock
                {
                    Text = L10n.L(tier >= 60 ? "res4k/confirm_60_message" : "res4k/confirm_30_message"),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 520
                },
                PrimaryButtonText = L10n.L("res4k/confirm_start"),
                CloseButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Primary
            });
            // Closing or cancelling the dialog leaves the resolution unchanged.
            if (result != ContentDialogResult.Primary) return;

            // The dialog stays modal, but split-pane/device refresh paths do not
            // route through this control's disabled state.  Execute only the exact
            // selection observed when the user pressed the switch command.
            if (!vm.IsSameSelectedVideoDevice(device))
            {
                Logger.Log("Sidebar",
                    $"4K confirmation became stale; original='{device.Name}' " +
                    $"current='{vm.SelectedVideoDevice?.Name ?? "(none)"}'");
                SafeUpdateBindings();
                return;
            }

            // The device passed here is the one captured before the dialog opened, and it was
            // checked against the current selection above.
            await vm.SwitchToFourKTierAsync(device, tier);
            SafeUpdateBindings();
        }

        public void OpenDeviceSystem()
        {
            // A registered reveal callback takes precedence over expanding the local expander.
            if (RevealSoftwareSection is not null)
            {
                RevealSoftwareSection.Invoke();
                return;
            }
            DeviceSystemExpander.IsExpanded = true;
        }
        public void OpenLogDirectory() => OpenDirectory(Path.GetDirectoryName(Logger.FilePath));

        public async Task ShowFeedbackAsync()
        {
            var xamlRoot = XamlRoot;
            // The help dialog needs a XamlRoot. Without one it is skipped and a log entry is
            // written instead of throwing.
            if (xamlRoot is null)
            {
                Logger.Log("Sidebar", "OnFeedbackClick: XamlRoot is null, skipping");
                return;
            }

            // Failures showing the dialog are logged here, because the async void click handler
            // would otherwise let them escape.
            try
            {
                await DialogHelper.ShowAsync(new GetHelpDialog(ViewModel, xamlRoot), this);
            }
            catch (Exception ex)
            {
                Logger.Error("Sidebar", ex, "GetHelpDialog show failed");
            }
        }

        private async void OnFeedbackClick(object sender, RoutedEventArgs e) => await ShowFeedbackAsync();

        private static string LinkDirectoryKey(string stableDeviceId, string host, int port) =>
            AndroidPhonePairingCredentialStore.DirectoryIdentity(stableDeviceId, host, port);

        /// <summary>
        /// Stopped and Error both count as interrupted. Any other state is treated as still
        /// connecting.
        /// </summary>
        private static PririliaLinkDeviceDirectorySessionState LinkDirectorySessionState(AndroidPhoneSourceStatus status) =>
            status.State switch
            {
                AndroidPhoneSourceState.Streaming => PririliaLinkDeviceDirectorySessionState.Connected,
                AndroidPhoneSourceState.Stopped or AndroidPhoneSourceState.Error => PririliaLinkDeviceDirectorySessionState.Interrupted,
                _ => PririliaLinkDeviceDirectorySessionState.Connecting
            };
        /// <summary>
        /// Audio states not listed here map to Unknown.
        /// </summary>
        private static PririliaLinkHubAudioSignal LinkHubAudioSignal(AndroidPhoneAudioState state) =>
            state switch
            {
                AndroidPhoneAudioState.Waiting => PririliaLinkHubAudioSignal.Waiting,
                AndroidPhoneAudioState.Receiving => PririliaLinkHubAudioSignal.Receiving,
                AndroidPhoneAudioState.Unavailable => PririliaLinkHubAudioSignal.Unavailable,
                _ => PririliaLinkHubAudioSignal.Unknown
            };

        /// <summary>
        /// A higher number means a stronger session: Connected is 3 and Connecting is 2.
        /// Interrupted and any other state are 1.
        /// </summary>
        private static int LinkHubSessionPriority(PririliaLinkDeviceDirectorySessionState state) =>
            state switch
            {
                PririliaLinkDeviceDirectorySessionState.Connected => 3,
                PririliaLinkDeviceDirectorySessionState.Connecting => 2,
                _ => 1
            };
    }
}
