/*
 * Lets the user pick an audio sync mode (Auto, Manual, Off) and a manual offset, saves both in
 * AppSettings, and shows and applies an offset estimate from AudioSyncEstimator. Loading, the 500
 * ms poll timer, view-model property changes, language changes and the click handlers all lead to
 * RefreshStateAndApply. That method rebuilds the estimator inputs from GPU diagnostics and frame
 * rate and redraws the controls while _syncing is set. It can also push the monitor and record
 * offsets to the audio service, the view model and ColorGradingBridge. Event subscriptions are
 * added on Loaded and removed on Unloaded.
 */
using System;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Controls
{
    public sealed partial class AudioSyncPanel : UserControl
    {
        /// <summary>
        /// Optional. When null, no monitor delay is set on a service, and the active track comes
        /// only from ColorGradingBridge.
        /// </summary>
        public AudioService? AudioServiceSource { get; set; }

        private AudioSyncMode _mode = AudioSyncMode.Auto;
        /// <summary>
        /// Kept within -200..200 ms by LoadFromSettings and OnOffsetSliderChanged.
        /// </summary>
        private int _manualOffsetMs;
        /// <summary>
        /// True only while RefreshStateAndApply writes to the controls, so the slider and toggle
        /// handlers can tell code-driven changes from user input.
        /// </summary>
        private bool _syncing;
        /// <summary>
        /// Created once and reused across repeated Loaded events. Unloading only stops it.
        /// </summary>
        private DispatcherTimer? _pollTimer;
        /// <summary>
        /// Only AttachViewModel changes this, which keeps the PropertyChanged subscription matched
        /// to the current view model.
        /// </summary>
        private MainViewModel? _vm;

        public AudioSyncPanel()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Context changes before loading are ignored by the handler and picked up by OnLoaded
            // instead.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            L10n.LanguageChanged += OnLanguageChanged;
            LoadFromSettings();
            ApplyLocalizedStrings();
            AttachViewModel(DataContext as MainViewModel);
            _pollTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            // Removing the handler before adding it keeps a reused timer from firing OnPollTick
            // twice after a second Loaded.
            _pollTimer.Tick -= OnPollTick;
            _pollTimer.Tick += OnPollTick;
            _pollTimer.Start();
            // Pushes on load in every mode, so the native side gets the saved offsets even when
            // the timer will not push them (Manual and Off).
            RefreshStateAndApply(pushToNative: true);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            L10n.LanguageChanged -= OnLanguageChanged;
            _pollTimer?.Stop();
            // Drops the PropertyChanged subscription, so an unloaded panel no longer reacts to the
            // view model.
            AttachViewModel(null);
        }

        private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            if (!IsLoaded) return;
            AttachViewModel(args.NewValue as MainViewModel);
        }

        private void AttachViewModel(MainViewModel? next)
        {
            // Same instance: returning early avoids subscribing the handler twice.
            if (ReferenceEquals(_vm, next)) return;
            if (_vm is not null) _vm.PropertyChanged -= OnVmPropertyChanged;
            _vm = next;
            if (_vm is not null) _vm.PropertyChanged += OnVmPropertyChanged;
        }

        private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these properties feed BuildInputs or the monitor toggle.
            if (e.PropertyName is nameof(MainViewModel.IsAudioPassthroughEnabled)
                or nameof(MainViewModel.MeasuredFps)
                or nameof(MainViewModel.IsCapturing))
            {
                // Queued on the control's dispatcher, with IsLoaded checked again, because the
                // panel may unload before the callback runs. It only redraws; in Auto mode the
                // next tick pushes the new values.
                DispatcherQueue?.TryEnqueue(() =>
                {
                    if (IsLoaded) RefreshStateAndApply(pushToNative: false);
                });
            }
        }

        private void OnLanguageChanged()
        {
            DispatcherQueue?.TryEnqueue(() =>
            {
                if (!IsLoaded) return;
                ApplyLocalizedStrings();
                RefreshStateAndApply(pushToNative: false);
            });
        }

        private void OnPollTick(object? sender, object e)
        {
            // Only Auto depends on live GPU and frame-rate data. Manual and Off change only
            // through the handlers, which push on their own.
            RefreshStateAndApply(pushToNative: _mode == AudioSyncMode.Auto);
        }

        // ── state persistence ──────────────────────────────────────

        private void LoadFromSettings()
        {
            try
            {
                var raw = AppSettings.Instance.Get<int>("audio_sync_mode_v1", (int)AudioSyncMode.Auto);
                // A stored number that is not a defined mode falls back to Auto.
                _mode = Enum.IsDefined(typeof(AudioSyncMode), raw) ? (AudioSyncMode)raw : AudioSyncMode.Auto;
                // For example, a stored 350 becomes 200 and a stored -500 becomes -200.
                _manualOffsetMs = Math.Clamp(
                    AppSettings.Instance.Get<int>("audio_sync_manual_offset_ms_v1", 0),
                    -200,
                    200);
            }
            catch
            {
                // Any failure reading settings resets both values to their defaults.
                _mode = AudioSyncMode.Auto;
                _manualOffsetMs = 0;
            }
        }

        // ── UI ──────────────────────────────────────────────────────

        private void ApplyLocalizedStrings()
        {
            AudioSyncTitleText.Text = L10n.L("win/audio/sync_title");
            ModeAutoBtn.Content = L10n.L("audio_sync/mode_auto");
            ModeManualBtn.Content = L10n.L("audio_sync/mode_manual");
            ModeOffBtn.Content = L10n.L("audio_sync/mode_off");
            OffsetLabelText.Text = L10n.L("audio_sync/offset_label");
            OffsetHintText.Text = L10n.L("audio_sync/offset_hint");
            AutomationProperties.SetName(OffsetResetBtn, L10n.L("audio_sync/reset"));
            MonitorToggle.Header = L10n.L("audio_sync/monitor_title");
            MonitorSubtitleText.Text = L10n.L("audio_sync/monitor_subtitle");
            ActiveTrackLabelText.Text = L10n.L("audio_sync/active_track_label");
        }

        private AudioSyncInputs BuildInputs()
        {
            var gpu = PreviewVideoEnhancement.CurrentUserState;
            var p95 = 0.0;
            // With no diagnostics, the GPU time stays 0 ms.
            if (PreviewVideoEnhancement.TryGetDiagnostics(out var stats)) p95 = stats.GpuP95Ms;
            // The Pro pipeline reports the active FG multiplier; without it the
            // user's frame-generation setting is used.
            var fgActive = false;
            if (PreviewVideoEnhancement.TryGetProDiagnostics(out var pro))
                fgActive = pro.ActiveFrameGenMultiplier > 1;
            else
                fgActive = gpu.GlobalEnabled && gpu.FrameGen;

            // Prefer the live value, else fall back to the selected project
            // framerate (or the 60fps default).
            double fps;
            // Values of 1 or less count as missing. For example, measured 0 and selected 30 gives
            // 30; if both are missing, 60 is used.
            if (_vm is not null && _vm.MeasuredFps > 1)
                fps = _vm.MeasuredFps;
            else if (_vm is not null && _vm.SelectedFps > 1)
                fps = _vm.SelectedFps;
            else
                fps = 60.0;

            // The base capture latency is a fixed 18 ms.
            return new AudioSyncInputs(
                Mode: _mode,
                BaseCaptureLatencyMs: 18.0,
                EnhancementGpuP95Ms: p95,
                EnhancementEnabled: gpu.GlobalEnabled,
                FrameGenActive: fgActive,
                SourceFps: fps,
                ManualOffsetMs: _manualOffsetMs);
        }

        private void RefreshStateAndApply(bool pushToNative)
        {
            var inputs = BuildInputs();
            var estimate = AudioSyncEstimator.Compute(inputs);

            // Setting OffsetSlider.Value below would otherwise raise OnOffsetSliderChanged, which
            // would save the value and call this method again. The finally block clears the flag
            // even if a step throws.
            _syncing = true;
            try
            {
                ModeAutoBtn.BorderBrush = _mode == AudioSyncMode.Auto
                    ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
                ModeManualBtn.BorderBrush = _mode == AudioSyncMode.Manual
                    ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
                ModeOffBtn.BorderBrush = _mode == AudioSyncMode.Off
                    ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;

                AutoEstimateBanner.Visibility = _mode == AudioSyncMode.Auto
                    ? Visibility.Visible : Visibility.Collapsed;
                AutoEstimateText.Text = L10n.L("audio_sync/auto_estimate_badge", estimate.EffectiveOffsetMs);
                // For example, base 18, GPU 4.27 and holdback 17 give "18 ms + GPU 4.3 ms + FG 17
                // ms". The signed manual offset is added in parentheses only when it is nonzero.
                AutoBreakdownText.Text =
                    $"{Math.Round(inputs.BaseCaptureLatencyMs)} ms + GPU {inputs.EnhancementGpuP95Ms:F1} ms"
                    + (estimate.FrameGenHoldbackMs > 0 ? $" + FG {estimate.FrameGenHoldbackMs} ms" : string.Empty)
                    + (_manualOffsetMs != 0 ? $" ({AudioSyncEstimator.FormatSignedMs(_manualOffsetMs)})" : string.Empty);

                OffsetSlider.IsEnabled = _mode != AudioSyncMode.Off;
                // Reset is enabled only when there is a nonzero offset to clear and the mode is
                // not Off.
                OffsetResetBtn.IsEnabled = _mode != AudioSyncMode.Off && _manualOffsetMs != 0;
                OffsetSlider.Value = _manualOffsetMs;
                OffsetHintText.Text = L10n.L("audio_sync/offset_hint") + " · " +
                                      L10n.L("win/audio/applied_format",
                                          estimate.MonitorDelayMs,
                                          estimate.RecordOffsetMs);
                // Auto shows the computed effective offset, Manual the raw user offset, and Off
                // always 0.
                OffsetValueText.Text = AudioSyncEstimator.FormatSignedMs(
                    _mode == AudioSyncMode.Auto ? estimate.EffectiveOffsetMs
                    : _mode == AudioSyncMode.Manual ? _manualOffsetMs
                    : 0);

                // Setting the toggle only when it differs avoids a needless Toggled event;
                // _syncing also makes OnMonitorToggled ignore it.
                if (_vm is not null && MonitorToggle.IsOn != _vm.IsAudioPassthroughEnabled)
                    MonitorToggle.IsOn = _vm.IsAudioPassthroughEnabled;

                // The service's track info is preferred; the native bridge is the fallback. A null
                // result shows the neutral dot and the no-track text.
                var track = AudioServiceSource?.GetActiveTrackInfo()
                            ?? ColorGradingBridge.TryGetNativeActiveTrackInfo();
                if (track is not null)
                {
                    var (mediaType, channels, rate) = track.Value;
                    ActiveTrackStatusDot.Fill = JDThemeBrushes.Success;
                    ActiveTrackValueText.Text = AudioSyncEstimator.FormatTrackSummary(
                        mediaType, channels, rate);
                }
                else
                {
                    ActiveTrackStatusDot.Fill = JDThemeBrushes.Neutral;
                    ActiveTrackValueText.Text = L10n.L("audio_sync/no_track");
                }
            }
            finally
            {
                _syncing = false;
            }

            // Pushing happens after the redraw and after _syncing is cleared.
            if (pushToNative) ApplyOffsets(estimate);
        }

        /// <summary>
        /// Apply monitor + record offsets.
        /// </summary>
        private void ApplyOffsets(AudioSyncEstimate estimate)
        {
            // Each view-model property is written only when its value changes. These property
            // names are not in OnVmPropertyChanged's filter, so the writes cause no refresh loop.
            AudioServiceSource?.SetMonitorDelayMs(estimate.MonitorDelayMs);
            if (_vm is not null)
            {
                if (_vm.AudioMonitorDelayMs != estimate.MonitorDelayMs)
                    _vm.AudioMonitorDelayMs = estimate.MonitorDelayMs;
                if (_vm.AudioRecordDelayMs != estimate.RecordOffsetMs)
                    _vm.AudioRecordDelayMs = estimate.RecordOffsetMs;
            }
            ColorGradingBridge.ApplyAudioSyncOffsets(estimate.MonitorDelayMs, estimate.RecordOffsetMs);
        }

        // ── Click handlers ─────────────────────────────────────────

        private void OnModeClick(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement fe) return;
            if (fe.Tag is not string tagStr) return;
            // A missing or non-numeric Tag leaves the mode as it was. A number that is not a
            // defined mode selects Auto.
            if (!int.TryParse(tagStr, out var tag)) return;
            _mode = Enum.IsDefined(typeof(AudioSyncMode), tag) ? (AudioSyncMode)tag : AudioSyncMode.Auto;
            AppSettings.Instance.Set("audio_sync_mode_v1", (int)_mode);
            RefreshStateAndApply(pushToNative: true);
        }

        private void OnOffsetSliderChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            // Skips value changes made by RefreshStateAndApply itself.
            if (_syncing) return;
            // Rounded, then clamped. For example, 12.6 becomes 13 and 240 becomes 200.
            _manualOffsetMs = Math.Clamp((int)Math.Round(OffsetSlider.Value), -200, 200);
            AppSettings.Instance.Set("audio_sync_manual_offset_ms_v1", _manualOffsetMs);
            RefreshStateAndApply(pushToNative: true);
        }

        private void OnResetOffsetClick(object sender, RoutedEventArgs e)
        {
            // The slider is moved back to 0 by the refresh under _syncing, so
            // OnOffsetSliderChanged does not save it a second time.
            _manualOffsetMs = 0;
            AppSettings.Instance.Set("audio_sync_manual_offset_ms_v1", 0);
            RefreshStateAndApply(pushToNative: true);
        }

        private void OnMonitorToggled(object sender, RoutedEventArgs e)
        {
            // Only a real user change reaches the view model. Its PropertyChanged then schedules a
            // refresh through OnVmPropertyChanged.
            if (_syncing || _vm is null) return;
            if (_vm.IsAudioPassthroughEnabled != MonitorToggle.IsOn)
            {
                _vm.IsAudioPassthroughEnabled = MonitorToggle.IsOn;
            }
        }
    }
}
