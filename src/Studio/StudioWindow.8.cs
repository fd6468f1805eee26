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
        _root.Loaded -= OnGuideRootLoaded;
        QueuePendingGuideFocus();
    }

    private void QueuePendingGuideFocus()
    {
        if (_pendingGuideFocus.HasValue && !_closed)
        {
            DispatcherQueue.TryEnqueue(TryFocusPendingGuideTarget);
        }
    }

    private void WaitForGuideTarget(Control control)
    {
        if (ReferenceEquals(_guideWaitingControl, control)) return;
        StopWaitingForGuideTarget();
        _guideWaitingControl = control;
        _guideEnabledChanged = (_, _) =>
        {
            if (!control.IsEnabled || !_pendingGuideFocus.HasValue) return;
            StopWaitingForGuideTarget();
            _guideFocusAttempts = 0;
            QueuePendingGuideFocus();
        };
        control.IsEnabledChanged += _guideEnabledChanged;
    }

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
    private void ConfigureListen(int track, StudioSceneLayer? layer, bool listen)
    {
        if (_syncingMixerControls || track == 9) return;
        if (layer is not null)
        {
            if (!StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            {
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    SceneSourceAudio(layer).Gain, SceneSourceAudio(layer).Mute, listenConfigured: true, listen);
                return;
            }
            else
            {
                RememberSourceListen(layer.RuntimeId, listen);
                RememberPendingAudio(StudioSceneAudioRole.Source, layer.RuntimeId,
                    SceneSourceAudio(layer).Gain, SceneSourceAudio(layer).Mute, listenConfigured: false, listen);
            }
        }
        else
        {
            _mixerListens[track] = listen;
            RememberPendingAudio(track == 0 ? StudioSceneAudioRole.Local : StudioSceneAudioRole.Microphone,
                Guid.Empty, _mixerGains[track], _mixerMutes[track], listenConfigured: false, listen);
        }
        UpdateMonitorRoutes();
        ScheduleAudioPersistence();
    }
    private string AudioRestartRequiredMessage() => T("localMonitor.audioRestart");
}
