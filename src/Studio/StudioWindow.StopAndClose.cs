/*
 * Stops the live program, classifies encoder and preview health, finalizes outputs after a native
 * failure, and starts a one-time workspace close. The stop paths share _busy as a reentrancy
 * guard, and a live stop arriving while busy is deferred through _liveStopPending and a session
 * request. Controls are restored only while the window is open and no encoder recovery is
 * required; otherwise ShowEncoderRecoveryRequired takes over. Closing sets _closed and bumps the
 * owner epoch under a lock, then runs teardown in the background so every caller awaits one task.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task StopLiveAsync()
    {
        if (_closed) return;
        // While another operation holds _busy, the stop is only recorded and requested from the
        // session, and this call returns without awaiting it.
        if (_busy)
        {
            _liveStopPending = true;
            _session.RequestLiveStop();
            return;
        }
        _liveStopPending = false;
        _liveStopInProgress = true;
        _busy = true;
        _stop.IsEnabled = false;
        // Captured before the await because stopping changes LiveState; it picks the
        // lost-broadcast message over the ordinary stopped one.
        bool failed = _session.LiveState == "failed";
        try
        {
            await _session.StopLiveAsync();
            // The window can close during the await, so controls are touched only if it is still
            // open.
            if (!_closed)
            {
                _start.IsEnabled = true;
                _endpoint.IsEnabled = _key.IsEnabled = true;
                _status.Text = failed ? T("toast/studio_broadcast_lost_stopped") : T("toast/studio_program_stopped");
            }
        }
        catch (StudioEncoderRetirementException exception)
        {
            // Retirement failures bypass the generic log and status path below.
            ShowEncoderRecoveryRequired(exception, "live-stop");
        }
        catch (Exception failure)
        {
            Helpers.Logger.Error("Studio", failure, "Program live stop did not complete cleanly");
            // When recovery is required, the recovery UI replaces the generic failure status; the
            // finally block still clears both flags.
            if (_session.EncoderRecoveryRequired)
            {
                ShowEncoderRecoveryRequired(failure, "live-cleanup");
                return;
            }
            if (!_closed)
            {
                _status.Text = T("s_feda70d15d");
                ShowLiveFeedback(_status.Text);
            }
        }
        finally
        {
            // Cleared in finally so a failed stop cannot leave the window permanently busy and
            // block every later stop.
            _liveStopInProgress = false;
            _busy = false;
        }
    }
    /// <summary>
    /// Both classifications use one monotonic timestamp, so encoder and preview evidence are judged
    /// against the same instant; results are kept in fields rather than returned.
    /// </summary>
    private void UpdateProgramHealth(bool statisticsAvailable, StudioStatisticsV2 stats)
    {
        long now = StudioSession.Monotonic100ns();
        _encoderHealth = StudioOutputHealthPolicy.Classify(new StudioEncoderHealthEvidence(
            statisticsAvailable, _session.HasProgramEncodedOutputs, now,
            stats.EncoderGeneration, stats.EncoderStarted100ns,
            stats.LastVideoOutput100ns, stats.LastAudioOutput100ns,
            stats.EncoderActive, stats.EncoderLastResult));
        _previewHealth = StudioOutputHealthPolicy.Classify(new StudioPreviewHealthEvidence(
            statisticsAvailable, _started, now,
            stats.PipelineGeneration, stats.PipelineStarted100ns,
            stats.PreviewRequestedSelection, stats.PreviewStateChanged100ns,
            stats.PreviewPresentedSelection, stats.LastPreviewPresent100ns,
            stats.PreviewVisibleRequested, stats.PreviewAttachmentCount,
            stats.PreviewLastResult, stats.PipelineActive));
    }

    /// <summary>Finalize outputs and restore controls after a fatal native failure.</summary>
    private async Task StopWithErrorAsync()
    {
        // Unlike StopLiveAsync, a request arriving while busy is dropped rather than deferred, and
        // nothing runs after close.
        if (_busy || _closed) return;
        _busy = true;
        // Set before the await and not cleared anywhere in this method.
        _reportedError = true;
        _stop.IsEnabled = false;
        try
        {
            await _session.StopOutputsWithErrorAsync();
            if (_session.EncoderRecoveryRequired)
                ShowEncoderRecoveryRequired(null, "automatic-output-stop");
            else
            {
                _status.Text = T("s_e662b7954a");
                // Start buttons follow the session's current capability, while record stop is
                // forced off because outputs were just stopped.
                _start.IsEnabled = _session.CanStartLive;
                _endpoint.IsEnabled = _key.IsEnabled = true;
                _recordStop.IsEnabled = false;
                _recordStart.IsEnabled = _session.CanStartRecording;
            }
        }
        catch (StudioEncoderRetirementException exception)
        {
            ShowEncoderRecoveryRequired(exception, "automatic-output-stop");
        }
        catch (Exception failure)
        {
            Helpers.Logger.Error("Studio", failure, "Program output failure cleanup did not complete cleanly");
            if (_session.EncoderRecoveryRequired)
                ShowEncoderRecoveryRequired(failure, "automatic-output-cleanup");
            else
            {
                _status.Text = T("toast/studio_broadcast_cleanup_failed");
                ShowLiveFeedback(_status.Text);
                // Even after a failed cleanup, start availability is refreshed from the session;
                // endpoint and key fields keep their previous state.
                _start.IsEnabled = _session.CanStartLive;
                _recordStart.IsEnabled = _session.CanStartRecording;
            }
        }
        finally
        {
            _busy = false;
        }
    }
    /// <summary>Mark ownership closed and wait for one serialized destructive teardown.</summary>
    private Task CloseWorkspaceAsync()
    {
        TaskCompletionSource completion;
        lock (_closeGate)
        {
            // A repeated call returns the first close's task, so teardown runs at most once
            // however many callers arrive.
            if (_closeTask is not null) return _closeTask;
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
            // TrySet calls on the teardown path.
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _closeTask = completion.Task;
            _closed = true;
            // The same ownership fence makes all later frames deterministically stale.
            Interlocked.Increment(ref _sessionOwnerEpoch);
        }
        UpdatePhoneControlScope();
        // The teardown task is discarded here; callers see its outcome only through completion,
        // which CompleteCloseWorkspaceAsync settles on every path.
        _ = CompleteCloseWorkspaceAsync(completion);
        return completion.Task;
    }

    private async Task CompleteCloseWorkspaceAsync(TaskCompletionSource completion)
    {
        try
        {
            await CloseWorkspaceCoreAsync();
            completion.TrySetResult();
        }
        catch (OperationCanceledException exception)
        {
            // Cancellation surfaces as a cancelled task carrying the original token rather than as
            // a fault.
            completion.TrySetCanceled(exception.CancellationToken);
        }
        catch (Exception exception)
        {
            completion.TrySetException(exception);
        }
    }
}
