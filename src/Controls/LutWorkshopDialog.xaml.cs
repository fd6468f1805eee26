/*
 * Runs the LUT workshop dialog of the sidebar panel. It handles choosing a comparison scene,
 * setting strength directly or from a preset, and toggling favorites. It also loads and updates
 * the online catalog and gates the import and plan actions through the view model. Most handlers
 * fall back to initial.Id when no LUT is selected. SynchronizeLutDialogControls copies view-model
 * state into the controls while SynchronizingControls is set, so the strength handler does not
 * write that value back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel
{
    /// <summary>
    /// True only when the look is the selected one and also appears among the initial cards.
    /// </summary>
    private bool IsSelectedInitialLook(LutBuiltinLook look) =>
        look.Id == _selectedLutId && initialCards.Any(card => card.Id == look.Id);

    /// <summary>
    /// First() throws on an empty sequence, so this needs at least one initial card.
    /// </summary>
    private bool IsFirstInitialLook(LutBuiltinLook look) =>
        look.Id == initialCards.First().Id;

    /// <summary>
    /// Loads the configured catalog on a worker thread and then the downloaded shortcuts. Any
    /// failure only sets the not-published status, and only while the workshop is still open.
    /// </summary>
    private async Task LoadOnlineCatalogForDialogAsync()
    {
        try
        {
            onlineCatalog = await Task.Run(OnlineLutCatalog.LoadConfigured);
            await LoadDownloadedLutShortcutsAsync();
        }
        catch
        {
            if (!workshopClosed) catalogStatus.Text = L10n.L("lut/catalog_not_published");
        }
    }

    private async void OnCatalogCheckClick(object sender, RoutedEventArgs e)
    {
        catalogCheck.IsEnabled = false;
        catalogStatus.Text = L10n.L("lut/catalog_checking");
        try
        {
            // Reuses a catalog loaded earlier and loads one on a worker thread only if none exists
            // yet. The button stays disabled for the whole attempt and is re-enabled in finally,
            // even after a failure.
            var catalog = onlineCatalog ??= await Task.Run(OnlineLutCatalog.LoadConfigured);
            await catalog.UpdateAsync();
            await LoadDownloadedLutShortcutsAsync();
            catalogStatus.Text = L10n.L("lut/catalog_downloaded");
        }
        catch
        {
            catalogStatus.Text = L10n.L("lut/catalog_not_published");
        }
        finally
        {
            catalogCheck.IsEnabled = true;
        }
    }

    /// <summary>
    /// Stores the load task in downloadedLoad, so repeated expansions await the same load instead
    /// of starting a new one.
    /// </summary>
    private async void OnCatalogExpanding(Expander sender, ExpanderExpandingEventArgs args) =>
        await (downloadedLoad ??= LoadOnlineCatalogForDialogAsync());

    private bool IsCurrentSceneItem(ComboBoxItem item) =>
        string.Equals(item.Tag as string, _lutDialogSceneId, StringComparison.Ordinal);

    private void OnLutDialogSceneChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores selections whose item has no string Tag.
        if ((scenePicker.SelectedItem as ComboBoxItem)?.Tag is not string sceneId) return;
        _lutDialogSceneId = sceneId;
        UpdateLutDialogComparison(_selectedLutId ?? initial.Id);
    }

    private void OnLutStrengthChanged(object sender, RangeBaseValueChangedEventArgs args)
    {
        // While SynchronizingControls is set, the value came from the view model and is not pushed
        // back. The label updates either way, so 42.6 shows as "43%".
        if (!SynchronizingControls && ViewModel is not null)
            ViewModel.LutStrength = args.NewValue;
        strengthValue.Text = $"{args.NewValue:F0}%";
    }

    private void OnStrengthPresetChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only items whose Tag is a double move the slider. Setting Value raises
        // OnLutStrengthChanged, which passes the preset on to the view model.
        if (strengthPreset.SelectedItem is ComboBoxItem { Tag: double presetValue })
            strength.Value = presetValue;
    }

    private void UpdateFavoriteButton()
    {
        favoriteButton.Content = FavoriteLutIds.Contains(_selectedLutId ?? initial.Id)
            ? L10n.L("lut/favorite_remove")
            : L10n.L("lut/favorite_add");
    }

    private void OnFavoriteClick(object sender, RoutedEventArgs e)
    {
        ToggleFavoriteLut(_selectedLutId ?? initial.Id);
        UpdateFavoriteButton();
    }

    private void OnWorkshopImportClick(object sender, RoutedEventArgs args)
    {
        // Without the custom LUT unlock, this shows the Pro nudge anchored on the import button
        // and does not import.
        if (ViewModel?.IsCustomLutUnlocked != true)
        {
            NudgeWorkshopPro(importButton, null, true);
            return;
        }
        OnImportLutClick(sender, args);
    }

    private void OnWorkshopPlanClick(object sender, RoutedEventArgs e)
    {
        // Only when the view model returns a plan focus does this set _openProAfterWorkshop and
        // hide the active dialog.
        _workshopPlanFocus = ViewModel?.OpenPlanPageFromGate(_workshopGateNotice);
        if (!_workshopPlanFocus.HasValue) return;
        _openProAfterWorkshop = true;
        _activeLutDialog?.Hide();
    }

    private void SynchronizeLutDialogControls()
    {
        SynchronizingControls = true;
        try
        {
            strength.Value = ViewModel?.LutStrength ?? 100;
            strengthValue.Text = $"{strength.Value:F0}%";
            // Strength and its preset can be edited only when editing is allowed and a draft
            // exists.
            strength.IsEnabled = ViewModel?.CanEditLut == true && ViewModel.HasLutDraft;
            strengthPreset.IsEnabled = strength.IsEnabled;
            neutralButton.IsEnabled = ViewModel?.CanEditLut == true;
            applyButton.IsEnabled = ViewModel?.CanApplyLutDraft == true;
            cancelButton.IsEnabled = ViewModel?.CanCancelLutDraft == true;
            // While a gate notice is shown, the hint keeps its text instead of showing the LUT
            // status.
            if (_lutDialogHint is not null && _workshopGateNotice is null)
                _lutDialogHint.Text = LutStatus;
            UpdateFavoriteButton();
        }
        finally { SynchronizingControls = false; }
    }
}
