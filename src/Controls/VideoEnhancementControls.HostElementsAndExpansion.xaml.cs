/*
 * Exposes parts of the enhancement panel to its host, builds the panel's summary text, and manages
 * the look (LUT) card's strings and view-model wiring. Which module and card sections are expanded
 * lives in static sets, shared by every instance. Those sets are read once from
 * SidebarExpansionStore under "enh.<group>.<id>" keys and written back one module or card at a
 * time. Slider assists are attached once and kept in _sliderAssists, so RefreshSliderAssists can
 * update them all later. View-model property changes reach RefreshLutCard directly on the UI
 * thread, or through the dispatcher from other threads.
 */
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.ComponentModel;
using System.Linq;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl, Microsoft.UI.Xaml.Markup.IComponentConnector
{
    /// <summary>
    /// GPU 系列の表示名。ブランド語があれば書式に差し込む。
    /// </summary>
    private static string FamilyLabel(GpuFamilyKind family)
    {
        // Example: with a non-empty brand, the family's resource string is formatted with the
        // brand as its argument. With an empty brand, the same key is looked up with no argument.
        string base_ = GpuCapabilityPolicy.FamilyResourceKey(family);
        string brand = GpuCapabilityPolicy.FamilyBrand(family);
        return brand.Length > 0 ? L10n.L(base_, brand) : L10n.L(base_);
    }

    internal bool FlatSections { get; set; }

    /// <summary>
    /// These read-only properties hand named XAML elements to other code, so it can place, show or
    /// read them without touching the generated fields.
    /// </summary>
    internal Microsoft.UI.Xaml.Controls.Border CompareCardElement => CompareCard;

    internal Microsoft.UI.Xaml.Controls.Border RecordingCardElement => RecordingCard;
    internal Microsoft.UI.Xaml.Controls.Border VcamCardElement => VcamCard;
    internal Microsoft.UI.Xaml.Controls.Border ConnectionGuideCardElement => ConnectionGuideCard;
    internal Microsoft.UI.Xaml.Controls.Border TroubleshootCardElement => TroubleshootCard;
    internal Microsoft.UI.Xaml.Controls.StackPanel MoreEffectsHostElement => MoreEffectsHost;
    internal Microsoft.UI.Xaml.Controls.Border BeautyCardElement => BeautyCard;
    internal Microsoft.UI.Xaml.Controls.StackPanel BeautyBodyElement => BeautyBody;
    internal Microsoft.UI.Xaml.Controls.TextBlock RecordingSummaryElement => RecordingSummaryText;
    internal Microsoft.UI.Xaml.Controls.StackPanel ConnectionGuideBodyElement => ConnectionGuideBody;

    /// <summary>
    /// スクリーンショットのサイズ選択で選ばれている項目の表示名。
    /// </summary>
    internal string SnapshotSummary()
    {
        // Returns the Enhanced option's content when that radio is checked, and the Source
        // option's content in every other case, even when neither is checked. Content that is not
        // a string yields an empty string.
        return (ScreenshotSizeEnhancedRadio.IsChecked == true
            ? ScreenshotSizeEnhancedRadio.Content as string
            : ScreenshotSizeSourceRadio.Content as string) ?? string.Empty;
    }

    /// <summary>
    /// 表示中なら文言と状態を反映し直す。
    /// </summary>
    internal void ReapplyLayout()
    {
        // Before the control is loaded this does nothing, so strings and state are only pushed
        // into a live visual tree.
        if (!IsLoaded) return;
        ApplyLocalizedStrings();
        SyncUiFromState();
    }

    /// <summary>
    /// 美肌の設定 View を元の親から外し、美肌カードの本体へ移す。
    /// 注記と「開く」ボタンは隠す。
    /// </summary>
    internal void AdoptBeautySettings(UIElement settings)
    {
        BeautyNoteText.Visibility = Visibility.Collapsed;
        BeautyOpenButton.Visibility = Visibility.Collapsed;
        // A XAML element can have only one parent, so the view is detached from its current parent
        // before it is added to BeautyBody.
        SidebarReparent.Detach(settings);
        BeautyBody.Children.Add(settings);
    }

    /// <summary>
    /// カードを美肌カードの直後に入れる。美肌カードが無いときは
    /// エフェクト一覧の終わりに入れる。
    /// </summary>
    internal void InsertAfterBeauty(UIElement card)
    {
        // Example: if BeautyCard sits at index 2, the card goes in at index 3. If BeautyCard is
        // not among the children, IndexOf gives -1 and the card is appended at Count.
        int beauty = MoreEffectsHost.Children.IndexOf(BeautyCard);
        MoreEffectsHost.Children.Insert(
            beauty < 0 ? MoreEffectsHost.Children.Count : beauty + 1, card);
    }
}

