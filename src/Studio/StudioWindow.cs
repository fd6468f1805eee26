using SelvoNor.CoreLogic;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using System.IO.Compression;
using System.Buffers.Binary;
using System.Windows.Input;
using System.Collections.Concurrent;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Windows.System;
using Windows.Networking;
using Windows.Media.Control;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Graphics.Imaging;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage.Streams;
using WinRT.Interop;
using System.Runtime.InteropServices;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.MediaFoundation;
using Vortice.Mathematics;
using SelvoNor.Services;
using Primitives = Microsoft.UI.Xaml.Controls.Primitives;

namespace SelvoNor.Studio {
internal sealed partial class StudioWindow : UserControl {
	private static StudioWindow? _current;
	private static int _applicationClosing;
	private static long _nextWindowOwnerEpoch;
	private readonly MainViewModel _vm;
	private readonly StudioSingleViewAppearance _initialSingleViewAppearance;
	private readonly long _windowOwnerEpoch;
	private long _sessionOwnerEpoch;
	private StudioSession? _session;
	private readonly SwapChainPanel _panel;
	private readonly TextBlock _status;
	private readonly TextBlock _previewStatus;
	private readonly TextBlock _recordStatus;
	private readonly Grid _root;
	private FrameworkElement _themeSource;
	private readonly TextBox _endpoint;
	private readonly PasswordBox _key;
	private readonly ComboBox _fps;
	private readonly ComboBox _resolution;
	private readonly ComboBox _bitrate;
	private readonly ComboBox _cameraPicker;
	private readonly StackPanel _layers;
	private Button? _addSourcesButton;
	private Button _start = null!;
	private Button _stop = null!;
	private Button _addCamera = null!;
	private Button _addImage = null!;
	private Button _recordStart = null!;
	private Button _recordStop = null!;
	private readonly DispatcherQueueTimer _timer;
	private readonly Dictionary<int, StudioCameraSource> _cameras = new();
	private readonly ConcurrentDictionary<int, ulong> _epochs = new();
	private readonly HashSet<int> _occupied = new();
	private readonly object _closeGate = new();
	private Task? _closeTask;
	private volatile bool _closed;
	private bool _busy, _started, _previewFailed, _directorInitialized;
	private Task _retiringSession = Task.CompletedTask;
	private Task? _directorOnlyRetirement;
	private readonly object _sourceRetirementGate = new();
	private Task? _sourceRetirement;
	private long _workspaceLifecycleEpoch;
	private readonly long _linkWorkspaceEpoch;
	private long _pendingDirectorRestoreEpoch;
	private bool _singleLinkOnlyRuntime;
	private bool _singleLinkTransitionPending;
	private readonly object _workspacePreparationGate = new();
	private bool _workspacePreparationAttemptRunning;
	private bool _workspacePreparationPending;
	private TaskCompletionSource<bool>? _workspacePreparation;
	private Button? _retryPreview;
	private bool _reportedError, _reportedRecordError, _encoderRecoveryReported;
	private int _ticks;
	private StudioEncoderHealthSnapshot? _encoderHealth;
	private StudioPreviewHealthSnapshot? _previewHealth;
	private static ulong _epochCounter;
	private static bool _modeAdmissionPending;
	private readonly StudioSceneEditor _scene = new();
	private readonly Canvas _editCanvas;
	private readonly TextBlock _draftStatus;
	private readonly Dictionary<int, StudioSourceRuntime> _runtimes = new();
	private readonly Dictionary<int, ulong> _appliedEpochs = new();
	private readonly Dictionary<string, (float gain, bool muted)> _sourceMixer = new();
	private readonly Dictionary<int, ImageSnapshot> _imageSnapshots = new();
	private readonly Dictionary<int, bool> _sourceHealth = new();
	private readonly string _sourceDragFormat;
	private Button _applyDraft = null!;
	private Button _undoDraft = null!;
	private Button _redoDraft = null!;
	private StudioMicrophoneSource? _microphone;
	private StudioMicrophoneSource? _systemSound;
	private bool _audioBusy;
	private readonly float[] _mixerGains;
	private readonly bool[] _mixerMutes;
	private readonly TextBlock _audioMeters;
	private static MainViewModel? _pendingGuideOwner;
	private static V2GuideFeature? _pendingGuideRequest;
	private V2GuideFeature? _pendingGuideFocus;
	private int _guideFocusAttempts;
	private Control? _guideWaitingControl;
	private DependencyPropertyChangedEventHandler? _guideEnabledChanged;
	private readonly bool?[] _mixerListens = new bool?[StudioSceneEditor.AudioRole.Link2System.OutputChannelIndex() + 1];
	private readonly Dictionary<Guid, bool?> _sourceListens = new();
	private readonly Dictionary<int, AudioChannelView> _trackMeters = new();
	private readonly StackPanel _audioMixerRows;
	private readonly TextBlock _microphoneState;
	private bool _microphoneUsesPrimary;
	private Task<string?>? _primaryIdentityQuery;
	private Primitives.ToggleButton _systemStart = null!;
	private ComboBox _systemPlayback = null!;
	private readonly Dictionary<string, string> _audioEndpointNames = new(StringComparer.Ordinal);
	private string? _primaryAudioName;
	private bool _primaryAudioNamePending;
	private long _primaryAudioNameRefreshAt;
	private int _microphoneCheckRevision;
	private Button _retryMonitor = null!;
	private TextBlock _audioRestartNotice = null!;
	private Button _soundStatus = null!;
	private bool _audioRestartPresented;
	private int _selectedSource;
	private bool _dragging, _showingCurrent, _programReviewPending;
	private bool _lastDirectorApplyRollbackFailed;
	private string? _lastDirectorApplyFailureCode;
	private string? _lastDirectorApplyFailureMessage;
	private long _programReviewRevision;
	private bool _keepAspect;
	private bool _previewPresented;
	private PririliaLinkDirectorTarget? _phoneControlDialogTarget;
	private readonly TextBlock _selectedPictureLabel;
	private Button _cropPictureButton = null!;
	private readonly Dictionary<string, byte[]> _pictureLutPayloads = new(StringComparer.Ordinal);
	private readonly StudioPortraitBeautyService _pictureBeauty = new();
	private bool _pictureBeautyDraftVisible, _pictureBeautyProgramActive;
	private readonly List<(Button Button, bool RequiresBeauty, bool Local)> _pictureTools = [];
	private readonly Dictionary<InputSystemCursorShape, InputCursor> _canvasCursors = new();
	private const string KeyPrimaryPictureLabel = "windows/studio/primary_picture_label";
	private const string KeyPrimaryPictureOriginal = "windows/studio/primary_picture_original";
	private const string KeyPrimaryPictureEnhanced = "windows/studio/primary_picture_enhanced";
	private readonly TextBlock _programEnhancementNotice;
	private string? _programEnhancementNoticeKey;
	private bool? _programEnhancementNoticeWarning;
	private readonly ComboBox _primaryPictureChoice;
	private bool _primaryPictureUpdating;
	private bool? _primaryPictureNativeSupported;
	private int _primaryPictureNativeSent;
	private TextBlock _replayStatus;
	private Button _replayToggle;
	private Button _replaySave;
	private Button _programHighlight;
	private Flyout _programToolsFlyout;
	private ToggleSwitch _programHighlightToggle;
	private bool _replayBusy;
	private long _programHighlightIntent, _programHighlightStarting;
	private long _replayIntentEpoch, _replayStartingEpoch;
	private long _appliedReplayRevision;
	private int _appliedReplayRevisionReady;
	private bool _programReplayCleanupFailed;
	private readonly StudioReplayPressureGate _resourcePressureReplayStop = new();
	private StudioSession? _resourcePressureReplayOwner;
	private long _resourcePressureWindowEpoch;
	private long _resourcePressureSessionEpoch;
	private long _resourcePressureModeEpoch;
	private RadioButtons _replayTargetChoice;
	private TextBlock _replayScope;
	private StudioSceneAudio[]? _pendingSceneAudio;
	private readonly List<StudioAudioChannelIdentity> _audioChannelOrder = [StudioAudioChannelIdentity.Microphone, StudioAudioChannelIdentity.MediaPlayback, StudioAudioChannelIdentity.Link1, StudioAudioChannelIdentity.Link2];
	private readonly Dictionary<StudioAudioChannelIdentity, bool> _audioChannelAvailability = new()
	{
		{StudioAudioChannelIdentity.Microphone,true},
		{StudioAudioChannelIdentity.MediaPlayback,true},
		{StudioAudioChannelIdentity.Link1,true},
		{StudioAudioChannelIdentity.Link2,true}
	};
	private readonly Dictionary<int, (Slider Slider, ToggleSwitch Enabled)> _mixerControls = new();
	private bool _syncingMixerControls;
	private readonly StudioScenePersistenceCoordinator _scenePersistence = new();
	private long _audioSaveAfter;
	private bool _audioSaveQueued, _audioSaveFailed, _applyingSceneAudio;
	private Button _retryAudioSave = null!;
	private const string SceneKey = "Studio.Director.Scene.v4";
	private const string SceneLibraryKey = "Studio.Director.SceneLibrary.v4";
	private StudioSceneLibrary _sceneLibrary = new();
	private readonly StudioSceneCollectionHistory _collectionHistory = new();
	private Button _removeScene = null!;
	private Button _undoCollection = null!;
	private Button _redoCollection = null!;
	private readonly Grid _sceneButtons;
	private readonly TextBlock _quotaStatus;
	private readonly TextBox _sceneName;
	private bool _sceneSelectionNeedsApply, _refreshingSceneQuick;
	private bool _automaticScenePersistenceAllowed = true;
	private string? _sceneSaveIssue;
	private bool _sceneSaveConfirmed;
	private SingleLinkProgramLease? _singleLinkRoute;
	private SingleLinkProgramLease? _singleLinkRecordingStartLease;
	private bool _singleLinkPresentationPending;
	private bool _singleLinkPresentationVisible;
	private int _lastVisualLimit;
	private readonly SemaphoreSlim _singleLinkRouteGate = new(1, 1);
	private long _singleLinkRouteGeneration;
	private StudioLinkSource? _enhancedLink;
	private long _enhancedLinkGeneration;
	private readonly Dictionary<int, StudioDesktopSource> _desktops = new();
	private readonly Dictionary<int, string> _desktopNames = new();
	private readonly Dictionary<nint, uint> _captureAffinities = new();
	private Button _addDesktop = null!;
	private Button _addLink = null!;
	private readonly Dictionary<int, AndroidPhoneSourceStatus> _linkStatus = new();
	private readonly Dictionary<int, StudioLinkSource> _links = new();
	private readonly ConcurrentDictionary<int, Guid> _linkOwners = new();
	private readonly HashSet<int> _reservedLinkSlots = [];
	private readonly Dictionary<int, (string EndpointId, int Port)> _linkEndpoints = new();
	private readonly Dictionary<int, (string Name, string Model)> _linkDirectoryIdentities = [];
	private readonly Dictionary<int, StudioSceneLayer> _linkTransportDescriptors = [];
	private readonly Dictionary<int, bool> _linkReconnectRequiresScan = [];
	private readonly TextBlock _linkConnection;
	private readonly Dictionary<int, StudioVideoFileSource> _videos = new();
	private Button _addVideo = null!, _videoControls = null!, _videoPause = null!, _videoReplay = null!;
	private ToggleSwitch _videoLoop = null!;
	private NumberBox _videoSeekPosition = null!;
	private Button _videoSeekButton = null!;
	private Guid _videoSeekRuntimeId = Guid.Empty;
	private bool _videoSeekEditing;
	private bool _videoSeekDirty;
	private readonly TextBlock _videoState;
	private bool _syncingVideo;
	private Button _cameraOutputButton = null!;
	private TextBlock _cameraOutputLabel = null!, _cameraOutputStatus = null!, _cameraOutputTier = null!;
	private bool _cameraBusy;
	private (bool Readable, bool Present, bool Usable, bool AlreadySelected)? _cameraRouterState;
	private bool _autoSyncRequested, _autoSyncQueued;
	private bool _qualityBusy, _syncingQuality, _pickerOpen;
	private bool _canvasHasFocus;
	private bool _controlsInitialized;
	private bool _liveStopPending, _recordStopPending;
	private bool _liveStopInProgress, _recordStopInProgress;
	private long _recordStartedAt, _liveStartedAt;
	private readonly TextBlock _outputSpecs, _recordDirectoryLabel;
	private readonly StudioEncodedRate _encodedRate;
	private string? _activeRecordingDirectory;
	private readonly TextBlock _outputBadge, _liveFeedback;
	private readonly CheckBox _separateAudioCheck;
	private readonly ComboBox _sceneQuick;
	private string? _appliedSceneName;
	private Guid _appliedSceneId = Guid.Empty;
	private readonly Grid _dock;
	private readonly List<Border> _dockPanels = new();
	private Flyout _addSourceFlyout = null!;
	private double _dockHeight = 180;
	private FullscreenPresentationSnapshot? _fullscreenPresentation;
	private bool? _compactPresentationRestoreShowingCurrent;
	private ColumnDefinition _sceneRailColumn = null!;
	private Border _sceneRail = null!;
	private Border _dockSplitter = null!;
	private StackPanel _directorControls = null!;
	private Button _dockFold = null!;
	private Primitives.ToggleButton _previewPictureButton = null!, _editPictureButton = null!;
	private StackPanel _liveSettings = null!, _qualitySettings = null!;
	private Viewbox _programView = null!;

internal static async Task ExecuteDirectorCommandAsync(MainViewModel vm, AppCommandId command) {
	var window = _current;
	if (window is null || window._closed || !window._started || !ReferenceEquals(window._vm, vm) ||
		!vm.IsDirectorMode || window._busy || window._dragging ||
		window._pickerOpen || IsApplicationClosing) {
		vm.ShowToast(StudioText.Busy);
		return;
	}
	switch (command) {
		case AppCommandId.DirectorUndo:
			window.ShowDraft();
			window._scene.Undo(); window.RefreshDraft(true); break;
		case AppCommandId.DirectorRedo:
			window.ShowDraft();
			window._scene.Redo(); window.RefreshDraft(true); break;
		case AppCommandId.DirectorAddScene:
			await window.CreateNamedSceneAsync();
			break;
		case AppCommandId.DirectorRenameScene:
			await window.RenameSceneFromListAsync();
			break;
		case AppCommandId.DirectorAddSources:
			if (window._addSourcesButton is not null) window._addSourceFlyout?.ShowAt(window._addSourcesButton);
			break;
		case AppCommandId.DirectorOutput:
			window.RevealDock(); window.SelectOutputSettings(true); break;
		case AppCommandId.DirectorPromote:
			await window.PromoteToMainPictureAndSwitchAsync(window._selectedSource); break;
		case AppCommandId.DirectorInspect:
			await window.InspectLayerAsync(window._selectedSource); break;
	}
}

private async Task RenameSceneFromListAsync() {
	if (_sceneButtons.Children.FirstOrDefault(child =>
		child is FrameworkElement { Tag: Guid id } && id == _sceneLibrary.SelectedId)
		is not FrameworkElement { ContextFlyout: MenuFlyout flyout }) return;
	var item = flyout.Items.OfType<MenuFlyoutItem>().FirstOrDefault();
	if (item is not null) await RenameSceneAsync(item);
}

internal static bool IsApplicationClosing => Volatile.Read(ref _applicationClosing) != 0;
	private static string T(string id) => StudioText.Key(id);
	private static string DisplayLinkName(string? name) =>
		name is "Pririlia Link" or "PRIRILIA Link" or "Single PRIRILIA Link" ? Helpers.L10n.L("pririlia_link/title") : name!;
internal static async void Open(
	MainViewModel vm,
	bool revealControls = false,
	PririliaLinkDirectorTarget? directorTarget = null,
	bool openLinkControl = false,
	bool addLinkToDirector = false) {
	if (IsApplicationClosing || _modeAdmissionPending || FindMainPage(App.MainWindow?.Content) is not MainPage page)
		return;
	if (!vm.IsDirectorMode && !await page.ConfirmStudioModeSwitchAsync(true)) return;
	if (!vm.IsDirectorMode && HasSingleLinkProgramSelection(vm) && !await DetachSingleLinkProgramAsync(vm)) return;
	if (IsApplicationClosing || _modeAdmissionPending || !page.IsLoaded) return;
	_modeAdmissionPending = true;
	try {
		await vm.EnterStudioModeUnderAdmissionAsync((StudioSingleViewAppearance singleViewAppearance) => {
		if (IsApplicationClosing || !page.IsLoaded) return;
		_current ??= new(vm, singleViewAppearance);
		if (!ReferenceEquals(_current._vm, vm) || _current._closed) return;
		page.EnterDirectorMode(_current);
		if (revealControls) _current.RevealEditingControls();
		if (directorTarget is { } requestedTarget) {
			if (!_current.TryResolveRetainedLinkTarget(requestedTarget, out _, out _))
				ShowStaleLinkDirectoryTarget(vm);
			else if (addLinkToDirector ? !_current.TryAddLinkDirectorySourceToDirector(requestedTarget) :
				openLinkControl ? !_current.QueueLinkDirectoryControl(requestedTarget) :
				!_current.QueueLinkDirectoryTargetFocus(requestedTarget)) vm.ShowToast(StudioText.Busy);
		}
		ApplyPendingGuideRequest(vm);
		App.MainWindow?.Activate();
		});
	} catch (Exception ex) {
		ClearPendingGuideRequest(vm);
		Helpers.Logger.Error("Studio", ex, "Director mode admission failed");
		vm.ShowToast(StudioText.Busy);
	} finally {
		_modeAdmissionPending = false;
		if (HasWorkspace(vm) && vm.IsDirectorMode)
			ApplyPendingGuideRequest(vm);
		else
			ClearPendingGuideRequest(vm);
	}
}

