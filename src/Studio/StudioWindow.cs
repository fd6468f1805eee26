/*
 * Holds the state of a studio window control that mixes camera, image, desktop, phone-link and
 * video-file sources into a scene-edited program with audio mixing, live output and recording.
 * Sources and their per-slot data are kept in dictionaries keyed by integer slot, alongside busy
 * and pending flags that mark work in progress. A static query lets callers that hold only a
 * `MainViewModel` ask the active window whether a single-link runtime transition may run now. That
 * query reads the window's flags, its retirement tasks and its reserved link slots, so each of
 * these must be set before an operation starts and cleared after it ends.
 */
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
	private StudioSession? _session;
	private Button _start = null!;
	private Button _stop = null!;
	private Button _addCamera = null!;
	private Button _addImage = null!;
	private Button _recordStart = null!;
	private Button _recordStop = null!;
	private readonly Dictionary<int, StudioCameraSource> _cameras = new();
	private readonly ConcurrentDictionary<int, ulong> _epochs = new();
	private readonly HashSet<int> _occupied = new();
	private readonly object _closeGate = new();
	private bool _busy, _started, _previewFailed, _directorInitialized;
	/// <summary>
	/// Starts as an already completed task, so a check of the retiring session finds nothing
	/// pending until a session is actually retired.
	/// </summary>
	private Task _retiringSession = Task.CompletedTask;
	private readonly object _sourceRetirementGate = new();
	private readonly object _workspacePreparationGate = new();
	private bool _reportedError, _reportedRecordError, _encoderRecoveryReported;
	private StudioEncoderHealthSnapshot _encoderHealth;
	private StudioPreviewHealthSnapshot _previewHealth;
	private readonly StudioSceneEditor _scene = new();
	private readonly Dictionary<int, StudioSourceRuntime> _runtimes = new();
	private readonly Dictionary<int, ulong> _appliedEpochs = new();
	/// <summary>
	/// Holds a gain and mute pair for each source, keyed by string.
	/// </summary>
	private readonly Dictionary<string, (float Gain, bool Muted)> _sourceMixer = new();
	private readonly Dictionary<int, ImageSnapshot> _imageSnapshots = new();
	private readonly Dictionary<int, bool> _sourceHealth = new();
	private Button _applyDraft = null!;
	private Button _undoDraft = null!;
	private Button _redoDraft = null!;
	/// <summary>
	/// The nullable bool gives three states per source id: true, false, or not yet known.
	/// </summary>
	private readonly Dictionary<Guid, bool?> _sourceListens = new();
	private readonly Dictionary<int, AudioChannelView> _trackMeters = new();
	private Task<string?>? _primaryIdentityQuery;
	private Primitives.ToggleButton _systemStart = null!;
	private ComboBox _systemPlayback = null!;
	/// <summary>
	/// Ordinal comparison makes endpoint keys match exactly and case-sensitively, with no culture
	/// rules.
	/// </summary>
	private readonly Dictionary<string, string> _audioEndpointNames = new(StringComparer.Ordinal);
	private Button _retryMonitor = null!;
	private TextBlock _audioRestartNotice = null!;
	private Button _soundStatus = null!;
	private bool _dragging, _showingCurrent, _programReviewPending;
	private Button _cropPictureButton = null!;
	/// <summary>
	/// LUT payload bytes keyed by exact, case-sensitive name.
	/// </summary>
	private readonly Dictionary<string, byte[]> _pictureLutPayloads = new(StringComparer.Ordinal);
	private readonly StudioPortraitBeautyService _pictureBeauty = new();
	private bool _pictureBeautyDraftVisible, _pictureBeautyProgramActive;
	/// <summary>
	/// Each tool button carries two flags that control when it is offered: whether it requires the
	/// beauty service and whether it is local.
	/// </summary>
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
	private long _programHighlightIntent, _programHighlightStarting;
	private long _replayIntentEpoch, _replayStartingEpoch;
	private readonly StudioReplayPressureGate _resourcePressureReplayStop = new();
	private readonly Dictionary<int, (Slider Slider, ToggleSwitch Enabled)> _mixerControls = new();
	private readonly StudioScenePersistenceCoordinator _scenePersistence = new();
	private bool _audioSaveQueued, _audioSaveFailed, _applyingSceneAudio;
	private Button _retryAudioSave = null!;
	private StudioSceneLibrary _sceneLibrary = new();
	private readonly StudioSceneCollectionHistory _collectionHistory = new();
	private Button _removeScene = null!;
	private Button _undoCollection = null!;
	private Button _redoCollection = null!;
	private bool _sceneSelectionNeedsApply, _refreshingSceneQuick;
	private bool _automaticScenePersistenceAllowed = true;
	/// <summary>
	/// An initial and maximum count of 1 lets only one caller hold the gate at a time, so
	/// single-link routing steps never overlap.
	/// </summary>
	private readonly SemaphoreSlim _singleLinkRouteGate = new(1, 1);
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
	/// <summary>
	/// A non-empty set counts as a pending source transition in
	/// `GetSingleLinkRuntimeTransitionBlock`.
	/// </summary>
	private readonly HashSet<int> _reservedLinkSlots = [];
	private readonly Dictionary<int, (string Host, int Port)> _linkEndpoints = new();
	private readonly Dictionary<int, (string Id, string Name)> _linkDirectoryIdentities = [];
	private readonly Dictionary<int, StudioSceneLayer> _linkTransportDescriptors = [];
	private readonly Dictionary<int, bool> _linkReconnectRequiresScan = [];
	private readonly Dictionary<int, StudioVideoFileSource> _videos = new();
	private Button _addVideo = null!, _videoControls = null!, _videoPause = null!, _videoReplay = null!;
	private ToggleSwitch _videoLoop = null!;
	private NumberBox _videoSeekPosition = null!;
	private Button _videoSeekButton = null!;
	/// <summary>
	/// Guid.Empty marks that no video runtime is chosen for seeking.
	/// </summary>
	private Guid _videoSeekRuntimeId = Guid.Empty;
	private Button _cameraOutputButton = null!;
	private TextBlock _cameraOutputLabel = null!, _cameraOutputStatus = null!, _cameraOutputTier = null!;
	/// <summary>
	/// Null until a router state has been stored; once set, it holds four separate yes/no facts.
	/// </summary>
	private (bool Readable, bool Present, bool Usable, bool AlreadySelected)? _cameraRouterState;
	private bool _autoSyncRequested, _autoSyncQueued;
	private bool _qualityBusy, _syncingQuality, _pickerOpen;
	private bool _liveStopPending, _recordStopPending;
	private bool _liveStopInProgress, _recordStopInProgress;
	private long _recordStartedAt, _liveStartedAt;
	private readonly TextBlock _outputSpecs, _recordDirectoryLabel;
	private readonly TextBlock _outputBadge, _liveFeedback;
	private Guid _appliedSceneId = Guid.Empty;
	private readonly List<Border> _dockPanels = new();
	private Flyout _addSourceFlyout = null!;
	/// <summary>
	/// The dock panel height starts at 180.
	/// </summary>
	private double _dockHeight = 180;
	private ColumnDefinition _sceneRailColumn = null!;
	private Border _sceneRail = null!;
	private Border _dockSplitter = null!;
	private StackPanel _directorControls = null!;
	private Button _dockFold = null!;
	private Primitives.ToggleButton _previewPictureButton = null!, _editPictureButton = null!;
	private StackPanel _liveSettings = null!, _qualitySettings = null!;
	private Viewbox _programView = null!;

