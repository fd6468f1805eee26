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

    public double BeautyStrength
    {
        // Smoothing is stored on a 0 to 0.6 scale and shown as 0 to 100, so a stored 0.21 reads as
        // 35 and a slider value of 50 writes 0.3. The setter multiplies by the same 0.006 so the
        // two directions stay inverse.
        get => _beautyRecipe.Smoothing / 0.006;
        set => SetBeautyField(value, 0, 100, recipe => recipe with
        {
            Smoothing = (float)value * 0.006f
        });
    }

    public double BeautyLift
    {
        get => _beautyRecipe.Lift * 100;
        set => SetBeautyField(value, 0, 100, recipe => recipe with { Lift = (float)value / 100f });
    }

    public double BeautyWarmth
    {
        get => _beautyRecipe.Warmth * 100;
        set => SetBeautyField(value, -100, 100, recipe => recipe with
        {
            Warmth = (float)value / 100f
        });
    }

    public double BeautyContrast
    {
        get => _beautyRecipe.Contrast * 100;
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
    /// When beauty is disabled or locked, a default recipe is returned instead of the saved one.
    /// The saved recipe is kept for when it becomes enabled again.
    /// </summary>
    internal PortraitBeautyRecipeV2 ActiveBeautyRecipe =>
        IsBeautyEnabled ? _beautyRecipe : new PortraitBeautyRecipeV2();

    private void InitializePortraitBeauty()
    {
        // Own the subscription before any asynchronous configuration can publish.
        _beautyInitialized = true;
        PortraitBeautyService.Instance.StatusChanged += OnPortraitBeautyStatusChanged;
        ConfigurePortraitBeauty();
    }

    private void DisposePortraitBeauty()
    {
        // The flag is cleared before unsubscribing so that callbacks already queued on the
        // dispatcher turn into no-ops.
        _beautyInitialized = false;
        PortraitBeautyService.Instance.StatusChanged -= OnPortraitBeautyStatusChanged;
        PortraitBeautyService.Instance.Deactivate(_captureService);
    }

    private static string LoadBeautyPresetId() =>
        PortraitBeautySettingsMigration.ResolvePresetId(
            LoadBeautyRecipe(),
            AppSettings.Instance.Get<string>("portraitBeauty.preset.v2", ""));

    private string FormatSystemUserDataClock(DateTimeOffset now, bool includeDate)
    {
        var languages = Windows.System.UserProfile.GlobalizationPreferences.Languages.ToArray();
        var region = Windows.System.UserProfile.GlobalizationPreferences.HomeGeographicRegion;
        var calendar = Windows.System.UserProfile.GlobalizationPreferences.Calendars[0];
        var clock = Windows.System.UserProfile.GlobalizationPreferences.Clocks[0];
        // The cache key joins every globalization input with NUL separators so that different
        // splits cannot produce the same key. Changing any one of them builds a new formatter.
        var signature = string.Join("\0", languages) + "\0" + region + "\0" +
            calendar + "\0" + clock;
        if (_userDataClockFormatters.TryGetValue(includeDate, out var cached) &&
            cached.Signature == signature)
            return cached.Formatter.Format(now);

        var formatter = new DateTimeFormatter(
            includeDate ? "shortdate shorttime" : "shorttime",
            languages, region, calendar, clock);
        // One cached formatter is kept for each includeDate value.
        _userDataClockFormatters[includeDate] = (signature, formatter);
        return formatter.Format(now);
    }

    private void RequestNativeProcessRestart(string reason, string deviceName = null)
    {
        Logger.Log("VM", $"Native capture recovery requires process restart: {reason}");
        try
        {
            var dispatcher = _dispatcherQueue;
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

        void PublishNativeProcessRestartRequired()
        {
            // A queued publish can run after the user-data state has been disposed, and it then
            // skips updating the UI.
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
    /// A stall needs at least one frame to have arrived, since MinValue means no frame yet, along
    /// with at least 2 seconds without one while capture still reports running. A device that never
    /// produced a frame does not count as stalled.
    /// </summary>
    private bool HasExplicitCaptureStall =>
        IsDeviceDisconnected && _captureService.IsCapturing &&
        _captureService.LastVideoFrameTime != DateTime.MinValue &&
        (DateTime.UtcNow - _captureService.LastVideoFrameTime) >= TimeSpan.FromSeconds(2);
}
