/*
 * Opens a modal dialog that edits either the picture colour adjustments (brightness, contrast,
 * saturation) or the portrait beauty recipe of one scene layer, and can apply the same values to
 * other layers chosen as targets. The dialog controls are built as locals and linked by closures,
 * with two reentrancy flags so that programmatic updates don't fire the user-change handlers.
 * While the dialog is open, `_pickerOpen` is set, and the state guards are checked again after the
 * await because the scene may have changed meanwhile. On Apply the result is written to a separate
 * `StudioSceneEditor` copy of the draft, and that copy is pushed and committed only if the edit
 * succeeds.
 */
using System;

using System.Runtime.InteropServices;

using System.Collections.Generic;

using System.Linq;

using System.Text.Json;


using System.Threading.Tasks;

using Microsoft.UI.Input;

using Microsoft.UI.Text;

using Microsoft.UI.Xaml;

using Microsoft.UI.Xaml.Automation;

using Microsoft.UI.Xaml.Controls;

using Microsoft.UI.Xaml.Media;

using Microsoft.UI.Xaml.Media.Imaging;

using SelvoNor.CoreLogic;

using SelvoNor.Helpers;

using Windows.Foundation;

using Windows.Graphics.Imaging;

using Windows.Storage;

using Windows.Storage.Pickers;

using Windows.Storage.Streams;

using WinRT.Interop;



namespace SelvoNor.Studio;