partial class VideoEnhancementControls
{
    /// <summary>
    /// 画づくり節の見出しに出す状態語（オフ、またはプリセット名と有効な項目数）。
    /// </summary>
    internal string SectionSummary()
    {
        var state = PreviewVideoEnhancement.CurrentUserState;
        // When global enhancement is off, the header shows only the "off" word, whatever the
        // preset or module flags say.
        if (!state.GlobalEnabled)
        {
            return L10n.L("sidebar/ia/off");
        }
        // IsModuleOn is used as the predicate, so this counts the module IDs whose flag is on in
        // the current state. Example: 3 of 7 modules on gives 3.
        int on = ModuleIds.Count(state.IsModuleOn);
        return L10n.L(
            "win/sidebar/summary/enhance_on",
            PresetLabel((PreviewVideoEnhancement.PresetKind)state.Preset),
            on);
    }

    // ────────────────────────────────────────────────────────────────
    // 見た目の状態（展開状態の保管）
    // ────────────────────────────────────────────────────────────────

    private static string ExpansionKey(string group, string id) => "enh." + group + "." + id;

    /// <summary>
    /// Loads at most once, because s_expansionLoaded is static. After that the in-memory sets are
    /// the source of truth, and the Persist methods write single entries back.
    /// </summary>
    private static void EnsureExpansionLoaded()
    {
        if (s_expansionLoaded) return;
        s_expansionLoaded = true;
        foreach (var module in ModuleIds)
        {
            // Each module keeps two independent flags: "mod" for its own section and "more" for
            // its extra options. Example key: "enh.mod.<module>".
            if (SidebarExpansionStore.IsExpanded(ExpansionKey("mod", module))) s_expanded.Add(module);
            if (SidebarExpansionStore.IsExpanded(ExpansionKey("more", module))) s_moreExpanded.Add(module);
        }
        // Only these nine card names are restored into s_extraExpanded. A card missing from this
        // list starts collapsed after a restart, even if PersistCardExpansion stored it.
        foreach (var card in new[]
        {
            "BeautyCard", "CompareCard", "RecordingCard", "VcamCard", "DisplayCard",
            "PerfDetailCard", "ConnectionGuideCard", "TroubleshootCard", "MyRecipesCard",
        })
        {
            if (SidebarExpansionStore.IsExpanded(ExpansionKey("card", card))) s_extraExpanded.Add(card);
        }
        // 「強さ」と見た目カードはそれぞれ独自のキーで保管する。
        s_strengthExpanded = SidebarExpansionStore.IsExpanded("enh.strength");
        // This key has the same form ExpansionKey("card", "LutCard") would produce, but the value
        // goes into its own flag, not into s_extraExpanded.
        s_lutExpanded = SidebarExpansionStore.IsExpanded("enh.card.LutCard");
    }

    /// <summary>
    /// Both of the module's flags are written from the sets on every call, so the caller updates
    /// s_expanded or s_moreExpanded first.
    /// </summary>
    private static void PersistModuleExpansion(string module)
    {
        SidebarExpansionStore.Set(ExpansionKey("mod", module), s_expanded.Contains(module));
        SidebarExpansionStore.Set(ExpansionKey("more", module), s_moreExpanded.Contains(module));
    }

    /// <summary>
    /// Stores the card's membership in s_extraExpanded under "enh.card.&lt;cardName&gt;". Call it
    /// after the set has changed.
    /// </summary>
    private static void PersistCardExpansion(string cardName)
    {
        SidebarExpansionStore.Set(ExpansionKey("card", cardName), s_extraExpanded.Contains(cardName));
    }

    /// <summary>
    /// 現在のプリセットの既定値からベースラインを作る。失敗時は既定の状態。
    /// </summary>
    private static EnhancementUserState PresetBaseline()
    {
        // Rebuilt from the current state on every call, so the baseline follows preset changes. If
        // building throws, the default EnhancementUserState is used instead of breaking the slider
        // display.
        var c = PreviewVideoEnhancement.CurrentUserState;
        try
        {
            return PreviewVideoEnhancement.BuildPresetUserState((PreviewVideoEnhancement.PresetKind)c.Preset, c);
        }
        catch
        {
            return new EnhancementUserState();
        }
    }

