/*
 * Queues a request to focus a guide feature's target and keeps the audio-restart alerts in step
 * with the session. A request is stored as pending, editing controls are revealed, and the focus
 * attempt is deferred until the root is loaded and then posted to the dispatcher queue. A disabled
 * target can be watched until it becomes enabled, which restarts the attempt cycle.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Media;
using Windows.Media.Playback;
using SelvoNor.CoreLogic;
using SelvoNor.ViewModels;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// A new request replaces any earlier one, resets the attempt count and drops any enabled-wait
    /// on a previous target.
    /// </summary>
    private void RequestGuideFocus(V2GuideFeature feature)
    {
        _pendingGuideFocus = feature;
        _guideFocusAttempts = 0;
        StopWaitingForGuideTarget();
        RevealEditingControls();
        if (_root.IsLoaded)
        {
            QueuePendingGuideFocus();
        }
        else
        {
            _root.Loaded += OnGuideRootLoaded;
        }
    }

    private void OnGuideRootLoaded(object? sender, RoutedEventArgs args)
    {
        // Detaching first means each subscription runs only once.
        _root.Loaded -= OnGuideRootLoaded;
        QueuePendingGuideFocus();
    }

    private void QueuePendingGuideFocus()
    {
        // Nothing is posted if the request has already been cleared or the window is closed.
        if (_pendingGuideFocus.HasValue && !_closed)
        {
            DispatcherQueue.TryEnqueue(TryFocusPendingGuideTarget);
        }
    }

    private void WaitForGuideTarget(Control control)
    {
        // Returning early when this control is already watched avoids a second subscription.
        if (ReferenceEquals(_guideWaitingControl, control)) return;
        StopWaitingForGuideTarget();
        _guideWaitingControl = control;
        // The handler is kept in a field so it can be detached later.
        _guideEnabledChanged = (_, _) =>
        {
            // Changes to disabled, and events after the request is gone, are ignored. Otherwise
            // the wait ends and a fresh attempt cycle is queued.
            if (!control.IsEnabled || !_pendingGuideFocus.HasValue) return;
            StopWaitingForGuideTarget();
            _guideFocusAttempts = 0;
            QueuePendingGuideFocus();
        };
        control.IsEnabledChanged += _guideEnabledChanged;
    }

    /// <summary>
    /// Depth-first search that checks each node before its children and returns the first match, or
    /// null if none.
    /// </summary>
    private static FrameworkElement? FindAutomationElement(DependencyObject node, string id)
    {
        if (node is FrameworkElement element && AutomationProperties.GetAutomationId(element) == id)
            return element;
        for (var i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(node); i++)
        {
            if (FindAutomationElement(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(node, i), id) is { } child)
                return child;
        }
        return null;
    }
    private string AudioRestartRequiredMessage() => T("localMonitor.audioRestart");

    /// <summary>
    /// Native recovery can make monitoring available again, so the alert is
    /// removed when the requirement is no longer true.
    /// </summary>
    private void RefreshAudioRestartRequiredState()
    {
        bool required = _session.AudioRestartRequired;
        if (_retryMonitor is not null)
        {
            string retryText = required ? T("s_0fb583511a") : T("");
            // Ordinal comparison skips rewriting the content and automation name when the text is
            // unchanged.
            if (!string.Equals(_retryMonitor.Content?.ToString(), retryText, StringComparison.Ordinal))
            {
                _retryMonitor.Content = retryText;
                AutomationProperties.SetName(_retryMonitor, retryText);
            }
        }
        if (_audioRestartNotice is not null)
        {
            Visibility visibility = required ? Visibility.Visible : Visibility.Collapsed;
            // The text and visibility are written only when the visibility actually changes.
            if (_audioRestartNotice.Visibility != visibility)
            {
                _audioRestartNotice.Text = required ? AudioRestartRequiredMessage() : "";
                _audioRestartNotice.Visibility = visibility;
            }
        }
        // The flag is never cleared here, so the status line is set only the first time the
        // requirement is seen.
        if (required && !_audioRestartPresented)
        {
            _audioRestartPresented = true;
            _draftStatus.Text = AudioRestartRequiredMessage();
        }
        // When the requirement is not set, the sound status keeps whatever content it already has.
        if (required && _soundStatus is not null)
        {
            string soundText = T("s_95c9272129");
            if (!string.Equals(_soundStatus.Content?.ToString(), soundText, StringComparison.Ordinal))
                _soundStatus.Content = soundText;
            AutomationProperties.SetName(_soundStatus, AudioRestartRequiredMessage());
            ToolTipService.SetToolTip(_soundStatus, AudioRestartRequiredMessage());
        }
    }
}
