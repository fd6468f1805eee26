/*
 * Lays out the studio's scene rail and bottom dock, switches a fullscreen presentation on and off,
 * builds output settings from the quality pickers, and checks that pending director changes are
 * applied before output may start. UpdateDockLayout sizes the rail and dock panels from
 * StudioWorkspaceSizing. ApplyDockHeight and RevealDock both route through it. While
 * _fullscreenPresentation holds a snapshot, the layout methods leave the hidden layout alone, and
 * leaving fullscreen restores the snapshot. When applying director changes fails,
 * EnsureAppliedOutputReadyAsync sets _autoSyncRequested, which QueueIdleSynchronization uses to
 * retry on the dispatcher.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Builds a Grid holding a wrapping semibold title. The scope text is shown as the tooltip and
    /// is also exposed as the automation help text, while the automation name repeats the title.
    /// </summary>
    private static Microsoft.UI.Xaml.Controls.Grid BuildScopeHeader(string title, string scope,
        V2GuideFeature? feature = null)
    {
        var grid = new Microsoft.UI.Xaml.Controls.Grid();
        var text = new Microsoft.UI.Xaml.Controls.TextBlock
        {
            Text = title,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
            VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center
        };
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(text, scope);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(text, title);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(text, scope);
        grid.Children.Add(text);
        return grid;
    }

    private void UpdateDockLayout(double width, double height)
    {
        // In fullscreen only the rail column is kept at zero width, and nothing else is touched.
        // Restoring from the snapshot later puts back the pre-fullscreen values.
        if (_fullscreenPresentation is not null)
        {
            if (_sceneRailColumn is not null)
                _sceneRailColumn.Width = new Microsoft.UI.Xaml.GridLength(0);
            return;
        }
        // Item1 is the scene rail width and Item2 is the height given to every dock panel. The
        // splitter announces the current height through its automation item status.
        var layout = StudioWorkspaceSizing.Calculate(width, height, _dockHeight);
        if (_sceneRailColumn is not null)
            _sceneRailColumn.Width = new Microsoft.UI.Xaml.GridLength(layout.Item1);
        foreach (var panel in _dockPanels)
        {
            panel.Height = layout.Item2;
        }
        if (_dockSplitter is not null)
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetItemStatus(_dockSplitter,
                L10n.L("windows/studio/dock_height_current", layout.Item2));
    }

    private void ApplyDockHeight(Microsoft.UI.Xaml.Controls.Grid owner, double desiredHeight, bool persist)
    {
        // The height is clamped before it is stored, laid out or persisted, so the saved setting
        // always holds a clamped value. With persist false, the height is applied without writing
        // the setting.
        _dockHeight = StudioWorkspaceSizing.ClampDesiredDockHeight(desiredHeight);
        UpdateDockLayout(owner.ActualWidth, owner.ActualHeight);
        if (persist)
            AppSettings.Instance.Set("Studio.Dock.Height.v3", _dockHeight);
    }

    private void SelectOutputSettings(bool quality)
    {
        if (_liveSettings is null || _qualitySettings is null) return;
        _liveSettings.Visibility = _qualitySettings.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
    }

    private void RevealDock()
    {
        // In fullscreen the dock stays hidden, because leaving fullscreen restores its visibility
        // from the snapshot.
        if (_fullscreenPresentation is not null) return;
        _dock.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        if (_dockSplitter is not null) _dockSplitter.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        UpdateDockLayout(_root.ActualWidth, _root.ActualHeight);
    }

    internal void RevealEditingControls()
    {
        // Compact preview is left first, then game mode, then fullscreen, so the dock and draft
        // are shown in a normal layout.
        if (App.MainWindow?.IsCompactPreviewMode == true)
            App.MainWindow.ExitCompactPreview();
        if (_fullscreenPresentation is not null)
        {
            if (_vm.IsGameMode)
                _vm.ToggleGameModeCommand.Execute(null);
            // The state is checked again because running the game-mode command may already have
            // cleared the fullscreen presentation.
            if (_fullscreenPresentation is not null)
                SetFullscreenPresentation(false);
        }
        RevealDock();
        ShowDraft();
    }

    internal void RestoreCompactPresentation()
    {
        // The field is a tri-state flag. Null means there is nothing to restore, false returns to
        // the draft, and true resumes the current view. It is cleared before the restore, so a
        // second call does nothing.
        var restoreShowingCurrent = _compactPresentationRestoreShowingCurrent;
        if (restoreShowingCurrent is null) return;
        _compactPresentationRestoreShowingCurrent = null;
        SetFullscreenPresentation(false);
        // Fullscreen is left even when the window is closed or not started, but views are only
        // switched while it is running.
        if (_closed || !_started) return;
        if (restoreShowingCurrent == false) ShowDraft(); else ResumeCurrentView();
    }

    internal void SetFullscreenPresentation(bool fullscreen)
    {
        if (fullscreen)
        {
            // Entering fullscreen again keeps the first snapshot, so the original layout is never
            // overwritten by the already-collapsed one.
            if (_fullscreenPresentation is not null) return;
            _fullscreenPresentation = new FullscreenPresentationSnapshot(
                _root.Padding,
                _root.RowSpacing,
                _root.ColumnSpacing,
                _sceneRailColumn?.Width ?? new Microsoft.UI.Xaml.GridLength(0),
                _sceneRail?.Visibility ?? Microsoft.UI.Xaml.Visibility.Collapsed,
                _directorControls?.Visibility ?? Microsoft.UI.Xaml.Visibility.Collapsed,
                _dock.Visibility,
                _dockSplitter?.Visibility ?? Microsoft.UI.Xaml.Visibility.Collapsed,
                _editCanvas.Opacity,
                _editCanvas.IsHitTestVisible,
                _dockPanels.Select(panel => panel.Height).ToArray());
            _root.Padding = new Microsoft.UI.Xaml.Thickness(0);
            _root.RowSpacing = 0;
            _root.ColumnSpacing = 0;
            if (_sceneRailColumn is not null) _sceneRailColumn.Width = new Microsoft.UI.Xaml.GridLength(0);
            if (_sceneRail is not null) _sceneRail.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            if (_directorControls is not null) _directorControls.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _dock.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            if (_dockSplitter is not null) _dockSplitter.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            // The edit canvas is hidden with zero opacity and no hit testing rather than
            // collapsed.
            _editCanvas.Opacity = 0;
            _editCanvas.IsHitTestVisible = false;
            return;
        }
        var snapshot = _fullscreenPresentation;
        if (snapshot is null) return;
        _fullscreenPresentation = null;
        _root.Padding = snapshot.RootPadding;
        _root.RowSpacing = snapshot.RootRowSpacing;
        _root.ColumnSpacing = snapshot.RootColumnSpacing;
        if (_sceneRailColumn is not null) _sceneRailColumn.Width = snapshot.SceneRailWidth;
        if (_sceneRail is not null) _sceneRail.Visibility = snapshot.SceneRailVisibility;
        if (_directorControls is not null) _directorControls.Visibility = snapshot.DirectorControlsVisibility;
        _dock.Visibility = snapshot.DockVisibility;
        if (_dockSplitter is not null) _dockSplitter.Visibility = snapshot.DockSplitterVisibility;
        _editCanvas.Opacity = snapshot.EditCanvasOpacity;
        _editCanvas.IsHitTestVisible = snapshot.EditCanvasIsHitTestVisible;
        // Edit canvas visibility is not taken from the snapshot. It follows whether the current
        // view or the draft is showing.
        _editCanvas.Visibility = _showingCurrent ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        // Heights are restored pairwise up to the shorter count. For example, three panels with
        // two stored heights restore only the first two.
        for (var i = 0; i < Math.Min(_dockPanels.Count, snapshot.DockPanelHeights.Length); i++)
            _dockPanels[i].Height = snapshot.DockPanelHeights[i];
        // Layout is recomputed only once the root has a measured size, because zero actual sizes
        // would produce a zero-sized layout.
        if (_root.ActualWidth > 0 && _root.ActualHeight > 0)
            UpdateDockLayout(_root.ActualWidth, _root.ActualHeight);
    }

    private StudioOutputSettings SelectedOutputSettings(string? bitrate = null)
    {
        // The selected index is clamped to 0..2, so no selection (-1) picks the first width.
        // Height follows 16:9, so a width of 1920 gives 1080.
        var width = StudioOutputSettings.Widths[Math.Clamp(_resolution.SelectedIndex, 0, 2)];
        return new StudioOutputSettings(
            width, width * 9 / 16,
            StudioOutputSettings.FrameRates[Math.Clamp(_fps.SelectedIndex, 0, 4)],
            StudioOutputSettings.ParseKilobits(bitrate ?? _bitrate.SelectedItem as string ?? "6000"));
    }

    private void UpdateQualityControls()
    {
        // The recording flag is passed negated, since CanStartRecording is false while a recording
        // runs. All three pickers share the resulting enabled state.
        var available = StudioWorkspacePolicy.CanChangeQuality(
            HasOutputActivity,
            !_session.CanStartRecording,
            _qualityBusy,
            _busy);
        _resolution.IsEnabled = _fps.IsEnabled = _bitrate.IsEnabled = available;
    }

    private async Task<bool> EnsureAppliedOutputReadyAsync(
        Action<string>? showFailure = null)
    {
        // Returns true when output may start. Every rejection writes the message to the draft
        // status and to the callback if one is given, else to a toast.
        if (_session.EncoderRecoveryRequired)
        {
            ShowEncoderRecoveryRequired(null, "output-admission");
            return false;
        }
        if (_singleLinkOnlyRuntime)
        {
            if (SingleLinkProgramOutputIsCurrent()) return true;
            var failure = T("s_cfae06e129");
            _draftStatus.Text = failure;
            if (showFailure is not null)
                showFailure(failure);
            else
                _vm.ShowToast(failure);
            return false;
        }
        if (!HasOutputActivity && HasDirectorChanges)
        {
            // Pending changes cannot be applied here, so output is rejected without attempting a
            // sync.
            if (!CanSynchronizeIdle || !_started || _closed || _session.HasNativeOutputOwnership)
            {
                var failure = T("s_ca6ba1e9aa");
                _draftStatus.Text = failure;
                if (showFailure is not null)
                    showFailure(failure);
                else
                    _vm.ShowToast(failure);
                return false;
            }
            // Success needs ApplyDirectorAsync to return true and no changes to remain afterwards.
            _autoSyncRequested = false;
            var applied = await ApplyDirectorAsync();
            if (!applied || HasDirectorChanges)
            {
                // The auto-sync request is re-armed so QueueIdleSynchronization can retry the
                // remaining changes.
                if (HasDirectorChanges) _autoSyncRequested = true;
                var failure = _lastDirectorApplyFailureMessage ?? T("s_8872d77bca");
                // Without a stored message, the code records whether apply succeeded but left
                // changes ("changes_remain") or returned false.
                var failureCode = _lastDirectorApplyFailureMessage is null
                    ? (applied ? "changes_remain" : "apply_returned_false")
                    : _lastDirectorApplyFailureCode;
                Logger.Log(
                    "Studio",
                    $"Director output admission rejected code={failureCode} applied={applied} changesRemain={HasDirectorChanges} rollbackFailed={_lastDirectorApplyRollbackFailed}");
                _draftStatus.Text = failure;
                if (showFailure is not null)
                    showFailure(failure);
                else
                    _vm.ShowToast(failure);
                // Buttons are refreshed because the draft state may have changed during the
                // attempt.
                UpdateDraftAction();
                UpdateSourceButtons();
                return false;
            }
        }
        // Also reached when output is already active or there are no director changes.
        return true;
    }

    private void QueueIdleSynchronization()
    {
        // _autoSyncQueued keeps at most one callback pending at a time.
        if (!_autoSyncRequested || _autoSyncQueued || !_started || _closed ||
            !CanSynchronizeIdle || _session.HasNativeOutputOwnership)
        {
            return;
        }
        _autoSyncQueued = true;
        if (!DispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                // Conditions are checked again because state can change between enqueueing and
                // running.
                if (_autoSyncRequested && CanSynchronizeIdle && !_closed && !_session.HasNativeOutputOwnership)
                {
                    _autoSyncRequested = false;
                    await ApplyDirectorAsync();
                }
            }
            finally
            {
                // Runs even if applying throws, so the queued flag cannot stay set.
                _autoSyncQueued = false;
                UpdateDraftAction();
                UpdateSourceButtons();
            }
        }))
        {
            // The callback will never run, so the flag is reset here to keep later requests from
            // being blocked.
            _autoSyncQueued = false;
        }
    }

    private void ShowLiveFeedback(string message)
    {
        _liveFeedback.Text = message;
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(_liveFeedback, message);
        // A null or empty message collapses the feedback text.
        _liveFeedback.Visibility = string.IsNullOrEmpty(message) ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
    }
}
