/*
 * Routes commands and entry requests from the main view model into the single studio workspace
 * held in the static _current. Each static entry point acts only when _current is open and bound
 * to the same MainViewModel; otherwise it returns, shows a toast or creates a workspace. Open and
 * EnsureLinkWorkspaceAsync both set _modeAdmissionPending around the view model's admission call
 * and clear it in finally, so only one admission can be in progress at a time. The admission
 * callback creates _current if it is missing, attaches it to the MainPage and then applies the
 * caller's requests. EnsureLinkWorkspaceAsync also waits up to eight seconds for workspace
 * preparation.
 */
using System.Collections.Concurrent;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Graphics.Imaging;
using Windows.Storage.Pickers;
using Windows.System;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using SelvoNor.Services;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private Button? _addSourcesButton;
    /// <summary>
    /// The one shared workspace instance, reused across admissions; the static helpers treat it as
    /// usable only while it is not closed and its _vm matches the caller's view model.
    /// </summary>
    private static StudioWindow? _current;
    /// <summary>
    /// Stored as an int so it can be read with Volatile.Read in IsApplicationClosing; any nonzero
    /// value means the application is closing.
    /// </summary>
    private static int _applicationClosing;
    private static long _nextWindowOwnerEpoch;
    private readonly MainViewModel _vm;
    private readonly StudioSingleViewAppearance _initialSingleViewAppearance;
    private readonly SwapChainPanel _panel;
    private readonly TextBlock _status;
    private readonly TextBlock _previewStatus;
    private readonly TextBlock _recordStatus;
    private readonly Grid _root;
    private FrameworkElement? _themeSource;
    private readonly TextBox _endpoint;
    private readonly PasswordBox _key;
    private readonly ComboBox _fps;
    private readonly ComboBox _resolution;
    private readonly ComboBox _bitrate;
    private readonly ComboBox _cameraPicker;
    private readonly StackPanel _layers;
    private readonly Microsoft.UI.Dispatching.DispatcherQueueTimer _timer;
    private Task? _closeTask;
    /// <summary>
    /// Volatile because the entry points read it to reject a workspace that has been closed.
    /// </summary>
    private volatile bool _closed;
    private Task? _directorOnlyRetirement;
    private Task? _sourceRetirement;
    private long _workspaceLifecycleEpoch;
    private readonly long _linkWorkspaceEpoch;
    private long _pendingDirectorRestoreEpoch;
    private bool _singleLinkOnlyRuntime;
    private bool _singleLinkTransitionPending;
    private bool _workspacePreparationAttemptRunning;
    private bool _workspacePreparationPending;
    private TaskCompletionSource<bool>? _workspacePreparation;
    private Button? _retryPreview;
    private int _ticks;
    private static ulong _epochCounter;
    /// <summary>
    /// Set while Open or EnsureLinkWorkspaceAsync is inside an admission; a second request that
    /// sees it set returns at once instead of queuing.
    /// </summary>
    private static bool _modeAdmissionPending;
    private readonly Canvas _editCanvas;
    private readonly TextBlock _draftStatus;
    private int _selectedSource;
    private bool _lastDirectorApplyRollbackFailed;
    private string? _lastDirectorApplyFailureCode;
    private string? _lastDirectorApplyFailureMessage;
    private long _programReviewRevision;
    private bool _keepAspect;
    private bool _previewPresented;
    private readonly TextBlock _selectedPictureLabel;
    private readonly string _sourceDragFormat;
    private StudioMicrophoneSource? _microphone;
    private StudioMicrophoneSource? _systemSound;
    private bool _audioBusy;
    private readonly float[] _mixerGains;
    private readonly bool[] _mixerMutes;
    private readonly TextBlock _audioMeters;
    private const string SceneKey = "Studio.Director.Scene.v4";
    private static MainViewModel? _pendingGuideOwner;
    private static V2GuideFeature? _pendingGuideRequest;
    private V2GuideFeature? _pendingGuideFocus;
    private int _guideFocusAttempts;
    private Control? _guideWaitingControl;
    private DependencyPropertyChangedEventHandler? _guideEnabledChanged;
    private readonly bool?[] _mixerListens;
    private readonly StackPanel _audioMixerRows;
    private readonly TextBlock _microphoneState;
    private bool _microphoneUsesPrimary;
    private string? _primaryAudioName;
    private bool _primaryAudioNamePending;
    private long _primaryAudioNameRefreshAt;
    private int _microphoneCheckRevision;
    private bool _audioRestartPresented;
    private PririliaLinkDirectorTarget? _phoneControlDialogTarget;
    private TextBlock? _replayStatus;
    private Button? _replayToggle;
    private Button? _replaySave;
    private Button? _programHighlight;
    private Flyout? _programToolsFlyout;
    private bool _replayBusy;
    private ToggleSwitch? _programHighlightToggle;
    private long _appliedReplayRevision;
    private int _appliedReplayRevisionReady;
    private bool _programReplayCleanupFailed;
    private StudioSession? _resourcePressureReplayOwner;
    private long _resourcePressureWindowEpoch;
    private long _resourcePressureSessionEpoch;
    private long _resourcePressureModeEpoch;
    private RadioButtons? _replayTargetChoice;
    private TextBlock? _replayScope;
    private StudioSceneAudio[]? _pendingSceneAudio;
    private readonly List<StudioAudioChannelIdentity> _audioChannelOrder;
    private readonly Dictionary<StudioAudioChannelIdentity, bool> _audioChannelAvailability;
    private bool _syncingMixerControls;
    private long _audioSaveAfter;
    private const string SceneLibraryKey = "Studio.Director.SceneLibrary.v4";
    private readonly Grid _sceneButtons;
    private readonly TextBlock _quotaStatus;
    private readonly TextBox _sceneName;
    private string? _sceneSaveIssue;
    private bool _sceneSaveConfirmed;
    private int _lastVisualLimit;
    private long _singleLinkRouteGeneration;
    private SingleLinkProgramLease? _singleLinkRoute;
    private SingleLinkProgramLease? _singleLinkRecordingStartLease;
    private bool _singleLinkPresentationPending;
    private bool _singleLinkPresentationVisible;
    private readonly TextBlock _linkConnection;
    private bool _videoSeekEditing;
    private bool _videoSeekDirty;
    private readonly TextBlock _videoState;
    private bool _syncingVideo;
    private bool _cameraBusy;
    private bool _canvasHasFocus;
    private bool _controlsInitialized;
    private readonly StudioEncodedRate _encodedRate;
    private string? _activeRecordingDirectory;
    private readonly CheckBox _separateAudioCheck;
    private readonly ComboBox _sceneQuick;
    private string? _appliedSceneName;
    private readonly Grid _dock;
    private FullscreenPresentationSnapshot? _fullscreenPresentation;
    private bool? _compactPresentationRestoreShowingCurrent;
    /// <summary>
    /// Runs a director shortcut against the current workspace; commands not listed in the switch
    /// are ignored.
    /// </summary>
    internal static async Task ExecuteDirectorCommandAsync(
        MainViewModel vm,
        AppCommandId command)
    {
        // A missing, closed, unstarted or foreign workspace, non-director mode, a busy, dragging
        // or picker-open window, or application shutdown all give the same Busy toast and leave
        // the scene unchanged.
        var window = _current;
        if (window is null || window._closed || !window._started || window._vm != vm ||
            !vm.IsDirectorMode || window._busy || window._dragging || window._pickerOpen ||
            IsApplicationClosing)
        {
            vm.ShowToast(StudioText.Busy);
            return;
        }

        switch (command)
        {
            case AppCommandId.DirectorUndo:
                // Undo and redo first switch the view to the draft so the change is visible, then
                // call RefreshDraft(true) so the canvas reflects the scene after the step.
                window.ShowDraft();
                window._scene.Undo();
                window.RefreshDraft(true);
                break;
            case AppCommandId.DirectorRedo:
                window.ShowDraft();
                window._scene.Redo();
                window.RefreshDraft(true);
                break;
            case AppCommandId.DirectorAddScene:
                await window.CreateNamedSceneAsync();
                break;
            case AppCommandId.DirectorRenameScene:
                await window.RenameSceneFromListAsync();
                break;
            case AppCommandId.DirectorAddSources:
                // The flyout needs an anchor, so the command does nothing until the add-sources
                // button exists; a null flyout is also skipped.
                if (window._addSourcesButton is not null)
                    window._addSourceFlyout?.ShowAt(window._addSourcesButton);
                break;
            case AppCommandId.DirectorOutput:
                window.RevealDock();
                window.SelectOutputSettings(true);
                break;
            case AppCommandId.DirectorPromote:
                // Promote and inspect both work on the layer index held in _selectedSource at the
                // time the command runs.
                await window.PromoteToMainPictureAndSwitchAsync(window._selectedSource);
                break;
            case AppCommandId.DirectorInspect:
                await window.InspectLayerAsync(window._selectedSource);
                break;
        }
    }

    /// <summary>
    /// Shorthand for looking up localized studio text by its key.
    /// </summary>
    private static string T(string id) => StudioText.Key(id);

    private readonly long _windowOwnerEpoch;
    private long _sessionOwnerEpoch;
    internal static bool IsApplicationClosing => Volatile.Read(ref _applicationClosing) != 0;

    /// <summary>
    /// Enters director mode and then applies optional follow-up requests once the workspace is
    /// attached. It is async void, so callers cannot await it or observe its failures.
    /// </summary>
    internal static async void Open(
        MainViewModel vm,
        bool revealControls = false,
        PririliaLinkDirectorTarget? directorTarget = null,
        bool openLinkControl = false,
        bool addLinkToDirector = false)
    {

        // Nothing happens during shutdown, while another admission runs, or when the main window's
        // content holds no MainPage.
        if (IsApplicationClosing || _modeAdmissionPending ||
            FindMainPage(App.MainWindow?.Content) is not MainPage page)
            return;

        // The confirmation prompt and the single-link detach are only needed when switching into
        // director mode; either one can cancel the open.
        if (!vm.IsDirectorMode && !await page.ConfirmStudioModeSwitchAsync(true))
            return;
        if (!vm.IsDirectorMode && HasSingleLinkProgramSelection(vm) &&
            !await DetachSingleLinkProgramAsync(vm))
            return;
        // The state is checked again because shutdown, another admission or page unloading may
        // have happened during the awaits above.
        if (IsApplicationClosing || _modeAdmissionPending || !page.IsLoaded)
            return;
        _modeAdmissionPending = true;
        try
        {
            // The delegate receives the single-view appearance from the view model; it rechecks
            // shutdown and page load because it runs after the admission has started.
            await vm.EnterStudioModeUnderAdmissionAsync(delegate(StudioSingleViewAppearance singleViewAppearance)
            {
                if (IsApplicationClosing || !page.IsLoaded) return;
                if (_current is null)
                {
                    _current = new StudioWindow(vm, singleViewAppearance);
                }
                // A workspace left over for another view model, or one already closed, is not
                // attached; the method then stops without showing a toast.
                if (!ReferenceEquals(_current._vm, vm) || _current._closed) return;
                page.EnterDirectorMode(_current);
                if (revealControls) _current.RevealEditingControls();
                if (directorTarget.HasValue)
                {
                    var target = directorTarget.Value;
                    // A target that no longer resolves shows the stale-target message. Otherwise
                    // addLinkToDirector takes precedence over openLinkControl, and focusing the
                    // target is the default; whichever action is chosen, a refusal shows Busy.
                    if (!_current.TryResolveRetainedLinkTarget(target, out _, out _))
                        ShowStaleLinkDirectoryTarget(vm);
                    else if (addLinkToDirector ? !_current.TryAddLinkDirectorySourceToDirector(target) :
                        openLinkControl ? !_current.QueueLinkDirectoryControl(target) :
                        !_current.QueueLinkDirectoryTargetFocus(target))
                        vm.ShowToast(StudioText.Busy);
                }
                ApplyPendingGuideRequest(vm);
                App.MainWindow?.Activate();
            });
        }
        catch (Exception ex)
        {
            // Any pending guide request is dropped on failure so it cannot fire later against a
            // workspace that failed admission.
            ClearPendingGuideRequest(vm);
            Logger.Error("Studio", ex, "Director mode admission failed");
            vm.ShowToast(StudioText.Busy);
        }
        finally
        {
            _modeAdmissionPending = false;
            // Runs after the flag is cleared: a pending guide is applied only when a workspace for
            // this view model exists and director mode is active, and it is discarded otherwise.
            if (HasWorkspace(vm) && vm.IsDirectorMode) ApplyPendingGuideRequest(vm);
            else ClearPendingGuideRequest(vm);
        }
    }

    /// <summary>
    /// True only when the current workspace is open and bound to exactly this view model instance.
    /// </summary>
    internal static bool HasWorkspace(MainViewModel vm) => _current is not null && !_current._closed
        && ReferenceEquals(_current._vm, vm);

    /// <summary>
    /// Returns the name of the selected library scene, or the last applied scene name when there is
    /// no library or no match; without a workspace for this view model it returns fixed localized
    /// text.
    /// </summary>
    internal static string? DirectorModeSwitchDisplayName(MainViewModel vm)
    {
        if (_current is { _closed: false } window && ReferenceEquals(window._vm, vm))
        {
            var library = window._sceneLibrary;
            return library?.Scenes.FirstOrDefault(scene => scene.Id == library.SelectedId)?.Name
                ?? window._appliedSceneName;
        }
        return T("s_a86f42322c");
    }

    /// <summary>
    /// Adds a link source after making sure a prepared workspace exists. In director mode the
    /// source also goes into the current scene.
    /// </summary>
    internal static async Task<bool> OpenLinkFromMainAsync(MainViewModel vm,
        AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null)
    {
        var window = await EnsureLinkWorkspaceAsync(vm);
        // A null, closed or unstarted workspace, including a preparation that timed out, ends with
        // a toast and false.
        if (window is null || window._closed || !window._started)
        {
            vm.ShowToast(StudioText.Key("s_9378fae55c"));
            return false;
        }
        return await window.AddLinkAsync(0, trustedReconnectEndpoint: trustedReconnectEndpoint,
            addToCurrentScene: vm.IsDirectorMode);
    }

    /// <summary>
    /// Returns a prepared workspace for the view model, or null. An existing workspace is reused;
    /// otherwise one is admitted in the background without entering director mode.
    /// </summary>
    private static async Task<StudioWindow?> EnsureLinkWorkspaceAsync(MainViewModel vm)
    {
        if (_current is { _closed: false } existing && ReferenceEquals(existing._vm, vm))
        {
            try
            {
                // WaitAsync caps the wait at eight seconds. A timeout throws TimeoutException and
                // is mapped to null, while preparation itself continues; a false result also gives
                // null.
                return await existing.StartOrJoinWorkspacePreparationAsync()
                    .WaitAsync(TimeSpan.FromSeconds(8))
                    ? existing : null;
            }
            catch (TimeoutException) { return null; }
        }
        if (IsApplicationClosing || _modeAdmissionPending ||
            FindMainPage(App.MainWindow?.Content) is not MainPage page
            || !page.IsLoaded) return null;
        _modeAdmissionPending = true;
        try
        {
            await vm.EnterRetainedLinkWorkspaceUnderAdmissionAsync(
                delegate(StudioSingleViewAppearance singleViewAppearance)
            {
                if (IsApplicationClosing || !page.IsLoaded) return;
                // A workspace created here records whether it runs for single-link use only, which
                // is the case when the view model is not in director mode.
                if (_current is null)
                    _current = new StudioWindow(vm, singleViewAppearance)
                    {
                        _singleLinkOnlyRuntime = !vm.IsDirectorMode
                    };
                if (!ReferenceEquals(_current._vm, vm) || _current._closed) return;
                // If the page refuses the retained workspace, the callback stops before hiding the
                // preview, but the checks below still decide the result from _current.
                if (!page.AttachRetainedLinkWorkspace(_current)) return;
                _current.SetPreviewPresented(false);
            });
            // _current is read again after the admission because the callback may have created it,
            // skipped it or found it closed.
            var workspace = _current;
            if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm)) return null;
            try
            {
                return await workspace.StartOrJoinWorkspacePreparationAsync()
                    .WaitAsync(TimeSpan.FromSeconds(8))
                    ? workspace : null;
            }
            catch (TimeoutException) { return null; }
        }
        catch (Exception ex)
        {
            // Only the exception's type name is logged, wrapped in a new
            // InvalidOperationException; callers just get null.
            Logger.Error("Studio", new InvalidOperationException(ex.GetType().Name),
                "Background Link workspace preparation failed");
            return null;
        }
        finally { _modeAdmissionPending = false; }
    }

    /// <summary>
    /// Toggles the main view between draft and program: watching the program switches back to the
    /// draft, anything else opens program review. It does nothing outside director mode.
    /// </summary>
    internal static async Task ToggleReviewFromMainAsync(MainViewModel vm)
    {
        if (_current is not { _closed: false } window || !ReferenceEquals(window._vm, vm) || !vm.IsDirectorMode) return;
        if (vm.IsWatchingStudioProgram) window.ShowDraft();
        else await window.ViewProgramOnMainAsync();
    }

    internal static async Task StopLiveFromMainAsync(MainViewModel vm)
    {
        if (_current is { _closed: false } window && ReferenceEquals(window._vm, vm)) await window.StopLiveAsync();
    }

    /// <summary>
    /// Returns false only when no workspace belongs to this view model, and true once the request
    /// has been handled. A busy workspace that is not recording shows a toast and does not start
    /// recording; otherwise an active recording is stopped and, with none, program recording
    /// starts.
    /// </summary>
    internal static async Task<bool> ToggleProgramRecordingFromMainAsync(MainViewModel vm)
    {
        if (_current is not { _closed: false } window || !ReferenceEquals(window._vm, vm)) return false;
        if (window._busy && !window._session.HasRecording) { vm.ShowToast(T("")); return true; }
        if (window._session.HasRecording) await window.StopRecordingAsync(false);
        else await window.RecordProgramAsync();
        return true;
    }
}
