using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.UI;
using SelvoNor.Views;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Controls;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using FrameColorSpace = SelvoNor.CoreLogic.CaptureFrameColorSpace;
using InputSystemCursorShape = Microsoft.UI.Input.InputSystemCursorShape;
using PririliaInputPoint = SelvoNor.CoreLogic.InputPoint;
using PririliaInputSize = SelvoNor.CoreLogic.InputSize;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    private SelvoNor.Studio.StudioWindow? _studioWorkspace;
    private long _studioProgramViewRevision;
    private bool _studioModeTransitionPending;
    private bool _studioModePromptPending;
    private const double DirectorInspectorAutoCollapseWidth = 1440d;
    private bool? _sidebarBeforeCompactDirector;
    private TeachingTip? _tourTip;
    private bool _tourRunning;
    private TransitionCollection? _sidebarMotionTransitions;
    private DispatcherTimer? _cursorHideTimer;
    private bool _isCompactPreviewMode;
    private Visibility? _fullscreenBannersVisibility;
    private ToolbarLayoutMode _toolbarLayoutMode;
    private bool _shownOptionalUpdate;
    private bool _cursorHidden;
    private int _cursorHideCalls;
    private DispatcherTimer? _phoneControlToastTimer;
    private DispatcherTimer? _phoneWifiWarningTimer;
    private bool _phoneControlToastShown;
    private bool _phoneControlBadgeDismissed;
    private bool _phoneControlBadgeMinimized;
    private bool _phoneWifiWarningDismissed;
    private bool _phoneControlWasActive;
    private bool _isPointerOverPreview;
    private string? _phonePresentationSessionKey;
    private InputCursor? _phoneControlCursor;
    private InputCursor? _phoneControlPressedCursor;
    private Windows.Foundation.Point? _phoneGestureStart;
    private DateTimeOffset _phoneGestureStartedAt;
    private bool _linkMetricsSubscribed;
    private PhoneAIControlService? _phoneControlPresentationSubscription;
    private volatile bool _frameUpdateInProgress;
    private CaptureFrameReadyEventArgs? _pendingFrame;
    public const string SimpleLayoutSettingKey = "ui_simple_layout";
    private string? _accountAvatarIdentity;
    private BitmapImage? _accountAvatarSource;
    private Storyboard? _fullscreenNudgeStoryboard;

    [DllImport("user32.dll")]
    private static extern int ShowCursor(bool bShow);

    public Visibility HardwareGiftPromptVisibility =>
        ViewModel.IsHardwareGiftPromptVisible ? Visibility.Visible : Visibility.Collapsed;

    public string HardwareGiftPromptBody => L10n.L("hardware_gift/prompt/body");

    public string HardwareGiftPromptClaimLabel => L10n.L("hardware_gift/prompt/claim");

    public string HardwareGiftPromptDismissLabel => L10n.L("hardware_gift/prompt/dismiss");

    private async void OnHardwareGiftClaimClick(object sender, RoutedEventArgs e)
    {
        // The prompt is dismissed before the link is tried, so it does not reappear whichever way
        // the claim goes.
        ViewModel.DismissHardwareGiftPrompt();
        var claimUri = ViewModel.HardwareGiftClaimUri;
        // A missing claim link, or one that fails to open, falls back to the upgrade screen.
        if (claimUri == null || !await ViewModel.TryOpenUpdatePageAsync(claimUri))
        {
            ExecuteAppCommand(AppCommandId.ShowPro);
        }
    }

    private void OnHardwareGiftDismissClick(object sender, RoutedEventArgs e)
    {
        ViewModel.DismissHardwareGiftPrompt();
    }

    internal long StudioProgramViewRevision => _studioProgramViewRevision;

    private void InitializeStudioProgramReview()
    {
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is not ("IsDirectorMode" or "StudioOutputStatus")) return;
            // PropertyChanged may be raised off the UI thread. In that case the refresh is queued
            // on the page's dispatcher instead of touching XAML directly.
            if (DispatcherQueue.HasThreadAccess)
            {
                RefreshStudioMode();
                return;
            }
            DispatcherQueue.TryEnqueue(RefreshStudioMode);
        };
    }

    internal void EnterDirectorMode(SelvoNor.Studio.StudioWindow workspace)
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            throw new InvalidOperationException("Mode selection belongs on the UI thread.");
        }

        // Captured before IsDirectorMode is set, so the sidebar auto-hide and the mode-switch
        // notice happen only on a real transition, not on a repeat entry.
        var wasDirector = ViewModel.IsDirectorMode;
        // The first workspace passed in becomes the page's only one and is added to PreviewStage
        // once. Any later, different instance is rejected rather than swapped in.
        if (_studioWorkspace == null)
        {
            _studioWorkspace = workspace;
            PreviewStage.Children.Add(workspace);
        }
        if (!ReferenceEquals(_studioWorkspace, workspace))
        {
            throw new InvalidOperationException("Another Program view already owns this page.");
        }

        ViewModel.IsDirectorMode = true;
        // On a narrow window, hide the sidebar when first entering Director and remember it.
        if (!wasDirector &&
            ActualWidth > 0 &&
            ActualWidth < DirectorInspectorAutoCollapseWidth &&
            _sidebarVisible)
        {
            _sidebarBeforeCompactDirector = true;
            SetSidebarVisibility(false);
        }
        App.MainWindow?.EnsureDirectorWorkspaceSize();
        ViewModel.MarkDirectorSeen();

        workspace.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        workspace.EnterDirectorRuntime();
        RefreshStudioMode();
        if (!wasDirector) ViewModel.ShowToast(SelvoNor.Helpers.L10n.L("toast/mode_switched", DirectorModeLabel), null);
    }

    // Attaches a workspace retained outside Director mode, kept hidden.
    internal bool AttachRetainedLinkWorkspace(SelvoNor.Studio.StudioWindow workspace)
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            throw new InvalidOperationException("Link workspace attachment belongs on the UI thread.");
        }
        if (_studioWorkspace == null)
        {
            _studioWorkspace = workspace;
            PreviewStage.Children.Add(workspace);
        }
        // Unlike EnterDirectorMode, a different workspace here is reported as false instead of
        // throwing.
        if (!ReferenceEquals(_studioWorkspace, workspace)) return false;
        // Kept collapsed so a retained workspace stays attached without replacing the Single
        // preview.
        workspace.Visibility = Visibility.Collapsed;
        RefreshStudioMode();
        return true;
    }

    internal async Task<bool> ReturnToRawPreviewAsync()
    {
        if (!ViewModel.IsDirectorMode) return true;
        // A second exit request while one is still awaiting returns false rather than running the
        // restore twice.
        if (_studioModeTransitionPending) return false;
        if (!await ConfirmStudioModeSwitchAsync(false))
        {
            return false;
        }
        // Set only after the user confirms, so a cancelled prompt never blocks later switches. The
        // finally clears it on every path, including blocked exits and exceptions, so a failed
        // attempt cannot leave the page stuck refusing switches.
        _studioModeTransitionPending = true;
        try
        {
            var singleViewTransitionBlock =
                SelvoNor.Studio.StudioWindow.GetSingleViewTransitionBlock(ViewModel);
            // A block found here leaves the page in Director with the workspace shown and a notice
            // naming the reason. Nothing has been torn down yet, so no restore is attempted.
            if (singleViewTransitionBlock != SelvoNor.Studio.StudioWindow.SingleViewTransitionBlock.None)
            {
                ViewModel.ShowToast(
                    singleViewTransitionBlock == SelvoNor.Studio.StudioWindow.SingleViewTransitionBlock.ProgramAutoHighlight
                        ? StudioText.Key("s_4b03c97a54")
                        : StudioText.Key("s_59b2ee64ae"));
                KeepDirectorWorkspaceVisible();
                return false;
            }

            var singleLinkRuntimeTransitionBlock =
                SelvoNor.Studio.StudioWindow.GetSingleLinkRuntimeTransitionBlock(
                    ViewModel);
            if (singleLinkRuntimeTransitionBlock !=
                SelvoNor.Studio.StudioWindow.SingleLinkRuntimeTransitionBlock.None)
            {
                ViewModel.ShowToast(
                    singleLinkRuntimeTransitionBlock ==
                    SelvoNor.Studio.StudioWindow.SingleLinkRuntimeTransitionBlock.OutputOwner
                        ? StudioText.Key("s_5a5a8c15d8")
                        : StudioText.Key("s_bea6696b19"));
                KeepDirectorWorkspaceVisible();
                return false;
            }

            // Exit succeeds only when the Single view is restored; otherwise stay in Director.
            Func<Task<bool>> restoreSingleViewPrimaryAsync = ViewModel.RestoreSingleViewPrimaryAsync;
            // Exit succeeds only if the Single view primary is restored. With a workspace
            // attached, the workspace runs the restore as part of demoting itself, so its runtime
            // and the Single view never diverge.
            var restored = _studioWorkspace == null
                ? await restoreSingleViewPrimaryAsync()
                : await _studioWorkspace.DemoteToSingleLinkRuntimeAsync(restoreSingleViewPrimaryAsync);
            if (!restored)
            {
                ViewModel.ShowToast(StudioText.Key("s_d27b53fc72"));
                KeepDirectorWorkspaceVisible();
                return false;
            }
            // Bumped before the mode flag flips, so a reader of StudioProgramViewRevision sees a
            // new value for each successful return to the Single view. Blocked or failed exits
            // leave it unchanged.
            _studioProgramViewRevision++;
            ViewModel.IsDirectorMode = false;
            ViewModel.IsWatchingStudioProgram = false;
            if (_studioWorkspace != null)
            {
                _studioWorkspace.Visibility = Visibility.Collapsed;
            }
            // Restores the sidebar only if entering Director hid it. The stored value is cleared
            // first, so it is used once and a user's later sidebar choice is not overridden on the
            // next exit.
            if (_sidebarBeforeCompactDirector is { } sidebarBeforeCompactDirector)
            {
                _sidebarBeforeCompactDirector = null;
                SetSidebarVisibility(sidebarBeforeCompactDirector);
            }
            RefreshStudioMode();
            ViewModel.ShowToast(L10n.L("toast/mode_switched", SingleViewModeLabel));
            return true;
        }
        finally
        {
            _studioModeTransitionPending = false;
        }
    }

    /// <summary>
    /// Puts the page back in a consistent Director state after an exit was refused. It re-sets the
    /// mode flag, re-shows and resumes the workspace, then refreshes.
    /// </summary>
    private void KeepDirectorWorkspaceVisible()
    {
        ViewModel.IsDirectorMode = true;
        if (_studioWorkspace != null)
        {
            _studioWorkspace.Visibility = Visibility.Visible;
            _studioWorkspace.ResumeCurrentView();
        }
        RefreshStudioMode();
    }
}
