/*
 * Shows a modal dialog for picking a picture look and strength for one scene layer, then applies
 * it to a chosen set of draft layers. It builds a gallery from a neutral card, the built-in looks
 * and any stored custom look on the layer, along with a strength slider and a target list. While
 * the dialog is open, _pickerOpen blocks a second dialog. Once it closes, the guards and the
 * selected scene are checked again before the draft is rewritten with PushScene and passed to
 * _scene.ApplyPictureLook. A separate helper stops replay, retrying once when cleanup is not
 * confirmed and merging both results.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using System.IO;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
	private async Task ShowPictureLookDialogAsync(int source)
	{
		// Returns without doing anything when the window is closed, busy, dragging, not started,
		// outside director mode, or already showing a picker.
		if (_closed || _busy || _dragging || _pickerOpen || !_started || !_vm.IsDirectorMode) return;
		// Only the first layer with this source serves as the reference for the starting selection
		// and strength.
		var selected = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);
		if (selected == null) return;
		// Kept so the result can be dropped if the user switches scenes while the dialog is open.
		Guid? sceneId = _sceneLibrary?.SelectedId;
		var layout = DesktopDialogLayout.ForViewport(((UIElement)this).XamlRoot.Size.Width, ((UIElement)this).XamlRoot.Size.Height, 760.0, 510.0);
		var panel = new StackPanel
		{
			Spacing = 10.0
		};
		panel.Children.Add(new TextBlock
		{
			Text = DisplayLayerName(selected),
			FontWeight = FontWeights.SemiBold,
			TextWrapping = TextWrapping.Wrap
		});
		panel.Children.Add(new TextBlock
		{
			Text = PictureText("look_scope"),
			TextWrapping = TextWrapping.Wrap,
			FontSize = 12.0
		});
		var transparent = new SolidColorBrush(Colors.Transparent);
		// The neutral card has an empty Id, which means no look; it disables the strength slider
		// and clears the look when applied.
		var neutral = new LutCardItem("", L10n.L("lut/neutral"), "", "", transparent, "lut_neutral_reference_v1.jpg", transparent, transparent, new Thickness(0.0));
		LutCardItem[] items = LutContractGenerated.BuiltinLooks
			.Select(look => new LutCardItem(look.Id, PictureLookName(look), "", "Preview/" + Path.GetFileName(look.PreviewFileName), transparent, "lut_neutral_reference_v1.jpg", transparent, transparent, new Thickness(0.0)))
			.Prepend(neutral)
			.ToArray();
		StudioPictureLook current = selected.Look;
		// A stored custom look on the layer is not among the built-ins, so it gets its own card to
		// stay selectable.
		if (current != null && StudioLookStore.IsStored(current.Id))
		{
			items = items.Append(new LutCardItem(current.Id, PictureLookName(selected), "", "", transparent, "lut_neutral_reference_v1.jpg", transparent, transparent, new Thickness(0.0))).ToArray();
		}
		// The gallery height is 0.48 of the content height, clamped to 80..244; for example, a
		// content height of 300 gives 144.
		var gallery = new GridView
		{
			SelectionMode = ListViewSelectionMode.Single,
			IsItemClickEnabled = false,
			Height = Math.Clamp(layout.ContentHeight * 0.48, 80.0, 244.0),
			ItemsSource = items
		};
		// The item template is parsed from XAML at runtime and binds each card's PreviewImage,
		// Name and AccessText.
		gallery.ItemTemplate = (DataTemplate)XamlReader.Load("<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">\r\n  <StackPanel Width=\"128\" Spacing=\"4\" Padding=\"4\">\r\n    <Image Source=\"{Binding PreviewImage}\" Height=\"66\" Stretch=\"UniformToFill\" />\r\n    <TextBlock Text=\"{Binding Name}\" TextWrapping=\"Wrap\" FontSize=\"12\" />\r\n    <TextBlock Text=\"{Binding AccessText}\" FontSize=\"10\" Foreground=\"{ThemeResource TextFillColorSecondaryBrush}\" />\r\n  </StackPanel>\r\n</DataTemplate>");
		AutomationProperties.SetAutomationId(gallery, "StudioPictureLookGallery");
		// Preselects the card matching the layer's look, or the neutral card when there is no look
		// or no card matches.
		gallery.SelectedItem = items.FirstOrDefault(item => item.Id == (selected.Look?.Id ?? "")) ?? neutral;
		panel.Children.Add(gallery);
		// Strength is stored as 0..1 and shown as 0..100; a layer without a look starts at 100.
		var strength = new Slider
		{
			Header = L10n.L("lut/strength"),
			Minimum = 0.0,
			Maximum = 100.0,
			StepFrequency = 1.0,
			Value = (selected.Look?.Strength ?? 1f) * 100f
		};
		// Strength only matters for a real look, so the slider is enabled only when the selected
		// card's Id is non-empty, both here and on each selection change.
		strength.IsEnabled = gallery.SelectedItem is LutCardItem { Id.Length: > 0 };
		AutomationProperties.SetAutomationId(strength, "StudioPictureLookStrength");
		panel.Children.Add(strength);
		gallery.SelectionChanged += (_, _) => strength.IsEnabled = gallery.SelectedItem is LutCardItem { Id.Length: > 0 };
		var targets = new ListView
		{
			SelectionMode = ListViewSelectionMode.Multiple,
			MaxHeight = 190.0
		};
		// Each draft layer becomes a target tagged with its layer; only the one whose RuntimeId
		// matches the selected layer starts selected.
		foreach (StudioSceneLayer layer in _scene.Draft.Layers)
		{
			var listViewItem = new ListViewItem
			{
				Content = DisplayLayerName(layer),
				Tag = layer
			};
			targets.Items.Add(listViewItem);
			if (layer.RuntimeId == selected.RuntimeId)
			{
				targets.SelectedItems.Add(listViewItem);
			}
		}
		var targetPanel = new StackPanel
		{
			Spacing = 4.0
		};
		var allButton = new Button
		{
			Content = PictureText("all")
		};
		allButton.Click += (_, _) => targets.SelectAll();
		targetPanel.Children.Add(allButton);
		targetPanel.Children.Add(targets);
		panel.Children.Add(new Expander
		{
			Header = PictureText("targets"),
			Content = targetPanel,
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalContentAlignment = HorizontalAlignment.Stretch
		});
		var dialog = new ContentDialog
		{
			XamlRoot = ((UIElement)this).XamlRoot,
			Title = L10n.L("lut/entry_title"),
			Content = new ScrollViewer
			{
				Content = panel,
				MaxHeight = layout.ContentHeight,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto
			},
			PrimaryButtonText = PictureText("apply"),
			SecondaryButtonText = PictureText("reset_all"),
			CloseButtonText = L10n.L("common/cancel"),
			HorizontalContentAlignment = HorizontalAlignment.Stretch
		};
		DialogSizer.Apply(dialog, layout);
		dialog.Width = layout.DialogWidth;
		AutomationProperties.SetAutomationId(dialog, "StudioPictureLookDialog");
		// Apply starts enabled because the selected layer is preselected, and it turns off
		// whenever the target selection becomes empty.
		targets.SelectionChanged += (_, _) => dialog.IsPrimaryButtonEnabled = targets.SelectedItems.Count > 0;
		// The finally block always resets this flag.
		_pickerOpen = true;
		UpdateDraftAction();
		try
		{
			ContentDialogResult? result = await DialogHelper.ShowAsync(dialog);
			// Cancel, or any state change while the dialog was open (including a scene switch),
			// discards the choice.
			if (result == ContentDialogResult.None || _closed || _busy || _dragging || !_started || !_vm.IsDirectorMode || _sceneLibrary?.SelectedId != sceneId)
			{
				return;
			}
			if (result == ContentDialogResult.Secondary)
			{
				// Reset all ignores the gallery, strength and target choices.
				ResetAllPictureColors();
				return;
			}
			if (gallery.SelectedItem is not LutCardItem card)
			{
				return;
			}
			if (card.Id.Length != 0 && !_vm.CanUseDirectorLook(card.Id))
			{
				_vm.ShowToast(L10n.L("lut/pro_required"), null);
				return;
			}
			// Targets come from tags captured when the dialog was built, so each is checked by
			// RuntimeId against the live draft; if any is missing, the whole apply is aborted.
			StudioSceneLayer[] layers = targets.SelectedItems.Cast<ListViewItem>().Select(item => (StudioSceneLayer)item.Tag).ToArray();
			if (layers.Length == 0 || layers.Any(layer => !_scene.Draft.Layers.Any(live => live.RuntimeId == layer.RuntimeId)))
			{
				_vm.ShowToast(PictureText("stale"), null);
				return;
			}
			// Neutral maps to null, which clears the look. Otherwise the slider value is scaled
			// back, for example 75 becomes 0.75, and the display name is kept only when the same
			// look is reapplied.
			StudioPictureLook look = card.Id.Length == 0 ? null : new StudioPictureLook(card.Id, (float)strength.Value / 100f)
			{
				DisplayName = selected.Look?.Id == card.Id ? selected.Look.DisplayName : null
			};
			var ids = layers.Select(layer => layer.RuntimeId).ToHashSet();
			// The draft is rewritten first, then the same ids and look go to ApplyPictureLook; the
			// view refreshes only if that call returns true.
			PushScene(_scene.Draft with
			{
				Layers = _scene.Draft.Layers.Select(layer => ids.Contains(layer.RuntimeId) ? layer with { Look = look } : layer).ToArray()
			}, false);
			if (_scene.ApplyPictureLook(ids.ToArray(), look))
			{
				ShowDraft();
				RefreshDraft(true);
			}
		}
		catch (Exception ex)
		{
			// Failures are logged and shown as a toast instead of escaping the async method.
			Logger.Error("Studio", ex, "Picture look was not applied");
			_vm.ShowToast(L10n.L("lut/status_failed"), null);
		}
		finally
		{
			// Runs on every exit, including the early returns.
			_pickerOpen = false;
			UpdateDraftAction();
			QueueIdleSynchronization();
		}
	}

	/// <summary>
	/// Returns at once when the first stop is confirmed; otherwise it logs the reason and tries
	/// exactly once more.
	/// </summary>
	private static async Task<StudioReplayStopResult> StopReplayConfirmedAsync(StudioSession owner, string reason)
	{
		var cleanup = await owner.StopReplayWithResultAsync();
		if (cleanup.IsConfirmed) return cleanup;
		Logger.Log("SmartDegrade", $"Program replay cleanup retry reason={reason}; encoder={cleanup.Encoder}; failure={cleanup.Failure?.GetType().Name ?? "none"}");
		var retry = await owner.StopReplayWithResultAsync();
		// The buffer counts as detached only if both attempts detached it, and as active if either
		// saw it active; the retry's failure takes precedence.
		return retry with {
		BufferDetached = cleanup.BufferDetached && retry.BufferDetached,
		BufferWasActive = cleanup.BufferWasActive || retry.BufferWasActive,
		Failure = retry.Failure ?? cleanup.Failure };
	}
}
