/*
 * Handles LUT favorites and the LUT workshop grid for the sidebar panel. A favorite toggle goes
 * through the view model when user data is account scoped; otherwise it is saved in a locally
 * stored comma list and the bindings refresh. The workshop refresh highlights the selected
 * built-in LUT card and can swap the grid's cards for the current category.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Text;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using SelvoNor.Lut;
using SelvoNor.Services;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel
{

    private void OnUserDataRefreshClick(object sender, RoutedEventArgs e) => ViewModel?.RefreshUserData();

    private void ToggleFavoriteLut(string id)
    {
        // For account-scoped data, the toggle is passed to the view model without awaiting it, and
        // local settings stay unchanged; with no context, nothing happens.
        if (ViewModel?.UserDataState.AccountScoped == true)
        {
            if (ViewModel.UserDataState.Context is { } context)
                _ = ViewModel.ToggleUserDataFavoriteAsync(context, id);
            return;
        }
        var favorites = FavoriteLutIds;
        // Add returns false when the id is already present, so a second toggle removes it.
        if (!favorites.Add(id)) favorites.Remove(id);
        // Ordinal sorting keeps the stored text stable regardless of insertion order, e.g.
        // {"b","a"} is saved as "a,b".
        AppSettings.Instance.Set("LutFavoriteIds",
            string.Join(',', favorites.OrderBy(value => value, StringComparer.Ordinal)));
        SafeUpdateBindings();
    }

    private void OnBrowseFavoriteLutsClick(object sender, RoutedEventArgs e)
    {
        // The flag is set before the workshop handler runs, so it is already in place during that
        // call.
        _openFavoriteLuts = true;
        OpenLutWorkshop_Click(sender, e);
    }

    private void RefreshWorkshopCards(bool resetItems = false)
    {
        // If ViewModel is null, each card is compared against null.
        foreach (var card in LutAllCards)
            card.SetSelected(card.Id == ViewModel?.SelectedBuiltinLutId, _accentBrush, _transparentBrush);
        // Without resetItems, only the highlighting changes and the grid keeps its current list.
        if (_lutDialogGrid is null || !resetItems) return;
        // Any category not listed here, including null, falls back to all cards.
        _lutDialogGrid.ItemsSource = _lutDialogCategory switch
        {
            "game" => LutGameCards,
            "creative" => LutCreativeCards,
            "live_commerce" => LutLiveCards,
            "ecommerce" => LutEcommerceCards,
            "favorites" => LutFavoriteCards,
            _ => (IReadOnlyList<LutCardItem>)LutAllCards
        };
    }
}
