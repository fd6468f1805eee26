/*
 * Declares MainViewModel's settings and update-state fields as CommunityToolkit observable fields,
 * from which the source generator makes public properties that raise PropertyChanged when set. The
 * update fields that drive the badge also raise change notifications for HasUpdateBadge and
 * UpdateBadgeVersion, so bound views recompute them whenever an input changes. The defaults set
 * here apply until other code assigns the properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Models;
using SelvoNor.Services;
using System;
using System.Collections.ObjectModel;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        [ObservableProperty]
        private bool _hlAutoSliceEnabled;

        [ObservableProperty]
        private bool _hlOcrEnabled;

        /// <summary>
        /// This default and those of PreviewScaleMode and MonitorBoostPercent are assigned straight
        /// to the fields, so no change notification fires for them at construction.
        /// </summary>
        [ObservableProperty]
        private int _hlCooldownSeconds = 2;

        [ObservableProperty]
        private int _hlExtendSeconds;

        [ObservableProperty]
        private int _hlExtendCountdown;

        [ObservableProperty]
        private int _previewScaleMode = 1;

        [ObservableProperty]
        private bool _isAlwaysOnTop;

        [ObservableProperty]
        private int _hudPinMode;

        [ObservableProperty]
        private bool _skipModeSwitchConfirm;

        [ObservableProperty]
        private bool _organizeMediaByDate;

        /// <summary>
        /// Changing this, ForceUpdate or IsDeprecated notifies both badge properties, since each
        /// one feeds them; LatestVersion notifies only UpdateBadgeVersion.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
        [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
        private bool _hasUpdate;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
        private string _latestVersion = string.Empty;

        [ObservableProperty]
        private string _updateUrl = string.Empty;

        [ObservableProperty]
        private string _updateArtifactUrl = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
        [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
        private bool _forceUpdate;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
        [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
        private bool _isDeprecated;

        [ObservableProperty]
        private string _updateMessage = string.Empty;

        [ObservableProperty]
        private string _updateReleaseNotes = string.Empty;

        [ObservableProperty]
        private bool _isUpdatePreviewMode;

        [ObservableProperty]
        private bool _isAutomaticUpdateCheckEnabled;

        [ObservableProperty]
        private string _updateSha256 = string.Empty;

        [ObservableProperty]
        private long _updateSize;

        [ObservableProperty]
        private bool _isObsConflictWarningVisible;

        [ObservableProperty]
        private string _obsConflictWarningMessage = string.Empty;

        [ObservableProperty]
        private bool _isHardwareGiftPromptVisible;

        /// <summary>
        /// Starts as an empty collection rather than null, so bindings and code that add items work
        /// before any list is loaded; AudioRenderDevices does the same.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _availablePixelFormats = [];

        /// <summary>
        /// The initializer calls the static GetDefaultPixelFormat because field initializers cannot
        /// use instance members.
        /// </summary>
        [ObservableProperty]
        private string? _selectedPixelFormat = GetDefaultPixelFormat();

        [ObservableProperty]
        private int _monitorBoostPercent = 200;

        [ObservableProperty]
        private int _audioMonitorDelayMs;

        [ObservableProperty]
        private ObservableCollection<AudioRenderDeviceItem> _audioRenderDevices = [];

        /// <summary>
        /// Not initialized, so it stays null until a device is assigned.
        /// </summary>
        [ObservableProperty]
        private AudioRenderDeviceItem? _selectedAudioRenderDevice;
    }
}
