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

        /// <summary>
        /// A new version string refreshes only UpdateBadgeVersion, not HasUpdateBadge.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
        private string _latestVersion = string.Empty;

        [ObservableProperty]
        private string _updateUrl = string.Empty;

        [ObservableProperty]
        private string _updateArtifactUrl = string.Empty;

        [ObservableProperty]
        private string _updateMessage = string.Empty;

        [ObservableProperty]
        private string _updateReleaseNotes = string.Empty;

        [ObservableProperty]
        private string _updateSha256 = string.Empty;

        [ObservableProperty]
        private string _obsConflictWarningMessage = string.Empty;

        /// <summary>
        /// Replacing the whole collection raises a change notification, while adding or removing
        /// items is reported only by the collection's own events.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _availablePixelFormats = [];

        /// <summary>
        /// Starts at 200, a percentage, so 200 means double the level.
        /// </summary>
        [ObservableProperty]
        private int _monitorBoostPercent = 200;

        [ObservableProperty]
        private int _audioMonitorDelayMs;

        [ObservableProperty]
        private ObservableCollection<AudioRenderDeviceItem> _audioRenderDevices = [];

        /// <summary>
        /// Null when no output device is chosen.
        /// </summary>
        [ObservableProperty]
        private AudioRenderDeviceItem? _selectedAudioRenderDevice;
    }
}
