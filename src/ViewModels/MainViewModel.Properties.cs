/*
 * Holds observable settings and status for the main view model. Most settings are read from saved
 * preferences when the model is built and written back whenever they change. The highlight
 * settings also push a config update to the sidecar after saving. HudPinMode and IsAlwaysOnTop
 * drive each other: pin mode 2 turns always-on-top on, and always-on-top sets pin mode back to 2
 * or 0. The update fields raise change notifications for the badge properties derived from them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    [ObservableProperty]
    private bool _isSignalSleeping;

    [ObservableProperty]
    private bool _showHighlightGuide = !AppSettingsService.PrefsGetBool("highlightGuideShown");

    [ObservableProperty]
    private int _highlightGuideStep = 0;

    [ObservableProperty]
    private bool _showFullscreenNudge;

    [ObservableProperty]
    private int _selectedLanguageIndex;

    [ObservableProperty]
    private bool _hlAudioEnabled = AppSettingsService.PrefsGetBool("hl_audio_enabled");

    /// <summary>
    /// The setting is saved before the sidecar is told, so a sidecar that reloads from preferences
    /// sees the new value.
    /// </summary>
    partial void OnHlAudioEnabledChanged(bool value)
    {
        AppSettingsService.PrefsSetBool("hl_audio_enabled", value);
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private bool _hlVisualEnabled = AppSettingsService.PrefsGetBool("hl_visual_enabled");

    partial void OnHlVisualEnabledChanged(bool value)
    {
        AppSettingsService.PrefsSetBool("hl_visual_enabled", value);
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private bool _hlAutoSave = AppSettingsService.PrefsGetBool("hl_auto_save");

    partial void OnHlAutoSaveChanged(bool value)
    {
        AppSettingsService.PrefsSetBool("hl_auto_save", value);
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private bool _hlOcrEnabled = AppSettingsService.PrefsGetBool("hl_ocr_enabled");

    partial void OnHlOcrEnabledChanged(bool value)
    {
        AppSettingsService.PrefsSetBool("hl_ocr_enabled", value);
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private int _hlCooldownSeconds = AppSettingsService.PrefsGetInt("hl_cooldown_sec", 30);

    partial void OnHlCooldownSecondsChanged(int value)
    {
        // The value is written as a string but read back through PrefsGetInt, which falls back to
        // 30 when nothing is stored.
        AppSettingsService.PrefsSetString("hl_cooldown_sec", value.ToString());
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private int _hlExtendSeconds = AppSettingsService.PrefsGetInt("hl_extend_sec", 120);

    partial void OnHlExtendSecondsChanged(int value)
    {
        AppSettingsService.PrefsSetString("hl_extend_sec", value.ToString());
        SendSidecarConfigUpdate();
    }

    [ObservableProperty]
    private int _hlExtendCountdown = 0;

    [ObservableProperty]
    private int _previewScaleMode = AppSettingsService.PrefsGetInt("previewScaleMode", 1);

    partial void OnPreviewScaleModeChanged(int value)
    {
        AppSettingsService.PrefsSetInt("previewScaleMode", value);
    }

    [ObservableProperty]
    private bool _isAlwaysOnTop = false;

    [ObservableProperty]
    private int _hudPinMode = AppSettingsService.PrefsGetInt("hudPinMode", 0);

    /// <summary>
    /// Pin mode 2 turns always-on-top on. Its handler sets HudPinMode to 2 again, which is no
    /// change, so no further callback fires.
    /// </summary>
    partial void OnHudPinModeChanged(int value)
    {
        AppSettingsService.PrefsSetInt("hudPinMode", value);
        ApplyHudPinMode();
        if (value == 2)
        {
            IsAlwaysOnTop = true;
        }
    }

    /// <summary>
    /// Turning this on shows the HUD and marks power state Pinned. Turning it off marks power state
    /// Off and resets pin mode to 0. Listeners of PowerStateChanged are notified in both cases.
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
            HudPinMode = 0;
        }
        // This may run a second time in one change, because assigning HudPinMode above can trigger
        // OnHudPinModeChanged, which also applies the mode.
        ApplyHudPinMode();
        
        var hash = new System.Collections.Generic.HashSet<BlackHoleWindow.AnchorEdge>(BlackHoleWindow.AllEdges);
        // When the value is false, HudPinMode was just set to 0, so in practice this tests only
        // !value. Example: turning always-on-top off updates black holes on every edge except
        // Bottom.
        if (!value && HudPinMode == 0)
        {
            hash.Remove(BlackHoleWindow.AnchorEdge.Bottom);
        }
        App.UpdateBlackHoles(hash);
    }

    [ObservableProperty]
    private bool _skipModeSwitchConfirm;

    [ObservableProperty]
    private bool _organizeMediaByDate = AppSettingsService.PrefsGetBool("organizeMediaByDate");

    partial void OnOrganizeMediaByDateChanged(bool value)
    {
        AppSettingsService.PrefsSetBool("organizeMediaByDate", value);
    }

    /// <summary>
    /// HasUpdateBadge and UpdateBadgeVersion are computed elsewhere. The attributes raise their
    /// change notifications whenever this field changes, so bindings re-read them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _hasUpdate = false;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private string _latestVersion;

    [ObservableProperty]
    private string _updateUrl;

    [ObservableProperty]
    private string _updateArtifactUrl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _forceUpdate;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _isDeprecated;

    [ObservableProperty]
    private string _updateMessage;

    [ObservableProperty]
    private string _updateReleaseNotes;

    [ObservableProperty]
    private bool _isUpdatePreviewMode;

    [ObservableProperty]
    private bool _isAutomaticUpdateCheckEnabled;

    /// <summary>
    /// This is forwarded to the static update service and is not saved in preferences here.
    /// </summary>
    partial void OnIsAutomaticUpdateCheckEnabledChanged(bool value)
    {
        AppUpdateService.IsAutomaticUpdateCheckEnabled = value;
    }

    [ObservableProperty]
    private string _updateSha256;

    [ObservableProperty]
    private long _updateSize;

    [ObservableProperty]
    private bool _isObsConflictWarningVisible;

    [ObservableProperty]
    private string _obsConflictWarningMessage;

    [ObservableProperty]
    private bool _isHardwareGiftPromptVisible;

}
