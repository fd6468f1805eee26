using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;

/// <summary>
/// The composition root of the main window: the view model creates the services it drives,
/// attaches its handlers to their events (the same list its shutdown detaches) and loads the
/// saved settings.
/// </summary>
public partial class MainViewModel
{
    public MainViewModel()
    {
        _dispatcherQueue = DispatcherQueue.GetForCurrentThread();

        // Capture and media services.
        _captureService = new CaptureService();
        _deviceWatcher = new DeviceWatcherService();
        _audioService = new AudioService();
        _recordingService = new RecordingService(_captureService);
        _screenshotService = new ScreenshotService(_captureService);
        _instantReplay = new InstantReplayService(_captureService);
        _gifMakerService = new GifMakerService();
        _gameTimer = new GameTimerService();
        _highlightDetection = new HighlightDetectionService(_captureService, _audioService);
        _systemMonitor = new SystemMonitorService();
        _watermarkService = new WatermarkService();
        _signalSleep = new SignalSleepDetectionService(_captureService);
        _lutPreviewController = new LutPreviewController();

        // Account, membership and entitlement: enforcement follows the build's metadata.
        _accessTokenProvider = new SessionAccessTokenProvider();
        _accountTokenStore = new DpapiTokenStore();
        _accountEndpointResolver = new AccountEndpointResolver();
        AccountEndpoint = _accountEndpointResolver.Resolve(AccountRegion.Global);
        LoginMarketRegion = AccountEndpoint.Region;
        AccountProfile = new AccountProfileStore();
        _accountProfileClient = new AccountProfileClient(AccountEndpoint);
        _purchaseFlightStore = new DpapiPurchaseFlightStore();
        _entitlementStore = new EntitlementStore(
            CommercialEntitlementConfiguration.FromAssembly(typeof(MainViewModel).Assembly));
        _entitlementReconciliation = new EntitlementReconciliationService(_entitlementStore);
        _entitlementSync = new EntitlementSync(
            _accessTokenProvider,
            _entitlementStore,
            reconciliation: _entitlementReconciliation,
            expectedRegion: AccountEndpoint.ExpectedLeaseRegion,
            accountEndpoint: AccountEndpoint);
        TrialFlow = new TrialFlow(
            _accountTokenStore,
            _accessTokenProvider,
            AppSettings.Instance.GetOrCreateInstallId(),
            reconciliation: _entitlementReconciliation,
            accountEndpoint: AccountEndpoint,
            endpointResolver: _accountEndpointResolver,
            onAccountAuthorityChanged: ApplyResolvedAccountAuthority);

        // User data (favourites, appearance) syncs through the account.
        _userDataTransport = new Lazy<UserDataHttpTransport?>(UserDataTransport);
        _userDataCoordinator = new UserDataCoordinator(
            new UserDataReplica(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ElreRio", "UserData"),
                SendUserDataAsync),
            IsCurrentUserDataSession,
            action =>
            {
                if (_dispatcherQueue is null || _dispatcherQueue.HasThreadAccess) action();
                else _dispatcherQueue.TryEnqueue(() => action());
            });
        _desktopLinkAccessProvider = HasLinkAccess;
        WindowsDesktopSenderService.Instance.LinkAccessProvider = _desktopLinkAccessProvider;

        LoadSettings();
        InitializePortraitBeauty();

        _motionSettings.AnimationsEnabledChanged += OnAnimationsEnabledChanged;
        AccountProfile.PropertyChanged += OnUserDataProfileChanged;
        _userDataCoordinator.StateChanged += OnUserDataStateChanged;
        _entitlementStore.PropertyChanged += OnEntitlementStoreChanged;
        _deviceWatcher.DevicesChanged += OnDevicesChanged;
        _captureService.StateChanged += OnCaptureStateChanged;
        _captureService.FrameReady += OnCaptureFrameReady;
        _captureService.FrameArrived += OnCaptureFrameArrivedForHighlight;
        _captureService.DeviceError += OnCaptureDeviceError;
        _captureService.NativeAudioSilenceDetected += OnNativeAudioSilenceDetected;
        _captureService.AudioRebootRequiredDetected += OnAudioRebootRequiredDetected;
        _captureService.NativeAudioSourceSilenceDetected += OnNativeAudioSourceSilenceDetected;
        _captureService.MFAudioDataAvailable += OnMFAudioData;
        _captureService.PhoneSourceService.StatusChanged += OnPhoneSourceStatusChanged;
        _recordingService.StateChanged += OnRecordingStateChanged;
        _instantReplay.StateChanged += OnReplayStateChanged;
        _audioService.AudioLevelChanged += OnAudioLevelChanged;
        _audioService.ManagedAudioStalled += OnManagedAudioStalled;
        _audioService.RenderWarningDetected += OnRenderWarningDetected;
        _audioService.AudioCaptured += OnAudioCaptured;
        _highlightDetection.HighlightDetected += OnHighlightDetected;
        _gameTimer.PropertyChanged += OnGameTimerPropertyChanged;
        _accessTokenProvider.AccessTokenChanged += OnAccessTokenChanged;
        _signalSleep.SleepStateChanged += OnSleepStateChanged;
        _systemMonitor.SmartDegradeTriggered += OnSmartDegrade;
        _systemMonitor.FrameStalled += OnFrameWatchdogStalled;

        _statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _statusTimer.Tick += OnStatusTick;
        _statusTimer.Start();

        TrackLaunch();
        // Update start-up: stale installers go, and the automatic check runs when it is due.
        _ = Task.Run(InAppUpdater.CleanupStaleUpdateInstallers);
        if (CoreLogic.UpdateCheckPolicy.ShouldCheckAutomatically(
                IsAutomaticUpdateCheckEnabled,
                AppSettings.Instance.Get<DateTimeOffset?>(LastAutomaticUpdateCheckUtcSetting, null),
                DateTimeOffset.UtcNow))
            _ = CheckForUpdateAsync(isAutomaticCheck: true);
        _deviceWatcher.Start();
        _ = RestoreAccountSessionAsync();
    }
}
