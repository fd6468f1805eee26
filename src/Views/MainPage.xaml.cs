/*
 * Enters Director mode, runs the hardware gift prompt, and holds page state for the studio, tour,
 * cursor hiding, phone control and fullscreen features. The gift prompt properties supply bindable
 * visibility and localized text from the view model. InitializeStudioProgramReview makes
 * view-model changes call RefreshStudioMode on the UI thread. EnterDirectorMode must run on the UI
 * thread, and on its first call it attaches a single StudioWindow to PreviewStage.
 */
using System;
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using SelvoNor.Controls;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    private SelvoNor.Studio.StudioWindow _studioWorkspace;
    private long _studioProgramViewRevision;
    private bool _studioModeTransitionPending;
    private bool _studioModePromptPending;
    /// <summary>
    /// Page width below which entering Director mode hides a visible sidebar.
    /// </summary>
    private const double DirectorInspectorAutoCollapseWidth = 1440;
    /// <summary>
    /// Set to true when entering Director mode hides the sidebar on a narrow page.
    /// </summary>
    private bool? _sidebarBeforeCompactDirector;
    private TeachingTip _tourTip;
    private bool _tourRunning;
    private TransitionCollection _sidebarMotionTransitions;
    private DispatcherTimer _cursorHideTimer;
    private bool _isCompactPreviewMode;
    private Visibility? _fullscreenBannersVisibility;
    private ToolbarLayoutMode _toolbarLayoutMode;
    private bool _shownOptionalUpdate;
    private bool _cursorHidden;
    private int _cursorHideCalls;
    private DispatcherTimer _phoneControlToastTimer;
    private DispatcherTimer _phoneWifiWarningTimer;
    private bool _phoneControlToastShown;
    private bool _phoneControlBadgeDismissed;
    private bool _phoneControlBadgeMinimized;
    private bool _phoneWifiWarningDismissed;
    private bool _phoneControlWasActive;
    private bool _isPointerOverPreview;
    private string _phonePresentationSessionKey;
    private InputCursor _phoneControlCursor;
    private InputCursor _phoneControlPressedCursor;
    private Point? _phoneGestureStart;
    private DateTimeOffset _phoneGestureStartedAt;
    private bool _linkMetricsSubscribed;
    private PhoneAIControlService _phoneControlPresentationSubscription;
    private volatile bool _frameUpdateInProgress;
    private CaptureFrameReadyEventArgs _pendingFrame;
    public const string SimpleLayoutSettingKey = "ui_simple_layout";
    private string _accountAvatarIdentity;
    private BitmapImage _accountAvatarSource;
    private Storyboard _fullscreenNudgeStoryboard;
    /// <summary>
    /// Collapsed unless the view model says the gift prompt should show.
    /// </summary>
    public Visibility HardwareGiftPromptVisibility => ViewModel.IsHardwareGiftPromptVisible
        ? Visibility.Visible
        : Visibility.Collapsed;
    public string HardwareGiftPromptBody => L10n.L("hardware_gift/prompt/body");
    public string HardwareGiftPromptClaimLabel => L10n.L("hardware_gift/prompt/claim");
    public string HardwareGiftPromptDismissLabel => L10n.L("hardware_gift/prompt/dismiss");

    private async void OnHardwareGiftClaimClick(object sender, RoutedEventArgs e)
    {
        // Dismissing comes first, so the prompt closes whether or not the claim page opens.
        ViewModel.DismissHardwareGiftPrompt();
        var claimUri = ViewModel.HardwareGiftClaimUri;
        // If there is no claim URI, or opening it returns false, the Pro screen is shown instead.
        if (claimUri is not null && await ViewModel.TryOpenUpdatePageAsync(claimUri))
            return;
        ExecuteAppCommand(AppCommandId.ShowPro);
    }

    private void OnHardwareGiftDismissClick(object sender, RoutedEventArgs e)
        => ViewModel.DismissHardwareGiftPrompt();
    /// <summary>
    /// Win32 ShowCursor changes a display counter, and the cursor shows only while that counter is
    /// zero or more.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int ShowCursor(bool bShow);

    internal long StudioProgramViewRevision => _studioProgramViewRevision;

    private void InitializeStudioProgramReview()
    {
        ViewModel.PropertyChanged += (_, args) =>
        {
            // Only these two properties trigger a refresh. The handler may run off the UI thread,
            // so in that case the refresh is queued on the dispatcher.
            if (args.PropertyName is not ("IsDirectorMode" or "StudioOutputStatus")) return;
            if (DispatcherQueue.HasThreadAccess) RefreshStudioMode();
            else DispatcherQueue.TryEnqueue(RefreshStudioMode);
        };
    }

    internal void EnterDirectorMode(StudioWindow workspace)
    {
        if (!DispatcherQueue.HasThreadAccess)
            throw new InvalidOperationException("Mode selection belongs on the UI thread.");
        var wasDirector = ViewModel.IsDirectorMode;
        // The first call adopts the given workspace. Later calls must pass that same instance or
        // the next check throws.
        if (_studioWorkspace is null)
        {
            _studioWorkspace = workspace;
            PreviewStage.Children.Add(workspace);
        }
        if (!ReferenceEquals(_studioWorkspace, workspace))
            throw new InvalidOperationException("Another Program view already owns this page.");
        ViewModel.IsDirectorMode = true;
        // The sidebar auto-collapses only when switching into Director mode, with a known width
        // under the threshold and the sidebar shown. For example, width 1280 hides the sidebar and
        // records it, while width 1600 or width 0 leaves it alone.
        if (wasDirector is false && ActualWidth > 0 && ActualWidth < DirectorInspectorAutoCollapseWidth
            && _sidebarVisible is true)
        {
            _sidebarBeforeCompactDirector = true;
            SetSidebarVisibility(false);
        }
        App.MainWindow?.EnsureDirectorWorkspaceSize();
        ViewModel.MarkDirectorSeen();
        workspace.Visibility = Visibility.Visible;
        workspace.EnterDirectorRuntime();
        RefreshStudioMode();
        // The toast appears only on a real switch, so repeat calls while already in Director mode
        // stay silent.
        if (wasDirector is false)
            ViewModel.ShowToast(L10n.L("toast/mode_switched", DirectorModeLabel), null);
    }
}