	internal static bool HasWorkspace(MainViewModel vm) =>
		_current is { _closed: false } window && ReferenceEquals(window._vm, vm);

	internal static SingleLinkRuntimeTransitionBlock GetSingleLinkRuntimeTransitionBlock(MainViewModel vm) {
		var window = _current;
		if (window is null || window._closed || !ReferenceEquals(window._vm, vm) || !vm.IsDirectorMode)
			return SingleLinkRuntimeTransitionBlock.None;
		if (window.HasSingleViewOutputOwner()) return SingleLinkRuntimeTransitionBlock.OutputOwner;
		if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(window._directorOnlyRetirement))
			return SingleLinkRuntimeTransitionBlock.SourceTransition;
		if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(window.CaptureSourceRetirement()))
			return SingleLinkRuntimeTransitionBlock.SourceTransition;
		if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(window._retiringSession ?? Task.CompletedTask))
			return SingleLinkRuntimeTransitionBlock.SourceTransition;
		return window._workspacePreparationPending || window._singleLinkTransitionPending || window._busy || window._audioBusy || window._pickerOpen ||
			window._reservedLinkSlots.Count > 0 || window._qualityBusy || window._dragging ||
			window._programReviewPending || window._cameraBusy || window._replayBusy ||
			window._autoSyncRequested || window._autoSyncQueued
			? SingleLinkRuntimeTransitionBlock.SourceTransition : SingleLinkRuntimeTransitionBlock.None;
	}

	internal static string? DirectorModeSwitchDisplayName(MainViewModel vm) {
		if (_current is not { _closed: false } window || !ReferenceEquals(window._vm, vm))
			return T("s_a86f42322c");
		var library = window._sceneLibrary;
		return library?.Scenes.FirstOrDefault(scene => scene.Id == library.SelectedId)?.Name ??
			window._appliedSceneName;
	}

