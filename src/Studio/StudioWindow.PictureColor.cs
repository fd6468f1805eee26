/*
 * Shows a modal dialog that edits either the primary colour adjustments (brightness, contrast,
 * saturation) or the portrait beauty recipe of one or more scene layers. The chosen values are
 * applied to a copy of the draft scene. The dialog is built from the selected layer's current
 * values and offers a checkbox for each layer as a target. While it is open, _pickerOpen is set
 * and the draft action is refreshed. After it closes, the window state and scene profile are
 * checked again, any selected layer that no longer matches the live draft aborts the edit, and a
 * StudioSceneEditor applies the change. The edited draft is then pushed, shown and refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{
    /// <summary>
    /// With beautyOnly set, shows the preset picker and five beauty sliders; otherwise shows the
    /// three checkable adjustment sliders. Either way, the result is applied to the layers whose
    /// target checkbox is ticked when the dialog closes.
    /// </summary>
    private async System.Threading.Tasks.Task ShowPictureAdjustmentsAsync(int source, bool beautyOnly = false)
    {
        // Does nothing while the window is closed, busy, dragging, already showing a picker, not
        // started, or outside director mode.
        if (_closed || _busy || _dragging || _pickerOpen || !_started || !_vm.IsDirectorMode)
            return;
        // Takes the first draft layer with this source; if none exists, no dialog is shown.
        var selected = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);
        if (selected is null) return;
        // The profile id is kept so that a profile switch made while the dialog was open can be
        // detected after it closes.
        var profileBeforeOpen = _sceneLibrary?.SelectedId;
        // A snapshot of the layers at open time; the target checkboxes and the stale check below
        // refer to these exact instances.
        var layers = _scene.Draft.Layers.ToArray();
        // A layer without primary adjustments starts from neutral: brightness 0, contrast 1,
        // saturation 1.
        var current = selected.PrimaryAdjustments
                      ?? new StudioPrimaryAdjustments(0f, 1f, 1f);
        var body = new StackPanel { Spacing = 12 };
        body.Children.Add(new TextBlock
        {
            Text = DisplayLayerName(selected),
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.WrapWholeWords
        });
        body.Children.Add(new TextBlock
        {
            Text = PictureText("scope"),
            TextWrapping = TextWrapping.WrapWholeWords,
            FontSize = 12
        });
        // The beauty sliders are always created, but they are only added to the dialog in beauty
        // mode.
        var beautyRecipe = selected.EffectiveBeautyRecipe;
        ComboBox? estheticPreset = null;
        bool updatingEstheticPreset = false;
        // Smoothing is shown on a 0–100 scale by dividing by 0.006, so a smoothing of 0.3 shows as
        // 50 and 100 maps back to 0.6.
        Slider? beautyStrength = new()
        {
            Minimum = 0,
            Maximum = 100,
            StepFrequency = 1,
            Value = System.Math.Round(beautyRecipe.Smoothing / 0.006)
        };
        // Lift, warmth, contrast and rosiness are shown as hundredths, e.g. a warmth of -0.25
        // shows as -25.
        Slider? beautyLift = new()
        {
            Minimum = 0,
            Maximum = 100,
            StepFrequency = 1,
            Value = System.Math.Round(beautyRecipe.Lift * 100f)
        };
        Slider? beautyWarmth = new()
        {
            Minimum = -100,
            Maximum = 100,
            StepFrequency = 1,
            Value = System.Math.Round(beautyRecipe.Warmth * 100f)
        };
        Slider? beautyContrast = new()
        {
            Minimum = -100,
            Maximum = 100,
            StepFrequency = 1,
            Value = System.Math.Round(beautyRecipe.Contrast * 100f)
        };
        Slider? beautyRosiness = new()
        {
            Minimum = 0,
            Maximum = 100,
            StepFrequency = 1,
            Value = System.Math.Round(beautyRecipe.Rosiness * 100f)
        };
        if (beautyOnly)
        {
            body.Children.Add(new TextBlock
            {
                Text = L10n.L("beauty/scope"),
                TextWrapping = TextWrapping.WrapWholeWords,
                FontSize = 12
            });
            body.Children.Add(new TextBlock
            {
                Text = L10n.L("beauty/note"),
                TextWrapping = TextWrapping.WrapWholeWords,
                FontSize = 12
            });
            // One choice is built per preset, carrying its id, localised name and recipe.
            var beautyChoices = PortraitBeautyPresetsV2.All.Select(value =>
                new BeautyChoice(value.Id, L10n.L(value.ResourceKey), value.Recipe)).ToArray();
            // Preselects the first preset the layer matches; if none matches, SelectedValue is
            // null and nothing is selected.
            estheticPreset = new ComboBox
            {
                Header = L10n.L("beauty/title"),
                ItemsSource = beautyChoices,
                DisplayMemberPath = nameof(BeautyChoice.Name),
                SelectedValuePath = nameof(BeautyChoice.Id),
                SelectedValue = beautyChoices.FirstOrDefault(
                    value => selected.MatchesPortraitBeautyPreset(value.Id))?.Id
            };
            updatingEstheticPreset = false;
            AutomationProperties.SetAutomationId(estheticPreset,
                "StudioPictureBeautyPreset");
            // Choosing a preset copies its recipe into the five sliders with the same scaling used
            // at open.
            estheticPreset.SelectionChanged += (_, _) =>
            {
                // The flag blocks re-entry while the sliders are being set, and the handler
                // ignores a cleared selection.
                if (updatingEstheticPreset ||
                    estheticPreset.SelectedItem is not BeautyChoice preset)
                    return;
                updatingEstheticPreset = true;
                beautyStrength.Value = System.Math.Round(
                    preset.Recipe.Smoothing / 0.006f);
                beautyLift.Value = System.Math.Round(preset.Recipe.Lift * 100d);
                beautyWarmth.Value = System.Math.Round(preset.Recipe.Warmth * 100d);
                beautyContrast.Value = System.Math.Round(preset.Recipe.Contrast * 100d);
                beautyRosiness.Value = System.Math.Round(preset.Recipe.Rosiness * 100d);
                updatingEstheticPreset = false;
            };
            body.Children.Add(estheticPreset);

            // Tags a beauty slider for UI automation, gives it a localised header and appends it
            // to the dialog body.
            void AddEstheticSlider(string label, Slider control, string automationId)
            {
                AutomationProperties.SetAutomationId(control, automationId);
                control.Header = L10n.L(label);
                control.HorizontalAlignment = HorizontalAlignment.Stretch;
                body.Children.Add(control);
            }
            AddEstheticSlider("beauty/strength", beautyStrength,
                "StudioPictureBeautyStrength");
            AddEstheticSlider("beauty/lift", beautyLift, "StudioPictureBeautyLift");
            AddEstheticSlider("beauty/warmth", beautyWarmth,
                "StudioPictureBeautyWarmth");
            AddEstheticSlider("beauty/contrast", beautyContrast,
                "StudioPictureBeautyContrast");
            AddEstheticSlider("beauty/rosiness", beautyRosiness,
                "StudioPictureBeautyRosiness");
            string beautyStatus;
            // A disabled recipe reads as off regardless of the runtime state. Otherwise the
            // layer's beauty state chooses the message, and any state not listed falls to
            // waiting_face.
            if (!beautyRecipe.Enabled)
                beautyStatus = "off";
            else switch (_pictureBeauty.State(source))
            {
                case PortraitBeautyState.Unsupported:
                    beautyStatus = "unsupported";
                    break;
                case PortraitBeautyState.Error:
                    beautyStatus = "unavailable";
                    break;
                case PortraitBeautyState.Active:
                    beautyStatus = "active";
                    break;
                default:
                    beautyStatus = "waiting_face";
                    break;
            }
            body.Children.Add(new TextBlock
            {
                Text = L10n.L("beauty/" + beautyStatus),
                TextWrapping = TextWrapping.WrapWholeWords,
                FontSize = 12
            });
        }
        // Each entry links a field's checkbox and slider to its flag; the reset button and the
        // apply path index these entries 0, 1 and 2 in the order they are added below.
        var fields = new List<(CheckBox, Slider, StudioAdjustmentFields)>();
        void Add(string label, StudioAdjustmentFields field,
            double minimum, double maximum, double value)
        {
            // Slider values are whole hundredths of the stored value, rounded on open.
            var slider = new Slider
            {
                Minimum = minimum,
                Maximum = maximum,
                StepFrequency = 1,
                Value = System.Math.Round(value)
            };
            // Field checkboxes start unticked, so a field is only applied if the user ticks it.
            var check = new CheckBox { Content = PictureText(label) };
            body.Children.Add(check);
            body.Children.Add(slider);
            fields.Add((check, slider, field));
        }
        if (!beautyOnly)
        {
            // Brightness spans -0.5 to 0.5, contrast 0.5 to 2.0, and saturation 0 to 2.0, each
            // shown times 100.
            Add("brightness", StudioAdjustmentFields.Brightness,
                -50, 50, current.Brightness * 100);
            Add("contrast", StudioAdjustmentFields.Contrast,
                50, 200, current.Contrast * 100);
            Add("saturation", StudioAdjustmentFields.Saturation,
                0, 200, current.Saturation * 100);
        }
        // The neutral button only moves sliders; it leaves target and field checkboxes as they
        // are.
        var reset = new Button { Content = PictureText("neutral") };
        reset.Click += (_, _) =>
        {
            // In beauty mode, the sliders take the selected preset's recipe, or the first preset's
            // recipe when nothing is selected.
            if (beautyOnly)
            {
                ((estheticPreset.SelectedItem as BeautyChoice)?.Recipe ??
                 PortraitBeautyPresetsV2.All.First().Recipe).Apply(
                    beautyStrength, beautyLift, beautyWarmth,
                    beautyContrast, beautyRosiness);
                return;
            }
            // In adjustment mode, the sliders are set to 0, 100 and 100.
            var neutral = new StudioPrimaryAdjustments(0f, 1f, 1f);
            fields[0].Item2.Value = System.Math.Round(neutral.Brightness * 100);
            fields[1].Item2.Value = System.Math.Round(neutral.Contrast * 100);
            fields[2].Item2.Value = System.Math.Round(neutral.Saturation * 100);
        };
        body.Children.Add(reset);

        // One checkbox per layer, ticked only for the layer the dialog was opened on and labelled
        // via BuildScope.
        var targets = layers.Select(item =>
        {
            var check = new CheckBox
            {
                Content = BuildScope(item),
                IsChecked = ReferenceEquals(item, selected)
            };
            AutomationProperties.SetAutomationId(check,
                "StudioPictureTarget" + item.Source);
            // TargetSelected and TargetCleared are local functions declared further down; C#
            // allows them to be used before their declaration.
            check.Checked += TargetSelected;
            check.Unchecked += TargetCleared;
            return (item, check);
        }).ToArray();
        var targetList = new StackPanel { Spacing = 4 };
        // The all box starts ticked only when there is a single layer, which is then the selected
        // one.
        var all = new CheckBox
        {
            Content = PictureText("all"),
            IsChecked = targets.Length == 1
        };
        targetList.Children.Add(all);
        // Stops the per-layer checkboxes from feeding back while all toggles them in bulk.
        var updatingSelection = false;
        // Ticking all ticks every target, and unticking it clears every target; the draft action
        // is refreshed once afterwards.
        all.Checked += (_, _) =>
        {
            if (updatingSelection) return;
            updatingSelection = true;
            foreach (var item in targets) item.Item2.IsChecked = true;
            updatingSelection = false;
            UpdateDraftAction();
        };
        all.Unchecked += (_, _) =>
        {
            if (updatingSelection) return;
            updatingSelection = true;
            foreach (var item in targets) item.Item2.IsChecked = false;
            updatingSelection = false;
            UpdateDraftAction();
        };

        // Lists each layer's checkbox under the all box, in draft layer order.
        foreach (var item in targets)
        {
            AutomationProperties.SetAutomationId(
                item.Item2, "StudioPictureTarget" + item.Item1.Source);
            item.Item2.Checked += TargetSelected;
            item.Item2.Unchecked += TargetCleared;
            targetList.Children.Add(item.Item2);
        }
        body.Children.Add(new Expander
        {
            Header = PictureText("targets"),
            Content = targetList,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        });
        // The dialog and its scrollable content are sized from the current window viewport through
        // DesktopDialogLayout.
        var viewportForLayout = XamlRoot;
        var pictureLayout = DesktopDialogLayout.ForViewport(
            viewportForLayout.Size.Width, viewportForLayout.Size.Height, 640d, 480d);
        var scroll = new ScrollViewer
        {
            Content = body,
            MaxHeight = pictureLayout.ContentHeight,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        // Apply is the primary result and reset-all the secondary result; cancel closes with
        // ContentDialogResult.None.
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
        DialogSizer.Apply(dialog, pictureLayout);
        dialog.Width = pictureLayout.DialogWidth;
        AutomationProperties.SetAutomationId(dialog,
            beautyOnly ? "StudioPictureBeauty" : "StudioPictureAdjustments");
        void TargetSelected(object s, RoutedEventArgs e) => TargetStateChanged();
        void TargetCleared(object s, RoutedEventArgs e) => TargetStateChanged();
        // Any target or field checkbox toggle refreshes the draft action.
        void TargetStateChanged()
        {
            UpdateDraftAction();
        }
        foreach (var pair in targets)
        {
            pair.Item2.Checked += TargetSelected;
            pair.Item2.Unchecked += TargetCleared;
        }
        foreach (var field in fields)
        {
            field.Item1.Checked += TargetSelected;
            field.Item1.Unchecked += TargetCleared;
        }
        // Marks a picker as open before the first await, so a second call is rejected by the guard
        // at the top until finally clears it.
        _pickerOpen = true;
        UpdateDraftAction();
        try
        {
            var result = await DialogHelper.ShowAsync(dialog);
            // Cancel or dismissal changes nothing.
            if (result == ContentDialogResult.None)
                return;
            // The window conditions are checked again after the await. The edit is also dropped if
            // the scene profile changed: with no library, any profile id recorded at open counts
            // as a change; otherwise any difference in the selected id does.
            if (_closed || _busy || _dragging || !_started || !_vm.IsDirectorMode ||
                (_sceneLibrary is null
                    ? profileBeforeOpen.HasValue
                    : _sceneLibrary.SelectedId != profileBeforeOpen))
                return;
            // Reset-all ignores the sliders and targets in this dialog.
            if (result == ContentDialogResult.Secondary)
            {
                ResetAllPictureColors();
                return;
            }
            var selectedLayers = targets
                .Where(item => item.Item2.IsChecked == true)
                .Select(item => item.Item1)
                .ToArray();
            // A ticked layer is stale when no live draft layer is both the same instance and has
            // the same RuntimeId, for example after the draft was replaced while the dialog was
            // open.
            if (selectedLayers.Any(item =>
                _scene.Draft.Layers.All(live =>
                    live.RuntimeId != item.RuntimeId ||
                    !ReferenceEquals(live, item))))
            {
                _vm.ShowToast(PictureText("stale"), null);
                return;
            }
            // Combines the flags of the ticked fields with OR; in beauty mode the list is empty,
            // so the result stays None.
            var checkedFields = fields.Where(field =>
                 field.Item1.IsChecked == true)
                .Aggregate(StudioAdjustmentFields.None,
                    (result, item) => result | item.Item3);
            // Nothing happens without a target, or in adjustment mode without at least one ticked
            // field.
            if (selectedLayers.Length == 0 ||
                (!beautyOnly && checkedFields == StudioAdjustmentFields.None))
                return;
            // The edit is made on an editor copy of the draft, and _scene only receives it once
            // the apply call succeeds.
            var editor = new StudioSceneEditor();
            editor.Edit(_scene.Draft);
            var ids = selectedLayers.Select(layer => layer.RuntimeId).ToArray();
            if (beautyOnly)
            {
                // Reverses the open-time scaling: a strength of 50 gives smoothing 0.3, and a lift
                // of 40 gives 0.4.
                var beauty = new PortraitBeautyRecipeV2
                {
                    Smoothing = (float)(beautyStrength!.Value * 0.006),
                    Lift = (float)(beautyLift!.Value / 100d),
                    Warmth = (float)(beautyWarmth!.Value / 100d),
                    Contrast = (float)(beautyContrast!.Value / 100d),
                    Rosiness = (float)(beautyRosiness!.Value / 100d)
                };
                // The membership check applies only to an enabled recipe.
                if (beauty.Enabled && !_vm.RequireMembershipFeature(
                        WindowsMembershipFeature.Beauty, "pro/beauty_locked"))
                    return;
                if (!editor.ApplyPictureBeauty(ids, beauty))
                    return;
            }
            else
            {
                // Divides each slider by 100, e.g. contrast 150 gives 1.5; fields[0], fields[1]
                // and fields[2] are brightness, contrast and saturation.
                var adjustment = new StudioPrimaryAdjustments(
                    (float)fields[0].Item2.Value / 100f,
                    (float)fields[1].Item2.Value / 100f,
                    (float)fields[2].Item2.Value / 100f);
                // A fully neutral adjustment needs no membership feature; the ticked field mask is
                // passed along with the values.
                if (adjustment != new StudioPrimaryAdjustments(0f, 1f, 1f) &&
                    !_vm.RequireMembershipFeature(
                        WindowsMembershipFeature.Adjustment,
                        "pro/adjustment_locked"))
                    return;
                if (!editor.ApplyPictureAdjustments(
                    ids, adjustment, checkedFields)) return;
            }
            // The edited draft is pushed first, then taken into _scene, displayed and refreshed.
            PushScene(editor.Draft, false);
            _scene.Edit(editor.Draft);
            ShowDraft();
            RefreshDraft(true);
        }
        catch (System.Exception exception)
        {
            // Failures while waiting for or applying the dialog are logged and reported with a
            // toast instead of being rethrown.
            Logger.Error("Studio", exception,
                "Picture adjustments were not applied");
            _vm.ShowToast(L10n.L("lut/status_failed"), null);
        }
        finally
        {
            // Runs on every exit path, including the early returns, so the picker flag is always
            // cleared and the draft action and idle synchronisation are updated.
            _pickerOpen = false;
            UpdateDraftAction();
            QueueIdleSynchronization();
        }
    }
}
