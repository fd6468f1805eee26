/*
 * Part of the main page that holds its shared fields, binds and handles the hardware gift prompt,
 * and brings the Director (Studio) workspace onto the page. A handler on the view model's property
 * changes re-runs RefreshStudioMode whenever Director mode or Studio output status changes, always
 * on the UI thread. EnterDirectorMode must be called on the UI thread. The first workspace passed
 * in is attached to PreviewStage and kept, and a later call with a different workspace throws.
 */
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
using InputSystemCursorShape = Microsoft.UI.Input.InputSystemCursorShape;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    /// <summary>
    /// Set once, by the first EnterDirectorMode call, and added to PreviewStage; any later call
    /// must pass this same instance.
    /// </summary>
    private SelvoNor.Studio.StudioWindow? _studioWorkspace;
    private long _studioProgramViewRevision;
    private bool _studioModeTransitionPending;
    private bool _studioModePromptPending;
    /// <summary>
    /// Window width below which entering Director for the first time hides a visible sidebar, e.g.
    /// 1280 hides it and 1600 keeps it.
    /// </summary>
    private const double DirectorInspectorAutoCollapseWidth = 1440d;
    /// <summary>
    /// Set to true when that automatic hide happens; stays null otherwise.
    /// </summary>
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

    /// <summary>
    /// The Win32 ShowCursor call raises or lowers a display counter and returns the new count; the
    /// cursor is shown only while that count is zero or more.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int ShowCursor(bool bShow);

    /// <summary>
    /// Taken from the view model's flag each time the binding reads it.
    /// </summary>
    public Visibility HardwareGiftPromptVisibility =>
        ViewModel.IsHardwareGiftPromptVisible ? Visibility.Visible : Visibility.Collapsed;

    public string HardwareGiftPromptBody => L10n.L("hardware_gift/prompt/body");

    public string HardwareGiftPromptClaimLabel => L10n.L("hardware_gift/prompt/claim");

    public string HardwareGiftPromptDismissLabel => L10n.L("hardware_gift/prompt/dismiss");

    /// <summary>
    /// The prompt is dismissed before any navigation is tried. If there is no claim URI, or opening
    /// it returns false, the Pro command runs instead, so a click always leads somewhere.
    /// </summary>
    private async void OnHardwareGiftClaimClick(object sender, RoutedEventArgs e)
    {
        ViewModel.DismissHardwareGiftPrompt();
        var claimUri = ViewModel.HardwareGiftClaimUri;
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
            // Only these two properties affect the Studio view; all other changes are ignored.
            if (args.PropertyName is not ("IsDirectorMode" or "StudioOutputStatus")) return;
            // Changes raised off the UI thread are queued to the dispatcher, because
            // RefreshStudioMode touches XAML elements.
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

        // Read before IsDirectorMode is set below; the sidebar collapse and the toast depend on it
        // and apply only when switching into Director.
        var wasDirector = ViewModel.IsDirectorMode;
        if (_studioWorkspace == null)
        {
            _studioWorkspace = workspace;
            PreviewStage.Children.Add(workspace);
        }
        // Repeated calls with the first workspace get past this check. Passing a second, different
        // workspace throws here, after IsDirectorMode has already been read but before anything is
        // changed.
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
            // ActualWidth above zero skips the collapse before the page has been laid out.
            _sidebarBeforeCompactDirector = true;
            SetSidebarVisibility(false);
        }
        App.MainWindow?.EnsureDirectorWorkspaceSize();
        ViewModel.MarkDirectorSeen();

        // The workspace is made visible before its runtime starts, and RefreshStudioMode then
        // applies the new mode to the rest of the page.
        workspace.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        workspace.EnterDirectorRuntime();
        RefreshStudioMode();
        if (!wasDirector) ViewModel.ShowToast(SelvoNor.Helpers.L10n.L("toast/mode_switched", DirectorModeLabel), null);
    }
}