internal static async Task<bool> OpenLinkFromMainAsync(
	MainViewModel vm,
	Helpers.AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null) {
	var window = await EnsureLinkWorkspaceAsync(vm);
	if (window is null || window._closed || !window._started)
		{ vm.ShowToast(StudioText.Key("s_9378fae55c")); return false; }
	return await window.AddLinkAsync(0, null, trustedReconnectEndpoint, vm.IsDirectorMode);
}

private static async Task<StudioWindow?> EnsureLinkWorkspaceAsync(MainViewModel vm) {
	if (_current is { _closed: false } existing && ReferenceEquals(existing._vm, vm)) {
		try { return await existing.StartOrJoinWorkspacePreparationAsync().WaitAsync(TimeSpan.FromSeconds(8)) ? existing : null; }
		catch (TimeoutException) { return null; }
	}
	if (IsApplicationClosing || _modeAdmissionPending ||
		FindMainPage(App.MainWindow?.Content) is not MainPage page || !page.IsLoaded)
		return null;
	_modeAdmissionPending = true;
	try {
		await vm.EnterRetainedLinkWorkspaceUnderAdmissionAsync((StudioSingleViewAppearance singleViewAppearance) => {
			if (IsApplicationClosing || !page.IsLoaded) return;
			_current ??= new(vm, singleViewAppearance) { _singleLinkOnlyRuntime = !vm.IsDirectorMode };
			if (!ReferenceEquals(_current._vm, vm) || _current._closed) return;
			if (!page.AttachRetainedLinkWorkspace(_current)) return;
			_current.SetPreviewPresented(false);
		});
		var workspace = _current;
		if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm)) return null;
		try { return await workspace.StartOrJoinWorkspacePreparationAsync().WaitAsync(TimeSpan.FromSeconds(8)) ? workspace : null; }
		catch (TimeoutException) { return null; }
	} catch (Exception error) {
		Helpers.Logger.Error("Studio", new InvalidOperationException(error.GetType().Name), "Background Link workspace preparation failed");
		return null;
	} finally {
		_modeAdmissionPending = false;
	}
}

internal static async Task ToggleReviewFromMainAsync(MainViewModel vm)
{
	if (_current is not { _closed: false } window || !ReferenceEquals(window._vm, vm) || !vm.IsDirectorMode)
		return;
	if (vm.IsWatchingStudioProgram) window.ShowDraft();
	else await window.ViewProgramOnMainAsync();
}

internal static async Task StopLiveFromMainAsync(MainViewModel vm)
{
	if (_current is { _closed: false } window && ReferenceEquals(window._vm, vm))
		await window.StopLiveAsync();
}

internal static async Task<bool> ToggleProgramRecordingFromMainAsync(MainViewModel vm)
{
	if (_current is not { _closed: false } window || !ReferenceEquals(window._vm, vm))
		return false;
	if (window._busy && !window._session.HasRecording) {
		vm.ShowToast(T(""));
		return true;
	}
	if (window._session.HasRecording) await window.StopRecordingAsync(false);
	else await window.RecordProgramAsync();
	return true;
}
}
}
