using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{

    /// <summary>
    /// The guide is shown until the "highlightGuideShown" preference becomes true.
    /// </summary>
    [ObservableProperty]
    private bool _showHighlightGuide = !AppSettingsService.PrefsGetBool("highlightGuideShown");

    [ObservableProperty]
    private bool _hlAudioEnabled = AppSettingsService.PrefsGetBool("hl_audio_enabled");

    [ObservableProperty]
    private bool _hlVisualEnabled = AppSettingsService.PrefsGetBool("hl_visual_enabled");

    [ObservableProperty]
    private bool _hlAutoSave = AppSettingsService.PrefsGetBool("hl_auto_save");

    partial void OnHlAutoSaveChanged(bool value)
    {
        AppSettingsService.PrefsSetBool("hl_auto_save", value);
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private bool _hlOcrEnabled = AppSettingsService.PrefsGetBool("hl_ocr_enabled");

    /// <summary>
    /// Defaults to 30 seconds when nothing is stored. The value is saved as a string and read back
    /// as an int, so the same key is used in both directions.
    /// </summary>
    [ObservableProperty]
    private int _hlCooldownSeconds = AppSettingsService.PrefsGetInt("hl_cooldown_sec", 30);

    /// <summary>
    /// Defaults to 120 seconds when nothing is stored.
    /// </summary>
    [ObservableProperty]
    private int _hlExtendSeconds = AppSettingsService.PrefsGetInt("hl_extend_sec", 120);

    partial void OnHlExtendSecondsChanged(int value)
    {
        AppSettingsService.PrefsSetString("hl_extend_sec", value.ToString());
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private int _previewScaleMode = AppSettingsService.PrefsGetInt("previewScaleMode", 1);

    [ObservableProperty]
    private int _hudPinMode = AppSettingsService.PrefsGetInt("hudPinMode", 0);

    partial void OnHudPinModeChanged(int value)
    {
        AppSettingsService.PrefsSetInt("hudPinMode", value);
        ApplyHudPinMode();
        // Pin mode 2 means pinned on top, so entering it turns always-on-top on as well. Other
        // modes leave IsAlwaysOnTop unchanged.
        if (value == 2)
        {
            IsAlwaysOnTop = true;
        }
    }

    /// <summary>
    /// Keeps always-on-top and pin mode 2 in step both ways. Setting HudPinMode here re-enters
    /// OnHudPinModeChanged, which can set IsAlwaysOnTop back to true; the generated setter ignores
    /// equal values, so the loop stops after one round.
    /// </summary>
    partial void OnIsAlwaysOnTopChanged(bool value)
    {
        if (value)
        {
            App.ShowHud();
            HudPinMode = 2; 
            App.CurrentPowerState = NativeEvents.PowerState.Pinned;
            App.PowerStateChanged?.Invoke();
        }
        else
        {
            App.CurrentPowerState = NativeEvents.PowerState.Off;
            App.PowerStateChanged?.Invoke();
            // Turning always-on-top off always resets the pin mode to 0, even if it was 1 before,
            // so the stored hudPinMode preference becomes 0 as well.
            HudPinMode = 0;
        }
        // Runs again after the pin mode change so the final state is applied even when the nested
        // handler did not fire because the pin mode was already the same.
        ApplyHudPinMode();
        
        // Every anchor edge is updated; the bottom edge is left out only when the overlay is fully
        // unpinned (not on top and pin mode 0).
        var hash = new System.Collections.Generic.HashSet<BlackHoleWindow.AnchorEdge>(BlackHoleWindow.AllEdges);
        if (!value && HudPinMode == 0)
        {
            hash.Remove(BlackHoleWindow.AnchorEdge.Bottom);
        }
        App.UpdateBlackHoles(hash);
    }

    [ObservableProperty]
    private bool _organizeMediaByDate = AppSettingsService.PrefsGetBool("organizeMediaByDate");

    /// <summary>
    /// The badge properties depend on this flag, ForceUpdate, IsDeprecated and LatestVersion, so
    /// each of them raises a change notice for the badge values.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _hasUpdate = false;

}
