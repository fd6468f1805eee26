/*
 * Event handlers for the enhancement drawer's advanced controls. Each one reads its control,
 * converts the index or slider value into a setting, and writes it either through MutatePro, which
 * rebuilds the pro state record, or through a static setter on PreviewVideoEnhancement. Most
 * handlers return early while _isSyncingPro is set, so values pushed into the controls from state
 * are not written back. Exclusion zones share _activeZoneIndex, where 0 is the main zone and 1 to
 * 3 are extra zones. Custom presets are saved, deleted or applied through V21CustomPresetStore,
 * and the list is reloaded afterwards. RegisterCard stores each card's parts in _cards, keyed by
 * module.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using P = SelvoNor.Helpers.PreviewVideoEnhancement;
using W = SelvoNor.CoreLogic.PreviewVideoEnhancementPolicy;

namespace SelvoNor.Controls;

/// <summary>预览增强抽屉。</summary>
public sealed partial class VideoEnhancementControls : UserControl
{
    /// <summary>预设菜单选项：内置预设(<c>Kind</c>)或自定义预设(<c>Custom</c>) 二选一；
    /// 值相等性使菜单重建/菜单项选中对两类预设都可靠。</summary>
    internal sealed record PresetChoice(
        PreviewVideoEnhancement.PresetKind? Builtin,
        V21CustomPresetRecord? Custom)
    {
        /// <summary>显示名：自定义预设用用户起的名字，内置预设用本地化短名。</summary>
        public string Name => Custom?.Name ?? PresetLabel(Builtin ?? PreviewVideoEnhancement.PresetKind.ConsoleCrisp);
    }

    private sealed partial record CardParts(
        string Module, Border Card, ToggleSwitch Toggle, TextBlock Title, TextBlock Summary,
        FontIcon Chevron, StackPanel Body, Grid OffRow, TextBlock OffText, HyperlinkButton TurnOn,
        TextBlock Reason, Button MoreButton, FontIcon MoreChevron, TextBlock MoreText, StackPanel MoreHost);

    private void OnSrDownscaleTargetChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedIndex is -1 when the combo has no selection, so the handler ignores that case as
        // well as the programmatic updates made during a sync.
        if (_isSyncingPro || _srDownscaleTargetCombo.SelectedIndex < 0) return;
        // The index is clamped to 0..4 before the cast, so a stray index such as 7 becomes target
        // 4 instead of an undefined enum value.
        var t = (W.Wave2DownscaleBackTarget)Math.Clamp(_srDownscaleTargetCombo.SelectedIndex, 0, 4);
        // This setting goes through UpdateWave2State rather than MutatePro.
        PreviewVideoEnhancement.UpdateWave2State(w => w.SrDownscaleBackTarget = t);
    }

    private void OnSrEngineChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _srEngineCombo.SelectedIndex < 0) return;
        int mode = _srEngineCombo.SelectedIndex;
        MutatePro(x => x with { SrEngineMode = mode });
    }

    private void OnRtxVsrTierChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _rtxVsrTierCombo.SelectedIndex < 0) return;
        int tier = _rtxVsrTierCombo.SelectedIndex + 1; // 索引0..2 → 等级1..3
        MutatePro(x => x with { RtxVsrQuality = tier });
    }

    private void OnAiDetailChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _aiDetailCombo.SelectedIndex < 0) return;
        // The level is clamped to 0..4, so the stored value stays in range even if the combo holds
        // more items.
        int level = Math.Clamp(_aiDetailCombo.SelectedIndex, 0, 4);
        MutatePro(x => x with { AiDetailLevel = level });
    }

    private void OnDownscaleBackChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _downscaleBackCombo.SelectedIndex < 0) return;
        // Only index 1 maps to mode 2, and every other index maps to mode 0, so mode 1 is never
        // produced here.
        int mode = _downscaleBackCombo.SelectedIndex == 1 ? 2 : 0;
        MutatePro(x => x with { DownscaleBackMode = mode });
    }

    private void OnSetXrTrueHdr(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro) return;
        // The toggle state is read into a local before the lambda captures it.
        bool on = _rtxTrueHdrToggle.IsOn;
        MutatePro(x => x with { RtxTrueHdrEnabled = on });
    }

    private void OnSetHdrPeakNits(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isSyncingPro) return;
        // The slider value is clamped to 200..4000 nits, so 5000 is stored as 4000, and the label
        // shows the value rounded to an integer, so 1234.6 displays as 1235.
        var n = Math.Clamp((float)e.NewValue, 200.0f, 4000.0f);
        _hdrNitsValText.Text = L10n.L("enh_panel/hdr/peak_nits_format", (int)MathF.Round(n));
        MutatePro(x => x with { HdrPeakNits = n });
    }

    private void OnSetHdrExposure(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isSyncingPro) return;
        // Exposure is clamped to -1..1, and the label uses FormatSigned so the sign shows.
        var ev = Math.Clamp((float)e.NewValue, -1.0f, 1.0f);
        _hdrExposureValText.Text = FormatSigned(ev);
        MutatePro(x => x with { HdrExposure = ev });
    }

    private void OnSetHdrInput(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _hdrInputCombo.SelectedIndex < 0) return;
        // Index 1 forces HDR input, and any other index turns forcing off.
        PreviewVideoEnhancement.SetHdrInputForced(_hdrInputCombo.SelectedIndex == 1);
    }

    private void OnActiveZoneChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _ezActiveZoneCombo.SelectedIndex < 0) return;
        // The field and the static index are both updated before the resync, so the controls then
        // show the values of the newly chosen zone.
        _activeZoneIndex = _ezActiveZoneCombo.SelectedIndex;
        PreviewVideoEnhancement.ActiveExclusionZoneIndex = _activeZoneIndex;
        SyncProUiFromState(PreviewVideoEnhancement.CurrentUserState);
    }

    private void OnAddZone(object sender, RoutedEventArgs e)
    {
        MutatePro(x =>
        {
            // A new list is built from the current extras so it can be edited and then handed to
            // WithExtraZones.
            var extras = new List<V21WindowsProPolicy.ExclusionZoneSpec>(x.ExtraZones());
            // At most three extra zones are allowed, and once the limit is reached the state
            // record is returned unchanged.
            if (extras.Count >= 3) return x;
            // 新区逐个放在三个角。
            extras.Add(extras.Count switch
            {
                0 => new V21WindowsProPolicy.ExclusionZoneSpec(0.74f, 0.04f, 0.22f, 0.22f, 0, 0.012f),
                1 => new V21WindowsProPolicy.ExclusionZoneSpec(0.04f, 0.04f, 0.22f, 0.22f, 0, 0.012f),
                _ => new V21WindowsProPolicy.ExclusionZoneSpec(0.74f, 0.72f, 0.22f, 0.22f, 0, 0.012f),
            });
            // The main zone is index 0, so after the Add the new extra's index equals the list
            // count; for example, the first extra gives count 1 and index 1.
            _activeZoneIndex = extras.Count; // 聚焦到新加的这个
            return x.WithExtraZones(extras);
        });
    }

    private void OnRemoveZone(object sender, RoutedEventArgs e)
    {
        MutatePro(x =>
        {
            var extras = new List<V21WindowsProPolicy.ExclusionZoneSpec>(x.ExtraZones());
            int i = _activeZoneIndex - 1; // 当前选中的额外区
            if (i < 0 || i >= extras.Count) return x; // 主角不可删
            extras.RemoveAt(i);
            // Focus moves back by one after a removal: removing zone 2 focuses zone 1, and
            // removing zone 1 focuses the main zone.
            _activeZoneIndex = Math.Max(0, _activeZoneIndex - 1);
            return x.WithExtraZones(extras);
        });
    }

    private void OnSetZoneShape(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _ezShapeCombo.SelectedIndex < 0) return;
        // Only index 1 gives shape 1, and any other index gives shape 0.
        int shape = _ezShapeCombo.SelectedIndex == 1 ? 1 : 0;
        // Shape and feather apply to the active zone (the main zone or an extra one); its position
        // and size are copied unchanged.
        MutatePro(x => MutateZone(x, _activeZoneIndex, z => z with { Shape = shape }, zone0Shape: shape));
    }

    private void OnSetZoneFeather(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isSyncingPro) return;
        // Feather is clamped to 0.002..0.05, and the label is formatted with the invariant culture
        // to three decimals, so 0.01 shows as "0.010" in every locale.
        var f = Math.Clamp((float)e.NewValue, 0.002f, 0.05f);
        _ezFeatherValText.Text = f.ToString("0.000", CultureInfo.InvariantCulture);
        MutatePro(x => MutateZone(x, _activeZoneIndex, z => z with { Feather = f }, zone0Feather: f));
    }

    // —— 自定义预设（V21CustomPresetStore）——
    private void OnCustomPresetChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro) return;
        int idx = _customPresetCombo.SelectedIndex;
        // A selection outside the loaded list is ignored, so no preset is applied.
        if (idx < 0 || idx >= _customPresets.Count) return;
        var p = _customPresets[idx];
        _customPresetNameBox.Text = p.Name;
        // The preset is applied to the global state first, and the following sync then refreshes
        // the controls from it.
        PreviewVideoEnhancement.ApplyCustomPreset(p);
        // 整面板同步
        SyncUiFromState();
    }

    private void OnSaveCustomPreset(object sender, RoutedEventArgs e)
    {
        var name = (_customPresetNameBox.Text ?? string.Empty).Trim();
        // An empty or whitespace name is replaced by a numbered default name built from the preset
        // count plus one; with two presets saved, the format receives 3. The default name is also
        // written back to the box.
        if (string.IsNullOrEmpty(name))
        {
            name = L10n.L("enh_panel/preset/default_name_format", _customPresets.Count + 1);
            _customPresetNameBox.Text = name;
        }
        var record = PreviewVideoEnhancement.ExportCustomPreset(name);
        // The status text and list reload happen only when the store reports success, and the
        // reload is passed the saved name.
        if (V21CustomPresetStore.SaveOrUpdate(record, null))
        {
            _customPresetStatusText.Text = L10n.L("enh_panel/preset/saved_format", name);
            _customPresetStatusText.Visibility = Visibility.Visible;
            ReloadCustomPresetList(name);
        }
    }

    private void OnDeleteCustomPreset(object sender, RoutedEventArgs e)
    {
        int idx = _customPresetCombo.SelectedIndex;
        // The selected preset's name is used when the selection is valid; otherwise the trimmed
        // text in the name box is used.
        string name = idx >= 0 && idx < _customPresets.Count ? _customPresets[idx].Name : (_customPresetNameBox.Text ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(name)) return;
        if (V21CustomPresetStore.Delete(name, null))
        {
            _customPresetStatusText.Text = L10n.L("enh_panel/preset/deleted_format", name);
            _customPresetStatusText.Visibility = Visibility.Visible;
            // After a delete, the list is reloaded with no name to select.
            ReloadCustomPresetList(null);
        }
    }

    // —— GPU 构件 ——
    private void OnGpuProToggle(object sender, RoutedEventArgs e)
    {
        // This toggle only changes layout state: it flips the expanded flag and sets the body
        // visibility and chevron glyph to match.
        _gpuProExpanded = !_gpuProExpanded;
        _gpuProBody.Visibility = _gpuProExpanded ? Visibility.Visible : Visibility.Collapsed;
        _gpuProChevron.Glyph = _gpuProExpanded ? "\uE70D" : "\uE76C";
    }

    private void OnGpuAdapterChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro) return;
        int i = _gpuAdapterCombo.SelectedIndex;
        // Index 0, or no selection, clears the preferred adapter by passing a zero LUID, and the
        // restart hint is shown.
        if (i <= 0)
        {
            PreviewVideoEnhancement.SetPreferredGpuAdapterLuid(0u, 0);
            _gpuRestartHintText.Visibility = Visibility.Visible;
            return;
        }
        // Combo item i corresponds to adapter i-1, because item 0 is the no-preference entry; an
        // index past the adapter list does nothing.
        if (i - 1 < _gpuAdapters.Count)
        {
            var a = _gpuAdapters[i - 1];
            PreviewVideoEnhancement.SetPreferredGpuAdapterLuid(a.LuidLow, a.LuidHigh);
            _gpuRestartHintText.Visibility = Visibility.Visible;
        }
    }

    private void OnGpuPriorityChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _gpuPriorityCombo.SelectedIndex < 0) return;
        int level = _gpuPriorityCombo.SelectedIndex;
        MutatePro(x => x with { GpuPriorityLevel = level });
    }

    private void OnDisplaySyncChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _displaySyncCombo.SelectedIndex < 0) return;
        int mode = _displaySyncCombo.SelectedIndex;
        MutatePro(x => x with { DisplaySyncMode = mode });
    }

    // —— LUT 预设包 ——
    private void OnLutIntentDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        // DataContext changes before the control has loaded are ignored. After load, the view
        // model is attached first and the LUT card is then refreshed.
        if (!IsLoaded) return;
        AttachLutViewModel();
        RefreshLutCard(true);
    }

    private void RegisterCard(string module, Border card, ToggleSwitch toggle, TextBlock title, TextBlock summary,
        FontIcon chevron, StackPanel body, Grid offRow, TextBlock offText, HyperlinkButton turnOn,
        TextBlock reason, Button moreButton, FontIcon moreChevron, TextBlock moreText, StackPanel moreHost)
    {
        // The indexer assignment replaces any earlier registration for the same module instead of
        // throwing.
        _cards[module] = new CardParts(module, card, toggle, title, summary, chevron, body, offRow, offText,
            turnOn, reason, moreButton, moreChevron, moreText, moreHost);
    }

}
