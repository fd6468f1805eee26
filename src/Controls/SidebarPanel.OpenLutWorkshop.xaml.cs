using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using SelvoNor.Lut;
#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
#endif

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel
{
#if WINDOWS
    private async void OpenLutWorkshop_Click(object sender, RoutedEventArgs e)
    {
        const string perfCategory = "WorkshopPerf";
        Logger.Log(perfCategory, "phase=click");
        var openingClock = Stopwatch.StartNew();
        IReadOnlyList<LutCardItem> initialCards = LutAllCards
            .OrderByDescending(look => look.Id == _selectedLutId)
            .ThenByDescending(look => look.Id == System.Linq.Enumerable.First(LutAllCards).Id)
            .ThenBy(look => look.Name)
            .ToList();
        bool workshopClosed = false;
        OnlineLutCatalog? onlineCatalog = null;
        StackPanel downloaded = new() { Spacing = 8 };
        TextBlock catalogStatus = new()
        {
            Text = L10n.L("lut/online_user_click"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Opacity = 0.72,
        };
        Button catalogCheck = new() { Content = L10n.L("lut/catalog_update") };
        Border catalogPanel = new()
        {
            Child = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new TextBlock { Text = L10n.L("lut/online_catalog"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold },
                    new TextBlock
                    {
                        Text = L10n.L("lut/online_privacy"),
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 11,
                        Opacity = 0.72,
                    },
                    new Button { Content = L10n.L("lut/online_consent"), IsEnabled = false },
                    catalogCheck,
                    catalogStatus,
                    downloaded,
                },
            },
            Padding = new Thickness(10),
        };
        Task? downloadedLoad = null;
        async Task LoadDownloadedAsync()
        {
            if (onlineCatalog == null)
            {
                return;
            }
            IReadOnlyList<OnlineLutAsset> downloadedLooks = await Task.Run(onlineCatalog.CachedAssets);
            if (workshopClosed)
            {
                return;
            }
            downloaded.Children.Clear();
            if (downloadedLooks.Count == 0)
            {
                return;
            }
            downloaded.Children.Add(new TextBlock
            {
                Text = L10n.L("lut/remote_downloaded"),
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            });
            StackPanel people = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
            foreach (OnlineLutAsset look in downloadedLooks)
            {
                StackPanel content = new() { Spacing = 4, MaxWidth = 180 };
                content.Children.Add(new TextBlock
                {
                    Text = look.Title(MainViewModel.OnlineLutLocale()),
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                });
                content.Children.Add(new TextBlock
                {
                    Text = look.Goal(MainViewModel.OnlineLutLocale()),
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 11,
                });
                Button button = new()
                {
                    Content = content,
                    IsEnabled = ViewModel?.CanEditLut ?? false,
                };
                button.Click += async (_, _) =>
                {
                    try
                    {
                        await ViewModel!.SelectRemoteLutAsync(look.AssetId);
                        LutDialogHint.Text = L10n.L("status_lut_loaded", look.AssetId);
                    }
                    catch
                    {
                        LutDialogHint.Text = L10n.L("status_lut_conversion_unavailable", ViewModel?.LutStatus ?? "");
                    }
                };
                people.Children.Add(button);
            }
            downloaded.Children.Add(new ScrollViewer
            {
                Content = people,
                HorizontalScrollMode = ScrollMode.Enabled,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            });
        }
        async Task LoadCatalogAsync()
        {
            try
            {
                OnlineLutCatalog loadedCatalog = await Task.Run(OnlineLutCatalog.LoadConfigured);
                onlineCatalog = loadedCatalog;
                await LoadDownloadedAsync();
            }
            catch
            {
                if (!workshopClosed)
                {
                    catalogStatus.Text = L10n.L("lut/catalog_not_published");
                }
            }
        }
        catalogCheck.Click += async (_, _) =>
        {
            catalogCheck.IsEnabled = false;
            catalogStatus.Text = L10n.L("lut/catalog_checking");
            try
            {
                if (onlineCatalog == null)
                {
                    OnlineLutCatalog configuredCatalog = await Task.Run(OnlineLutCatalog.LoadConfigured);
                    onlineCatalog = configuredCatalog;
                }
                await onlineCatalog.UpdateAsync();
                await LoadDownloadedAsync();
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
        };

        ComboBox scenePicker = new()
        {
            Width = 180,
        };
        foreach (string sceneId in LutApplicationScene.All)
        {
            scenePicker.Items.Add(new ComboBoxItem { Content = L10n.L(sceneId), Tag = sceneId });
        }
        scenePicker.SelectedItem = scenePicker.Items
            .OfType<ComboBoxItem>()
            .FirstOrDefault(item => string.Equals(item.Tag as string, _lutDialogSceneId, StringComparison.Ordinal));
        LutBuiltinLook initial = LutContractGenerated.BuiltinLooks
            .FirstOrDefault(look => look.Id == _selectedLutId && initialCards.Any(card => card.Id == look.Id))
            ?? LutContractGenerated.BuiltinLooks.First(look => look.Id == initialCards.First().Id);
        scenePicker.SelectionChanged += (_, _) =>
        {
            if (scenePicker.SelectedItem is ComboBoxItem sceneItem
                && sceneItem.Tag is string sceneTag)
            {
                _lutDialogSceneId = sceneTag;
                UpdateLutDialogComparison(_selectedLutId ?? initial.Id);
            }
        };
        bool synchronizingControls = false;
        TextBlock strengthValue = new() { MinWidth = 52 };
        Slider strength = new() { Minimum = 0, Maximum = 100, Width = 170, StepFrequency = 1 };
        ComboBox strengthPreset = new()
        {
            Items =
            {
                new ComboBoxItem { Content = L10n.L("lut_strength_0"), Tag = 0d },
                new ComboBoxItem { Content = L10n.L("lut_strength_25"), Tag = 25d },
                new ComboBoxItem { Content = L10n.L("lut_strength_50"), Tag = 50d },
                new ComboBoxItem { Content = L10n.L("lut_strength_75"), Tag = 75d },
                new ComboBoxItem { Content = L10n.L("lut_strength_100"), Tag = 100d },
            },
            SelectedIndex = 4,
            Width = 100,
        };
        strengthPreset.SelectionChanged += (_, _) =>
        {
            if (strengthPreset.SelectedItem is ComboBoxItem presetItem
                && presetItem.Tag is double value)
            {
                strength.Value = value;
            }
        };
        strength.ValueChanged += (_, args) =>
        {
            if (!synchronizingControls && ViewModel is not null)
            {
                ViewModel.LutStrength = args.NewValue;
            }
            strengthValue.Text = $"{args.NewValue:F0}%";
        };
        Button favoriteButton = new();
        void UpdateFavoriteButton()
        {
            favoriteButton.Content = FavoriteLutIds.Contains(_selectedLutId ?? initial.Id)
                ? L10n.L("lut/favorite_remove")
                : L10n.L("lut/favorite_add");
        }
        favoriteButton.Click += (_, _) =>
        {
            ToggleFavoriteLut(_selectedLutId ?? initial.Id);
            UpdateFavoriteButton();
        };
        // Built-ins stay browseable after a paid tier expires; only personal
        // import remains a real entitlement.
        Button importButton = new() { Content = L10n.L("import_button_content") };
        Button neutralButton = new() {
            Content = L10n.L("lut_neutral"), IsEnabled = false
        };
        Button applyButton = new() { Content = L10n.L("button_apply"), IsEnabled = false };
        Button cancelButton = new() { Content = L10n.L("button_cancel"), IsEnabled = false };
        importButton.Click += (s, args) => {
            if (ViewModel?.IsCustomLutUnlocked != true) {
                NudgeWorkshopPro(importButton, null, true);
                return;
            }
            OnImportLutClick(s, args);
        };
        neutralButton.Click += OnNeutralLutClick;
        applyButton.Click += OnApplyLutClick;
        cancelButton.Click += OnCancelLutClick;
        HyperlinkButton workshopHint = new() { Content = L10n.L("lut_hint_preview") };
        workshopHint.Click += (_, _) =>
        {
            _workshopPlanFocus = ViewModel?.OpenPlanPageFromGate(_workshopGateNotice);
            if (!_workshopPlanFocus.HasValue)
            {
                return;
            }
            _openProAfterWorkshop = true;
            _activeLutDialog?.Hide();
        };
        void RefreshName() {
            synchronizingControls = true;
            try
            {
                strength.Value = ViewModel?.LutStrength ?? 100;
                strengthValue.Text = $"{strength.Value:F0}%";
                strength.IsEnabled = (ViewModel?.CanEditLut ?? false)
                    && ViewModel!.HasLutDraft;
                strengthPreset.IsEnabled = strength.IsEnabled;
                neutralButton.IsEnabled = ViewModel?.CanEditLut ?? false;
                applyButton.IsEnabled = ViewModel?.CanApplyLutDraft ?? false;
                cancelButton.IsEnabled = ViewModel?.CanCancelLutDraft ?? false;
                // A Plan cross-link owns this sentence until Workshop closes;
                // ordinary state changes keep the latest LUT status.
                if (_lutDialogHint is not null && _workshopGateNotice is null)
                {
                    _lutDialogHint.Text = LutStatus;
                }
                UpdateFavoriteButton();
            }
            finally
            {
                synchronizingControls = false;
            }
        }
        const double workshopContentWidth = 992;
        const double workshopContentHeight = 680;
        var ownerRoot = XamlRoot ?? throw new InvalidOperationException("LUT workshop needs an owning XamlRoot.");
        DesktopDialogLayout initialLayout = DesktopDialogLayout.ForViewport(
            ownerRoot.Size.Width, ownerRoot.Size.Height,
            workshopContentWidth, workshopContentHeight);
        StackPanel controls = new()
        {
            Spacing = 10,
            Padding = new Thickness(14),
            VerticalAlignment = VerticalAlignment.Top,
            Width = initialLayout.WorkshopHasDetailColumn ? 280 : double.NaN,
            Children =
            {
                    { new TextBlock { Text = L10n.L("lut_scene_header"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold } },
                    scenePicker,
                    { new TextBlock { Text = L10n.L("preset_builtin"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold } },
                    favoriteButton,
                    { new TextBlock { Text = L10n.L("lut_strength_header"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold } },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children = { strength, strengthValue, strengthPreset },
                    },
                    { new TextBlock { Text = L10n.L("lut_import_hint_long"), TextWrapping = TextWrapping.Wrap, FontSize = 11, Opacity = .74 } },
                    importButton,
                    workshopHint,
                    neutralButton,
                    applyButton,
                    cancelButton,
                    catalogPanel,
            },
        };
        LutDialogHint.Text = LutStatus;

        Border detailCard = new()
        {
            Child = initialLayout.WorkshopHasDetailColumn ? controls : null,
            Style = (Style)Application.Current.Resources["CardPanelStyle"],
            Padding = new Thickness(18),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        ScrollViewer controlsScroll = new()
        {
            Content = detailCard,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalAlignment = VerticalAlignment.Top,
            Visibility = initialLayout.WorkshopHasDetailColumn ? Visibility.Visible : Visibility.Collapsed,
        };
        ScrollViewer narrowScroll = new()
        {
            Content = initialLayout.WorkshopHasDetailColumn ? null : controls,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            MaxHeight = Math.Min(220.0, initialLayout.ContentHeight * 0.45),
        };
        Expander details = new()
        {
            Header = LutDialogHint.Text,
            Content = narrowScroll,
            Visibility = initialLayout.WorkshopHasDetailColumn ? Visibility.Collapsed : Visibility.Visible,
            Margin = new Thickness(14, 0, 14, 8),
        };
        Grid root = new()
        {
            ColumnDefinitions =
            {
                    { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                    { new ColumnDefinition { Width = new GridLength(initialLayout.WorkshopHasDetailColumn ? 306 : 0) } },
            },
            ColumnSpacing = initialLayout.WorkshopHasDetailColumn ? 16 : 0,
            RowDefinitions =
            {
                    { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                    { new RowDefinition { Height = GridLength.Auto } },
            },
            Width = initialLayout.ContentWidth,
            Height = initialLayout.ContentHeight,
        };
        ApplyLutDialogChrome(root, initial.Id);
        root.Children.Add(controlsScroll);
        Grid.SetColumn(controlsScroll, 1);
        root.Children.Add(details);
        Grid.SetRow(details, 1);
        Grid.SetColumnSpan(details, 2);
        details.IsExpanded = false;
        UpdateLutDialogComparison(_selectedLutId ?? initial.Id);
        root.Loaded += (_, _) =>
            Logger.Log(perfCategory, $"phase=mounted elapsed_ms={openingClock.Elapsed.TotalMilliseconds:F1}");
        // Online look-dev must not run just because this control sits in the
        // sidebar. Expanding its details is the explicit user intent; the
        // in-flight task is shared.
        details.Expanding += async (_, _) => await (downloadedLoad ??= LoadCatalogAsync());

        ContentDialog dialog = new()
        {
            XamlRoot = ownerRoot,
            Title = L10n.L("preset_workshop_title"),
            Content = root,
            CloseButtonText = L10n.L("button_close"),
        };
        _activeLutDialog = dialog;
        bool? hasDetailColumn = null;
        void ApplyWorkshopLayout()
        {
            if (workshopClosed)
            {
                return;
            }
            DesktopDialogLayout layout = DesktopDialogLayout.ForViewport(
                ownerRoot.Size.Width, ownerRoot.Size.Height,
                workshopContentWidth, workshopContentHeight);
            root.Width = layout.ContentWidth;
            root.Height = layout.ContentHeight;
            DialogSizer.Apply(dialog, layout.DialogWidth, Math.Min(480, layout.DialogWidth));
            narrowScroll.MaxHeight = Math.Min(220, layout.ContentHeight * .45);
            if (hasDetailColumn == layout.WorkshopHasDetailColumn)
            {
                return;
            }
            hasDetailColumn = layout.WorkshopHasDetailColumn;
            detailCard.Child = null;
            narrowScroll.Content = null;
            if (layout.WorkshopHasDetailColumn)
            {
                controls.Width = 280;
                detailCard.Child = controls;
                controlsScroll.Visibility = Visibility.Visible;
                details.Visibility = Visibility.Collapsed;
                root.ColumnDefinitions[1].Width = new GridLength(306);
                root.ColumnSpacing = 16;
            }
            else
            {
                // Controls own the full second-row width; the details
                // ScrollViewer is the vertical fallback and no row clips.
                controls.Width = double.NaN;
                narrowScroll.Content = controls;
                controlsScroll.Visibility = Visibility.Collapsed;
                details.Visibility = Visibility.Visible;
                root.ColumnDefinitions[1].Width = new GridLength(0);
                root.ColumnSpacing = 0;
            }
        }
        void OnOwnerRootChanged(XamlRoot sender, XamlRootChangedEventArgs args) => ApplyWorkshopLayout();
        ownerRoot.Changed += OnOwnerRootChanged;

        _refreshWorkshopControls = RefreshName;
        RefreshName();
        ApplyWorkshopLayout();
        await dialog.ShowAsync();
        workshopClosed = true;
        ownerRoot.Changed -= OnOwnerRootChanged;
        if (ReferenceEquals(_activeLutDialog, dialog))
        {
            _activeLutDialog = null;
            _refreshWorkshopControls = null;
            _lutDialogGrid = null;
        }
    }
#endif
}
