/*
 * Builds and wires the controls used by the Studio audio and picture dialogs, then applies the
 * chosen changes through callbacks or UpdateLayer on the selected layer. The audio side fills a
 * microphone list and creates a channel strip whose gain slider, percent box and include switch
 * feed one configure callback. The picture side adds adjustment and beauty sliders, target-layer
 * check boxes, a look gallery and toolbar buttons, keeping the dialog's primary button enabled
 * only when a choice can be applied. Paired controls update each other, and local flags
 * (updatingPercent, updatingSelection, updatingPreset) stop those updates from feeding back into
 * the control that started them.
 */
using System.Runtime.InteropServices;

using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Vortice.Direct3D11;
using Windows.UI.Core;

using Keyboard = Microsoft.UI.Input.InputKeyboardSource;
using Panel = Microsoft.UI.Xaml.Controls.Panel;

namespace SelvoNor.Studio;

sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// When an audio restart is pending, only the notice is shown and the list is left as it was.
    /// Any failure during discovery is swallowed, so the combo box keeps its earlier items.
    /// </summary>
    private async System.Threading.Tasks.Task RefreshMicrophonesAsync(ComboBox playback)
    {
        if (_session.AudioRestartRequired) { ShowAudioRestartRequired(); return; }
        try
        {
            var (defaultId, devices) = await StudioMicrophoneSource.EndpointsAsync(true);
            // The window can close while the endpoint query is awaited, so the controls are not
            // touched after that.
            if (_closed) { return; }
            // Sorting by "is default" descending puts the default device first and keeps the
            // others in their order, so index 0 picks the default whenever one is listed.
            playback.ItemsSource = devices.OrderByDescending(device => device.Id == defaultId)
                .Select(device => new MicrophoneChoice(device.Id, (device.Id == defaultId ? T("推荐麦克风") : "") + device.Name, device.Id == defaultId)).ToArray();
            playback.SelectedIndex = 0;
        }
        catch { /* microphone discovery must not disturb Studio */ }
    }

    /// <summary>
    /// Returns the include switch, slider and percent box to the caller; every gain or include
    /// change calls configure with the gain and a muted flag.
    /// </summary>
    private (ToggleSwitch include, Slider gain, NumberBox percent) OnChannelStrip(StudioAudioChannelIdentity identity, int track, StudioSceneLayer source, Panel target, bool master, Action<float, bool> configure)
    {
        target.Children.Add(new TextBlock { Text = master ? T("电脑声音") : T("麦克风"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        {
            var move = new Grid { ColumnSpacing = 8, HorizontalAlignment = HorizontalAlignment.Stretch };
            move.ColumnDefinitions.Add(new ColumnDefinition()); move.ColumnDefinitions.Add(new ColumnDefinition()); move.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var left = new Microsoft.UI.Xaml.Controls.Button { Content = T("调高音轨"), HorizontalAlignment = HorizontalAlignment.Stretch }; left.Click += (_, _) => MoveAudioChannel(identity, -1);
            var right = new Microsoft.UI.Xaml.Controls.Button { Content = T("调低音轨"), HorizontalAlignment = HorizontalAlignment.Stretch }; right.Click += (_, _) => MoveAudioChannel(identity, 1);
            // Right is set to column 1, then one button moves to the auto-width column 2: left for
            // the back audio track, right otherwise, leaving the other star column empty.
            Grid.SetColumn(right, 1); Grid.SetColumn(track == _session.BackAudioTrack ? left : right, 2);
            move.Children.Add(left); move.Children.Add(right);
            target.Children.Add(move);
        }
        var listen = new ToggleSwitch { Header = T("自动监听"), IsOn = _session.ListenTrack == track, Tag = source }; listen.Toggled += (_, _) => ConfigureListen(track, source, listen.IsOn);
        var include = new ToggleSwitch { Header = T("在应用视频中包含声音"), IsOn = !source.AudioMuted }; target.Children.Add(listen); target.Children.Add(include);
        // The slider works in positions 1 to 100 through StudioGainControl, while the percent box
        // shows the gain itself times 100, rounded to one decimal.
        var gain = new Slider { Minimum = 1, Maximum = 100, StepFrequency = 1, TickFrequency = 10, TickPlacement = Microsoft.UI.Xaml.Controls.Primitives.TickPlacement.Outside, Value = StudioGainControl.ToPosition(source.AudioGain), Header = (master ? "电脑声音" : "麦克风") + T("音量") };
        var percent = new NumberBox { Header = T("精确比例"), Minimum = 1, Maximum = 100, SmallChange = 0.1, LargeChange = 1, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline, Value = Math.Round(source.AudioGain * 100, 1), Width = 150 };
        // ApplyGain writes the percent box, which raises its ValueChanged; this flag stops that
        // handler from writing back into the slider and looping.
        bool updatingPercent = false;
        void ApplyGain()
        {
            updatingPercent = true;
            double gainValue = StudioGainControl.FromPosition(gain.Value);
            try { percent.Value = Math.Round(gainValue * 100, 1); }
            finally { updatingPercent = false; }
            // The include switch is inverted here, so a switched-off include reaches configure as
            // muted = true.
            configure((float)gainValue, !include.IsOn);
        }
        gain.ValueChanged += (_, _) => ApplyGain();
        include.Toggled += (_, _) => ApplyGain();
        // A cleared NumberBox gives a non-finite value, which is ignored; otherwise the percent is
        // turned back into a fraction before converting to a slider position.
        percent.ValueChanged += (_, _) => { if (!updatingPercent && double.IsFinite(percent.Value)) gain.Value = StudioGainControl.ToPosition(percent.Value / 100); };
        void Step(int direction)
        {
            // Shift held gives a 0.1 percent step, otherwise 1 percent; for example a gain of 0.5
            // steps to 51 percent and then to position ToPosition(0.51), which runs ApplyGain.
            bool precise = Keyboard.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down);
            double next = Math.Round(StudioGainControl.FromPosition(gain.Value) * 100 + direction * (precise ? .1 : 1d), 1);
            gain.Value = StudioGainControl.ToPosition(next / 100);
        }
        // Up or Right steps up, Left or Down steps down; the event is marked handled so the
        // slider's own key step does not also run.
        gain.KeyDown += (_, args) => { var key = args.Key; int d = key is Windows.System.VirtualKey.Up or Windows.System.VirtualKey.Right ? 1 : key is Windows.System.VirtualKey.Left or Windows.System.VirtualKey.Down ? -1 : 0; if (d != 0) { Step(d); args.Handled = true; } };
        // Only the sign of the wheel delta is used, so each wheel event moves exactly one step.
        gain.PointerWheelChanged += (_, args) => { int wheel = args.GetCurrentPoint(gain).Properties.MouseWheelDelta; if (wheel != 0) { Step(Math.Sign(wheel)); args.Handled = true; } };
        // Double-tapping resets the gain to 1, shown as 100 percent.
        gain.DoubleTapped += (_, args) => { gain.Value = StudioGainControl.ToPosition(1); args.Handled = true; };
        target.Children.Add(gain); target.Children.Add(percent);
        return (include, gain, percent);
    }

    /// <summary>Adds one picture adjustment with its switch and slider.</summary>
    private static void AddAdjustmentField(StackPanel body, List<(CheckBox include, Slider slider, StudioAdjustmentFields flag)> fields, string key, StudioAdjustmentFields flag, double min, double max, double current)
    {
        // Each field starts included, and its check box enables or disables the slider.
        var check = new CheckBox { Content = SelvoNor.Helpers.L10n.L("adjustment/" + key), IsChecked = true };
        var slider = new Slider { Minimum = min, Maximum = max, StepFrequency = 1, Value = current };
        AutomationProperties.SetAutomationId(slider, "StudioPicture" + flag.ToString());
        AutomationProperties.SetName(slider, SelvoNor.Helpers.L10n.L("adjustment/" + key));
        check.Checked += (_, _) => slider.IsEnabled = true;
        check.Unchecked += (_, _) => slider.IsEnabled = false;
        body.Children.Add(check); body.Children.Add(slider);
        // Entries are kept in call order; ResetAdjustments reads them by index.
        fields.Add((check, slider, flag));
    }

    /// <summary>Restores the default picture adjustments, or clears every beauty setting.</summary>
    private static void ResetAdjustments(bool beautyOnly, Slider beautyStrength, Slider beautyLift, Slider beautyWarmth, Slider beautyContrast, Slider beautyRosiness, List<(CheckBox include, Slider slider, StudioAdjustmentFields flag)> fields)
    {
        // In beauty mode all five beauty sliders go to 0 and the adjustment fields are left alone.
        if (beautyOnly) { beautyStrength.Value = beautyLift.Value = beautyWarmth.Value = beautyContrast.Value = beautyRosiness.Value = 0; return; }
        // Needs at least three fields; the first is set to 0 and the next two to 100, and the
        // beauty sliders are untouched.
        fields[0].slider.Value = 0;
        fields[1].slider.Value = 100;
        fields[2].slider.Value = 100;
    }

    /// <summary>Offers every layer as a target and keeps "all" and the apply button in step with the choice.</summary>
    private (StudioSceneLayer layer, CheckBox check)[] AdjustmentTargets(IEnumerable<StudioSceneLayer> layers, StudioSceneLayer selected, CheckBox all, ContentDialog dialog, bool beautyOnly, List<(CheckBox include, Slider slider, StudioAdjustmentFields flag)> fields)
    {
        // Only the layer whose RuntimeId matches the selected layer starts checked.
        var targets = layers.Select(layer => (layer, check: new CheckBox { Content = DisplayLayerName(layer), IsChecked = layer.RuntimeId == selected.RuntimeId })).ToArray();
        // CheckAll sets each box, which raises SyncAll, and SyncAll sets "all", which raises
        // CheckAll; the flag makes the nested call return so neither undoes the other.
        var updatingSelection = false;
        void CheckAll(bool check)
        {
            if (updatingSelection) { return; }
            updatingSelection = true;
            try { foreach (var target in targets) target.check.IsChecked = check; }
            finally { updatingSelection = false; }
        }
        void SyncAll()
        {
            if (updatingSelection) { return; }
            updatingSelection = true;
            try { all.IsChecked = targets.All(item => item.check.IsChecked ?? false); }
            finally { updatingSelection = false; }
        }
        // The apply button needs at least one checked layer and, outside beauty mode, at least one
        // included adjustment.
        void UpdatePrimary() => dialog.IsPrimaryButtonEnabled = targets.Any(item => item.check.IsChecked ?? false) && (beautyOnly || fields.Any(item => item.include.IsChecked ?? false));
        all.Checked += (_, _) => CheckAll(true);
        all.Unchecked += (_, _) => CheckAll(false);
        foreach (var target in targets)
        {
            target.check.Checked += (_, _) => SyncAll(); target.check.Unchecked += (_, _) => SyncAll();
            // UpdatePrimary is not behind the flag, so it also runs for each box that CheckAll
            // changes.
            target.check.Checked += (_, _) => UpdatePrimary(); target.check.Unchecked += (_, _) => UpdatePrimary();
        }
        foreach (var field in fields) { field.include.Checked += (_, _) => UpdatePrimary(); field.include.Unchecked += (_, _) => UpdatePrimary(); }
        return targets;
    }

    /// <summary>True when the layer no longer exists in the current scene.</summary>
    private bool LayerWasRemoved(StudioSceneLayer old) => !_scene.Draft.Layers.Any(now => now.RuntimeId == old.RuntimeId && now.Kind == old.Kind && now.Identity == old.Identity);

    /// <summary>Shows the beauty sliders and clears the preset once a slider is moved by hand.</summary>
    private static void WireBeautyPreset(ComboBox preset, StackPanel body, Slider beautyStrength, Slider beautyLift, Slider beautyWarmth, Slider beautyContrast, Slider beautyRosiness, params (string key, Slider slider, string id)[] rows)
    {
        // Set while a preset fills the sliders, so those changes do not clear the preset they came
        // from.
        var updatingPreset = false;
        preset.SelectionChanged += (_, _) =>
        {
            if (preset.SelectedItem is not BeautyChoice choice) { return; }
            updatingPreset = true;
            try
            {
                var recipe = choice.Recipe;
                // Smoothing is scaled by 1/0.006 and the other values by 100; for example
                // Smoothing 0.3 gives 50 and Lift 0.25 gives 25.
                beautyStrength.Value = Math.Round(recipe.Smoothing / 0.006);
                beautyLift.Value = Math.Round(recipe.Lift * 100f);
                beautyWarmth.Value = Math.Round(recipe.Warmth * 100f);
                beautyContrast.Value = Math.Round(recipe.Contrast * 100f);
                beautyRosiness.Value = Math.Round(recipe.Rosiness * 100f);
            }
            finally { updatingPreset = false; }
        };
        void AddSlider(string key, Slider slider, string id)
        {
            var caption = SelvoNor.Helpers.L10n.L(key);
            body.Children.Add(new TextBlock { Text = caption });
            AutomationProperties.SetName(slider, caption);
            AutomationProperties.SetAutomationId(slider, id);
            body.Children.Add(slider);
            // Setting SelectedValue to null clears the choice; the SelectionChanged handler then
            // finds no BeautyChoice and returns.
            slider.ValueChanged += (_, _) => { if (!updatingPreset) preset.SelectedValue = null; };
        }
        foreach (var (key, slider, id) in rows) AddSlider(key, slider, id);
    }

    /// <summary>Builds the gallery card of a bundled look.</summary>
    private SelvoNor.Controls.LutCardItem BuiltinLookCard(SelvoNor.Lut.LutBuiltinLook look, SolidColorBrush transparent) =>
        new(look.Id, SelvoNor.Helpers.L10n.L(look.DisplayNameKey.Replace('.', '/')), "", _vm.BuiltinLookAccessBadge(look.Id), transparent, look.PreviewFileName, transparent, transparent, new Thickness(0));

    /// <summary>Keeps the strength slider and the apply button in step with the chosen look and layers.</summary>
    private static void WireLutGallery(GridView gallery, Slider strength, ListView targets, Microsoft.UI.Xaml.Controls.Button selectAll, ContentDialog dialog)
    {
        gallery.SelectionChanged += (_, _) =>
        {
            // Strength is enabled only for a card with a non-empty Id.
            strength.IsEnabled = gallery.SelectedItem is SelvoNor.Controls.LutCardItem { Id.Length: > 0 };
            // Only a bundled look resets strength to its default times 100; other cards keep the
            // current value.
            if (gallery.SelectedItem is SelvoNor.Controls.LutCardItem card && SelvoNor.Lut.LutContractGenerated.BuiltinLooks.FirstOrDefault(look => look.Id == card.Id) is { } builtin)
            { strength.Value = builtin.DefaultStrength * 100f; }
        };
        selectAll.Click += (_, _) => targets.SelectAll();
        // The apply button is enabled while at least one target layer is selected.
        targets.SelectionChanged += (_, _) => dialog.IsPrimaryButtonEnabled = targets.SelectedItems.Count > 0;
    }

    /// <summary>Gives the chosen layers the new look and leaves the others untouched.</summary>
    private static StudioSceneLayer WithLook(StudioSceneLayer layer, HashSet<Guid> ids, StudioPictureLook look) => !ids.Contains(layer.RuntimeId) ? layer : layer with { Look = look };

    /// <summary>Adds one picture tool button to the toolbar.</summary>
    private Microsoft.UI.Xaml.Controls.Button AddPictureTool(StackPanel tools, string id, IconElement icon, string caption, Action<Microsoft.UI.Xaml.Controls.Button> action, bool unlocked = true, bool delete = false)
    {
        // A locked button is still shown and clickable, but its action does not run.
        var button = new Microsoft.UI.Xaml.Controls.Button { Content = icon, Padding = new Thickness(6), MinWidth = 34, MinHeight = 34 };
        AutomationProperties.SetAutomationId(button, id);
        AutomationProperties.SetName(button, caption);
        ToolTipService.SetToolTip(button, caption);
        // The crop button links to the crop-and-resize guide; every other tool links to picture
        // editing.
        SelvoNor.Views.V2FeatureGuideDialog.AttachControlHelp(button, id == "StudioCropPictureButton" ? SelvoNor.CoreLogic.V2GuideFeature.cropResize : SelvoNor.CoreLogic.V2GuideFeature.pictureEditing, caption);
        button.Click += (_, _) => { if (unlocked) { action(button); } };
        tools.Children.Add(button);
        // Each button is recorded with its unlocked and delete flags.
        _pictureTools.Add((button, unlocked, delete));
        return button;
    }

    /// <summary>
    /// Stretch and Fit both reset the layout to the full frame (0, 0, 1, 1) with the same opacity
    /// and Fit mode; they differ only in the Stretched flag.
    /// </summary>
    private void StretchSelectedPicture(Microsoft.UI.Xaml.Controls.Button _) => UpdateLayer(_selectedSource, layer => layer with { Layout = new StudioLayout(0f, 0f, 1f, 1f, layer.Layout.Opacity), Fit = StudioFit.Fit, Stretched = true });
    private void FitSelectedPicture(Microsoft.UI.Xaml.Controls.Button _) => UpdateLayer(_selectedSource, layer => layer with { Layout = new StudioLayout(0f, 0f, 1f, 1f, layer.Layout.Opacity), Fit = StudioFit.Fit, Stretched = false });
    /// <summary>
    /// Mirroring toggles the flag and marks it as an explicit override.
    /// </summary>
    private void MirrorSelectedPicture(Microsoft.UI.Xaml.Controls.Button _) => UpdateLayer(_selectedSource, layer => layer with { Mirrored = !layer.Mirrored, MirrorOverrideSet = true });
    private void FlipSelectedPicture(Microsoft.UI.Xaml.Controls.Button _) => UpdateLayer(_selectedSource, layer => layer with { VerticallyMirrored = !layer.VerticallyMirrored });
    /// <summary>
    /// Each click adds a quarter turn, wrapping after four, so 3 becomes 0.
    /// </summary>
    private void RotateSelectedPicture(Microsoft.UI.Xaml.Controls.Button _) => UpdateLayer(_selectedSource, layer => layer with { QuarterTurns = (layer.QuarterTurns + 1) % 4 });
    private void ShowSelectedPictureDetails(Microsoft.UI.Xaml.Controls.Button button) => ShowLayerDetails(button, _selectedSource);
}