// The scene buttons carry no rename flyout to look up: the command renames the selected scene directly.
private async Task RenameSceneFromListAsync() {
	// The rename runs only when a scene library is assigned; otherwise the method does nothing and
	// returns a completed task.
	if (_sceneLibrary is not null) await RenameSceneAsync();
}
	/// <summary>
	/// Only the three exact spellings shown map to the localized title; matching is case-sensitive,
	/// so "PRIRILIA Link" is replaced but "pririlia link" comes back unchanged. A null name is
	/// returned as null.
	/// </summary>
	private static string DisplayLinkName(string? name) =>
		name is "Pririlia Link" or "PRIRILIA Link" or "Single PRIRILIA Link" ? Helpers.L10n.L("pririlia_link/title") : name!;

	/// <summary>
	/// Checks the conditions in a fixed order and returns at the first one that matches. If the
	/// caller is not bound to the active window, the result is None. An output owner is reported as
	/// OutputOwner ahead of any source transition. Three retirement tasks are then passed to the
	/// policy one by one. Last, every busy or pending flag is folded into one test.
	/// </summary>
	internal static SingleLinkRuntimeTransitionBlock GetSingleLinkRuntimeTransitionBlock(MainViewModel vm) {
		// Reads the static window reference into a local once, so every check below looks at the
		// same window.
		var window = _current;
		// The result is None whenever no active window exists, the window is closed, it is bound
		// to another view model, or director mode is off.
		if (window is null || window._closed || !ReferenceEquals(window._vm, vm) || !vm.IsDirectorMode)
			return SingleLinkRuntimeTransitionBlock.None;
		// Tested before the transition checks, so a window that has an output owner and a pending
		// transition still reports OutputOwner.
		if (window.HasSingleViewOutputOwner()) return SingleLinkRuntimeTransitionBlock.OutputOwner;
		if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(window._directorOnlyRetirement))
			return SingleLinkRuntimeTransitionBlock.SourceTransition;
		if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(window.CaptureSourceRetirement()))
			return SingleLinkRuntimeTransitionBlock.SourceTransition;
		// The null fallback makes a missing session task count as completed.
		if (StudioDirectorRetirementPolicy.BlocksSingleLinkDemotion(window._retiringSession ?? Task.CompletedTask))
			return SingleLinkRuntimeTransitionBlock.SourceTransition;
		// Any single true flag or any reserved link slot is enough to return SourceTransition. For
		// example, an open picker alone blocks the transition even when every other flag is false
		// and no slot is reserved.
		return window._workspacePreparationPending || window._singleLinkTransitionPending || window._busy || window._audioBusy || window._pickerOpen ||
			window._reservedLinkSlots.Count > 0 || window._qualityBusy || window._dragging ||
			window._programReviewPending || window._cameraBusy || window._replayBusy ||
			window._autoSyncRequested || window._autoSyncQueued
			? SingleLinkRuntimeTransitionBlock.SourceTransition : SingleLinkRuntimeTransitionBlock.None;
	}
}
}
