using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Windows.Storage;
using Windows.UI;
using WinRT;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    private async Task RunWorkspacePreparationAttemptAsync(TaskCompletionSource<bool> completion)
    {
        try
        {
            if (_previewFailed)
                await RetryProgramAsync();
            else
                await PrepareAsync();
            if (_started)
                await EnumerateCamerasAsync();
        }
        catch (Exception exception)
        {
            SelvoNor.Helpers.Logger.Error(
                "Studio",
                new InvalidOperationException(exception.GetType().Name),
                "Background Link workspace preparation attempt failed");
        }
        finally
        {
            var ready = _started;
            lock (_workspacePreparationGate)
                if (ReferenceEquals(_workspacePreparation, completion))
                {
                    _workspacePreparationPending = false;
                    _workspacePreparationAttemptRunning = false;
                }
            completion.TrySetResult(ready);
            UpdateSourceButtons();
        }
    }

    private bool HasSingleViewOutputOwner() =>
        Volatile.Read(ref _singleLinkRecordingStartLease) is not null ||
        _session.HasEncodedOutputs ||
        _session.HasVirtualCamera ||
        _session.HasNativeOutputOwnership ||
        _session.ReplaySaving ||
        _session.ProgramHighlightsEnabled ||
        _programHighlightStarting != 0 ||
        Volatile.Read(ref _replayStartingEpoch) != 0 ||
        _session.RecordState == "finalizing";

    private async Task RestoreDirectorOnlyRuntimesOnceAsync(long epoch, Task exactRetirement)
    {
        if (_pendingDirectorRestoreEpoch != epoch ||
            !IsDirectorWorkspaceCurrent(epoch)) return;
        if (!_started) return;
        // Consume the requested restoration exactly once. A runtime operation
        // must not queue an unbounded retry loop, and the recorded retirement
        // task is the exact handoff point for source restoration.
        _pendingDirectorRestoreEpoch = 0;
        try
        {
            await exactRetirement.WaitAsync(AuxiliaryCleanupDeadline);
            if (!IsDirectorWorkspaceCurrent(epoch) || _busy || _audioBusy ||
                _pickerOpen) return;
            _busy = true;
            bool restored;
            try { restored = await RestoreKnownDraftInputsAsync(); }
            finally { _busy = false; }
            if (!IsDirectorWorkspaceCurrent(epoch)) return;
            RefreshDraft(selected: false);
            UpdateMonitorRoutes();
            if (!restored)
                _draftStatus.Text = "入力を復帰できませんでした。入力更新を実行してください。";
        }
        catch (Exception exception)
        {
            SelvoNor.Helpers.Logger.Error(
                "Studio", exception,
                "Director source restoration after Single View failed");
            if (IsDirectorWorkspaceCurrent(epoch))
                _draftStatus.Text = "入力を元に戻していません。入力更新を実行してください。";
        }
    }

    private static FrameworkElement? FindMainPage(DependencyObject? node)
    {
        if (node is null) return null;
        if (node is MainPage page) return page;
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(node); index++)
        {
            var found = FindMainPage(VisualTreeHelper.GetChild(node, index));
            if (found is not null) return found;
        }
        return null;
    }

    private void MainThemeChanged(FrameworkElement sender, object args) =>
        _root.RequestedTheme = sender.ActualTheme;

    private async void MainClosed(object sender, WindowEventArgs e)
    {
        try { await CloseWorkspaceAsync(); }
        catch (Exception exception) { SelvoNor.Helpers.Logger.Error("Studio", exception, "Director workspace shutdown failed after window close"); }
    }
}
