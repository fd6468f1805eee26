/*
 * Manages the portrait beauty recipe, display preferences, purchase and account read-throughs, and
 * capture-device recovery helpers for the main view model. Beauty edits go through SetBeautyField
 * or the preset setter into SetBeautyRecipe, which normalizes the recipe, persists it to
 * AppSettings, raises change notifications and, once InitializePortraitBeauty has run, pushes it
 * to PortraitBeautyService. Status from the service, whether returned or raised as an event, flows
 * through OnPortraitBeautyStatusChanged, which publishes on the dispatcher thread. Each preference
 * chooser splits its intent into an account path, sent to the user-data coordinator, and a device
 * path, written to local settings. DisposePortraitBeauty undoes the initialization by clearing the
 * flag, unsubscribing and deactivating the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Text.Json;

using CommunityToolkit.Mvvm.ComponentModel;

using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.CoreLogic;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The stored toggle can stay true while beauty is locked, so bindings see it as off until
        /// the entitlement is unlocked again.
        /// </summary>
        public bool IsBeautyEnabled => _beautyEnabled && IsBeautyUnlocked;
        /// <summary>
        /// A new array is built on each read, and the labels are localized at that moment.
        /// </summary>
        public IReadOnlyList<BeautyPresetOption> BeautyPresetOptions =>
            PortraitBeautyPresetsV2.All
                .Select(value => new BeautyPresetOption(value.Id, L10n.L(value.ResourceKey)))
                .ToArray();

        public string SelectedBeautyPresetId
        {
            get => _beautyPresetId;
            set
            {
                // An unknown id makes Find return null, and the assignment is ignored.
                var preset = PortraitBeautyPresetsV2.Find(value);
                // The setter also returns without any writes or notifications when the migration
                // helper reports that this preset is already current for the stored recipe and id.
                if (preset is null ||
                    PortraitBeautySettingsMigration.IsPresetSelectionCurrent(
                        _beautyRecipe, _beautyPresetId, preset))
                {
                    return;
                }

                // The preset's recipe and id are applied together, and SetBeautyRecipe normalizes
                // the recipe before storing it.
                SetBeautyRecipe(preset.Recipe, preset.Id);
            }
        }

        public double BeautyStrength
        {
            // The 0–100 slider maps linearly onto smoothing with a factor of 0.006, so 50 gives
            // 0.3 and 100 gives 0.6. The getter divides the stored float back, which can return a
            // slightly inexact double.
            get => _beautyRecipe.Smoothing / 0.006;
            // Values outside 0–100 are dropped. Any field edit clears the preset id, because
            // SetBeautyField passes null.
            set => SetBeautyField(value, 0, 100, recipe =>
                recipe with { Smoothing = (float)value * 0.006f });
        }

        public double BeautyLift
        {
            // Lift is stored as a fraction, so a slider value of 25 becomes 0.25.
            get => _beautyRecipe.Lift * 100;
            set => SetBeautyField(value, 0, 100, recipe =>
                recipe with { Lift = (float)value / 100 });
        }

        public double BeautyWarmth
        {
            get => _beautyRecipe.Warmth * 100;
            // Warmth is signed, so −100 to 100 maps onto −1 to 1.
            set => SetBeautyField(value, -100, 100, recipe =>
                recipe with { Warmth = (float)value / 100 });
        }

        public double BeautyContrast
        {
            get => _beautyRecipe.Contrast * 100;
            // Contrast uses the same signed −1 to 1 mapping as warmth.
            set => SetBeautyField(value, -100, 100, recipe =>
                recipe with { Contrast = (float)value / 100 });
        }

        public double BeautyRosiness
        {
            get => _beautyRecipe.Rosiness * 100;
            // Rosiness accepts only 0–100 and is stored as 0 to 1.
            set => SetBeautyField(value, 0, 100, recipe =>
                recipe with { Rosiness = (float)value / 100 });
        }

        /// <summary>
        /// The setting projected through the Pro entitlement at use time. Stored
        /// values are retained, but a locked workspace uses a neutral recipe.
        /// </summary>
        internal PortraitBeautyRecipeV2 ActiveBeautyRecipe =>
            IsBeautyEnabled ? _beautyRecipe : new PortraitBeautyRecipeV2();

        /// <summary>
        /// A state not listed here, including an unrecognized one, shows the "off" text.
        /// </summary>
        public string BeautyStatusText => _beautyStatus.State switch
        {
            PortraitBeautyState.NoSource => L10n.L("beauty/no_source"),
            PortraitBeautyState.Unsupported => L10n.L("beauty/unsupported"),
            PortraitBeautyState.WaitingForFace => L10n.L("beauty/waiting_face"),
            PortraitBeautyState.Active => L10n.L("beauty/active"),
            PortraitBeautyState.Error => L10n.L("beauty/unavailable"),
            _ => L10n.L("beauty/off"),
        };

        public void SetBeautyEnabled(bool enabled)
        {
            // Only enabling is gated. When membership is refused, the notification still fires so
            // a toggle that flipped optimistically re-reads the unchanged value.
            if (enabled && !RequireMembershipFeature(
                WindowsMembershipFeature.Beauty, "pro/beauty_locked", null))
            {
                OnPropertyChanged(nameof(IsBeautyEnabled));
                return;
            }
            _beautyEnabled = enabled;
            // The enabled flag persists under its own v1 key, separate from the v2 recipe keys.
            AppSettings.Instance.Set("portraitBeauty.enabled.v1", enabled);
            OnPropertyChanged(nameof(IsBeautyEnabled));
            // Reconfiguring lets the owner policy and the service act on the new toggle right
            // away.
            ConfigurePortraitBeauty();
        }

        private void InitializePortraitBeauty()
        {
            // The flag is set before subscribing and configuring, because ConfigurePortraitBeauty
            // and Publish both do nothing while it is false.
            _beautyInitialized = true;
            PortraitBeautyService.Instance.StatusChanged += OnPortraitBeautyStatusChanged;
            ConfigurePortraitBeauty();
        }

        private void OnPortraitBeautyStatusChanged(PortraitBeautyStatus status)
        {
            // Publish ignores the event payload and reads the service's current status, so a stale
            // queued payload is never shown.
            void Publish()
            {
                // A Publish that was queued before disposal arrives after the flag is cleared and
                // does nothing.
                if (!_beautyInitialized)
                {
                    return;
                }

                // The event payload may have been created before a coalesced UI turn.
                // Always present the service's current value.
                _beautyStatus = PortraitBeautyService.Instance.Status;
                OnPropertyChanged(nameof(BeautyStatusText));
            }

            // On the UI thread the status is published at once; otherwise it is queued. With no
            // dispatcher, and when TryEnqueue fails, the update is silently dropped.
            if (_dispatcherQueue?.HasThreadAccess ?? false)
            {
                Publish();
                return;
            }
            _dispatcherQueue?.TryEnqueue(Publish);
        }

        private void ConfigurePortraitBeauty()
        {
            if (!_beautyInitialized)
            {
                return;
            }
            // This records the entitlement used for this configuration so
            // ReconcilePortraitBeautyEntitlement can tell when it changes.
            _beautyConfiguredPro = IsBeautyUnlocked;
            // The owner policy combines the user toggle, the entitlement and director mode into
            // the run state requested from the service.
            var requested = PortraitBeautyOwnerPolicy.RunSingleView(
                _beautyEnabled,
                IsBeautyUnlocked,
                IsDirectorMode);
            // The status returned by Configure takes the same publish path as status events.
            var status = PortraitBeautyService.Instance.Configure(
                requested, _beautyRecipe, _captureService);
            OnPortraitBeautyStatusChanged(status);
        }

        private void ReconcilePortraitBeautyWorkspace()
        {
            // Workspace changes always reconfigure, with no check against earlier state.
            ConfigurePortraitBeauty();
        }

        private void ReconcilePortraitBeautyEntitlement()
        {
            // The method returns early before initialization, or when the entitlement matches the
            // one used at the last configuration.
            if (!_beautyInitialized || _beautyConfiguredPro == IsBeautyUnlocked)
            {
                return;
            }
            // IsBeautyEnabled depends on IsBeautyUnlocked, so bindings must re-read it when the
            // entitlement flips.
            OnPropertyChanged(nameof(IsBeautyEnabled));
            ConfigurePortraitBeauty();
        }

        private void DisposePortraitBeauty()
        {
            // The flag is cleared first so any status callback raised during deactivation, or
            // already queued, is ignored.
            _beautyInitialized = false;
            PortraitBeautyService.Instance.StatusChanged -= OnPortraitBeautyStatusChanged;
            PortraitBeautyService.Instance.Deactivate(_captureService);
        }

        private void SetBeautyField(double value, double minimum, double maximum,
            Func<PortraitBeautyRecipeV2, PortraitBeautyRecipeV2> update)
        {
            // NaN, infinities and out-of-range values are rejected silently. No notification
            // fires, so a bound control keeps whatever it showed.
            if (!double.IsFinite(value) || value < minimum || value > maximum)
            {
                return;
            }

            // A null preset id marks the recipe as custom.
            SetBeautyRecipe(update(_beautyRecipe), null);
        }

        private void SetBeautyRecipe(PortraitBeautyRecipeV2 recipe, string presetId)
        {
            // Normalizing before the equality check means an edit that normalizes to the stored
            // recipe, with the same id, causes no writes or notifications.
            var normalized = recipe.Normalize();
            if (normalized == _beautyRecipe &&
                string.Equals(presetId, _beautyPresetId, StringComparison.Ordinal))
            {
                return;
            }

            _beautyRecipe = normalized;
            _beautyPresetId = presetId;
            // Three keys are written: the v2 recipe, the preset id (an empty string when null),
            // and the legacy v1 strength. The strength is computed from BeautyStrength, so it must
            // run after _beautyRecipe is assigned.
            AppSettings.Instance.Set("portraitBeauty.recipe.v2", normalized);
            AppSettings.Instance.Set("portraitBeauty.preset.v2", presetId ?? "");
            AppSettings.Instance.Set("portraitBeauty.strength.v1", BeautyStrength);
            // Every slider is notified because a preset change can alter several fields at once.
            OnPropertyChanged(nameof(SelectedBeautyPresetId));
            OnPropertyChanged(nameof(BeautyStrength));
            OnPropertyChanged(nameof(BeautyLift));
            OnPropertyChanged(nameof(BeautyWarmth));
            OnPropertyChanged(nameof(BeautyContrast));
            OnPropertyChanged(nameof(BeautyRosiness));
            // Before initialization only settings are updated. ConfigurePortraitBeauty later hands
            // the stored recipe to the service.
            if (_beautyInitialized)
            {
                OnPortraitBeautyStatusChanged(
                    PortraitBeautyService.Instance.UpdateRecipe(normalized));
            }
        }

        private static PortraitBeautyRecipeV2 LoadBeautyRecipe()
        {
            var settings = AppSettings.Instance;
            // The migration helper gets whether a v2 recipe key exists, the stored v2 recipe, and
            // the v1 strength, which defaults to 35 when it is absent.
            return PortraitBeautySettingsMigration.LoadRecipe(
                settings.ContainsKey("portraitBeauty.recipe.v2"),
                settings.Get<PortraitBeautyRecipeV2>("portraitBeauty.recipe.v2", null),
                settings.Get("portraitBeauty.strength.v1", 35d));
        }

        /// <summary>
        /// The preset id is resolved against a fresh load of the recipe from settings, not against
        /// the in-memory field.
        /// </summary>
        private static string LoadBeautyPresetId() =>
            PortraitBeautySettingsMigration.ResolvePresetId(
                LoadBeautyRecipe(),
                AppSettings.Instance.Get("portraitBeauty.preset.v2", ""));

        public Services.CaptureService CaptureService => _captureService;
        public Entitlement.AccountProfileStore AccountProfile { get; }

        /// <summary>Structural account-first record for a later account-data owner.</summary>
        public Services.UserDataUiState UserDataState => _userDataState;
        /// <summary>Accepted motion preference without the tri-state system union.</summary>
        public bool ReduceMotionPreference =>
            Services.UserDataReduceMotionPreference.Displayed(
                _userDataState,
                AppSettings.Instance.Get("PreferredReduceMotion", false));

        /// <summary>Root suppression input accepting either owner's verified enabled union.</summary>
        public bool EffectiveReduceMotion => _systemReduceMotion || ReduceMotionPreference;

        /// <summary>
        /// Nothing happens after user-data disposal, including for refreshes queued before it.
        /// </summary>
        private void RefreshMotionSettings()
        {
            if (_userDataDisposed)
            {
                return;
            }
            try
            {
                // The system reduce-motion flag is the inverse of the platform's
                // animations-enabled setting.
                _systemReduceMotion = !_motionSettings.AnimationsEnabled;
            }
            catch (Exception ex)
            {
                // Settings must remain available with reduced motion on.
                _systemReduceMotion = true;
                Logger.Error("VM", ex, "Animation accessibility read failed");
            }
            // Only the combined value changes here; the user's stored preference is untouched.
            OnPropertyChanged(nameof(EffectiveReduceMotion));
        }

        /// <summary>
        /// The UISettings event can arrive off the UI thread, so the refresh is marshalled to the
        /// dispatcher when needed.
        /// </summary>
        private void OnAnimationsEnabledChanged(Windows.UI.ViewManagement.UISettings sender, object args)
        {
            if (_dispatcherQueue?.HasThreadAccess == true)
            {
                RefreshMotionSettings();
                return;
            }
            _dispatcherQueue?.TryEnqueue(RefreshMotionSettings);
        }

        /// <summary>Account and offline-device sources race independently; callers own replacement.</summary>
        public Task ChooseUserDataReduceMotionAsync(Services.UserDataReduceMotionIntent intent)
        {
            // Intents are ignored while loading or after disposal, and a completed task is still
            // returned so callers can await uniformly.
            if (_isLoading || _userDataDisposed) return Task.CompletedTask;
            if (intent is Services.UserDataReduceMotionIntent.Account account)
            {
                // Account intents apply only when the state is account-scoped, the initial pull is
                // done, and the intent's context matches the current one, so an intent from a
                // replaced account is dropped.
                if (!_userDataState.AccountScoped || !_userDataState.InitialPullComplete ||
                    _userDataState.Context != account.Context) return Task.CompletedTask;
                // The value is serialized to a JSON element under the "reduce_motion" key and sent
                // through RunUserDataIntent.
                return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                    account.Context, "reduce_motion",
                    JsonSerializer.SerializeToElement(account.Value)));
            }
            // Device intents are ignored while account-scoped, and any other intent subtype falls
            // through here as well.
            if (intent is not Services.UserDataReduceMotionIntent.Device device ||
                _userDataState.AccountScoped) return Task.CompletedTask;
            AppSettings.Instance.Set("PreferredReduceMotion", device.Value);
            OnPropertyChanged(nameof(ReduceMotionPreference));
            OnPropertyChanged(nameof(EffectiveReduceMotion));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The displayed value is chosen from the user-data state and the local setting, which
        /// defaults to "system".
        /// </summary>
        public string EffectiveUserDataAppearance =>
            Services.UserDataAppearancePreference.Displayed(
                _userDataState,
                AppSettings.Instance.Get("PreferredAppearance", "system"));

        public Task ChooseUserDataAppearanceAsync(Services.UserDataAppearanceIntent intent)
        {
            if (_isLoading || _userDataDisposed) return Task.CompletedTask;
            if (intent is Services.UserDataAppearanceIntent.Account account)
            {
                // Beyond scope, pull and context, the value must map to a non-null appearance
                // intent, which rejects unknown appearance values.
                if (!_userDataState.AccountScoped || !_userDataState.InitialPullComplete ||
                    _userDataState.Context != account.Context ||
                    Services.UserDataAppearancePreference.Intent(_userDataState, account.Value) is null)
                {
                    return Task.CompletedTask;
                }
                return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                    account.Context, "theme",
                    JsonSerializer.SerializeToElement(account.Value)));
            }
            if (intent is not Services.UserDataAppearanceIntent.Device device ||
                _userDataState.AccountScoped ||
                Services.UserDataAppearancePreference.Intent(_userDataState, device.Value) is null)
            {
                return Task.CompletedTask;
            }
            AppSettings.Instance.Set("PreferredAppearance", device.Value);
            // A device choice is applied to the running app at once, not only persisted.
            App.ApplyPreferredAppearance(device.Value);
            OnPropertyChanged(nameof(EffectiveUserDataAppearance));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The local HUD density default is "comfortable".
        /// </summary>
        public string UserDataHudDensity =>
            Services.UserDataHudDensityPreference.Displayed(
                _userDataState,
                AppSettings.Instance.Get("PreferredHudDensity", "comfortable"));

        public Task ChooseUserDataHudDensityAsync(Services.UserDataHudDensityIntent intent)
        {
            if (_isLoading || _userDataDisposed) return Task.CompletedTask;
            if (intent is Services.UserDataHudDensityIntent.Account account)
            {
                // Density values must pass the helper's Valid check on both the account and the
                // device path.
                if (!_userDataState.AccountScoped || !_userDataState.InitialPullComplete ||
                    _userDataState.Context != account.Context ||
                    !Services.UserDataHudDensityPreference.Valid(account.Value))
                {
                    return Task.CompletedTask;
                }
                return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                    account.Context, "hud_density",
                    JsonSerializer.SerializeToElement(account.Value)));
            }
            if (intent is not Services.UserDataHudDensityIntent.Device device ||
                _userDataState.AccountScoped ||
                !Services.UserDataHudDensityPreference.Valid(device.Value))
            {
                return Task.CompletedTask;
            }
            AppSettings.Instance.Set("PreferredHudDensity", device.Value);
            OnPropertyChanged(nameof(UserDataHudDensity));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The local time-format default is "24h".
        /// </summary>
        public string UserDataTimeFormat =>
            Services.UserDataTimeFormatPreference.Displayed(
                _userDataState,
                AppSettings.Instance.Get("PreferredTimeFormat", "24h"));

        /// <summary>
        /// The preference helper decides the format and calls back into FormatSystemUserDataClock
        /// when it needs the system's own format.
        /// </summary>
        public string UserDataClock(DateTimeOffset now, bool includeDate) =>
            Services.UserDataTimeFormatPreference.Clock(
                now,
                UserDataTimeFormat,
                includeDate,
                FormatSystemUserDataClock);

        private string FormatSystemUserDataClock(DateTimeOffset now, bool includeDate)
        {
            // The cache key joins the languages, region, first calendar and first clock with NUL
            // separators, so a change to any of them produces a different key.
            var languages = Windows.System.UserProfile.GlobalizationPreferences.Languages.ToArray();
            var region = Windows.System.UserProfile.GlobalizationPreferences.HomeGeographicRegion;
            var calendar = Windows.System.UserProfile.GlobalizationPreferences.Calendars[0];
            var clock = Windows.System.UserProfile.GlobalizationPreferences.Clocks[0];
            var locale = string.Join("\0", languages) + "\0" + region + "\0" + calendar + "\0" + clock;
            // At most two formatters are cached, one with the date and one without. Each is
            // rebuilt only when the locale key differs, for example after the user changes region.
            if (!_userDataClockFormatters.TryGetValue(includeDate, out var entry) ||
                entry.Item1 != locale)
            {
                // The template includes the short date only when includeDate is true.
                entry = (locale, new Windows.Globalization.DateTimeFormatting.DateTimeFormatter(
                    includeDate ? "shortdate shorttime" : "shorttime",
                    languages, region, calendar, clock));
                _userDataClockFormatters[includeDate] = entry;
            }
            return entry.Item2.Format(now);
        }

        public Task ChooseUserDataTimeFormatAsync(Services.UserDataTimeFormatIntent intent)
        {
            if (_isLoading || _userDataDisposed) return Task.CompletedTask;
            if (intent is Services.UserDataTimeFormatIntent.Account account)
            {
                if (!_userDataState.AccountScoped || !_userDataState.InitialPullComplete ||
                    _userDataState.Context != account.Context ||
                    !Services.UserDataTimeFormatPreference.Valid(account.Value))
                {
                    return Task.CompletedTask;
                }
                return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                    account.Context, "time_format",
                    JsonSerializer.SerializeToElement(account.Value)));
            }
            if (intent is not Services.UserDataTimeFormatIntent.Device device ||
                _userDataState.AccountScoped ||
                !Services.UserDataTimeFormatPreference.Valid(device.Value))
            {
                return Task.CompletedTask;
            }
            AppSettings.Instance.Set("PreferredTimeFormat", device.Value);
            OnPropertyChanged(nameof(UserDataTimeFormat));
            return Task.CompletedTask;
        }
        public Entitlement.IAccessTokenProvider AccessTokenProvider => _accessTokenProvider;
        /// <summary>Current account bound at the store borrow, never an entitlement cache.</summary>
        public string CurrentAccountId =>
            _accessTokenProvider.TryCaptureAuthenticatedSession(out var session)
            ? session.AccountId
            : null;
        /// <summary>Current store payload, never failure-retained cross-process intent.</summary>
        public Entitlement.PurchaseFlight CurrentPurchaseFlight =>
            _purchaseFlightStore.ReadForCheckout() is Entitlement.PurchaseFlightRead.Present present
            ? present.Flight
            : null;
        /// <summary>
        /// Any read other than Absent counts as pending, including a creation still in progress.
        /// Each of these properties reads the store again.
        /// </summary>
        public bool HasPendingPurchase =>
            _purchaseFlightStore.ReadForCheckout() is not Entitlement.PurchaseFlightRead.Absent;

        /// <summary>
        /// The plan id comes from a stored flight or from a pending creation attempt, and is null
        /// otherwise.
        /// </summary>
        public string PendingPurchasePlanId =>
            _purchaseFlightStore.ReadForCheckout() switch
            {
                Entitlement.PurchaseFlightRead.Present present => present.Flight.PlanId,
                Entitlement.PurchaseFlightRead.CreationPending pending => pending.Attempt.PlanId,
                _ => null,
            };
        public string CommerceEnvironment => "production";
        public Entitlement.AccountEndpoint AccountEndpoint { get; private set; }
        public Entitlement.AccountRegion LoginMarketRegion { get; }
        public Entitlement.TrialFlow TrialFlow { get; }
        /// <summary>
        /// This logs the reason, updates the UI state on the UI thread or queues it, then requests
        /// the process restart.
        /// </summary>
        private void RequestNativeProcessRestart(string reason, string deviceName = null)
        {
            Logger.Log("VM", $"Native capture recovery requires process restart: {reason}");
            try
            {
                var dispatch = _dispatcherQueue;
                if (dispatch?.HasThreadAccess == true)
                {
                    RunNativeRestartUiState();
                }
                else if (dispatch is not null && !dispatch.TryEnqueue(RunNativeRestartUiState))
                {
                    // A dispatcher that refuses the work is logged; with no dispatcher at all,
                    // nothing is logged.
                    Logger.Log("VM", "native-restart UI dispatch was unavailable");
                }
            }
            catch (Exception uiEx) { Logger.Error("VM", uiEx, "queue native-restart UI state"); }
            finally
            {
                // The restart is requested in finally, so it still happens when the UI update
                // throws or cannot be queued.
                CoreLogic.ApplicationRestartCoordinator.Request(reason);
            }

            void RunNativeRestartUiState()
            {
                IsCapturing = false;
                IsDeviceDisconnected = true;
                StatusMessage = L10n.FormatNative("status/native_restarting",
                    ("reason", reason));
            }
        }

        /// <summary>
        /// Residue means a native start or stop is still running.
        /// </summary>
        private bool HasCaptureGraphResidue =>
            _captureService.IsNativeStartInProgress ||
            _captureService.IsNativeStopInProgress;

        /// <summary>
        /// A stall requires the disconnected flag, an active capture, at least one recorded frame
        /// (MinValue means none), and a last frame at least 2 seconds old. A frame 3 seconds old
        /// counts; one 1.5 seconds old does not.
        /// </summary>
        private bool HasExplicitCaptureStall =>
            IsDeviceDisconnected &&
            _captureService.IsCapturing &&
            _captureService.LastVideoFrameTime != DateTime.MinValue &&
            DateTime.UtcNow - _captureService.LastVideoFrameTime >=
            TimeSpan.FromSeconds(2.0);

        private void SetAutomaticallySelectedVideoDevice(CaptureDevice device)
        {
            // Only a non-null device clears the pending startup selection; assigning null leaves
            // it pending.
            if (device is not null)
            {
                _startupVideoSelectionPending = false;
            }
            // The depth counter is non-zero while the setter runs, and try/finally keeps it
            // balanced if the setter throws.
            _automaticVideoSelectionDepth++;
            try { SelectedVideoDevice = device; }
            finally { _automaticVideoSelectionDepth--; }
        }

        private bool TrySelectDelayedStartupCamera()
        {
            // Nothing is chosen until the initial enumeration pass has finished.
            if (!_initialVideoSelectionFinished)
            {
                return false;
            }
            // The in-memory planned request wins; otherwise the store is only peeked, not
            // consumed.
            var plannedStartup = _plannedStartupRequest ??
                _plannedCaptureLaunchStore.PeekRequested();
            // Device-path intent must be resolved by the app-guarded “All Cameras”
            // identity flow. Never consume a friendly-name/current item here.
            if (plannedStartup is not null &&
                string.Equals(
                    plannedStartup.VidPid,
                    Ms2130sVidPid,
                    StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(
                    plannedStartup.DeviceIdentity.DevicePath))
            {
                return false;
            }
            // The busy argument is true when a main-source replacement is underway, capture is
            // running, a phone source is active, or the capture service already has a device name.
            var selected = CoreLogic.StartupCameraSelection.ChooseDelayed(
                VideoDevices,
                SelectedVideoDevice,
                _startupVideoSelectionPending,
                IsMainSourceReplacementBusy || _captureService.IsCapturing || IsPhoneSourceActive ||
                    !string.IsNullOrEmpty(_captureService.CurrentDeviceName),
                _captureSelectionIntentGate.CurrentGeneration);
            if (selected is null)
            {
                return false;
            }
            // The choice goes through the automatic-selection path, which also clears the pending
            // startup flag.
            SetAutomaticallySelectedVideoDevice(selected);
            Logger.Log("VM", "Delayed startup camera selected after physical device enumeration");
            return true;
        }

        private void ApplySelectedDevicePresentationState(
            CaptureDevice device, UsbDeviceDetails usbDetails = null)
        {
            ArgumentNullException.ThrowIfNull(device);
            // The path falls back from DevicePath to WinRTDeviceId to Id, taking the first
            // non-null one.
            var resolvedPath = device.DevicePath ?? device.WinRTDeviceId ?? device.Id;
            // The brand flag is recomputed on every call, so selecting a different device clears
            // it when the brand no longer matches.
            IsPririliaDevice =
                DeviceBrandResolver.Identify(
                    usbDetails?.VendorName,
                    usbDetails?.DeviceName,
                    device.Name,
                    resolvedPath) == DeviceBrand.Pririlia;
        }

        private void SetRecoverySelectedVideoDevice(CaptureDevice device, string reason)
        {
            ArgumentNullException.ThrowIfNull(device);
            // A rejected auxiliary camera leaves all selection state unchanged.
            if (RejectStudioAuxiliaryCameraSelection(device)) return;
            _lastCaptureCardName = device.Name;
            // A device without a path stores an empty string, not null.
            _lastCaptureCardDevicePath = device.DevicePath ?? "";
            // Keep the normal selected capture-card state in force.
            ApplySelectedDevicePresentationState(device);
            // The previous suppression value is restored instead of false, so a recovery selection
            // nested inside another suppressed selection does not lift the outer suppression.
            var previousSuppression = _suppressDeviceSelectionStart;
            _suppressDeviceSelectionStart = true;
            try { SetAutomaticallySelectedVideoDevice(device); }
            finally { _suppressDeviceSelectionStart = previousSuppression; }
            Logger.Log("VM", $"Recovery selected capture card '{device.Name}' reason='{reason}'");
            // Recovery selections are both logged and recorded as a PnP trace event with the
            // device name and reason.
            PnpTrace.Event("VM", "recovery.selected-card", $"name='{device.Name}' reason='{reason}'");
        }
    }
}