    /// <summary>
    /// Guarded by _slidersAttached, so repeated calls do not attach handlers twice. Every assist
    /// goes into _sliderAssists, which RefreshSliderAssists walks.
    /// </summary>
    private void AttachSliderAssists()
    {
        if (_slidersAttached) return;
        _slidersAttached = true;

        // プリセット基準からの差を併記する補助つきスライダー。
        void Attach(Slider s, TextBlock t, Func<EnhancementUserState, float> f)
            => _sliderAssists.Add(JDSliderAssist.AttachPercent(s, t, () => f(PresetBaseline()), 0.01, 100d, null, null, this));
        // The baseline lambda runs PresetBaseline each time the assist asks for it, not once here,
        // so the shown difference tracks the preset in force at that moment.
        Attach(DenoiseSlider, DenoiseValueText, state => state.CleanDenoise);
        Attach(DebandSlider, DebandValueText, state => state.CleanDeband);
        // The sliders are numbered from 1 and the state weights from 0, so slider N reads weight
        // N-1.
        Attach(CleanLayer1Slider, CleanLayer1ValueText, s => s.CleanLayer0Weight);
        Attach(CleanLayer2Slider, CleanLayer2ValueText, s => s.CleanLayer1Weight);
        Attach(CleanLayer3Slider, CleanLayer3ValueText, s => s.CleanLayer2Weight);
        Attach(SharpnessSlider, SharpnessValueText, state => state.DetailSharpness);
        Attach(AntiRingingSlider, AntiRingingValueText, state => state.DetailAntiRinging);
        Attach(SecondSharpnessSlider, SecondSharpnessValueText, state => state.SecondPassSharpness);
        Attach(SecondAntiRingingSlider, SecondAntiRingingValueText, state => state.SecondPassAntiRinging);
        Attach(HudProtectSlider, HudProtectValueText, state => state.HudTextProtection);
        Attach(SkinProtectSlider, SkinProtectValueText, state => state.SkinProtection);
        Attach(PictureAutoAmountSlider, PictureAutoAmountValueText, state => state.PictureAutoAmount);
        Attach(HighlightProtectSlider, HighlightProtectValueText, state => state.HighlightProtect);
        Attach(ChromaKeepSlider, ChromaKeepValueText, state => state.ChromaKeep);
        Attach(NeutralBalanceSlider, NeutralBalanceValueText, state => state.NeutralBalance);
        Attach(LumaKeepSlider, LumaKeepValueText, state => state.LumaKeep);
        Attach(LocalCompressionSlider, LocalCompressionValueText, state => state.LocalCompression);
        Attach(TemporalStabilitySlider, TemporalStabilityValueText, state => state.TemporalStability);

        // 0 を中立とする正負のスライダー。
        void AttachSigned(Slider s, TextBlock t, Func<EnhancementUserState, float> f)
            => _sliderAssists.Add(JDSliderAssist.AttachPercent(
                s, t, () => f(PresetBaseline()), 0.01, 100d, 0d, null, this));
        // AttachSigned differs from Attach only in passing 0d as the sixth argument to
        // AttachPercent.
        AttachSigned(ShadowLiftSlider, ShadowLiftValueText, state => state.ShadowLift);
        AttachSigned(ClaritySlider, ClarityValueText, state => state.Clarity);
        AttachSigned(VibranceSlider, VibranceValueText, state => state.Vibrance);
        AttachSigned(HueShiftSlider, HueShiftValueText, state => state.HueShift);

        // 分割位置と LUT の強さはパーセント表示。
        const double Step = 0.01;
        const double Max = 100.0;
        // The split position uses a fixed baseline of 0.5 instead of a preset value.
        _sliderAssists.Add(JDSliderAssist.AttachPercent(
            SplitPositionSlider, SplitPositionValueText, () => 0.5, Step, Max, null, null, this));
        // LUT strength uses a fixed baseline of 100 and passes 1 and 1 where the other sliders
        // pass Step and Max.
        _sliderAssists.Add(JDSliderAssist.AttachPercent(
            LutStrengthSlider, LutStrengthValueText, () => 100, 1, 1, null, null, this));

        // 強さの行の先頭に項目名のラベルを置く。
        var masterLabel = JDStyles.WithStyle(new TextBlock { Text = MasterStrengthLabel.Text }, "JDFieldLabelTextStyle");
        // The label is created here and put first in StrengthBody. It is also kept in
        // _masterStrengthRowLabel, so its text can be copied again when strings change.
        StrengthBody.Children.Insert(0, masterLabel);
        _masterStrengthRowLabel = masterLabel;
        // The master strength slider uses a fixed baseline of 1 and a label assist instead of a
        // value text block.
        _sliderAssists.Add(JDSliderAssist.AttachWithLabel(
            MasterStrengthSlider, masterLabel,
            () => 1, Step, Max, null, null, this));
    }

    private TextBlock? _masterStrengthRowLabel;

    /// <summary>強さの項目名と各スライダーの補助表示を更新する。</summary>
    private void RefreshSliderAssists()
    {
        // Stays null until AttachSliderAssists has run, so a refresh before then only updates the
        // assists.
        if (_masterStrengthRowLabel != null)
        {
            _masterStrengthRowLabel.Text = MasterStrengthLabel.Text;
        }
        foreach (var assist in _sliderAssists) assist.Refresh();
    }

    /// <summary>
    /// The event is static, so its subscribers get requests from every instance of this control.
    /// </summary>
    public static event Action? OpenLightStudioRequested;

