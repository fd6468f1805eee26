/*
 * Holds the portrait beauty settings, the user-data display preferences, the read-only account and
 * purchase accessors, the native restart request and the startup and recovery camera selection for
 * the main view model. The beauty sliders are rewritten into a normalized recipe, which is saved
 * to AppSettings and pushed to PortraitBeautyService once initialized. Status events from the
 * service come back through the dispatcher queue. Each preference Choose method sends an intent
 * either to the account coordinator or to device-local AppSettings, depending on the current
 * user-data state. InitializePortraitBeauty must run before configuration takes effect, and
 * DisposePortraitBeauty clears the same flag so that late callbacks are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Concentus.Structs;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.Globalization.DateTimeFormatting;
using Windows.Storage.Streams;
using Windows.UI.ViewManagement;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    // ===== Portrait Beauty UI/settings =====

    public bool IsBeautyEnabled => _beautyEnabled && IsBeautyUnlocked;
    /// <summary>
    /// A new array is built on each read, with labels localized from each preset's resource key.
    /// </summary>
    public IReadOnlyList<BeautyPresetOption> BeautyPresetOptions =>
        PortraitBeautyPresetsV2.All
            .Select(value => new BeautyPresetOption(value.Id, L10n.L(value.ResourceKey)))
            .ToArray();
    /// <summary>
    /// Unknown ids are ignored, as are selections that the migration helper already counts as
    /// current. Otherwise the preset's recipe and id are applied together.
    /// </summary>
    public string SelectedBeautyPresetId
    {
        get => _beautyPresetId;
        set
        {
            var preset = PortraitBeautyPresetsV2.Find(value);
            if (preset == null ||
                PortraitBeautySettingsMigration.IsPresetSelectionCurrent(
                    _beautyRecipe, _beautyPresetId, preset))
                return;
            SetBeautyRecipe(preset.Recipe, preset.Id);
        }
    }

    public double BeautyStrength
    {
        // The slider range 0..100 maps to Smoothing 0..0.6. For example, a slider value of 35
        // stores 0.21, and the getter reads it back as 0.21 / 0.006 = 35.
        get => _beautyRecipe.Smoothing / 0.006;
        // Values outside 0..100 are rejected by SetBeautyField. Any accepted edit clears the
        // preset id, because the recipe no longer matches a preset.
        set => SetBeautyField(value, 0, 100, recipe => recipe with
        {
            Smoothing = (float)value * 0.006f
        });
    }

    public double BeautyLift
    {
        // Lift is kept as a fraction and shown as a percent, so 0.25 displays as 25.
        get => _beautyRecipe.Lift * 100;
        set => SetBeautyField(value, 0, 100, recipe => recipe with { Lift = (float)value / 100f });
    }

    public double BeautyWarmth
    {
        get => _beautyRecipe.Warmth * 100;
        // Warmth is signed. For example, a slider value of -40 stores -0.4.
        set => SetBeautyField(value, -100, 100, recipe => recipe with
        {
            Warmth = (float)value / 100f
        });
    }

    public double BeautyContrast
    {
        get => _beautyRecipe.Contrast * 100;
        // Contrast uses the same signed -100..100 to -1..1 mapping as warmth.
        set => SetBeautyField(value, -100, 100, recipe => recipe with
        {
            Contrast = (float)value / 100f
        });
    }

    public double BeautyRosiness
    {
        get => _beautyRecipe.Rosiness * 100;
        set => SetBeautyField(value, 0, 100, recipe => recipe with
        {
            Rosiness = (float)value / 100f
        });
    }

    /// <summary>
    /// When beauty is disabled or locked, consumers get a default-constructed recipe instead of the
    /// stored one. The stored recipe is kept so it returns when beauty is enabled again.
    /// </summary>
    internal PortraitBeautyRecipeV2 ActiveBeautyRecipe =>
        IsBeautyEnabled ? _beautyRecipe : new PortraitBeautyRecipeV2();

    /// <summary>
    /// Any state not listed here falls through to the "off" text.
    /// </summary>
    public string BeautyStatusText => L10n.L(_beautyStatus.State switch
    {
        PortraitBeautyState.NoSource => "beauty/no_source",
        PortraitBeautyState.Unsupported => "beauty/unsupported",
        PortraitBeautyState.WaitingForFace => "beauty/waiting_face",
        PortraitBeautyState.Active => "beauty/active",
        PortraitBeautyState.Error => "beauty/unavailable",
        _ => "beauty/off"
    });

    /// <summary>
    /// Only enabling checks membership. A refused enable still raises IsBeautyEnabled, so a bound
    /// toggle re-reads the unchanged value and snaps back.
    /// </summary>
    public void SetBeautyEnabled(bool enabled)
    {
        if (enabled &&
            !RequireMembershipFeature(WindowsMembershipFeature.Beauty, "pro/beauty_locked"))
        {
            OnPropertyChanged(nameof(IsBeautyEnabled));
            return;
        }
        _beautyEnabled = enabled;
        AppSettings.Instance.Set("portraitBeauty.enabled.v1", enabled);
        OnPropertyChanged(nameof(IsBeautyEnabled));
        ConfigurePortraitBeauty();
    }

    /// <summary>
    /// ConfigurePortraitBeauty does nothing until the flag is set, so setting it here makes the
    /// closing call the first real configuration.
    /// </summary>
    private void InitializePortraitBeauty()
    {
        // Own the subscription before any asynchronous configuration can publish.
        _beautyInitialized = true;
        PortraitBeautyService.Instance.StatusChanged += OnPortraitBeautyStatusChanged;
        ConfigurePortraitBeauty();
    }

    /// <summary>
    /// The status argument is not used. Publish reads the service's current Status, so a callback
    /// queued late still shows the latest state.
    /// </summary>
    private void OnPortraitBeautyStatusChanged(PortraitBeautyStatus status)
    {
        void Publish()
        {
            // Drops callbacks that were queued before DisposePortraitBeauty ran.
            if (!_beautyInitialized) return;
            _beautyStatus = PortraitBeautyService.Instance.Status;
            OnPropertyChanged(nameof(BeautyStatusText));
        }

        // When there is no dispatcher queue, nothing is published.
        if (_dispatcherQueue?.HasThreadAccess == true)
            Publish();
        else
            _dispatcherQueue?.TryEnqueue(Publish);
    }

    private void ConfigurePortraitBeauty()
    {
        if (!_beautyInitialized)
            return;
        // Records the entitlement seen by this configuration, so
        // ReconcilePortraitBeautyEntitlement can tell later whether it changed.
        _beautyConfiguredPro = IsBeautyUnlocked;
        // Whether the service should run depends on the enable choice, the unlock state and
        // IsDirectorMode together, not on _beautyEnabled alone.
        bool requested = PortraitBeautyOwnerPolicy.RunSingleView(
            _beautyEnabled, IsBeautyUnlocked, IsDirectorMode);
        var status = PortraitBeautyService.Instance.Configure(requested, _beautyRecipe, _captureService);
        // The status returned by Configure goes through the same dispatcher path as service
        // events.
        OnPortraitBeautyStatusChanged(status);
    }

    /// <summary>
    /// IsDirectorMode feeds the run decision, so workspace changes repeat the full configuration.
    /// </summary>
    private void ReconcilePortraitBeautyWorkspace() => ConfigurePortraitBeauty();

    /// <summary>
    /// Acts only when the unlock state differs from the last configuration. For example, if it was
    /// configured while unlocked and the membership then lapses, IsBeautyEnabled turns false and
    /// the service is reconfigured.
    /// </summary>
    private void ReconcilePortraitBeautyEntitlement()
    {
        if (!_beautyInitialized || _beautyConfiguredPro == IsBeautyUnlocked)
            return;

        OnPropertyChanged(nameof(IsBeautyEnabled));
        ConfigurePortraitBeauty();
    }

    private void DisposePortraitBeauty()
    {
        // The flag is cleared before unsubscribing, so any Publish already queued exits early.
        _beautyInitialized = false;
        PortraitBeautyService.Instance.StatusChanged -= OnPortraitBeautyStatusChanged;
        PortraitBeautyService.Instance.Deactivate(_captureService);
    }

    private void SetBeautyField(
        double value,
        double minimum,
        double maximum,
        Func<PortraitBeautyRecipeV2, PortraitBeautyRecipeV2> update)
    {
        // NaN, infinity and out-of-range values are ignored silently, with no change
        // notifications.
        if (!double.IsFinite(value) || value < minimum || value > maximum)
            return;
        SetBeautyRecipe(update(_beautyRecipe), null);
    }

    private void SetBeautyRecipe(PortraitBeautyRecipeV2 recipe, string presetId)
    {
        // Normalizing before the comparison means an edit that normalizes to the current recipe,
        // with the same preset id, writes nothing and raises nothing.
        var normalized = recipe.Normalize();
        if (normalized == _beautyRecipe &&
            string.Equals(presetId, _beautyPresetId, StringComparison.Ordinal))
            return;
        _beautyRecipe = normalized;
        _beautyPresetId = presetId;
        // The legacy v1 strength key is written next to the v2 recipe, and a custom recipe stores
        // an empty preset id.
        AppSettings.Instance.Set("portraitBeauty.recipe.v2", normalized);
        AppSettings.Instance.Set("portraitBeauty.preset.v2", presetId ?? "");
        AppSettings.Instance.Set("portraitBeauty.strength.v1", BeautyStrength);
        // All slider properties are raised, because a preset can change every field at once.
        OnPropertyChanged(nameof(SelectedBeautyPresetId));
        OnPropertyChanged(nameof(BeautyStrength));
        OnPropertyChanged(nameof(BeautyLift));
        OnPropertyChanged(nameof(BeautyWarmth));
        OnPropertyChanged(nameof(BeautyContrast));
        OnPropertyChanged(nameof(BeautyRosiness));
        // Before initialization the recipe is only stored, and the later ConfigurePortraitBeauty
        // passes it to the service.
        if (_beautyInitialized)
            OnPortraitBeautyStatusChanged(PortraitBeautyService.Instance.UpdateRecipe(normalized));
    }

    private static PortraitBeautyRecipeV2 LoadBeautyRecipe()
    {
        var settings = AppSettings.Instance;
        // The migration helper gets whether a v2 recipe exists, the v2 value and the legacy
        // strength, which defaults to 35. From these it decides which source wins.
        return PortraitBeautySettingsMigration.LoadRecipe(
            settings.ContainsKey("portraitBeauty.recipe.v2"),
            settings.Get<PortraitBeautyRecipeV2>("portraitBeauty.recipe.v2"),
            settings.Get("portraitBeauty.strength.v1", 35.0));
    }

    /// <summary>
    /// The stored preset id is checked against the loaded recipe, not returned as is.
    /// </summary>
    private static string LoadBeautyPresetId() =>
        PortraitBeautySettingsMigration.ResolvePresetId(
            LoadBeautyRecipe(),
            AppSettings.Instance.Get<string>("portraitBeauty.preset.v2", ""));
    public CaptureService CaptureService => _captureService;
    public AccountProfileStore AccountProfile { get; }
    public UserDataUiState UserDataState => _userDataState;

    /// <summary>
    /// The displayed value comes from the user-data state, with the device setting (default false)
    /// passed in.
    /// </summary>
    public bool ReduceMotionPreference =>
        UserDataReduceMotionPreference.Displayed(
            _userDataState, AppSettings.Instance.Get("PreferredReduceMotion", false));
    /// <summary>
    /// Motion is reduced if either the system animation setting or the user preference asks for it.
    /// </summary>
    public bool EffectiveReduceMotion => _systemReduceMotion || ReduceMotionPreference;
    private void RefreshMotionSettings()
    {
        if (_userDataDisposed)
            return;
        // If reading the system setting throws, reduced motion is assumed.
        try { _systemReduceMotion = !_motionSettings.AnimationsEnabled; }
        catch (Exception ex)
        {
            _systemReduceMotion = true;
            Logger.Error("VM", ex, "Animation accessibility read failed");
        }
        OnPropertyChanged(nameof(EffectiveReduceMotion));
    }

    /// <summary>
    /// UISettings can raise this event off the UI thread, so the refresh is moved onto the
    /// dispatcher when needed.
    /// </summary>
    private void OnAnimationsEnabledChanged(UISettings sender, object args)
    {
        if (_dispatcherQueue?.HasThreadAccess == true)
        {
            RefreshMotionSettings();
            return;
        }
        _dispatcherQueue?.TryEnqueue(RefreshMotionSettings);
    }

    public Task ChooseUserDataReduceMotionAsync(UserDataReduceMotionIntent intent)
    {
        // Intents are ignored while loading or after disposal, and each rejected path returns an
        // already-completed task.
        if (_isLoading || _userDataDisposed)
            return Task.CompletedTask;
        if (intent is UserDataReduceMotionIntent.Account account)
        {
            // An account write needs an account-scoped state, a finished initial pull and a
            // context that matches the intent's own. This stops a stale intent from writing into
            // another account.
            if (!_userDataState.AccountScoped ||
                !_userDataState.InitialPullComplete ||
                _userDataState.Context != account.Context)
                return Task.CompletedTask;
            return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                account.Context,
                "reduce_motion",
                JsonSerializer.SerializeToElement(account.Value)));
        }
        // A device value is stored only when the state is not account-scoped, so a local setting
        // never shadows an account preference.
        if (intent is not UserDataReduceMotionIntent.Device device ||
            _userDataState.AccountScoped)
            return Task.CompletedTask;
        AppSettings.Instance.Set("PreferredReduceMotion", device.Value);
        OnPropertyChanged(nameof(ReduceMotionPreference));
        OnPropertyChanged(nameof(EffectiveReduceMotion));
        return Task.CompletedTask;
    }

    /// <summary>
    /// When no device value is stored, "system" is passed in.
    /// </summary>
    public string EffectiveUserDataAppearance =>
        UserDataAppearancePreference.Displayed(
            _userDataState, AppSettings.Instance.Get("PreferredAppearance", "system"));

    public Task ChooseUserDataAppearanceAsync(UserDataAppearanceIntent intent)
    {
        if (_isLoading || _userDataDisposed)
            return Task.CompletedTask;
        if (intent is UserDataAppearanceIntent.Account account)
        {
            // On top of the account checks, the value must be one that Intent accepts, meaning it
            // returns non-null.
            if (
                !_userDataState.AccountScoped ||
                !_userDataState.InitialPullComplete ||
                _userDataState.Context != account.Context ||
                UserDataAppearancePreference.Intent(_userDataState, account.Value) == null)
                return Task.CompletedTask;
            return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                account.Context,
                "theme",
                JsonSerializer.SerializeToElement(account.Value)));
        }
        if (intent is not UserDataAppearanceIntent.Device device || _userDataState.AccountScoped ||
            UserDataAppearancePreference.Intent(_userDataState, device.Value) == null)
            return Task.CompletedTask;
        AppSettings.Instance.Set("PreferredAppearance", device.Value);
        // A device choice is applied app-wide right away, as well as being stored.
        App.ApplyPreferredAppearance(device.Value);
        OnPropertyChanged(nameof(EffectiveUserDataAppearance));
        return Task.CompletedTask;
    }

    /// <summary>
    /// When no device value is stored, "comfortable" is passed in. Both branches below check values
    /// with Valid.
    /// </summary>
    public string UserDataHudDensity =>
        UserDataHudDensityPreference.Displayed(
            _userDataState, AppSettings.Instance.Get("PreferredHudDensity", "comfortable"));

    public Task ChooseUserDataHudDensityAsync(UserDataHudDensityIntent intent)
    {
        if (_isLoading || _userDataDisposed)
            return Task.CompletedTask;
        if (intent is UserDataHudDensityIntent.Account account)
        {
            if (
                !_userDataState.AccountScoped ||
                !_userDataState.InitialPullComplete ||
                _userDataState.Context != account.Context ||
                !UserDataHudDensityPreference.Valid(account.Value))
                return Task.CompletedTask;
            return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                account.Context, "hud_density", JsonSerializer.SerializeToElement(account.Value)));
        }
        if (intent is not UserDataHudDensityIntent.Device device ||
            _userDataState.AccountScoped ||
            !UserDataHudDensityPreference.Valid(device.Value))
            return Task.CompletedTask;
        AppSettings.Instance.Set("PreferredHudDensity", device.Value);
        OnPropertyChanged(nameof(UserDataHudDensity));
        return Task.CompletedTask;
    }

    /// <summary>
    /// When no device value is stored, "24h" is passed in. Both branches below check values with
    /// Valid.
    /// </summary>
    public string UserDataTimeFormat =>
        UserDataTimeFormatPreference.Displayed(
            _userDataState, AppSettings.Instance.Get("PreferredTimeFormat", "24h"));

    /// <summary>
    /// FormatSystemUserDataClock is passed in as the formatter that Clock can call for the system
    /// format.
    /// </summary>
    public string UserDataClock(DateTimeOffset now, bool includeDate) =>
        UserDataTimeFormatPreference.Clock(now, UserDataTimeFormat, includeDate,
            FormatSystemUserDataClock);

    /// <summary>
    /// One DateTimeFormatter is cached for each includeDate value. It is keyed by a signature of
    /// the OS languages, region, first calendar and first clock, so changing any of these rebuilds
    /// the formatter on the next call.
    /// </summary>
    private string FormatSystemUserDataClock(DateTimeOffset now, bool includeDate)
    {
        var languages = Windows.System.UserProfile.GlobalizationPreferences.Languages.ToArray();
        var region = Windows.System.UserProfile.GlobalizationPreferences.HomeGeographicRegion;
        var calendar = Windows.System.UserProfile.GlobalizationPreferences.Calendars[0];
        var clock = Windows.System.UserProfile.GlobalizationPreferences.Clocks[0];
        var signature = string.Join("\0", languages) + "\0" + region + "\0" +
            calendar + "\0" + clock;
        if (_userDataClockFormatters.TryGetValue(includeDate, out var cached) &&
            cached.Signature == signature)
            return cached.Formatter.Format(now);

        // The "shortdate shorttime" template adds the date, while "shorttime" shows the time only.
        var formatter = new DateTimeFormatter(
            includeDate ? "shortdate shorttime" : "shorttime",
            languages, region, calendar, clock);
        _userDataClockFormatters[includeDate] = (signature, formatter);
        return formatter.Format(now);
    }

    public Task ChooseUserDataTimeFormatAsync(UserDataTimeFormatIntent intent)
    {
        if (_isLoading || _userDataDisposed)
            return Task.CompletedTask;
        if (intent is UserDataTimeFormatIntent.Account account)
        {
            if (
                !_userDataState.AccountScoped ||
                !_userDataState.InitialPullComplete ||
                _userDataState.Context != account.Context ||
                !UserDataTimeFormatPreference.Valid(account.Value))
                return Task.CompletedTask;
            return RunUserDataIntent(() => _userDataCoordinator.SetPreferenceAsync(
                account.Context, "time_format", JsonSerializer.SerializeToElement(account.Value)));
        }
        if (intent is not UserDataTimeFormatIntent.Device device ||
            _userDataState.AccountScoped ||
            !UserDataTimeFormatPreference.Valid(device.Value))
            return Task.CompletedTask;
        AppSettings.Instance.Set("PreferredTimeFormat", device.Value);
        OnPropertyChanged(nameof(UserDataTimeFormat));
        return Task.CompletedTask;
    }

    /// <summary>Provider-owned credentials for commerce recovery. No view code receives raw tokens.</summary>
    public IAccessTokenProvider AccessTokenProvider => _accessTokenProvider;

    /// <summary>Durable identity directly captured by the session provider.</summary>
    public string CurrentAccountId =>
        _accessTokenProvider.TryCaptureAuthenticatedSession(out var session) ? session.AccountId : null;
    /// <summary>
    /// Each of these purchase properties reads the flight store again on every access.
    /// </summary>
    public PurchaseFlight CurrentPurchaseFlight =>
        _purchaseFlightStore.ReadForCheckout() is PurchaseFlightRead.Present present
            ? present.Flight : null;
    /// <summary>
    /// True for any read other than Absent, including a purchase whose creation is still pending.
    /// </summary>
    public bool HasPendingPurchase =>
        _purchaseFlightStore.ReadForCheckout() is not PurchaseFlightRead.Absent;
    /// <summary>
    /// The plan id comes from the flight when one is present, or from the attempt while creation is
    /// pending.
    /// </summary>
    public string PendingPurchasePlanId =>
        _purchaseFlightStore.ReadForCheckout() switch
        {
            PurchaseFlightRead.Present present => present.Flight.PlanId,
            PurchaseFlightRead.CreationPending pending => pending.Attempt.PlanId,
            _ => null
        };

    public string CommerceEnvironment => "production";

    public AccountEndpoint AccountEndpoint { get; private set; }

    public AccountRegion LoginMarketRegion { get; }

    public TrialFlow TrialFlow { get; }

    private void RequestNativeProcessRestart(string reason, string deviceName = null)
    {
        Logger.Log("VM", $"Native capture recovery requires process restart: {reason}");
        try
        {
            var dispatcher = _dispatcherQueue;
            // Updates the UI directly on the UI thread, otherwise queues the update. With no
            // dispatcher at all, only the log line above records the request.
            if (dispatcher?.HasThreadAccess == true)
                PublishNativeProcessRestartRequired();
            else if (dispatcher is not null
                     && !dispatcher.TryEnqueue(PublishNativeProcessRestartRequired))
                Logger.Log("VM", "native-restart UI dispatch was unavailable");
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "queue native-restart UI state");
        }
        finally
        {
            // Request exit even if the UI dispatch itself throws.
            ApplicationRestartCoordinator.Request(reason);
        }

        // Skipped after disposal. It raises the capture-related properties, then posts a
        // notification with no auto-dismiss, tagged so it can be found later.
        void PublishNativeProcessRestartRequired()
        {
            if (_userDataDisposed)
                return;
            NativeRestartRequired = true;
            OnPropertyChanged(nameof(NativeRestartRequired));
            OnPropertyChanged(nameof(IsCapturing));
            OnPropertyChanged(nameof(IsDeviceDisconnected));
            OnPropertyChanged(nameof(CameraStatusText));
            OnPropertyChanged(nameof(StageText));
            StatusMessage = L10n.L("pririlia/native_restart_required");
            DeviceStatusText = deviceName;
            PushMessage(NotificationType.Info, StatusMessage,
                        autoDismissMs: null, featureTag: "native-restart");
        }
    }
    /// <summary>
    /// True while a native capture start or stop is still running.
    /// </summary>
    private bool HasCaptureGraphResidue =>
        _captureService.IsNativeStartInProgress || _captureService.IsNativeStopInProgress;
    /// <summary>
    /// A stall means the UI shows the device as disconnected while the service still captures, and
    /// the last frame is at least 2 seconds old. For example, a frame 3 s ago counts. MinValue
    /// means no frame has arrived, and that case is excluded.
    /// </summary>
    private bool HasExplicitCaptureStall =>
        IsDeviceDisconnected && _captureService.IsCapturing &&
        _captureService.LastVideoFrameTime != DateTime.MinValue &&
        (DateTime.UtcNow - _captureService.LastVideoFrameTime) >= TimeSpan.FromSeconds(2);

    /// <summary>
    /// While the setter runs, the depth counter marks the selection as automatic, and try/finally
    /// restores it. Only a non-null device ends the pending startup selection.
    /// </summary>
    private void SetAutomaticallySelectedVideoDevice(CaptureDevice device)
    {
        if (device != null)
            _startupVideoSelectionPending = false;
        _automaticVideoSelectionDepth++;
        try { SelectedVideoDevice = device; }
        finally { _automaticVideoSelectionDepth--; }
    }

    /// <summary>
    /// Re-applies startup priority after the video-device watcher has
    /// enumerated physical devices.
    /// This is deliberately one-way: user-owned cameras and capture sessions are
    /// never replaced after enumeration completes.
    /// </summary>
    private bool TrySelectDelayedStartupCamera()
    {
        // Runs only after the initial selection has finished.
        if (!_initialVideoSelectionFinished)
            return false;
        var request = _plannedStartupRequest ?? _plannedCaptureLaunchStore.PeekRequested();
        // A planned launch for Ms2130sVidPid that names a device path skips the delayed choice.
        if (request != null &&
            string.Equals(request.VidPid, Ms2130sVidPid, StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(request.DeviceIdentity.DevicePath))
            return false;
        // The fourth argument folds every sign of an active or owned source into one busy flag.
        // The selection-intent generation is passed with it.
        var delayedSelection = StartupCameraSelection.ChooseDelayed(
            VideoDevices,
            SelectedVideoDevice,
            _startupVideoSelectionPending,
            IsMainSourceReplacementBusy ||
                _captureService.IsCapturing ||
                IsPhoneSourceActive ||
                !string.IsNullOrEmpty(_captureService.CurrentDeviceName),
            _captureSelectionIntentGate.CurrentGeneration);
        if (delayedSelection == null)
            return false;

        SetAutomaticallySelectedVideoDevice(delayedSelection);
        Logger.Log("VM", "Delayed startup camera selected after physical device enumeration");
        return true;
    }

    private void ApplySelectedDevicePresentationState(
        CaptureDevice device, UsbDeviceDetails usbDetails = null)
    {
        ArgumentNullException.ThrowIfNull(device);
        // The device path falls back to WinRTDeviceId and then Id, so brand detection always has
        // some identifier.
        var devicePath = device.DevicePath ?? device.WinRTDeviceId ?? device.Id;
        IsPririliaDevice = DeviceBrandResolver.Identify(
            usbDetails?.VendorName, usbDetails?.DeviceName, device.Name, devicePath) == DeviceBrand.Pririlia;
    }

    /// <summary>
    /// Studio auxiliary cameras are refused before any state changes. The last card name and path
    /// are recorded, with an empty string when the path is null.
    /// </summary>
    private void SetRecoverySelectedVideoDevice(CaptureDevice device, string reason)
    {
        ArgumentNullException.ThrowIfNull(device);
        if (RejectStudioAuxiliaryCameraSelection(device))
            return;
        _lastCaptureCardName = device.Name;
        _lastCaptureCardDevicePath = device.DevicePath ?? "";
        ApplySelectedDevicePresentationState(device);
        // Selection-start is suppressed only while setting the device, and the previous value is
        // restored so a nested call keeps the caller's setting.
        bool previousSuppress = _suppressDeviceSelectionStart;
        _suppressDeviceSelectionStart = true;
        try { SetAutomaticallySelectedVideoDevice(device); }
        finally { _suppressDeviceSelectionStart = previousSuppress; }
        Logger.Log("VM", $"Recovery selected capture card '{device.Name}' reason='{reason}'");
        PnpTrace.Event("VM", "recovery.selected-card", $"name='{device.Name}' reason='{reason}'");
    }
}
