/*
 * Builds and runs a director-mode dialog where the user picks a color look for a scene layer, sets
 * its strength and chooses which layers receive it. The choices are then applied to the draft
 * scene. The look can be neutral, a built-in look, or the look already stored on the layer. After
 * the dialog closes, the method rechecks window state and the scene-library selection, so nothing
 * is applied if either changed while the dialog was open. The file also holds a replay-stop helper
 * that retries once and merges both attempts, two transition-block enums, and a record struct that
 * groups what a single-link program presentation carries.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{
    private async Task ShowPictureColorDialogAsync(int source)
    {
        // _pickerOpen is part of this guard and is set before the dialog is shown, so a second
        // picker cannot open over the first.
        if (_closed || _busy || _dragging || _pickerOpen || !_started || !_vm.IsDirectorMode) return;
        var selected = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);
        if (selected is null) return;
        // The selection is captured now and compared after the dialog closes; if the library
        // selection moved in between, the apply is abandoned.
        var expectedSelectionId = _sceneLibrary?.SelectedId;
        var layout = DesktopDialogLayout.ForViewport(
            XamlRoot.Size.Width, XamlRoot.Size.Height, 760, 510);
        var content = new StackPanel { Spacing = 10 };
        content.Children.Add(new TextBlock
        {
            Text = DisplayLayerName(selected),
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap
        });
        content.Children.Add(new TextBlock
        {
            Text = PictureText("look_scope"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        });
        var transparent = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        // An empty Id means "no look" throughout: it disables the strength slider and produces a
        // null look on apply.
        var neutralCard = new LutCardItem(
            "",
            L10n.L("lut/neutral"),
            "",
            "",
            transparent,
            "lut_neutral_reference_v1.jpg",
            transparent,
            transparent,
            new Thickness(0));
        var cards = LutContractGenerated.BuiltinLooks
            .Select(look => new LutCardItem(
                look.Id,
                L10n.L($"lut/{look.Id}"),
                "",
                "",
                transparent,
                "lut_neutral_reference_v1.jpg",
                transparent,
                transparent,
                new Thickness(0)))
            .Prepend(neutralCard)
            .ToArray();
        var currentLook = selected.Look;
        // A stored look gets its own card so it can be reselected; its Id is checked against the
        // store rather than assumed to exist.
        if (currentLook is not null && StudioLookStore.IsStored(currentLook.Id))
        {
            cards = cards.Append(new LutCardItem(
                currentLook.Id,
                PictureLookName(selected),
                "",
                "",
                transparent,
                "lut_neutral_reference_v1.jpg",
                transparent,
                transparent,
                new Thickness(0))).ToArray();
        }
        // The gallery takes 48% of the content height, clamped to 80..244: a content height of 400
        // gives 192, and 600 gives 288, which clamps to 244.
        var gallery = new GridView
        {
            SelectionMode = ListViewSelectionMode.Single,
            IsItemClickEnabled = false,
            Height = Math.Clamp(layout.ContentHeight * 0.48, 80, 244),
            ItemsSource = cards,
            ItemTemplate = (DataTemplate)XamlReader.Load(
                """
                <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
                  <StackPanel Width="128" Spacing="4" Padding="4">
                    <Image Source="{Binding PreviewImage}" Height="66" Stretch="UniformToFill" />
                    <TextBlock Text="{Binding Name}" TextWrapping="Wrap" FontSize="12" />
                    <TextBlock Text="{Binding AccessText}" FontSize="10" Foreground="{ThemeResource TextFillColorSecondaryBrush}" />
                  </StackPanel>
                </DataTemplate>
                """)
        };
        AutomationProperties.SetAutomationId(gallery, "StudioPictureLookGallery");
        // A null current look maps to "", which matches the neutral card; an Id with no matching
        // card also falls back to neutral. FirstOrDefault takes the earliest card whose Id
        // matches.
        gallery.SelectedItem = cards.FirstOrDefault(card =>
            string.Equals(card.Id, currentLook?.Id ?? "", StringComparison.Ordinal)) ?? neutralCard;
        content.Children.Add(gallery);
        // Strength is kept as a 0..1 fraction but shown as 0..100; with no current look the slider
        // starts at 100.
        var strength = new Slider
        {
            Header = L10n.L("lut/strength"),
            Minimum = 0,
            Maximum = 100,
            StepFrequency = 1,
            Value = (currentLook?.Strength ?? 1f) * 100f
        };
        // Strength has no meaning without a look, so the slider is enabled only when the selected
        // card has a non-empty Id.
        strength.IsEnabled = gallery.SelectedItem is LutCardItem { Id.Length: > 0 };
        AutomationProperties.SetAutomationId(strength, "StudioPictureLookStrength");
        content.Children.Add(strength);
        gallery.SelectionChanged += (_, _) => strength.IsEnabled =
            gallery.SelectedItem is LutCardItem card && card.Id.Length > 0;
        var targets = new ListView
        {
            SelectionMode = ListViewSelectionMode.Multiple,
            MaxHeight = 190
        };
        foreach (var layer in _scene.Draft.Layers)
        {
            var item = new ListViewItem { Content = DisplayLayerName(layer), Tag = layer };
            targets.Items.Add(item);
            // Matching on RuntimeId pre-checks the layer the dialog was opened for, so Apply
            // starts enabled.
            if (layer.RuntimeId == selected.RuntimeId) targets.SelectedItems.Add(item);
        }
        var targetPanel = new StackPanel { Spacing = 4 };
        var all = new Button { Content = PictureText("all") };
        all.Click += (_, _) => targets.SelectAll();
        targetPanel.Children.Add(all);
        targetPanel.Children.Add(targets);
        content.Children.Add(new Expander
        {
            Header = PictureText("targets"),
            Content = targetPanel,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        });
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = L10n.L("lut/entry_title"),
            Content = new ScrollViewer
            {
                Content = content,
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
        // Apply is disabled whenever no target layer is checked.
        targets.SelectionChanged += (_, _) =>
            dialog.IsPrimaryButtonEnabled = targets.SelectedItems.Count > 0;
        _pickerOpen = true;
        UpdateDraftAction();
        ContentDialogResult? result;
        try
        {
            result = await DialogHelper.ShowAsync(dialog);
            // None covers Cancel and a dismissed dialog; the state flags are rechecked because the
            // window may have changed during the await.
            if (result == ContentDialogResult.None ||
                _closed || _busy || _dragging || !_started || !_vm.IsDirectorMode ||
                _sceneLibrary?.SelectedId != expectedSelectionId) return;
            if (result == ContentDialogResult.Secondary)
            {
                // Reset ignores the gallery and target choices entirely.
                ResetAllPictureColors();
                return;
            }
            if (gallery.SelectedItem is not LutCardItem picked) return;
            // Only non-empty Ids go through the entitlement check, so returning to neutral is
            // never blocked here.
            if (picked.Id.Length > 0 && !_vm.CanUseDirectorLook(picked.Id))
            {
                _vm.ShowToast(L10n.L("lut/pro_required"));
                return;
            }
            var targetLayers = targets.SelectedItems.Cast<ListViewItem>()
                .Select(item => (StudioSceneLayer)item.Tag!).ToArray();
            // The draft may have changed while the dialog was open, so every chosen layer must
            // still be present in it; otherwise nothing is applied.
            if (targetLayers.Length == 0 ||
                targetLayers.Any(layer => !_scene.Draft.Layers.Contains(layer)))
            {
                _vm.ShowToast(PictureText("stale"));
                return;
            }
            // The slider value is converted back to a fraction (75 becomes 0.75). DisplayName is
            // carried over only when the same look Id is reapplied.
            var look = picked.Id.Length == 0 ? null :
                new StudioPictureLook(picked.Id, (float)strength.Value / 100)
                {
                    DisplayName = currentLook?.Id == picked.Id
                        ? currentLook.DisplayName
                        : null
                };
            var ids = targetLayers.Select(layer => layer.RuntimeId).ToHashSet();
            // Only target layers receive the new look; every other layer keeps its existing Look.
            var desired = _scene.Draft with
            {
                Layers = _scene.Draft.Layers.Select(layer => layer with
                {
                    Look = ids.Contains(layer.RuntimeId) ? look : layer.Look
                }).ToArray()
            };
            // The desired draft is pushed first; the draft is shown and refreshed only when
            // ApplyPictureLook reports success.
            PushScene(desired, false);
            if (_scene.ApplyPictureLook(ids.ToArray(), look))
            {
                ShowDraft();
                RefreshDraft(true);
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and reported as a toast, and the finally block still runs.
            Logger.Error("Studio", ex, "Picture look was not applied");
            _vm.ShowToast(L10n.L("lut/status_failed"));
        }
        finally
        {
            // This also runs on every early return, so the picker flag is always cleared and idle
            // synchronization is always queued.
            _pickerOpen = false;
            UpdateDraftAction();
            QueueIdleSynchronization();
        }
    }

    /// <summary>Stops replay and retries once when the first stop is not
    /// confirmed, merging the buffer state and failure of both attempts.</summary>
    internal static async Task<StudioReplayStopResult> StopReplayForCleanupAsync(StudioSession owner, string reason)
    {
        var first = await owner.StopReplayWithResultAsync();
        // A confirmed first stop is returned as-is, without a retry.
        if (first.IsConfirmed) return first;
        Logger.Log("SmartDegrade",
            $"Program replay cleanup retry reason={reason}; encoder={first.Encoder}; failure={first.Failure?.GetType().Name ?? "none"}");
        var retry = await owner.StopReplayWithResultAsync();
        // The buffer counts as detached only if both attempts detached it, and as active if either
        // attempt saw it active. The retry's failure wins when present. Example: first (detached
        // true, active true, failure X) and retry (detached false, active false, no failure) merge
        // to detached false, active true, failure X.
        return retry with
        {
            BufferDetached = first.BufferDetached && retry.BufferDetached,
            BufferWasActive = first.BufferWasActive || retry.BufferWasActive,
            Failure = retry.Failure ?? first.Failure
        };
    }

    /// <summary>
    /// None means no block; each other member names the program activity that is blocking the
    /// transition.
    /// </summary>
    internal enum SingleViewTransitionBlock
    {
        None,
        ProgramReplay,
        ProgramAutoHighlight
    }

    /// <summary>
    /// None means no block; each other member names the runtime condition that is blocking the
    /// transition.
    /// </summary>
    internal enum SingleLinkRuntimeTransitionBlock
    {
        None,
        OutputOwner,
        SourceTransition
    }
}

/// <summary>
/// Being a readonly record struct, it compares by value across all five members; the two service
/// members compare by reference unless those types define their own equality.
/// </summary>
internal readonly record struct SingleLinkProgramPresentation(
    string DisplayName,
    AndroidPhoneSourceStatus Status,
    AndroidPhoneSourceService PhoneSource,
    PhoneAIControlService PhoneControl,
    SingleLinkProgramTransformSnapshot Transform);
