/*
 * Shows a modal guide dialog around a V2FeatureGuidePane, sizes it to the owning window, and
 * refreshes its text when the language changes. Closing it with either button records in app
 * settings that the overview was seen, and ProgressChanged is raised on every save. Static helpers
 * build localized lesson text and add tooltip, automation help text and F1 handling to controls.
 * AttachWorkspaceHelp walks a UI tree and matches each control to a feature by its automation id.
 * ShowAsync shows the dialog, and when the primary button is chosen it asks the main host page to
 * open the selected feature.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.System;
using DialogHelper = SelvoNor.Helpers.DialogHelper;
using DialogSizer = SelvoNor.Helpers.DialogSizer;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Studio;

namespace SelvoNor.Views;

public sealed class V2FeatureGuideDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Keyed weakly by control, so each control gets help attached at most once and the table does
    /// not keep controls alive.
    /// </summary>
    private static readonly ConditionalWeakTable<FrameworkElement, object> HelpAttached = new();
    private readonly V2FeatureGuidePane _pane;
    /// <summary>
    /// Set only in Opened, so Dispose unsubscribes from LanguageChanged only if the handler was
    /// actually added.
    /// </summary>
    private bool _observingLanguage;
    private bool _disposed;
    /// <summary>
    /// The root whose Changed event got a handler, kept so that Dispose detaches from that same
    /// root.
    /// </summary>
    private XamlRoot? _ownerRoot;
    internal static event Action? ProgressChanged;

    /// <summary>
    /// Dots in the key become slashes under "v2/", so "guide.title" looks up "v2/guide/title".
    /// </summary>
    internal static string Text(string key) => L10n.L("v2/" + key.Replace('.', '/'));
    /// <summary>
    /// With nothing stored yet, progress is built from an empty string.
    /// </summary>
    internal static V2GuideProgress LoadProgress() => new(AppSettings.Instance.Get("Windows.V2FeatureGuide.Progress", ""));
    internal static void SaveProgress(V2GuideProgress progress)
    {
        AppSettings.Instance.Set("Windows.V2FeatureGuide.Progress", progress.Raw);
        ProgressChanged?.Invoke();
    }
    /// <summary>
    /// The enum name becomes part of the key: (scenes, "step2") leads to
    /// Text("guide.scenes.step2"), which looks up "v2/guide/scenes/step2".
    /// </summary>
    internal static string FeatureText(V2GuideFeature feature, string part) => Text("guide." + feature + "." + part);
    internal V2GuideFeature SelectedFeature => _pane.SelectedFeature;

    public V2FeatureGuideDialog(V2GuideFeature initial = V2GuideFeature.director)
    {
        _pane = new V2FeatureGuidePane(initial, false);
        Title = Text("guide.title");
        CloseButtonText = L10n.L("common/close");
        DefaultButton = ContentDialogButton.Close;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        AutomationProperties.SetAutomationId(this, "StudioV2FeatureGuide");
        Content = _pane;
        _pane.SelectedFeatureChanged += OnSelectedFeatureChanged;
        // Before Opened, _ownerRoot is null, so sizing here uses the XamlRoot assigned by the
        // caller.
        Loaded += (_, _) => UpdateBounds();
        Opened += (_, _) =>
        {
            _observingLanguage = true;
            L10n.LanguageChanged += RefreshLanguage;
            _ownerRoot = XamlRoot;
            if (_ownerRoot != null) _ownerRoot.Changed += OnOwnerRootChanged;
            UpdateBounds();
        };
        // Dispose runs on Closed, so an instance cannot be shown again once it has closed.
        Closed += (_, _) => Dispose();
        CloseButtonClick += (_, _) => MarkOverviewCompleted();
        // The primary button also marks the selected feature as learned before it records the
        // overview.
        PrimaryButtonClick += (_, _) => { _pane.MarkSelectedLearned(); MarkOverviewCompleted(); };
        // Sets the primary button text for the initial feature before the dialog is first shown.
        RefreshAction();
    }

    private void OnOwnerRootChanged(XamlRoot sender, XamlRootChangedEventArgs args) => UpdateBounds();

    private void UpdateBounds()
    {
        var root = _ownerRoot ?? XamlRoot;
        if (root == null || _disposed)
            return;
        // Both the pane and the dialog are sized from the root's current size, and this runs again
        // whenever that root changes.
        var layout = DesktopDialogLayout.ForViewport(root.Size.Width, root.Size.Height, 820, 460);
        _pane.MaxWidth = layout.ContentWidth;
        _pane.Height = layout.ContentHeight;
        DialogSizer.Apply(this, layout);
    }

    private void RefreshLanguage()
    {
        if (_disposed) return;
        // LanguageChanged may be raised off the UI thread, so the refresh is posted back to this
        // dialog's dispatcher queue.
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(RefreshLanguage);
            return;
        }
        Title = Text("guide.title");
        CloseButtonText = L10n.L("common/close");
        _pane.RefreshLanguage();
        RefreshAction();
    }

    public void Dispose()
    {
        // Safe to call more than once, because Closed and callers may both reach it.
        if (_disposed) return;
        _disposed = true;
        if (_observingLanguage) L10n.LanguageChanged -= RefreshLanguage;
        if (_ownerRoot != null) _ownerRoot.Changed -= OnOwnerRootChanged;
        _ownerRoot = null;
        _pane.SelectedFeatureChanged -= OnSelectedFeatureChanged;
        _pane.Dispose();
    }

    private void OnSelectedFeatureChanged(V2GuideFeature feature) => RefreshAction();

    private void RefreshAction()
    {
        PrimaryButtonText = OpenFeatureText(SelectedFeature);
        IsPrimaryButtonEnabled = true;
    }

    /// <summary>
    /// webPurchase shares the membership label, previewWindows and deviceSetup share the settings
    /// label, and any other feature falls back to the director label.
    /// </summary>
    internal static string OpenFeatureText(V2GuideFeature feature) => feature switch
    {
        V2GuideFeature.link => Text("open_link"),
        V2GuideFeature.lightStudio => Text("open_light_studio"),
        V2GuideFeature.membership => Text("open_membership"),
        V2GuideFeature.webPurchase => Text("open_membership"),
        V2GuideFeature.previewWindows or V2GuideFeature.deviceSetup => Text("open_settings"),
        _ => Text("open_director"),
    };

    private static void MarkOverviewCompleted()
    {
        // Reads the stored progress fresh instead of keeping a copy, so changes saved elsewhere
        // are kept when the overview flag is added.
        var progress = LoadProgress();
        progress.MarkOverviewSeen();
        SaveProgress(progress);
    }

    internal static TextBlock Label(string text, double size = 14) => new() { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap };
    internal static StackPanel BuildLesson(V2GuideFeature feature, bool detailed = true)
    {
        var stack = new StackPanel { Spacing = 12 };
        var title = Label(FeatureText(feature, "title"), 19);
        title.FontWeight = FontWeights.SemiBold;
        stack.Children.Add(title);
        stack.Children.Add(Label(FeatureText(feature, "summary"), 14));
        // A detailed lesson adds three numbered steps; for i = 2 the line is "2. " followed by the
        // step2 text.
        if (detailed) for (var i = 1; i <= 3; i++) stack.Children.Add(Label(i + ". " + FeatureText(feature, "step" + i), 13));
        return stack;
    }

    internal static void AttachControlHelp(FrameworkElement control, V2GuideFeature feature, string? detail = null)
    {
        if (HelpAttached.TryGetValue(control, out _)) return;
        HelpAttached.Add(control, new object());
        // Only a string tooltip is kept as the instruction; a non-string tooltip or none falls
        // back to detail.
        var instruction = ToolTipService.GetToolTip(control) as string ?? detail; void Update()
        {
            // Composed as the summary, an optional instruction line, then the F1 hint, and also
            // used as automation help text.
            var text = FeatureText(feature, "summary") + (string.IsNullOrEmpty(instruction) ? "" : "\n" + instruction) + "\n" + Text("guide.f1");
            ToolTipService.SetToolTip(control, text);
            AutomationProperties.SetHelpText(control, text);
        }
        // Removing before adding stops repeated Loaded events from stacking handlers, and Unloaded
        // detaches so an unloaded control stops receiving updates.
        control.Loaded += (_, _) => { L10n.LanguageChanged -= Update; L10n.LanguageChanged += Update; Update(); };
        control.Unloaded += (_, _) => L10n.LanguageChanged -= Update;
        // A control that is already loaded may not raise Loaded again, so it subscribes at once.
        if (control.IsLoaded) L10n.LanguageChanged += Update;
        Update();
        control.KeyDown += async (_, args) =>
        {
            // Only F1 is handled, and only while the control is in a tree and no other dialog is
            // open.
            if (args.Key != VirtualKey.F1 || control.XamlRoot == null || DialogHelper.IsDialogOpen) return;
            args.Handled = true;
            await ShowAsync(control.XamlRoot, feature);
        };
    }

    internal static void AttachWorkspaceHelp(FrameworkElement root, V2GuideFeature defaultFeature = V2GuideFeature.director)
    {
        // Descendants inherit the nearest matched feature as context; ids that match nothing keep
        // the parent's context.
        void Visit(DependencyObject node, V2GuideFeature context)
        {
            if (node is FrameworkElement element)
            {
                var id = AutomationProperties.GetAutomationId(element);
                // Arms are tested in order, so "StudioCropPictureButton" maps to cropResize before
                // the StudioPicture prefix, and "StudioAudioListenX" maps to localMonitor before
                // StudioAudio.
                var feature = id switch
                {
                    _ when id.StartsWith("StudioScene", System.StringComparison.Ordinal) => V2GuideFeature.scenes,
                    "StudioCropPictureButton" => V2GuideFeature.cropResize,
                    _ when id.StartsWith("StudioCropEdge", System.StringComparison.Ordinal) => V2GuideFeature.cropResize,
                    _ when id.StartsWith("StudioPicture", System.StringComparison.Ordinal) => V2GuideFeature.pictureEditing,
                    _ when id.StartsWith("StudioVideo", System.StringComparison.Ordinal) => V2GuideFeature.videoPlayback,
                    _ when id.StartsWith("StudioMicrophone", System.StringComparison.Ordinal) => V2GuideFeature.microphone,
                    _ when id.StartsWith("StudioSystemAudio", System.StringComparison.Ordinal) => V2GuideFeature.systemAudio,
                    "StudioSoundColumn" or "StudioSoundStatus" => V2GuideFeature.audioMix,
                    "StudioOutputColumn" or "StudioPreviewRetry" or "StudioOutputDiagnostics" => V2GuideFeature.output,
                    "StudioOutputResolution" or "StudioOutputFrameRate" or "StudioOutputBitrate" => V2GuideFeature.outputQuality,
                    "StudioIndependentAudioTracks" => V2GuideFeature.independentAudio,
                    "StudioVirtualCamera" => V2GuideFeature.virtualCamera,
                    "StudioRecordingSettings" => V2GuideFeature.globalRecording,
                    _ when id.StartsWith("StudioRecord", System.StringComparison.Ordinal) => V2GuideFeature.globalRecording,
                    _ when id.StartsWith("StudioLive", System.StringComparison.Ordinal) => V2GuideFeature.liveStreaming,
                    "StudioAddSource" or "StudioAddVideo" => V2GuideFeature.mediaSources,
                    "StudioEditDraft" or "StudioApplyDraft" or "StudioPreviewProgram" => V2GuideFeature.draftPublish,
                    _ when id.StartsWith("StudioDraft", System.StringComparison.Ordinal) => V2GuideFeature.draftPublish,
                    _ when id.StartsWith("StudioAudioListen", System.StringComparison.Ordinal) || id == "StudioMonitorRetry" => V2GuideFeature.localMonitor,
                    _ when id.StartsWith("StudioAudio", System.StringComparison.Ordinal) => V2GuideFeature.audioMix,
                    _ => context,
                };
                // Only interactive control types get help, and ids starting with StudioV2Help are
                // excluded so the guide's own help buttons are left unchanged.
                if ((element is Microsoft.UI.Xaml.Controls.Primitives.ButtonBase or ComboBox or Slider or NumberBox or ToggleSwitch) && !id.StartsWith("StudioV2Help", System.StringComparison.Ordinal))
                    AttachControlHelp(element, feature, AutomationProperties.GetName(element));
                // Flyout content is not in the visual tree, so it is walked explicitly with the
                // button's feature.
                if (element is Button { Flyout: Flyout flyout }) { var flyoutVisited = flyout.Content; if (flyoutVisited != null) Visit(flyoutVisited, feature); }
                // Panels, content controls and borders are walked through their logical children
                // and then return, so their visual children are not visited twice.
                if (element is Panel panel) { foreach (UIElement child in panel.Children) Visit(child, feature); return; }
                if (element is ContentControl { Content: DependencyObject contentChild }) { Visit(contentChild, feature); return; }
                if (element is Border { Child: UIElement borderChild }) { Visit(borderChild, feature); return; }
            }
            // Other nodes fall through to visual children, which receive the incoming context
            // rather than a feature matched on this node.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
                Visit(VisualTreeHelper.GetChild(node, i), context);
        }
        Visit(root, defaultFeature);
    }

    public static async System.Threading.Tasks.Task ShowAsync(XamlRoot root, V2GuideFeature initial = V2GuideFeature.director)
    {
        try
        {
            var dialog = new V2FeatureGuideDialog(initial) { XamlRoot = root };
            // XamlRoot is assigned first, so the dialog can be sized before DialogHelper shows it.
            dialog.UpdateBounds();
            if (await DialogHelper.ShowAsync(dialog) == ContentDialogResult.Primary)
                if (StudioWindow.FindHostPage(App.MainWindow?.Content) is MainPage host)
                    await host.OpenV2GuideFeatureAsync(dialog.SelectedFeature);
        }
        catch (Exception ex)
        {
            // Any failure while showing the dialog or opening the feature is logged by exception
            // type name only and is not rethrown.
            Logger.Log("Guide", "Feature guide action failed: " + ex.GetType().Name);
        }
    }
}
