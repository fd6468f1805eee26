/*
 * Drives the collapsible extra cards of the enhancement panel and the small controls inside them:
 * compare, virtual camera, display, recording source and a GPU capability self-check. Clicking a
 * header toggles that card's name in a shared expansion collection, stores the new state, and then
 * re-derives every body's visibility and chevron from that collection. The refresh methods copy
 * state from the enhancement snapshot, the MainViewModel, the virtual camera controller and
 * AppSettings into toggles and summaries. They raise `_isSyncingUi` or `_outputSyncing` while
 * doing so, so their programmatic changes don't re-enter the handlers. The handlers write through
 * Mutate, the view model or AppSettings, then call the matching refresh so the card reflects the
 * result.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.System;
using SelvoNor.CoreLogic;
using static SelvoNor.Interop.CaptureCore;
using System.Collections.Generic;
using Microsoft.UI.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using System.Runtime.InteropServices.WindowsRuntime;
using Flyout = Microsoft.UI.Xaml.Controls.Flyout;
namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    // Extra sections.
    private (Border Card, StackPanel Body, FontIcon Chevron)[] ExtraCards() => new[]
    {
        (BeautyCard, BeautyBody, BeautyChevron),
        (CompareCard, CompareBody, CompareChevron),
        (RecordingCard, RecordingBody, RecordingChevron),
        // 虚拟摄像头控制卡 + 显示卡 + 性能详情卡
        (VcamCard, VcamBody, VcamChevron),
        (DisplayCard, DisplayBody, DisplayChevron),
        (PerfDetailCard, PerfDetailBody, PerfDetailChevron),
        // 连接指南 / 故障排查 / 我的配方
        (ConnectionGuideCard, ConnectionGuideBody, ConnectionGuideChevron),
        (TroubleshootCard, TroubleshootBody, TroubleshootChevron),
        (MyRecipesCard, MyRecipesBody, MyRecipesChevron),
    };

    /// <summary>
    /// The expansion key is the card's XAML Name, so renaming a card in markup changes its key and
    /// any expansion stored under the old name no longer matches.
    /// </summary>
    private static string ExtraKey(Border card) => card.Name;

    private void OnExtraCardHeaderClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement header) return;
        // Every extra card shares this one handler; the clicked card is found by walking up from
        // the header rather than by a per-card handler.
        foreach (var c in ExtraCards())
        {
            if (IsInside(header, c.Card))
            {
                var key = ExtraKey(c.Card);
                // Remove returns false when the key was absent, so this line toggles: an expanded
                // card collapses and a collapsed card expands.
                if (!s_extraExpanded.Remove(key)) s_extraExpanded.Add(key);
                PersistCardExpansion(key);
                // Only the first card whose subtree contains the header is toggled.
                break;
            }
        }
        // This runs even when no card matched, which just reapplies the current state.
        SyncExtraCards();
    }

    private static bool IsInside(FrameworkElement child, FrameworkElement ancestor)
    {
        // The walk starts at the child itself, so an element counts as inside itself; it ends with
        // false once GetParent reaches the root and returns null.
        DependencyObject? cur = child;
        while (cur != null)
        {
            if (ReferenceEquals(cur, ancestor)) return true;
            cur = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(cur);
        }
        return false;
    }

    private void SyncExtraCards()
    {
        // Visibility and glyph depend only on the expansion collection, so repeated calls give the
        // same result.
        foreach (var c in ExtraCards())
        {
            var expanded = s_extraExpanded.Contains(ExtraKey(c.Card));
            c.Body.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
            c.Chevron.Glyph = expanded ? "\uE70D" : "\uE76C";
        }
    }

    // 多语言：详情区卡片头部 & 静态标签的本地化文本。Refresh* 路径仍会
    // 覆盖其中动态内容（摘要等），这里设定的是静态头部与标签文本。
    private void ApplyCardLocalizedStrings()
    {
        // Each title text is assigned first and then reused as the accessible name, so the screen
        // reader name matches the visible header; swapping the two lines would set the stale text.
        ToolsTitleText.Text = L10n.L("enh_panel/output/title");
        AutomationProperties.SetName(ToolsHeaderButton, ToolsTitleText.Text);
        OrientationTitleText.Text = L10n.L("enh_panel/win/section/orientation");
        AutomationProperties.SetName(OrientationHeaderButton, OrientationTitleText.Text);
        RecipesTitleText.Text = L10n.L("enh_panel/win/section/recipes");
        AutomationProperties.SetName(RecipesHeaderButton, RecipesTitleText.Text);
        PerformanceTitleText.Text = L10n.L("enh_panel/win/section/diagnostics");
        AutomationProperties.SetName(PerformanceHeaderButton, PerformanceTitleText.Text);
        CompareTitleText.Text = L10n.L("enh_panel/win/card/compare");
        AutomationProperties.SetName(CompareToggle, CompareTitleText.Text);
        RecordingTitleText.Text = L10n.L("enh_panel/win/card/recording");
        VcamTitleText.Text = L10n.L("v21_hub/vcam/title");
        AutomationProperties.SetName(VcamOnToggle, VcamTitleText.Text);
        DisplayTitleText.Text = L10n.L("enh_panel/win/card/display");
        PerfDetailTitleText.Text = L10n.L("enh_panel/performance");
        MyRecipesTitleText.Text = L10n.L("enh_panel/win/card/recipes");
        ScaleModeLabel.Text = L10n.L("v21_hub/common/scale_label");
        ScaleFitButton.Content = L10n.L("scale/fit");
        ScaleFillButton.Content = L10n.L("scale/fill");
        MirrorToggle.Header = L10n.L("sidebar/mirror");
        RecordingSourceLabel.Text = L10n.L("enh_panel/win/source2/label");
        RecordingSourceOriginalRadio.Content = L10n.L("enh_panel/win/source2/original");
        RecordingSourcePreviewRadio.Content = L10n.L("enh_panel/win/source2/enhanced");
        VcamAppsHintText.Text = L10n.L("v21_hub/vcam/apps_hint");
        VcamGuideHeaderText.Text = L10n.L("v21_hub/vcam/guide_header");
        AutomationProperties.SetName(VcamGuideToggleButton, VcamGuideHeaderText.Text);
        VcamGuideBodyText.Text = L10n.L("v21_hub/vcam/guide_body");

        // 综合质量滑块的"不可用"原因
        StrengthReasonCache = L10n.L("enh_panel/win/strength/unavailable");
    }

    // 虚拟摄像头"如何在其他应用中使用"折叠说明的展开切换（不经 Mutate）。
    private void OnVcamGuideToggleClick(object sender, RoutedEventArgs e)
    {
        // This is local view state only; it doesn't go through Mutate, so it never changes the
        // enhancement snapshot.
        _vcamGuideExpanded = !_vcamGuideExpanded;
        VcamGuideBodyPanel.Visibility = _vcamGuideExpanded ? Visibility.Visible : Visibility.Collapsed;
        VcamGuideChevron.Glyph = _vcamGuideExpanded ? "\uE70D" : "\uE76C";
    }

    private void RefreshStrengthAvailability(EnhancementUserState s)
    {
        // The reason text is always refreshed from the cache but shown only when the slider is
        // unavailable, and the value text dims to 0.55 opacity.
        var available = EnhancementModuleStatusPolicy.StrengthAdjustable(s);
        MasterStrengthSlider.IsEnabled = available;
        MasterStrengthReasonText.Text = StrengthReasonCache;
        MasterStrengthReasonText.Visibility = available ? Visibility.Collapsed : Visibility.Visible;
        MasterStrengthValueText.Opacity = available ? 1.0 : 0.55;
    }

    private void OnCompareToggled(object sender, RoutedEventArgs e)
    {
        // `_isSyncingUi` is set while refresh code moves the toggle, so a change made by the
        // program is not written back as a user edit.
        if (_isSyncingUi) return;
        var on = CompareToggle.IsOn;
        // Turning on keeps a non-zero mode and otherwise picks 2; turning off forces 0. For
        // example, mode 0 toggled on becomes 2, and mode 3 toggled off becomes 0.
        Mutate(x => x with { CompareMode = on ? (x.CompareMode == 0 ? 2 : x.CompareMode) : 0 });
    }

    // 虚拟摄像头开关。经共享控制器切换虚拟摄像头；控制器状态变化
    // 经 OnVcamStateChanged 同步本开关，二者无循环。
    private async void OnVcamOnToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi) return;
        var wantOn = VcamOnToggle.IsOn;
        // Nothing happens when the controller is already in the requested state, for example when
        // a refresh set the toggle outside the guard.
        if (wantOn == SinglePreviewVirtualCameraController.IsActive) return;
        // The entitlement check applies only to switching on, and only when DataContext is a
        // MainViewModel. When it fails, the membership prompt is raised and RefreshVcamCard moves
        // the toggle back to the controller's real state.
        if (wantOn && DataContext is MainViewModel vm
            && !SinglePreviewVirtualCameraController.IsEntitledOrLab(vm))
        {
            vm.RequireMembershipFeature(WindowsMembershipFeature.Beauty, "pro/beauty_locked");
            RefreshVcamCard();
            return;
        }
        await SinglePreviewVirtualCameraController.ToggleAsync();
        // After the await, the refresh is queued on the dispatcher so the card shows the
        // controller's final IsActive and IsBusy values.
        DispatcherQueue.TryEnqueue(RefreshVcamCard);
    }

    private void OnVcamStateChanged()
    {
        // The callback is marshalled to the UI thread and ignored if the control has been unloaded
        // by the time it runs.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded)
            {
                RefreshVcamCard();
            }
        });
    }

    private void RefreshVcamCard()
    {
        var on = SinglePreviewVirtualCameraController.IsActive;
        // The previous flag value is saved and restored rather than cleared, so a call nested
        // inside another guarded refresh keeps the outer guard active.
        var prev = _isSyncingUi;
        _isSyncingUi = true;   // 程序化置位不触 Toggled→Mutate
        try
        {
            if (VcamOnToggle.IsOn != on) VcamOnToggle.IsOn = on;
            // The toggle is disabled while the controller is busy, which blocks a second toggle
            // during a transition.
            VcamOnToggle.IsEnabled = !SinglePreviewVirtualCameraController.IsBusy;
        }
        finally
        {
            _isSyncingUi = prev;
        }
        // 活跃时显示活跃提示；否则显示控制器最近的错误信息（若有）。
        string? status = on
            ? L10n.L("v21_hub/vcam/active_hint")
            : (string.IsNullOrWhiteSpace(SinglePreviewVirtualCameraController.LastErrorMessage)
                ? null
                : SinglePreviewVirtualCameraController.LastErrorMessage);
        // A null status hides the line entirely instead of leaving an empty text block visible.
        VcamStatusText.Text = status ?? string.Empty;
        VcamStatusText.Visibility = status == null ? Visibility.Collapsed : Visibility.Visible;
        // When the camera is on, the summary tells the enhanced output from the raw output using
        // VirtualCameraEnhancementEnabled; when it is off, it shows the shared off text.
        VcamSummaryText.Text = on
            ? L10n.L(PreviewVideoEnhancement.VirtualCameraEnhancementEnabled
                ? "enh_panel/win/vcam/summary_on_enhanced"
                : "enh_panel/win/vcam/summary_on_raw")
            : L10n.L("enh_panel/off");
    }

    // 显示：窗口缩放模式（fit/fill 单选组，互斥）。无需重建相机，故不经 RebuildPipeline。
    private void OnScaleModeClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MainViewModel vm || sender is not FrameworkElement b) return;
        if (b.Tag is not string tag) return;
        // Tag "1" selects fill; any other string tag, including "0", falls back to fit (0). A
        // missing or non-string tag returns earlier without a change.
        vm.PreviewScaleMode = tag == "1" ? 1 : 0;
        // ScaleMode 不在 EnhancementUserState 内；用当前快照调用刷新即可更新按钮高亮
        // （按 PreviewScaleMode 绘制）。
        RefreshDisplayCard(PreviewVideoEnhancement.CurrentUserState);
    }

    // 显示：视频镜像。无需重建相机，故不经 Mutate 也不走 RebuildPipeline。
    private void OnMirrorToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi) return;
        if (DataContext is not MainViewModel vm) return;
        // The mirror state lives in the view model; the refresh that follows sets the toggle under
        // the guard, so there is no feedback loop.
        vm.SetMirror(MirrorToggle.IsOn);
        RefreshDisplayCard(PreviewVideoEnhancement.CurrentUserState);
    }

    // 显示：刷新显示卡。缩放模式按钮读 MainViewModel.PreviewScaleMode；
    // 镜像开关读 vm.IsMirrored；旋转摘要读快照。
    private void RefreshDisplayCard(EnhancementUserState s)
    {
        var vm = DataContext as MainViewModel;
        // With no view model, fit and unmirrored are assumed; the Accent border marks the selected
        // button and Stroke marks the other.
        var fill = (vm?.PreviewScaleMode ?? 0) == 1;
        ScaleFitButton.BorderBrush = fill ? JDThemeBrushes.Stroke : JDThemeBrushes.Accent;
        ScaleFillButton.BorderBrush = fill ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        var mirrored = vm?.IsMirrored ?? false;
        var prev = _isSyncingUi;
        _isSyncingUi = true;
        try
        {
            if (MirrorToggle.IsOn != mirrored) MirrorToggle.IsOn = mirrored;
        }
        finally
        {
            _isSyncingUi = prev;
        }
        // The `& 3` keeps the quarter turns in 0–3. For example, 5 gives 1 and shows 90°, and -1
        // gives 3 and shows 270°.
        var parts = new List<string>(3)
        {
            L10n.L(fill ? "scale/fill" : "scale/fit"),
            $"{((s.RotationQuarterTurns & 3) * 90)}°"
        };
        if (mirrored) parts.Add(L10n.L("sidebar/mirror"));
        // A fit, 180°, unmirrored state yields the fit label followed by " · 180°"; the mirror
        // label is appended only when mirrored.
        DisplaySummaryText.Text = string.Join(" · ", parts);
    }

    // 录制输出源切换：写 AppSettings 后请求原生对齐并刷新卡片摘要
    private void OnRecordingSourceChecked(object sender, RoutedEventArgs e)
    {
        // `_outputSyncing` covers the IsChecked changes made in RefreshRecordingSource, whose
        // Checked events would otherwise write the setting again.
        if (_outputSyncing || _isSyncingUi) return;
        // Any sender other than the Original radio counts as MatchPreview.
        var choice = ReferenceEquals(sender, RecordingSourceOriginalRadio)
            ? RecordingSourceChoice.Original
            : RecordingSourceChoice.MatchPreview;
        // The choice is stored as an int; RefreshRecordingSource reads the same key and defaults
        // to MatchPreview.
        AppSettings.Instance.Set("recording.source.v1", (int)choice);
        RecordingSourceSync.Apply(DataContext is MainViewModel vm && vm.IsRecording);
        // The card is refreshed before listeners are notified of the change.
        RefreshRecordingSource();
        RecordingSourceSync.NotifyChoiceChanged();
    }

    private void RefreshRecordingSource()
    {
        var recording = DataContext is MainViewModel vm && vm.IsRecording;
        // The effective choice comes from the stored choice, native match-preview support and
        // whether recording is running, so it can differ from what was stored.
        var decision = RecordingSourcePolicy.Decide(
            RecordingSourcePolicy.Parse(AppSettings.Instance.Get<int>("recording.source.v1", (int)RecordingSourceChoice.MatchPreview)),
            RecordingSourceSync.NativeMatchPreviewSupported,
            recording);
        _outputSyncing = true;
        try
        {
            RecordingSourceOriginalRadio.IsChecked = decision.Effective == RecordingSourceChoice.Original;
            // The styled option is always hidden and unchecked here, so only two radios stay
            // selectable.
            RecordingSourceStyledRadio.Visibility = Visibility.Collapsed;
            RecordingSourceStyledRadio.IsChecked = false;
            RecordingSourcePreviewRadio.IsChecked = decision.Effective != RecordingSourceChoice.Original;
            // Original also needs native availability, while the preview radio only needs the
            // decision to be unlocked.
            RecordingSourceOriginalRadio.IsEnabled = !decision.Locked && RecordingSourceSync.NativeAvailable;
            RecordingSourcePreviewRadio.IsEnabled = !decision.Locked;
        }
        finally
        {
            _outputSyncing = false;
        }
        RecordingSourceNoteText.Text = decision.Effective == RecordingSourceChoice.Original
            ? L10n.L("enh_panel/win/source2/note_original")
            : L10n.L("enh_panel/win/source2/note_enhanced") + "\n" + L10n.L("enh_panel/win/source2/cost");
        // Both reasons can appear at once, one per line; with no reasons the text is collapsed.
        var reasons = new List<string>(2);
        if (!decision.MatchPreviewSelectable)
            reasons.Add(L10n.L("enh_panel/win/recording_source/preview_unavailable"));
        if (decision.Locked)
            reasons.Add(L10n.L("enh_panel/win/recording_source/locked"));
        RecordingSourceReasonText.Text = string.Join("\n", reasons);
        RecordingSourceReasonText.Visibility = reasons.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        RecordingSummaryText.Text = L10n.L(decision.Effective == RecordingSourceChoice.Original
            ? "enh_panel/win/source2/original"
            : "enh_panel/win/source2/enhanced");
        RefreshRecordingSourceNotes();
    }

    // 刷新附加卡片的开关与摘要（传入当前快照和可用的诊断）。
    // 诊断值可为空。
    private void RefreshExtraCards(EnhancementUserState s,
        Interop.CaptureCore.VideoEnhancementDiagnosticsV21? diag,
        Interop.CaptureCore.WindowsProEnhancementDiagnosticsV1? pd)
    {
        // Any non-zero CompareMode counts as compare being on.
        var compareOn = s.CompareMode != 0;
        var prev = _isSyncingUi;
        _isSyncingUi = true;
        try
        {
            if (CompareToggle.IsOn != compareOn) CompareToggle.IsOn = compareOn;
        }
        finally
        {
            _isSyncingUi = prev;
        }
        // The mode number is cast to CompareKind to choose its label.
        CompareSummaryText.Text = compareOn ? CompareLabel((PreviewVideoEnhancement.CompareKind)s.CompareMode) : L10n.L("enh_panel/off");

        // 虚拟摄像头开关 + 录制输出源 + 显示
        RefreshVcamCard();
        RefreshRecordingSource();
        RefreshDisplayCard(s);

        // The count covers compare and the active virtual camera. For example, both on gives 2,
        // and zero leaves the text empty.
        var hubCount = (compareOn ? 1 : 0) + (SinglePreviewVirtualCameraController.IsActive ? 1 : 0);
        ToolsCountText.Text = hubCount > 0 ? L10n.L("enh_panel/more_effects/count_win", hubCount) : string.Empty;

        // 性能详情
        PerfDetailSummaryText.Text = diag is { GpuP95Ms: > 0.01 } d ? $"P95 {Num1(d.GpuP95Ms)} ms" : string.Empty;
        // Missing diagnostics give level 0, which shows the generic ladder text instead of a
        // level.
        var budgetLevel = pd?.BudgetDegradeLevel ?? 0;
        BudgetLadderText.Text = budgetLevel > 0
            ? L10n.L("enh_panel/win/budget_level", budgetLevel)
            : L10n.L("enh_panel/win/budget_ladder");

        // 连接指南 / 故障排查 / 我的配方
        ConnectionGuideSummaryText.Text = GuideVideoStatusText.Text.StartsWith('✓')
            ? L10n.L("enh_panel/win/guide/ok")
            : L10n.L("enh_panel/win/guide/check");
        // These summaries are fixed texts that are reassigned on every refresh.
        TroubleshootSummaryText.Text = L10n.L("enh_panel/win/troubleshoot/summary");
        MyRecipesSummaryText.Text = L10n.L("enh_panel/win/recipes/summary");

        // The Beauty title is set here instead of in ApplyCardLocalizedStrings, so it changes
        // language only when this refresh runs.
        BeautyTitleText.Text = L10n.L("picture/menu/beauty");
    }

    // 显卡能力自检卡
    private Border BuildGpuCapabilityCard()
    {
        // Automation ids are set on the four value texts; the header text gets none.
        AutomationProperties.SetAutomationId(_gpuCapDetectedText, "V21GpuCapabilityDetectedText");
        AutomationProperties.SetAutomationId(_gpuCapBackendText, "V21GpuCapabilityBackendText");
        AutomationProperties.SetAutomationId(_gpuCapTierText, "V21GpuCapabilityTierText");
        AutomationProperties.SetAutomationId(_gpuCapNotesText, "V21GpuCapabilityNotesText");
        var stack = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                _gpuCapHeaderText,
                _gpuCapDetectedText,
                _gpuCapBackendText,
                _gpuCapTierText,
                _gpuCapNotesText
            }
        };
        // The stack of texts is returned inside WrapProCard's container.
        return WrapProCard(stack);
    }

    private void ApplyGpuCapabilityLocalizedStrings()
    {
        _gpuCapHeaderText.Text = L10n.L("video_enhancement/gpu/header");
        // Clearing the fingerprint makes the following refresh rewrite every text in the current
        // language.
        _gpuCapLastRendered = string.Empty;
        RefreshGpuCapabilityCard();
    }

    private void RefreshGpuCapabilityCard()
    {
        var decision = PreviewVideoEnhancement.EvaluateGpuCapability(false);
        var facts = PreviewVideoEnhancement.LastGpuCapabilityFacts;
        string detected;
        // Until probe facts exist, the card shows the detecting text instead of partial data.
        if (facts == null || !facts.HasProbe)
        {
            detected = L10n.L("video_enhancement/gpu/detecting");
        }
        else
        {
            // The adapter name is trimmed and added only when not blank; the family label is
            // always added; VRAM and driver are added only when their text is non-empty.
            var parts = new List<string>(4);
            if (!string.IsNullOrWhiteSpace(facts.AdapterName))
                parts.Add(facts.AdapterName.Trim());
            parts.Add(FamilyLabel(decision.Family));
            var vram = GpuCapabilityPolicy.FormatVram(decision.DedicatedVramBytes);
            if (vram.Length > 0)
                parts.Add(L10n.L("video_enhancement/gpu/vram_format", vram));
            if (decision.DriverVersionText.Length > 0)
                parts.Add(L10n.L("video_enhancement/gpu/driver_format", decision.DriverVersionText));
            detected = string.Join(" · ", parts);
        }
        // The backend line joins three label-and-value pairs: SR, frame generation and HDR.
        var backend = string.Join(" · ", new[]
        {
            L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/sr_label"),
                L10n.L(GpuCapabilityPolicy.SrBackendResourceKey(decision.SrBackend))),
            L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/fg_label"),
                L10n.L(GpuCapabilityPolicy.FrameGenBackendResourceKey(decision.FrameGenBackend))),
            L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/hdr_label"),
                L10n.L(GpuCapabilityPolicy.HdrBackendResourceKey(decision.HdrBackend))),
        });
        var tierLabel = L10n.L(GpuCapabilityPolicy.TierResourceKey(decision.RecommendedTier));
        // An unsupported tier shows its label alone; any other tier adds the recommended
        // frame-generation multiplier and maximum output height.
        var tier = decision.RecommendedTier == GpuQualityTier.Unsupported
            ? tierLabel
            : L10n.L("video_enhancement/gpu/tier_detail_format", tierLabel,
                decision.RecommendedMaxFrameGenMultiplier, decision.RecommendedMaxOutputHeight);
        var notesBuffer = new System.Text.StringBuilder();
        // Each reason becomes one line, prefixed with a warning mark for downgrades and an info
        // mark otherwise.
        foreach (var reason in decision.Reasons)
        {
            if (notesBuffer.Length > 0) notesBuffer.Append('\n');
            notesBuffer.Append(GpuCapabilityPolicy.IsDowngrade(reason) ? "⚠ " : "ℹ ");
            notesBuffer.Append(L10n.L(GpuCapabilityPolicy.ReasonResourceKey(reason)));
        }
        var detectedString = L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/detected_label"), detected);
        var backendString = L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/backend_label"), backend);
        var tierString = L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/tier_label"), tier);
        var notesString = notesBuffer.ToString();
        // 内容未变时跳过重建
        var fingerprint = detectedString + "\x01" + backendString + "\x01" + tierString + "\x01" + notesString;
        if (fingerprint == _gpuCapLastRendered) return;
        _gpuCapLastRendered = fingerprint;
        _gpuCapDetectedText.Text = detectedString;
        _gpuCapBackendText.Text = backendString;
        _gpuCapTierText.Text = tierString;
        // The notes text is the notes label followed by a newline and the note lines, and it is
        // collapsed when there are no reasons.
        _gpuCapNotesText.Text = notesString.Length > 0
            ? L10n.L("video_enhancement/gpu/label_format", L10n.L("video_enhancement/gpu/notes_label"), "\n" + notesString)
            : string.Empty;
        _gpuCapNotesText.Visibility = notesString.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Only the detected line gets an accessible name, and that name is the full detected
        // string.
        AutomationProperties.SetName(_gpuCapDetectedText, detectedString);
    }

}
