/*
 * Runs one background preparation attempt for the director workspace, reports whether any
 * single-view output or capture holds ownership, switches the window into director runtime, and
 * wires main-window theme and close events. A preparation attempt retries or prepares, refreshes
 * cameras once started, then completes its completion source with the started state.
 */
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
using SelvoNor.Views;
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
                await RefreshCamerasAsync();
        }
        catch (Exception exception)
        {
            // Only the exception's type name is logged, wrapped in a new exception, so the
            // original message and stack are not recorded.
            SelvoNor.Helpers.Logger.Error(
                "Studio",
                new InvalidOperationException(exception.GetType().Name),
                "Background Link workspace preparation attempt failed");
        }
        finally
        {
            // The result reflects `_started` after the attempt, so a failure before start yields
            // false.
            var ready = _started;
            // Flags are cleared only if this completion is still the registered attempt, leaving a
            // newer attempt's state untouched.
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

    /// <summary>
    /// A nonzero starting counter or epoch counts as ownership, so outputs still starting also
    /// block.
    /// </summary>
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

    internal void EnterDirectorRuntime()
    {
        if (_closed) return;
        StudioSession.SetPrimaryIngest(true);
        if (_singleLinkOnlyRuntime)
        {
            _singleLinkOnlyRuntime = false;
            // A fresh epoch is taken atomically and stored as pending before the restore is queued
            // with it.
            var epoch = Interlocked.Increment(ref _workspaceLifecycleEpoch);
            _pendingDirectorRestoreEpoch = epoch;
            QueueDirectorRuntimeRestore(epoch);
        }
        // The draft is refreshed only after director setup and when adopting the primary link
        // returns true.
        if (_directorInitialized && AdoptCurrentPrimaryLinkInDraft(false))
            RefreshDraft(true);
        ResumeCurrentView();
        UpdateMonitorRoutes();
    }

    private static FrameworkElement? FindMainPage(DependencyObject? node)
    {
        if (node is null) return null;
        if (node is MainPage page) return page;
        // Depth-first search that returns the first `MainPage` in child order, or null if none.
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
        // Exceptions are caught here because one escaping an async void handler would be raised on
        // the UI context.
        try { await CloseWorkspaceAsync(); }
        catch (Exception exception) { SelvoNor.Helpers.Logger.Error("Studio", exception, "Director workspace shutdown failed after window close"); }
    }
}