    // ────────────────────────────────────────────────────────────────
    // 見た目（ルック LUT）カード
    // ────────────────────────────────────────────────────────────────

    private static string LutName(string id)
    {
        // Looks up a built-in look by id. Its display key has dots turned into slashes to form the
        // resource key, for example "a.b" becomes "a/b". An id with no built-in look is shown as
        // the id itself.
        var look = LutContractGenerated.BuiltinLooks
            .FirstOrDefault(candidate => candidate.Id == id);
        return look is null
            ? id
            : L10n.L(look.DisplayNameKey.Replace('.', '/'));
    }

    /// <summary>
    /// An unknown category is shown by its raw name, not left blank.
    /// </summary>
    private static string CategoryLabel(string category) => category switch
    {
        "game" => L10n.L("lut/category_game"),
        "live_commerce" => L10n.L("lut/category_live"),
        "ecommerce" => L10n.L("lut/category_ecommerce"),
        "creative" => L10n.L("lut/category_creative"),
        _ => category,
    };

    private void ApplyLutLocalizedStrings()
    {
        LutIcon.Data = Icons.GetFluentGeometry(FluentMediaIcon.PictureLook);
        LutTitleText.Text = L10n.L("enh_panel/style/title");
        AutomationProperties.SetName(LutToggle, L10n.L("enh_panel/style/title"));
        LutTurnOffButton.Content = L10n.L("enh_panel/style/turn_off");
        LutStrengthLabel.Text = L10n.L("lut/strength");
        AutomationProperties.SetName(LutStrengthSlider, L10n.L("lut/strength"));
        LutBrowseAllButton.Content = L10n.L("enh_panel/style/browse_all");
        LutRelationText.Text = L10n.L("enh_panel/lut/relation");
        LutPausedText.Text = L10n.L("enh_panel/lut/enhancement_paused");
        AutomationProperties.SetName(LutCategoryCombo, L10n.L("enh_panel/lut/category"));
        // _lutSyncing is raised while the combo's items are cleared and re-added, so code checking
        // it can tell these changes from user input. The finally resets it even if the catalog
        // throws.
        _lutSyncing = true;
        try
        {
            LutCategoryCombo.Items.Clear();
            foreach (var category in LutQuickPickPolicy.OrderedCategories(LutCatalog))
                LutCategoryCombo.Items.Add(CategoryLabel(category));
        }
        finally
        {
            _lutSyncing = false;
        }
        // The chip labels are localized too, so the lists are rebuilt, not just refreshed.
        RefreshLutCard(rebuildLists: true);
    }

    private void AttachLutViewModel()
    {
        var vm = DataContext as MainViewModel;
        // Returns early when the DataContext is still the same view model, so it is not subscribed
        // twice.
        if (ReferenceEquals(vm, _lutVm)) return;
        // Unsubscribes from the old view model before swapping, so a replaced view model no longer
        // drives this card.
        if (_lutVm is not null) _lutVm.PropertyChanged -= OnLutViewModelPropertyChanged;
        _lutVm = vm;
        // Subscribes only while loaded. Before loading, the view model is stored without a
        // handler.
        if (_lutVm is not null && IsLoaded) _lutVm.PropertyChanged += OnLutViewModelPropertyChanged;
    }

    private void DetachLutViewModel()
    {
        // Unsubscribes and forgets the view model, so later property changes no longer reach this
        // control.
        if (_lutVm is not null) _lutVm.PropertyChanged -= OnLutViewModelPropertyChanged;
        _lutVm = null;
    }

    private void OnLutViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these eight properties affect the LUT card; any other change is ignored.
        bool touched = e.PropertyName is nameof(MainViewModel.IsLutEnabled)
            or nameof(MainViewModel.LutDisplayName)
            or nameof(MainViewModel.LutStrength)
            or nameof(MainViewModel.HasLutDraft)
            or nameof(MainViewModel.SelectedBuiltinLutId)
            or nameof(MainViewModel.UserDataState)
            or nameof(MainViewModel.IsBeautyEnabled)
            or nameof(MainViewModel.BeautyStatusText);
        if (!touched) return;
        // Only a new built-in selection or a change in user data rebuilds the chips and list,
        // since those change what they hold. The other properties need only the header and the
        // slider.
        bool rebuild = e.PropertyName is nameof(MainViewModel.SelectedBuiltinLutId)
            or nameof(MainViewModel.UserDataState);
        if (DispatcherQueue.HasThreadAccess)
        {
            RefreshLutCard(rebuild);
        }
        else
        {
            // From a background thread, the refresh is queued on the UI thread. IsLoaded is
            // checked again when it runs, because the control may have unloaded in the meantime.
            DispatcherQueue.TryEnqueue(() =>
            {
                if (IsLoaded) RefreshLutCard(rebuild);
            });
        }
    }
}