internal sealed partial class StudioWindow : UserControl

    {
        /// <summary>
        /// `source` selects the layer by its `Source` value, and `beautyOnly` switches between the
        /// beauty recipe editor and the colour adjustment editor.
        /// </summary>
        private async Task EditPictureColorAsync(int source, bool beautyOnly)
        {
            // Returns without feedback if the window is closed, busy, dragging, already showing a
            // picker, not started, or not in director mode.
            if (_closed || _busy || _dragging || _pickerOpen || !_started || !_vm.IsDirectorMode)
            {
                return;
            }
            // If several layers share the same `Source`, only the first one is edited and
            // pre-selected.
            StudioSceneLayer? selected = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);
            if (selected == null)
            {
                return;
            }
            // The scene id is captured here so that the check after the dialog can drop the edit
            // if another scene was selected while the dialog was open.
            Guid? editedSceneId = _sceneLibrary?.SelectedId;
            StudioSceneLayer[] layers = _scene.Draft.Layers.ToArray();
            // Layers with no adjustments start from the neutral values brightness 0, contrast 1,
            // saturation 1, which is the same triple compared against before the membership check.
            StudioPrimaryAdjustments initial = selected.PrimaryAdjustments
                ?? new StudioPrimaryAdjustments(0f, 1f, 1f);
            var body = new StackPanel { Spacing = 12d };
            body.Children.Add(new TextBlock
            {
                Text = DisplayLayerName(selected),
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
            body.Children.Add(new TextBlock
            {
                Text = PictureText("scope"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12d
            });
            PortraitBeautyRecipeV2 initialBeauty = selected.EffectiveBeautyRecipe;
            Slider beautyStrength = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                StepFrequency = 1,
                Value = Math.Round(initialBeauty.Smoothing / 0.006)
            };
            Slider beautyLift = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                StepFrequency = 1,
                Value = Math.Round(initialBeauty.Lift * 100f)
            };
            // Warmth and contrast are signed fractions shown as percentages, so a warmth of -0.25
            // appears as -25.
            Slider beautyWarmth = new Slider
            {
                Minimum = -100,
                Maximum = 100,
                StepFrequency = 1,
                Value = Math.Round(initialBeauty.Warmth * 100f)
            };
            Slider beautyContrast = new Slider
            {
                Minimum = -100,
                Maximum = 100,
                StepFrequency = 1,
                Value = Math.Round(initialBeauty.Contrast * 100f)
            };
            Slider beautyRosiness = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                StepFrequency = 1,
                Value = Math.Round(initialBeauty.Rosiness * 100f)
            };
            if (beautyOnly)
            {
                body.Children.Add(new TextBlock
                {
                    Text = L10n.L("beauty/scope"),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 12d
                });
                body.Children.Add(new TextBlock
                {
                    Text = L10n.L("beauty/note"),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 12d
                });
                // The presets are built from `PortraitBeautyPresetsV2.All` with localized names,
                // and the combo box pre-selects the first one whose `Matches` accepts the current
                // recipe, or nothing if none match.
                BeautyChoice[] presets = PortraitBeautyPresetsV2.All
                    .Select(value => new BeautyChoice(
                        value.Id,
                        L10n.L(value.ResourceKey),
                        value.Recipe))
                    .ToArray();
                var preset = new ComboBox
                {
                    Header = L10n.L("beauty/title"),
                    ItemsSource = presets,
                    DisplayMemberPath = "Name",
                    SelectedValuePath = "Id",
                    SelectedValue = presets.FirstOrDefault(
                        candidate => candidate.Matches(initialBeauty))?.Id
                };
                // This flag is shared by the preset handler and the slider handlers: without it,
                // loading a preset's values into the sliders would fire `ValueChanged` and switch
                // the selection straight back to "custom".
                bool updatingPreset = false;
                AutomationProperties.SetAutomationId(preset, "StudioPictureBeautyPreset");
                preset.SelectionChanged += (_, _) =>
                {
                    if (updatingPreset)
                    {
                        return;
                    }
                    BeautyChoice? choice = preset.SelectedItem as BeautyChoice;
                    // Choosing "custom" leaves the sliders as they are, because it only describes
                    // values the user has set by hand.
                    if (choice?.Id == "custom")
                    {
                        return;
                    }
                    updatingPreset = true;
                    if (choice != null)
                    {
                        beautyStrength.Value = Math.Round(choice.Recipe.Smoothing / 0.006);
                        beautyLift.Value = Math.Round(choice.Recipe.Lift * 100f);
                        beautyWarmth.Value = Math.Round(choice.Recipe.Warmth * 100f);
                        beautyContrast.Value = Math.Round(choice.Recipe.Contrast * 100f);
                        beautyRosiness.Value = Math.Round(choice.Recipe.Rosiness * 100f);
                    }
                    updatingPreset = false;
                };
                body.Children.Add(preset);

                // Adds the label and slider and hooks `ValueChanged`, so that any user move of a
                // slider selects the item whose Id is "custom".
                void AddSlider(string key, Slider slider, string automationId)
                {
                    AutomationProperties.SetAutomationId(slider, automationId);
                    body.Children.Add(new TextBlock
                    {
                        Text = L10n.L(key),
                        TextWrapping = TextWrapping.Wrap,
                        FontWeight = FontWeights.SemiBold,
                        FontSize = 12d
                    });
                    body.Children.Add(slider);
                    slider.ValueChanged += (_, _) =>
                    {
                        if (updatingPreset)
                        {
                            return;
                        }
                        updatingPreset = true;
                        preset.SelectedValue = "custom";
                        updatingPreset = false;
                    };
                }

                AddSlider("beauty/strength", beautyStrength, "StudioPictureBeautyStrength");
                AddSlider("beauty/lift", beautyLift, "StudioPictureBeautyLift");
                AddSlider("beauty/warmth", beautyWarmth, "StudioPictureBeautyWarmth");
                AddSlider("beauty/contrast", beautyContrast, "StudioPictureBeautyContrast");
                AddSlider("beauty/rosiness", beautyRosiness, "StudioPictureBeautyRosiness");
                // A recipe whose `Enabled` is false always shows the "off" status; otherwise the
                // face detection state of this source chooses the text, and any state not listed
                // shows "waiting_face".
                string beautyKey = initialBeauty.Enabled == false
                    ? "off"
                    : _pictureBeauty.State(source) switch
                    {
                        PortraitBeautyState.Unsupported => "unsupported",
                        PortraitBeautyState.Error => "unavailable",
                        PortraitBeautyState.Active => "active",
                        _ => "waiting_face"
                    };
                body.Children.Add(new TextBlock
                {
                    Text = L10n.L("beauty/" + beautyKey),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 12d
                });
            }
            // The order of entries matters: on Apply, index 0 is read as brightness, 1 as contrast
            // and 2 as saturation. In beauty mode the list stays empty.
            var fields = new List<(CheckBox Toggle, Slider Value, StudioAdjustmentFields Field)>();
            void AddAdjustment(string key, StudioAdjustmentFields field, double min, double max,
                double value)
            {
                var toggle = new CheckBox { Content = PictureText(key) };
                var slider = new Slider { Minimum = min, Maximum = max, StepFrequency = 1, Value = value };
                AutomationProperties.SetAutomationId(toggle, "StudioPictureAdjust" + key);
                AutomationProperties.SetAutomationId(slider, "StudioPictureAdjust" + key + "Value");
                fields.Add((toggle, slider, field));
                // Each field's slider is enabled only while its checkbox is checked, so only
                // checked fields are included in the applied field mask.
                toggle.Checked += (_, _) => UpdateAdjustmentControls();
                toggle.Unchecked += (_, _) => UpdateAdjustmentControls();
                body.Children.Add(toggle);
                body.Children.Add(slider);
            }
            void UpdateAdjustmentControls()
            {
                foreach (var item in fields)
                {
                    item.Value.IsEnabled = item.Toggle.IsChecked == true;
                }
            }
            if (!beautyOnly)
            {
                // Brightness is stored as a fraction and shown as a percentage, so 0.2 appears as
                // 20, within -50 to 50.
                AddAdjustment("brightness", StudioAdjustmentFields.Brightness, -50, 50,
                    initial.Brightness * 100f);
                AddAdjustment("contrast", StudioAdjustmentFields.Contrast, 50, 200,
                    initial.Contrast * 100f);
                AddAdjustment("saturation", StudioAdjustmentFields.Saturation, 0, 200,
                    initial.Saturation * 100f);
            }
            var reset = new Button { Content = PictureText("neutral") };
            // Checks every adjustment field and sets it to neutral (brightness 0, contrast and
            // saturation 100). It acts only on the entries in `fields`, not on the beauty sliders.
            reset.Click += (_, _) =>
            {
                foreach (var item in fields)
                {
                    item.Toggle.IsChecked = true;
                    item.Value.Value = item.Field == StudioAdjustmentFields.Brightness ? 0d : 100d;
                }
            };
            body.Children.Add(reset);
            (StudioSceneLayer Layer, CheckBox Toggle)[] targets = layers
                .Select(layer => (layer, new CheckBox
                {
                    Content = DisplayLayerName(layer),
                    IsChecked = layer == selected
                }))
                .ToArray();
            // Targets has one checkbox per layer in the captured snapshot, with only the edited
            // layer checked at first.
            var targetPanel = new StackPanel { Spacing = 4d };
            // "All" starts checked only when the scene has a single layer, since only the edited
            // layer is pre-checked.
            var all = new CheckBox
            {
                Content = PictureText("all"),
                IsChecked = targets.Length == 1
            };
            targetPanel.Children.Add(all);
            // This guard stops the feedback loop: checking "all" checks every target, and each of
            // those target events calls `UpdateTargetControls`, which would set "all" again.
            bool updatingSelection = false;
            all.Checked += (_, _) =>
            {
                if (updatingSelection) return;
                updatingSelection = true;
                foreach (var item in targets) item.Toggle.IsChecked = true;
                updatingSelection = false;
            };
            // Unchecking "all" returns to the starting state, where only the edited layer is a
            // target.
            all.Unchecked += (_, _) =>
            {
                if (updatingSelection) return;
                updatingSelection = true;
                StudioSceneLayer? editableSelection = selected;
                if (editableSelection != null)
                {
                    foreach (var item in targets)
                        item.Toggle.IsChecked = item.Layer == editableSelection;
                }
                updatingSelection = false;
            };
            // Keeps "all" in step with the individual checkboxes, so it is checked exactly when
            // every target is checked.
            void UpdateTargetControls()
            {
                if (updatingSelection) return;
                updatingSelection = true;
                all.IsChecked = targets.All(item => item.Toggle.IsChecked == true);
                updatingSelection = false;
            }
            foreach (var item in targets)
            {
                AutomationProperties.SetAutomationId(item.Toggle,
                    "StudioPictureTarget" + item.Layer.Source);
                item.Toggle.Checked += (_, _) => UpdateTargetControls();
                item.Toggle.Unchecked += (_, _) => UpdateTargetControls();
                targetPanel.Children.Add(item.Toggle);
            }
            body.Children.Add(new Expander
            {
                Header = PictureText("targets"),
                Content = targetPanel,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            });
            // The dialog and content sizes come from the current viewport together with the fixed
            // 640 and 480 values.
            DesktopDialogLayout dialogLayout = DesktopDialogLayout.ForViewport(
                XamlRoot.Size.Width, XamlRoot.Size.Height, 640d, 480d);
            var scroll = new ScrollViewer
            {
                Content = body,
                MaxHeight = dialogLayout.ContentHeight,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = beautyOnly ? L10n.L("beauty/title") : PictureText("title"),
                Content = scroll,
                PrimaryButtonText = PictureText("apply"),
                SecondaryButtonText = PictureText("reset_all"),
                CloseButtonText = L10n.L("common/cancel"),
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            DialogSizer.Apply(dialog, dialogLayout);
            dialog.Width = dialogLayout.DialogWidth;
            AutomationProperties.SetAutomationId(dialog,
                beautyOnly ? "StudioPictureBeauty" : "StudioPictureAdjustments");
            // Apply needs at least one target layer and, in colour mode, at least one checked
            // adjustment field.
            void UpdateApplyButton()
            {
                dialog.IsPrimaryButtonEnabled = targets.Any(item => item.Toggle.IsChecked == true)
                    && (beautyOnly || fields.Any(item => item.Toggle.IsChecked == true));
            }
            foreach (var item in targets)
            {
                item.Toggle.Checked += (_, _) => UpdateApplyButton();
                item.Toggle.Unchecked += (_, _) => UpdateApplyButton();
            }
            foreach (var item in fields)
            {
                item.Toggle.Checked += (_, _) => UpdateApplyButton();
                item.Toggle.Unchecked += (_, _) => UpdateApplyButton();
            }
            // Setting `_pickerOpen` makes the guard at the top reject another call while the
            // dialog is open. The `finally` block clears it on every exit.
            _pickerOpen = true;
            UpdateDraftAction();
            try
            {
                ContentDialogResult? result = await DialogHelper.ShowAsync(dialog, null);
                // Cancel, or any change in window state or the selected scene during the await,
                // discards the dialog's values.
                if (result == ContentDialogResult.None ||
                    _closed || _busy || _dragging || !_started || !_vm.IsDirectorMode ||
                    _sceneLibrary?.SelectedId != editedSceneId)
                {
                    return;
                }
                // "Reset all" calls `ResetAllPictureColors` and ignores the chosen targets and
                // field values.
                if (result == ContentDialogResult.Secondary)
                {
                    ResetAllPictureColors();
                    return;
                }
                StudioSceneLayer[] editableTargets = targets
                    .Where(item => item.Toggle.IsChecked == true)
                    .Select(item => item.Layer)
                    .ToArray();
                // The target layers were captured before the dialog opened. If any of them is no
                // longer in the draft, a "stale" toast is shown and nothing is applied.
                if (editableTargets.Any(layer => !_scene.Draft.Layers.Contains(layer)))
                {
                    _vm.ShowToast(PictureText("stale"), null);
                    return;
                }
                // Combines the checked fields' flags, so checking brightness and saturation gives
                // `Brightness | Saturation`.
                StudioAdjustmentFields editableFields = fields
                    .Where(item => item.Toggle.IsChecked == true)
                    .Aggregate(StudioAdjustmentFields.None,
                        (result, item) => result | item.Field);
                // In colour mode, `editableFields == 0` means no field is checked and there is
                // nothing to apply.
                if (editableTargets.Length == 0 || (!beautyOnly && editableFields == 0)) return;
                // Edits go into a separate editor seeded from the draft, so a rejected edit or
                // failed membership check leaves the scene unchanged.
                var editor = new StudioSceneEditor();
                editor.Edit(_scene.Draft);
                Guid[] ids = editableTargets.Select(layer => layer.RuntimeId).ToArray();
                if (beautyOnly)
                {
                    // This reverses the slider scaling: a strength of 50 becomes smoothing 0.3,
                    // and a warmth of -25 becomes -0.25.
                    var beauty = new PortraitBeautyRecipeV2
                    {
                        Smoothing = (float)(beautyStrength.Value * 0.006),
                        Lift = (float)(beautyLift.Value / 100d),
                        Warmth = (float)(beautyWarmth.Value / 100d),
                        Contrast = (float)(beautyContrast.Value / 100d),
                        Rosiness = (float)(beautyRosiness.Value / 100d)
                    };
                    // The membership check applies only when the resulting recipe is enabled. A
                    // recipe whose `Enabled` is false is applied without it.
                    if (beauty.Enabled &&
                        !_vm.RequireMembershipFeature(WindowsMembershipFeature.Beauty,
                            "pro/beauty_locked", null))
                    {
                        return;
                    }
                    if (!editor.ApplyPictureBeauty(ids, beauty))
                    {
                        return;
                    }
                }
                else
                {
                    // Reads the fields by position in the order they were added, and divides by
                    // 100 so that a contrast slider at 150 becomes 1.5.
                    var colorAdjustments = new StudioPrimaryAdjustments(
                        (float)fields[0].Value.Value / 100f,
                        (float)fields[1].Value.Value / 100f,
                        (float)fields[2].Value.Value / 100f);
                    // Neutral values (0, 1, 1) skip the membership check, so clearing adjustments
                    // is applied without it.
                    if (colorAdjustments != new StudioPrimaryAdjustments(0f, 1f, 1f)
                        && !_vm.RequireMembershipFeature(
                            WindowsMembershipFeature.Adjustment,
                            "pro/adjustment_locked", null))
                    {
                        return;
                    }
                    // A false return from the editor means nothing was applied, so the draft,
                    // history and view stay unchanged.
                    if (!editor.ApplyPictureAdjustments(ids, colorAdjustments, editableFields))
                    {
                        return;
                    }
                }
                // The edited draft is passed to `PushScene` before it is committed to `_scene`,
                // and then the draft view is shown and refreshed.
                PushScene(editor.Draft, false);
                _scene.Edit(editor.Draft);
                ShowDraft();
                RefreshDraft(true);
            }
            catch (Exception ex)
            {
                // Any failure while applying is logged and shown as a generic failure toast, and
                // the `finally` block still restores the picker state.
                Logger.Error("Studio", ex, "Picture adjustments were not applied");
                _vm.ShowToast(L10n.L("lut/status_failed"), null);
            }
            finally
            {
                _pickerOpen = false;
                UpdateDraftAction();
                // Runs on every exit path, including cancel, stale targets and failed checks,
                // after the draft action state has been updated.
                QueueIdleSynchronization();
            }
        }
    }
