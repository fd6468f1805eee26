/*
 * Keeps two observable lists of video and audio capture devices. At startup they are filled by
 * DirectShow, then Media Foundation, then an asynchronous WinRT pass that either puts WinRT IDs on
 * existing entries or adds new ones. WinRT device watchers then keep the lists current on
 * hot-plug. A refresh enumerates DirectShow and Media Foundation again into private lists on a
 * worker thread and reconciles them into the shared collections through the main window's
 * dispatcher, under deadlines that throw a restart-required exception. An epoch counter (raised
 * when a refresh begins), a generation counter (raised when it synchronizes) and two in-progress
 * flags let queued WinRT work and watcher callbacks see that a refresh has superseded them and
 * drop their changes. Separate lookups resolve a video device to its DirectShow path, one of them
 * through a time-bounded single-flight.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;
using CvsInterop;
using SelvoNor.CoreLogic;
using Vortice.MediaFoundation;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Studio;

namespace SelvoNor.Services;

/// <summary>
/// The shared collections are mutated in place, never replaced, so UI bindings and selected items
/// survive a refresh. After startup, most mutations are marshalled onto the main window's
/// dispatcher queue.
/// </summary>
public sealed class DeviceWatcherService : IDisposable
{
    /// <summary>
    /// Startup enumeration adds to these collections directly on the caller's thread. Later changes
    /// come from watcher callbacks, the WinRT pass, AddDeviceOnUI and SyncDevices.
    /// </summary>
    public ObservableCollection<CaptureDevice> VideoDevices { get; } = new();
    public ObservableCollection<CaptureDevice> AudioDevices { get; } = new();

    /// <summary>
    /// Raised after a non-stale WinRT pass finishes, after each watcher merge, add or removal,
    /// after an add made by a dispatched AddDeviceOnUI work item, and after each successful refresh
    /// sync. Startup DirectShow and Media Foundation enumeration never raise it.
    /// </summary>
    public event EventHandler? DevicesChanged;
    /// <summary>
    /// Has one permit, so RefreshDevicesAsync calls run one at a time. The permit is held until the
    /// follow-up WinRT pass has been started or scheduled.
    /// </summary>
    private readonly SemaphoreSlim _refreshInvocationGate = new(1, 1);
    /// <summary>
    /// If worker enumeration exceeds 8 seconds, or UI synchronization exceeds 5 seconds,
    /// RefreshDevicesCoreAsync throws NativeRestartRequiredException instead of waiting longer.
    /// </summary>
    private static readonly TimeSpan RefreshEnumerationTimeout = TimeSpan.FromSeconds(8);
    private static readonly TimeSpan RefreshSynchronizationTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Static, so every instance of the service shares it. FindDirectShowVideoPathAsync passes it
    /// an identity key, a resolver delegate, a timeout and a cancellation token.
    /// </summary>
    private static readonly DirectShowHydrationSingleFlight VideoHydration = new();

    /// <summary>
    /// Convert a capture device record to the stable identity required by pure matching policy.
    /// </summary>
    private static CaptureDeviceIdentity ToCaptureDeviceIdentity(SelvoNor.Models.CaptureDevice device) =>
        new(device.Name, device.IsCaptureCard, device.DevicePath, device.WinRTDeviceId, device.Id);

    /// <summary>
    /// Monotonic snapshot token incremented each time a refresh has synchronized
    /// the shared collections. UI-dispatched work compares against it so that
    /// work queued under an older snapshot does not publish over a newer one.
    /// </summary>
    public long RefreshGeneration => Interlocked.Read(ref _refreshGeneration);

    /// <summary>
    /// Raised at the start of every RefreshDevicesAsync call, before any enumeration. A refresh
    /// that fails never raises the generation, but it still changes the epoch, so work snapshotted
    /// before it still counts as stale.
    /// </summary>
    private long RefreshEpoch => Interlocked.Read(ref _refreshEpoch);

    /// <summary>
    /// True while the worker enumeration runs or while RefreshDevicesCoreAsync is in progress. The
    /// enumeration flag is cleared in the worker's own finally, so after a timeout it stays set
    /// until the hung native call returns.
    /// </summary>
    private bool IsRefreshActive =>
        Volatile.Read(ref _refreshEnumerationInProgress) != 0
        || Volatile.Read(ref _refreshSynchronizationInProgress) != 0;

    // Common words in device names that shouldn't count as "fuzzy" matches
    private static readonly System.Collections.Generic.HashSet<string> GenericDeviceWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "video", "audio", "capture", "device", "input", "output", "card",
        "usb", "digital", "interface", "controller", "adapter", "converter",
        "hub", "port", "stream", "media", "source"
    };

    /// <summary>
    /// Both watchers stay null if CreateWatcher throws, and Dispose checks for null before
    /// unsubscribing.
    /// </summary>
    private DeviceWatcher? _videoWatcher;
    private DeviceWatcher? _audioWatcher;
    /// <summary>
    /// Set only when MFStartup succeeds. It gates both Media Foundation enumeration paths and the
    /// MFShutdown in Dispose.
    /// </summary>
    private bool _mfInitialized = false;
    /// <summary>
    /// These 64-bit counters are read through Interlocked.Read and changed through
    /// Interlocked.Increment, so reads from watcher threads never see a torn value.
    /// </summary>
    private long _refreshGeneration;
    private long _refreshEpoch;
    /// <summary>
    /// Kept as ints rather than bools so Interlocked.Increment and Decrement can manage them; any
    /// nonzero value means active.
    /// </summary>
    private int _refreshEnumerationInProgress;
    private int _refreshSynchronizationInProgress;

    /// <summary>
    /// The order matters. DirectShow runs first, so its entries, which carry device paths, are
    /// already present when Media Foundation skips names DirectShow has listed. WinRT then merges
    /// its IDs onto both. DirectShow and Media Foundation run synchronously on the caller's thread.
    /// </summary>
    public void Start()
    {
        // Initialized before any refresh can record enumeration latency through
        // LifecycleLatencyDiagnostics.
        LifecycleLatencyDiagnostics.Initialize();
        Logger.Log("Device", "╔══════════════════════════════════════════════╗");
        Logger.Log("Device", "║   DeviceWatcher — Starting device enumeration ║");
        Logger.Log("Device", "╚══════════════════════════════════════════════╝");

        // Primary path: DirectShow enumeration
        EnumerateDirectShowDevices();

        // Media Foundation path (fallback/supplement)
        try
        {
            // If startup fails, _mfInitialized stays false. EnumerateMFDevices then returns at
            // once and Dispose skips MFShutdown.
            MediaFactory.MFStartup();
            _mfInitialized = true;
            Logger.Log("MF", "Media Foundation initialized");
        }
        catch (Exception ex)
        {
            Logger.Log("MF", $"Init failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }

        // Only names DirectShow has not already listed are added here, so for most devices this
        // pass adds nothing.
        EnumerateMFDevices();

        // Secondary path: WinRT DeviceInformation — merges WinRT IDs onto existing
        // devices by VID/PID or matching identity, otherwise adds new entries.
        _ = EnumerateWinRTDevicesAsync();

        // Non-blocking watchers for hot-plug detection. Shared mutations are
        // dispatched to the UI thread and ignored while a refresh is active.
        StartWinRTWatchers();

        // EnumerateWinRTDevicesAsync is not awaited and yields at its first FindAllAsync, so these
        // counts may not yet include WinRT-only devices.
        Logger.Log("Summary", $"Video: {VideoDevices.Count}, Audio: {AudioDevices.Count}");
    }

    /// <summary>
    /// Video and audio are wrapped in separate try blocks, so a video enumeration failure still
    /// lets audio be listed. Results go straight into the shared collections.
    /// </summary>
    private void EnumerateDirectShowDevices()
    {
        try
        {
            // Called without includeStudio, unlike the refresh, removal-fallback and
            // refresh-snapshot paths, which pass includeStudio: true.
            var videoDevices = DirectShowInterop.EnumVideoDevices();
            // idx counts every native entry, skipped duplicates included, so a synthetic Id
            // reflects the entry's position in the DirectShow list. For example, a third entry
            // named Cam with no path gets DShow_Video_2_Cam.
            var idx = 0;
            foreach (var ds in videoDevices)
            {
                // Dedup key: DevicePath, with the friendly name as fallback.
                if (!string.IsNullOrEmpty(ds.DevicePath)
                    ? VideoDevices.Any(d => d.DevicePath == ds.DevicePath)
                    : VideoDevices.Any(d => d.Name == ds.FriendlyName))
                { idx++; continue; }

                var device = new CaptureDevice
                {
                    Id = ds.DevicePath ?? $"DShow_Video_{idx}_{ds.FriendlyName}",
                    Name = ds.FriendlyName,
                    DeviceType = CaptureDeviceType.Video,
                    IsExternal = true,
                    DevicePath = ds.DevicePath,
                    EnumerationSource = DeviceEnumerationSource.DirectShow,
                };

                // AddDevice applies the identity policy on top of the path-or-name check above. An
                // entry the policy considers the same device is also dropped.
                AddDevice(device, VideoDevices);
                idx++;
            }
        }
        catch (Exception ex)
        {
            Logger.Log("DShow", $"Video enumeration exception: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }

        try
        {
            // Mirrors the video loop, with its own index counter and DShow_Audio_ synthetic Ids.
            var audioDevices = DirectShowInterop.EnumAudioDevices();
            var idx = 0;
            foreach (var ds in audioDevices)
            {
                if (!string.IsNullOrEmpty(ds.DevicePath)
                    ? AudioDevices.Any(d => d.DevicePath == ds.DevicePath)
                    : AudioDevices.Any(d => d.Name == ds.FriendlyName))
                { idx++; continue; }

                var device = new CaptureDevice
                {
                    Id = ds.DevicePath ?? $"DShow_Audio_{idx}_{ds.FriendlyName}",
                    Name = ds.FriendlyName,
                    DeviceType = CaptureDeviceType.Audio,
                    IsExternal = true,
                    DevicePath = ds.DevicePath,
                    EnumerationSource = DeviceEnumerationSource.DirectShow,
                };

                AddDevice(device, AudioDevices);
                idx++;
            }
        }
        catch (Exception ex)
        {
            Logger.Log("DShow", $"Audio enumeration exception: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Called only from Start. It adds only video and audio names not already present, which is
    /// exact, case-sensitive ordinal string equality.
    /// </summary>
    private void EnumerateMFDevices()
    {
        if (!_mfInitialized) return;

        try
        {
            Logger.Log("MF", "Enumerating video capture devices...");
            // The using declaration disposes the activation collection when this try block exits,
            // including after a per-item failure.
            using var collection = MediaFactory.MFEnumVideoDeviceSources();
            // i is recorded as MFActivateIndex. It is advanced on the own-device skip, the
            // duplicate skip, after an add, and after a per-item exception, so it stays equal to
            // the activation's position in the Media Foundation collection.
            var i = 0;
            foreach (var activate in collection)
            {
                try
                {
                    var name = activate.FriendlyName ?? "Unknown Device";
                    // Drops the studio's own virtual camera, so its output is never offered back
                    // as a capture source.
                    if (StudioVirtualCamera.IsOwnDevice(name))
                    {
                        i++;
                        continue;
                    }
                    Logger.Log("MF", $"Video: {name}");
                    // Skip names already listed by DirectShow
                    if (VideoDevices.Any(d => d.Name == name))
                    {
                        i++;
                        continue;
                    }

                    // For example, activation index 1 named Cam becomes MF_Video_1_Cam.
                    var device = new CaptureDevice
                    {
                        Id = $"MF_Video_{i}_{name}",
                        Name = name,
                        DeviceType = CaptureDeviceType.Video,
                        IsExternal = true,
                        MFActivateIndex = i,
                        EnumerationSource = DeviceEnumerationSource.MediaFoundation,
                    };

                    AddDevice(device, VideoDevices);
                }
                catch (Exception ex)
                {
                    Logger.Log("MF", $"Failed: {ex.Message}");
                }
                i++;
            }
            Logger.Log("MF", $"Found {i} video device(s)");
        }
        catch (Exception ex)
        {
            Logger.Log("MF", $"Video enumeration failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }

        try
        {
            Logger.Log("MF", "Enumerating audio capture devices...");
            using var collection = MediaFactory.MFEnumAudioDeviceSources();
            var i = 0;
            foreach (var activate in collection)
            {
                try
                {
                    // Audio entries carry no activation index, and the name check above keeps
                    // MF_Audio_ Ids unique within the collection.
                    var name = activate.FriendlyName ?? "Unknown Audio";
                    Logger.Log("MF", $"Audio: {name}");
                    // Skip names already listed by DirectShow
                    if (AudioDevices.Any(d => d.Name == name)) continue;

                    var device = new CaptureDevice
                    {
                        Id = $"MF_Audio_{name}",
                        Name = name,
                        DeviceType = CaptureDeviceType.Audio,
                        IsExternal = true,
                        EnumerationSource = DeviceEnumerationSource.MediaFoundation,
                    };

                    AddDevice(device, AudioDevices);
                }
                catch (Exception ex)
                {
                    Logger.Log("MF", $"Failed: {ex.Message}");
                }
                i++;
            }
        }
        catch (Exception ex)
        {
            Logger.Log("MF", $"Audio enumeration failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Runs from Start as fire-and-forget, and again after each completed refresh. If a refresh is
    /// active, it returns before touching the collections or raising DevicesChanged.
    /// </summary>
    private async Task EnumerateWinRTDevicesAsync()
    {
        if (IsRefreshActive)
        {
            PnpTrace.Event("WinRT", "enumeration-deferred", "refresh-enumeration-active");
            Logger.Log("WinRT",
                "Deferring WinRT enumeration while DShow/MF refresh is active");
            return;
        }

        // Snapshot the refresh that owns this enumeration. A newer refresh invalidates
        // this pass before and after every awaited device enumeration, preventing any
        // stale WinRT result from publishing after a refresh.
        var enumerationGeneration = RefreshGeneration;
        // Two snapshots are taken. A changed generation means a refresh synchronized in the
        // meantime. A changed epoch means a refresh began, even one that later failed.
        var enumerationEpoch = RefreshEpoch;

        // ── Video capture devices — WinRT merges, only absent name as fallback ──
        try
        {
            // Awaited without ConfigureAwait(false). When started on the UI thread, as
            // StartWinRTEnumerationAfterRefresh arranges, the merge below resumes there.
            var videoResult = await DeviceInformation.FindAllAsync(
                MediaDevice.GetVideoCaptureSelector());

            // This first staleness check discards the whole video result when a refresh began or
            // synchronized while FindAllAsync was pending.
            if (IsRefreshActive
                || RefreshGeneration != enumerationGeneration
                || RefreshEpoch != enumerationEpoch)
            {
                PnpTrace.Event("WinRT", "enumeration-deferred", "enumeration-deferred-refresh-video-result");
                Logger.Log("WinRT",
                    "Discarding stale WinRT video result because refresh enumeration is active");
                return;
            }

            Logger.Log("WinRT", $"Video enumeration found {videoResult.Count} devices");
            foreach (var info in videoResult)
            {
                // Own virtual camera — never show our own loopback in source dropdowns
                // (adding it would feed our own output back in, a feedback loop).
                if (StudioVirtualCamera.IsOwnDevice(info.Name)) continue;

                // Re-checked before each entry, so a refresh that starts on another thread
                // part-way through the loop stops further merges.
                if (IsRefreshActive
                    || RefreshGeneration != enumerationGeneration
                    || RefreshEpoch != enumerationEpoch)
                {
                    PnpTrace.Event("WinRT", "enumeration-deferred", "enumeration-deferred-refresh-video-merge");
                    Logger.Log("WinRT",
                        "Stopping WinRT video merge because a newer refresh is authoritative");
                    return;
                }

                Logger.Log("WinRT", $"Video: {info.Name} (Id: {info.Id})");

                // A VID/PID match needs the existing entry to have a DevicePath, both strings to
                // yield the same VID_…PID_ substring, and the entry to have no WinRT ID or this
                // same one. Without the last condition, one entry could be claimed by two
                // different WinRT devices.
                var existingByVidPid = VideoDevices.FirstOrDefault(d =>
                    !string.IsNullOrEmpty(d.DevicePath) && HasMatchingVidPid(d.DevicePath, info.Id)
                    && (d.WinRTDeviceId == null || d.WinRTDeviceId == info.Id));
                // CanMergeWinRtIdentity accepts only entries without a WinRT ID, and it leaves the
                // same-device decision to CaptureDeviceIdentityPolicy.
                var existingByName = existingByVidPid ?? VideoDevices.FirstOrDefault(d =>
                    CanMergeWinRtIdentity(d, info.Name, info.Id));

                if (existingByName != null)
                {
                    // The merge mutates the entry in place, without dispatching and without
                    // raising DevicesChanged. The pass raises a single notification once both
                    // merges finish.
                    existingByName.WinRTDeviceId = info.Id;
                    existingByName.IsBuiltInBySystem = IsBuiltInByEnclosure(info);
                    Logger.Log("WinRT", $"→ Merged WinRT ID onto '{existingByName.Name}' " +
                        $"(WinRT: '{info.Name}', builtIn={existingByName.IsBuiltInBySystem}, " +
                        $"VID/PID match={!string.IsNullOrEmpty(existingByName.DevicePath)})");
                }
                else if (!VideoDevices.Any(d => d.Id == info.Id))
                {
                    // Reached only when no entry already has this Id. Built-in status comes from
                    // the enclosure panel, and IsExternal is its inverse.
                    var builtIn = IsBuiltInByEnclosure(info);
                    var device = new CaptureDevice
                    {
                        Id = info.Id,
                        Name = info.Name,
                        DeviceType = CaptureDeviceType.Video,
                        IsExternal = !builtIn,
                        IsBuiltInBySystem = builtIn,
                        WinRTDeviceId = info.Id,
                        EnumerationSource = DeviceEnumerationSource.WinRT,
                    };

                    // Marshal the add onto the UI thread; it is dropped if a newer
                    // refresh owns the collections, and skipped if an identical
                    // device is already listed.
                    AddDeviceOnUI(device, VideoDevices);
                    // NO auto-switch here — see OnVideoDeviceAdded for rationale.
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("WinRT", $"Video enumeration failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }

        // ── Audio capture devices — WinRT merges, mirrors the video branch ──
        try
        {
            // Unlike the video branch, no own-virtual-camera filter is applied to audio entries.
            var audioResult = await DeviceInformation.FindAllAsync(
                MediaDevice.GetAudioCaptureSelector());
            if (IsRefreshActive
                || RefreshGeneration != enumerationGeneration
                || RefreshEpoch != enumerationEpoch)
            {
                PnpTrace.Event("WinRT", "enumeration-deferred", "enumeration-deferred-refresh-audio-result");
                Logger.Log("WinRT",
                    "Discarding stale WinRT audio result because refresh enumeration is active");
                return;
            }

            Logger.Log("WinRT", $"Audio enumeration found {audioResult.Count} devices");
            foreach (var info in audioResult)
            {
                if (IsRefreshActive
                    || RefreshGeneration != enumerationGeneration
                    || RefreshEpoch != enumerationEpoch)
                {
                    PnpTrace.Event("WinRT", "enumeration-deferred", "enumeration-deferred-refresh-audio-merge");
                    Logger.Log("WinRT",
                        "Stopping WinRT audio merge because a newer refresh is authoritative");
                    return;
                }

                // The same VID/PID-then-identity matching as the video branch, applied to
                // AudioDevices.
                var existingByVidPid = AudioDevices.FirstOrDefault(d =>
                    !string.IsNullOrEmpty(d.DevicePath) && HasMatchingVidPid(d.DevicePath, info.Id)
                    && (d.WinRTDeviceId == null || d.WinRTDeviceId == info.Id));
                var existingByName = existingByVidPid ?? AudioDevices.FirstOrDefault(d =>
                    CanMergeWinRtIdentity(d, info.Name, info.Id));

                if (existingByName != null)
                {
                    existingByName.WinRTDeviceId = info.Id;
                    existingByName.IsBuiltInBySystem = IsBuiltInByEnclosure(info);
                }
                else if (!AudioDevices.Any(d => d.Id == info.Id))
                {
                    var builtIn = IsBuiltInByEnclosure(info);
                    var device = new CaptureDevice
                    {
                        Id = info.Id,
                        Name = info.Name,
                        DeviceType = CaptureDeviceType.Audio,
                        IsExternal = !builtIn,
                        IsBuiltInBySystem = builtIn,
                        WinRTDeviceId = info.Id,
                        EnumerationSource = DeviceEnumerationSource.WinRT,
                    };

                    // Same marshal as the video branch above.
                    AddDeviceOnUI(device, AudioDevices);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("WinRT", $"Audio enumeration failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }

        // Fire AFTER both merges complete
        if (IsRefreshActive
            || RefreshGeneration != enumerationGeneration
            || RefreshEpoch != enumerationEpoch)
        {
            PnpTrace.Event("WinRT", "enumeration-deferred", "enumeration-deferred-refresh-completion");
            Logger.Log("WinRT",
                "Suppressing stale WinRT DevicesChanged notification while refresh is active");
            return;
        }

        // Raised once both merges finish, even if one branch threw and was logged, provided no
        // refresh has superseded this pass.
        DevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Each watcher is created and started in its own try block, so a video watcher failure does
    /// not prevent the audio watcher from running.
    /// </summary>
    private void StartWinRTWatchers()
    {
        // VideoCapture watcher — hot-plug detection for video cards
        try
        {
            // Once started, a WinRT DeviceWatcher also reports already-present devices through
            // Added. The Added handlers must therefore merge with entries from startup enumeration
            // rather than duplicate them.
            _videoWatcher = DeviceInformation.CreateWatcher(DeviceClass.VideoCapture);
            _videoWatcher.Added += OnVideoDeviceAdded;
            _videoWatcher.Removed += OnVideoDeviceRemoved;
            _videoWatcher.Updated += OnVideoDeviceUpdated;
            _videoWatcher.Start();
        }
        catch (Exception ex) { Logger.Log("WinRT", $"VideoCapture watcher failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { } }

        // AudioCapture watcher
        try
        {
            _audioWatcher = DeviceInformation.CreateWatcher(DeviceClass.AudioCapture);
            _audioWatcher.Added += OnAudioDeviceAdded;
            _audioWatcher.Removed += OnAudioDeviceRemoved;
            _audioWatcher.Updated += OnAudioDeviceUpdated;
            _audioWatcher.Start();
        }
        catch (Exception ex) { Logger.Log("WinRT", $"AudioCapture watcher failed: {ex.Message}");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { } }
    }

    // ── Watcher callbacks — hot-plug device detection ──

    private void OnVideoDeviceAdded(DeviceWatcher sender, DeviceInformation info)
    {
        // Studio's own virtual camera is not a capture source. Do not let
        // device hot-plug re-add it to the picker after startup findings are
        // stripped.
        if (StudioVirtualCamera.IsOwnDevice(info.Name))
        {
            // Returns before tracing or snapshotting, so own-device arrivals leave no trace event.
            return;
        }

        PnpTrace.Event("DeviceWatcher", "OnVideoDeviceAdded.enter",
            $"name='{info.Name}' id={Truncate(info.Id, 60)}");
        // Computed on the callback thread from the DeviceInformation, before any dispatch.
        var builtIn = IsBuiltInByEnclosure(info);
        // Snapshotted when the event arrives, not when Apply runs. A refresh that starts or
        // synchronizes while the work item is queued therefore makes it stale.
        var callbackGeneration = RefreshGeneration;
        var callbackEpoch = RefreshEpoch;

        // Can arrive on a WinRT thread; dispatch to the UI thread before mutating
        // VideoDevices and publishing the shared DevicesChanged event.
        var dispatcherQueue = App.MainWindow?.DispatcherQueue;
        // Already on the UI thread, so Apply runs inline and the event sees the collection
        // immediately.
        if (dispatcherQueue?.HasThreadAccess == true)
        {
            Apply();
            return;
        }

        // A missing main window gives a null queue, and `!= true` treats that the same as a
        // refused enqueue: the arrival is logged and dropped.
        if (dispatcherQueue?.TryEnqueue(Apply) != true)
        {
            Logger.Log("WinRT", $"Video add dropped without UI dispatcher: '{info.Name}'");
        }

        void Apply()
        {
            // This check runs on the UI thread at execution time, comparing against the
            // arrival-time snapshot.
            if (IsRefreshActive
                || RefreshGeneration != callbackGeneration
                || RefreshEpoch != callbackEpoch)
            {
                // A refresh owns these collections now; never let this older
                // WinRT event retain or republish a stale identity.
                return;
            }

            // Match by VID/PID from DevicePath (DShow devices have USB paths)
            var existing = VideoDevices.FirstOrDefault(d =>
                !string.IsNullOrEmpty(d.DevicePath) &&
                HasMatchingVidPid(d.DevicePath, info.Id) &&
                (d.WinRTDeviceId == null || d.WinRTDeviceId == info.Id)) ??
                VideoDevices.FirstOrDefault(d =>
                    CanMergeWinRtIdentity(d, info.Name, info.Id));

	            if (existing != null)
	            {
	                // Re-checks the staleness condition immediately before the matched entry is
	                // mutated.
	                if (IsRefreshActive
	                    || RefreshGeneration != callbackGeneration
	                    || RefreshEpoch != callbackEpoch)
	                {
	                    PnpTrace.Event("DeviceWatcher", "OnVideoDeviceAdded.merge-deferred-refresh",
	                        "queued WinRT merge belongs to an older refresh generation");
	                    Logger.Log("WinRT", "Discarding queued video WinRT merge while refresh snapshot is authoritative");
	                    return;
	                }

                // The matched entry either had no WinRT ID or already had this one, so the
                // overwrite never reassigns an ID that belongs to another device.
                existing.WinRTDeviceId = info.Id;
                existing.IsBuiltInBySystem = builtIn;
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event("DeviceWatcher", "OnVideoDeviceAdded.merged",
                    $"onto='{existing.Name}' builtIn={builtIn}");
                Logger.Log("WinRT", $"Merged WinRT ID onto '{existing.Name}' " +
                    $"(WinRT name: '{info.Name}', builtIn={builtIn})");
                // NO auto-switch here — plugging in a capture card (e.g. to
                // run setup) is not a request to switch sources. The user picks
                // their source once and it stays selected.
            }
            else if (!VideoDevices.Any(d => d.Id == info.Id || d.WinRTDeviceId == info.Id))
            {
                // Deduplicated against both Id and WinRTDeviceId, a stricter test than the WinRT
                // pass's Id-only check. An entry that merged this WinRT ID earlier therefore
                // blocks a duplicate.
                VideoDevices.Add(new CaptureDevice
                {
                    Id = info.Id,
                    Name = info.Name,
                    DeviceType = CaptureDeviceType.Video,
                    IsExternal = !builtIn,
                    IsBuiltInBySystem = builtIn,
                    WinRTDeviceId = info.Id,
                    EnumerationSource = DeviceEnumerationSource.WinRT,
                });
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event("DeviceWatcher", "OnVideoDeviceAdded.new",
                    $"name='{info.Name}' builtIn={builtIn}");
                // NO auto-switch on new-device add — see merge branch above for rationale.
            }
            else
            {
                // Neither a merge candidate nor a new device, so the collection and DevicesChanged
                // are left untouched.
                PnpTrace.Event("DeviceWatcher", "OnVideoDeviceAdded.dup-skip", $"name='{info.Name}'");
            }
        }
    }

    /// <summary>
    /// Case-insensitive fuzzy name match: the names are equal, either contains
    /// the other, or they share a distinctive token (length ≥ 4, not a generic
    /// device word).
    /// </summary>
    private static bool FuzzyNameMatch(string a, string b)
    {
        // A null or empty name never matches anything, including another empty name.
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;

        // Exact or containment match, case-insensitively. Covers names where one
        // source appends a parenthesized suffix the other doesn't.
        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return true;
        // Containment runs both ways. For example, Zeta Cam matches Zeta Cam (USB) whichever side
        // carries the suffix.
        if (a.Contains(b, StringComparison.OrdinalIgnoreCase) ||
            b.Contains(a, StringComparison.OrdinalIgnoreCase)) return true;

        // Fallback: distinctive word overlap (alphanumeric tokens, length ≥ 4).
        // Filters out common words like "Video", "Audio" that would match everything.
        var ta = a.ToLowerInvariant().Split(new[] { ' ', '-', '_', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
        // Only a's tokens are searched for, as substrings, within b. For example, a = Zeta Video
        // Input gives tokens zeta, video, input. Video and input are generic, and zeta is found in
        // USB Zeta Device, so the result is true. A substring hit such as zeta inside Zetabyte
        // also counts.
        return ta.Where(w => w.Length >= 4 && !GenericDeviceWords.Contains(w))
                 .Any(w => b.Contains(w, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Yields false when EnclosureLocation is null or reports Panel.Unknown, and true for any known
    /// panel such as Front or Back.
    /// </summary>
    private static bool IsBuiltInByEnclosure(DeviceInformation info)
        => info.EnclosureLocation is { Panel: not Windows.Devices.Enumeration.Panel.Unknown };

    /// <summary>
    /// Both strings must yield a VID/PID substring. Otherwise the result is false, even when both
    /// are null.
    /// </summary>
    private static bool HasMatchingVidPid(string path1, string path2)
    {
        var vidPid1 = ExtractVidPid(path1);
        var vidPid2 = ExtractVidPid(path2);
        return vidPid1 != null && vidPid2 != null &&
               vidPid1.Equals(vidPid2, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The incoming side has no DevicePath, and its id is passed as both the WinRT ID and the Id.
    /// HasSameKnownVidPid calls this before comparing resolved IDs.
    /// </summary>
    private static bool HasKnownVidPidConflict(CaptureDevice existing, string incomingId)
        => CaptureDeviceIdentityPolicy.HasKnownVidPidConflict(
            existing.DevicePath,
            existing.WinRTDeviceId,
            existing.Id,
            null,
            incomingId,
            incomingId);

    /// <summary>
    /// Flattens both records into the policy's field-wise overload. AddDevice, AddDeviceOnUI and
    /// SyncDevices all decide duplicates through it.
    /// </summary>
    private static bool IsSameCaptureDevice(CaptureDevice first, CaptureDevice second)
        => CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
            first.Name,
            first.IsCaptureCard,
            first.DevicePath,
            first.WinRTDeviceId,
            first.Id,
            second.Name,
            second.IsCaptureCard,
            second.DevicePath,
            second.WinRTDeviceId,
            second.Id);

    /// <summary>
    /// Only entries that have no WinRT ID can accept one. The incoming side borrows the existing
    /// entry's IsCaptureCard flag, so that flag alone cannot make the policy reject the pair.
    /// </summary>
    private static bool CanMergeWinRtIdentity(CaptureDevice existing, string incomingName, string incomingId)
        => existing.WinRTDeviceId == null
           && CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
               existing.Name,
               existing.IsCaptureCard,
               existing.DevicePath,
               existing.WinRTDeviceId,
               existing.Id,
               incomingName,
               existing.IsCaptureCard,
               null,
               incomingId,
               incomingId);

    private static bool HasSameKnownVidPid(CaptureDevice device, string incomingId)
    {
        // A known conflict returns false before any resolution is attempted.
        if (HasKnownVidPidConflict(device, incomingId))
        {
            return false;
        }

        // Both sides must resolve, and vendor and product must be equal. An unresolved side gives
        // false.
        var existing = CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id);
        var incoming = CaptureDeviceIdentityPolicy.Resolve(null, incomingId, incomingId);
        return existing.IsResolved && incoming.IsResolved
            && existing.VendorId == incoming.VendorId
            && existing.ProductId == incoming.ProductId;
    }

    /// <summary>
    /// Returns the text from VID_ up to the next &amp; after the PID. For example,
    /// usb#vid_1234&amp;pid_abcd&amp;mi_00 gives vid_1234&amp;pid_abcd. When no &amp; follows, it
    /// takes PID_ plus four characters, capped at the string's end. A PID_ that appears before VID_
    /// is ignored.
    /// </summary>
    private static string? ExtractVidPid(string s)
    {
        var vidIdx = s.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
        if (vidIdx < 0) return null;
        var pidIdx = s.IndexOf("PID_", vidIdx, StringComparison.OrdinalIgnoreCase);
        if (pidIdx < 0) return null;
        var end = s.IndexOf('&', pidIdx + 4);
        if (end < 0) end = Math.Min(s.Length, pidIdx + 8);
        return s.Substring(vidIdx, end - vidIdx);
    }

    /// <summary>
    /// Adds only when the identity policy finds no equivalent entry. It runs on the caller's thread
    /// and raises no DevicesChanged.
    /// </summary>
    private void AddDevice(CaptureDevice device, ObservableCollection<CaptureDevice> collection)
    {
        if (!collection.Any(existing => IsSameCaptureDevice(existing, device)))
        {
            collection.Add(device);
        }
    }

    /// <summary>
    /// With a dispatcher, the add is always queued, even when the caller is already on the UI
    /// thread, and the queued item raises DevicesChanged only if it actually adds. Without a
    /// dispatcher, the add happens directly through AddDevice and raises no event.
    /// </summary>
    private void AddDeviceOnUI(CaptureDevice device, ObservableCollection<CaptureDevice> collection)
    {
        var dispatcherQueue = App.MainWindow?.DispatcherQueue;
        var enqueueGeneration = RefreshGeneration;
        var enqueueEpoch = RefreshEpoch;

        // Compares against the generation and epoch captured at enqueue time, so a refresh in
        // between makes the work item a no-op.
        bool IsStale() =>
            IsRefreshActive
            || RefreshGeneration != enqueueGeneration
            || RefreshEpoch != enqueueEpoch;

        if (dispatcherQueue != null)
        {
            dispatcherQueue.TryEnqueue(() =>
            {
                if (IsStale())
                {
                    return;
                }

                // Duplicates are checked again at execution time against the collection as it is
                // then, not as it was at enqueue.
                if (!collection.Any(existing => IsSameCaptureDevice(existing, device)))
                {
                    collection.Add(device);
                    DevicesChanged?.Invoke(this, EventArgs.Empty);
                }
            });
            return;
        }

        // The direct path applies the same staleness rule before mutating.
        if (IsStale())
        {
            PnpTrace.Event("DeviceWatcher", "AddDeviceOnUI.deferred-refresh",
                "direct WinRT add belongs to an older refresh generation");
            return;
        }

        AddDevice(device, collection);
    }

    /// <summary>
    /// The whole lookup and removal is queued to the dispatcher. With no main window or dispatcher,
    /// the removal does nothing.
    /// </summary>
    private void OnVideoDeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate info)
    {
        PnpTrace.Event("DeviceWatcher", "OnVideoDeviceRemoved.arrived", $"id={Truncate(info.Id, 60)}");

        // MUST run on UI: VideoDevices is bound to the device pickers, so
        // the removal is marshalled onto the dispatcher.
        App.MainWindow?.DispatcherQueue?.TryEnqueue(() =>
        {
            // Match by WinRT ID
            var d = VideoDevices.FirstOrDefault(d => d.Id == info.Id || d.WinRTDeviceId == info.Id);
            // Records which strategy removed the device, for the dispatched trace event.
            string? strategy = d != null ? "id-match" : null;

            // If no WinRT ID match, remove a device with the same VID:PID that a
            // fresh DirectShow snapshot no longer reports.
            if (d == null)
            {
                // Only the fallback is suppressed during a refresh. A direct Id or WinRT-ID match
                // above still removes the device while a refresh is active.
                if (IsRefreshActive)
                {
                    PnpTrace.Event("DeviceWatcher", "OnVideoDeviceRemoved.fallback-skipped",
                        "refresh-enumeration-active");
                    Logger.Log("WinRT",
                        "Skipping DShow removal fallback while refresh enumeration is active");
                    return;
                }

                // The removed device is described only by its WinRT id, used as both WinRT ID and
                // Id with no path, so its VID/PID comes from that id string.
                var removedIdentity = new CaptureDeviceIdentity("", true, null, info.Id, info.Id);
                var freshIdentities = new List<CaptureDeviceIdentity>();
                try
                {
                    // Runs a fresh synchronous DirectShow enumeration on the UI thread, to learn
                    // which devices are still present.
                    foreach (var ds in DirectShowInterop.EnumVideoDevices(includeStudio: true))
                    {
                        freshIdentities.Add(new CaptureDeviceIdentity(ds.FriendlyName, true, ds.DevicePath, null, ds.DevicePath));
                    }
                }
                catch (Exception ex)
                {
                    // Without a snapshot, nothing can show that a same-VID/PID candidate is gone,
                    // so no device is removed.
                    Logger.Log("DeviceWatcher", $"Removal snapshot unavailable; retaining devices: {ex.Message}");
                    return;
                }

                // A candidate qualifies when it shares the removed device's VID/PID and no fresh
                // DirectShow entry matches it. With two cards of one VID/PID where only one still
                // enumerates, the missing one is removed.
                d = VideoDevices.FirstOrDefault(candidate =>
                {
                    var identity = ToCaptureDeviceIdentity(candidate);
                    var removedVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(removedIdentity);
                    var candidateVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(identity);
                    if (removedVidPid == null || candidateVidPid == null
                        || !removedVidPid.Equals(candidateVidPid, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    return !freshIdentities.Any(fresh => CaptureDeviceIdentityPolicy.IsSameCaptureDevice(identity, fresh));
                });
                if (d != null)
                {
                    strategy = "dshow-fallback";
                    Logger.Log("WinRT", $"Removed by DShow re-enum fallback: {d.Name}");
                }
            }

            if (d != null)
            {
                // Removal happens on the UI thread, and DevicesChanged follows.
                VideoDevices.Remove(d);
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event("DeviceWatcher", "OnVideoDeviceRemoved.dispatched",
                    $"name='{d.Name}' strategy={strategy} videoCount={VideoDevices.Count}");
            }
            else
            {
                PnpTrace.Event("DeviceWatcher", "OnVideoDeviceRemoved.no-match",
                    $"id={Truncate(info.Id, 60)}");
            }
        });
    }

    /// <summary>
    /// Only traces the event. Property updates never change the collections.
    /// </summary>
    private void OnVideoDeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate info)
    {
        if (info.Properties?.Count > 0)
        {
            PnpTrace.Event("DeviceWatcher", "OnVideoDeviceUpdated",
                $"id={Truncate(info.Id, 60)} props={info.Properties.Count}");
        }
    }

    /// <summary>
    /// Mirrors OnVideoDeviceAdded on AudioDevices, except that no own-virtual-camera filter is
    /// applied.
    /// </summary>
    private void OnAudioDeviceAdded(DeviceWatcher sender, DeviceInformation info)
    {
        PnpTrace.Event("DeviceWatcher", "OnAudioDeviceAdded.enter",
            $"name='{info.Name}' id={Truncate(info.Id, 60)}");
        var builtIn = IsBuiltInByEnclosure(info);
        // Snapshotted at arrival for the same staleness rule as the video handler.
        var callbackGeneration = RefreshGeneration;
        var callbackEpoch = RefreshEpoch;

        // See OnVideoDeviceAdded rationale — same cross-thread race on AudioDevices.
        var dispatcherQueue = App.MainWindow?.DispatcherQueue;
        if (dispatcherQueue?.HasThreadAccess == true)
        {
            Apply();
            return;
        }

        // A null dispatcher or a refused enqueue drops the arrival and logs it.
        if (dispatcherQueue?.TryEnqueue(Apply) != true)
        {
            Logger.Log("WinRT", $"Audio add dropped without UI dispatcher: '{info.Name}'");
        }

        void Apply()
        {
            // Stale work items leave AudioDevices untouched.
            if (IsRefreshActive
                || RefreshGeneration != callbackGeneration
                || RefreshEpoch != callbackEpoch)
            {
                // A refresh owns these collections now; never let this older
                // WinRT event retain or republish a stale identity.
                return;
            }

            // Match by VID/PID from DevicePath (DShow devices have USB paths)
            var existing = AudioDevices.FirstOrDefault(d =>
                !string.IsNullOrEmpty(d.DevicePath) &&
                HasMatchingVidPid(d.DevicePath, info.Id) &&
                (d.WinRTDeviceId == null || d.WinRTDeviceId == info.Id)) ??
                AudioDevices.FirstOrDefault(d =>
                    CanMergeWinRtIdentity(d, info.Name, info.Id));

	            if (existing != null)
	            {
	                if (IsRefreshActive
	                    || RefreshGeneration != callbackGeneration
	                    || RefreshEpoch != callbackEpoch)
	                {
	                    PnpTrace.Event("DeviceWatcher", "OnAudioDeviceAdded.merge-deferred-refresh",
	                        "queued WinRT merge belongs to an older refresh generation");
	                    Logger.Log("WinRT", "Discarding queued audio WinRT merge while refresh snapshot is authoritative");
	                    return;
	                }

                // The matched entry had no WinRT ID or this one, so the assignment keeps a single
                // WinRT ID per entry.
                existing.WinRTDeviceId = info.Id;
                existing.IsBuiltInBySystem = builtIn;
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event("DeviceWatcher", "OnAudioDeviceAdded.merged",
                    $"onto='{existing.Name}' builtIn={builtIn}");
            }
            else if (!AudioDevices.Any(d => d.Id == info.Id || d.WinRTDeviceId == info.Id))
            {
                // New only when no entry carries this id as either Id or WinRTDeviceId.
                AudioDevices.Add(new CaptureDevice
                {
                    Id = info.Id,
                    Name = info.Name,
                    DeviceType = CaptureDeviceType.Audio,
                    IsExternal = !builtIn,
                    IsBuiltInBySystem = builtIn,
                    WinRTDeviceId = info.Id,
                    EnumerationSource = DeviceEnumerationSource.WinRT,
                });
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event("DeviceWatcher", "OnAudioDeviceAdded.new",
                    $"name='{info.Name}' builtIn={builtIn}");
            }
            else
            {
                PnpTrace.Event("DeviceWatcher", "OnAudioDeviceAdded.dup-skip",
                    $"name='{info.Name}'");
            }
        }
    }

    /// <summary>
    /// The same two-stage removal as the video handler, run on the dispatcher against AudioDevices.
    /// </summary>
    private void OnAudioDeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate info)
    {
        PnpTrace.Event("DeviceWatcher", "OnAudioDeviceRemoved.arrived", $"id={Truncate(info.Id, 60)}");

        // Marshal onto UI — see OnVideoDeviceRemoved rationale.
        App.MainWindow?.DispatcherQueue?.TryEnqueue(() =>
        {
            // Match by WinRT ID
            var d = AudioDevices.FirstOrDefault(d => d.Id == info.Id || d.WinRTDeviceId == info.Id);
            string? strategy = d != null ? "id-match" : null;

            // If no WinRT ID match, remove a device with the same VID:PID that a
            // fresh DirectShow snapshot no longer reports.
            if (d == null)
            {
                // As in the video handler, a direct id match still removes the device during a
                // refresh.
                if (IsRefreshActive)
                {
                    PnpTrace.Event("DeviceWatcher", "OnAudioDeviceRemoved.fallback-skipped",
                        "refresh-enumeration-active");
                    Logger.Log("WinRT",
                        "Skipping DShow audio removal fallback while refresh enumeration is active");
                    return;
                }

                // Describes the removed device only by its WinRT id, so the fallback can compare
                // VID/PID.
                var removedIdentity = new CaptureDeviceIdentity("", true, null, info.Id, info.Id);
                var freshIdentities = new List<CaptureDeviceIdentity>();
                try
                {
                    // A fresh audio snapshot that includes the studio's devices. Any failure keeps
                    // every entry.
                    foreach (var ds in DirectShowInterop.EnumAudioDevices(includeStudio: true))
                    {
                        freshIdentities.Add(new CaptureDeviceIdentity(ds.FriendlyName, true, ds.DevicePath, null, ds.DevicePath));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("DeviceWatcher", $"Removal snapshot unavailable; retaining devices: {ex.Message}");
                    return;
                }

                // Picks the first audio entry that shares the VID/PID and is absent from the fresh
                // snapshot.
                d = AudioDevices.FirstOrDefault(candidate =>
                {
                    var identity = ToCaptureDeviceIdentity(candidate);
                    var removedVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(removedIdentity);
                    var candidateVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(identity);
                    if (removedVidPid == null || candidateVidPid == null
                        || !removedVidPid.Equals(candidateVidPid, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    return !freshIdentities.Any(fresh => CaptureDeviceIdentityPolicy.IsSameCaptureDevice(identity, fresh));
                });
                if (d != null)
                {
                    strategy = "dshow-fallback";
                }
            }

            if (d != null)
            {
                AudioDevices.Remove(d);
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event("DeviceWatcher", "OnAudioDeviceRemoved.dispatched",
                    $"name='{d.Name}' strategy={strategy} audioCount={AudioDevices.Count}");
            }
            else
            {
                PnpTrace.Event("DeviceWatcher", "OnAudioDeviceRemoved.no-match",
                    $"id={Truncate(info.Id, 60)}");
            }
        });
    }

    /// <summary>
    /// Trace-only, like the video Updated handler.
    /// </summary>
    private void OnAudioDeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate info)
    {
        if (info.Properties?.Count > 0)
        {
            PnpTrace.Event("DeviceWatcher", "OnAudioDeviceUpdated",
                $"id={Truncate(info.Id, 60)} props={info.Properties.Count}");
        }
    }

    /// <summary>
    /// For example, abcdef with max 3 gives abc…. Null or empty gives an empty string, and a string
    /// no longer than max is returned unchanged.
    /// </summary>
    private static string Truncate(string? s, int max) =>
        string.IsNullOrEmpty(s) ? "" : s.Length <= max ? s : s[..max] + "…";

    /// <summary>
    /// Any exception from the core, including NativeRestartRequiredException, propagates to the
    /// awaiting caller once both finally blocks have run.
    /// </summary>
    public async Task RefreshDevicesAsync()
    {
        // Serialize refreshes; RefreshDevicesCoreAsync handles the device
        // enumeration and merge logic.
        await _refreshInvocationGate.WaitAsync().ConfigureAwait(false);
        // Raised before any enumeration begins, so watcher and WinRT work snapshotted earlier is
        // treated as stale even if this refresh then fails.
        Interlocked.Increment(ref _refreshEpoch);
        // Keeps IsRefreshActive true for the whole core, including the UI sync, after the worker
        // has cleared its own flag.
        Interlocked.Increment(ref _refreshSynchronizationInProgress);
        bool refreshCompleted = false;
        try
        {
            await RefreshDevicesCoreAsync();
            // Left false on any exception, so a failed or timed-out refresh starts no WinRT pass.
            refreshCompleted = true;
        }
        finally
        {
            // Cleared before the WinRT pass is started, because EnumerateWinRTDevicesAsync returns
            // immediately while IsRefreshActive is true.
            Interlocked.Decrement(ref _refreshSynchronizationInProgress);
            try
            {
                if (refreshCompleted)
                {
                    StartWinRTEnumerationAfterRefresh();
                }
            }
            finally
            {
                // Released in an inner finally, so the gate is freed even if scheduling the WinRT
                // pass throws.
                _refreshInvocationGate.Release();
            }
        }
    }

    /// <summary>
    /// After the ConfigureAwait(false) awaits, this usually runs on a pool thread, so the pass is
    /// normally queued to the dispatcher. There its awaits resume on the UI thread.
    /// </summary>
    private void StartWinRTEnumerationAfterRefresh()
    {
        void StartOnUi()
        {
            _ = EnumerateWinRTDevicesAsync();
        }

        var dispatcherQueue = App.MainWindow?.DispatcherQueue;
        if (dispatcherQueue?.HasThreadAccess == true)
        {
            StartOnUi();
            return;
        }

        // A refused enqueue is logged and the pass skipped. The next Start or refresh is the only
        // other trigger shown.
        if (dispatcherQueue != null && !dispatcherQueue.TryEnqueue(StartOnUi))
        {
            Logger.Log(
                "DeviceWatcher",
                "Refresh WinRT enumeration skipped because UI dispatcher is unavailable");
            return;
        }

        if (dispatcherQueue == null)
        {
            Logger.Log(
                "DeviceWatcher",
                "Refresh WinRT enumeration skipped because MainWindow is unavailable");
        }
    }

    /// <summary>
    /// Enumerates on a worker thread, waits with a deadline, then reconciles into the shared
    /// collections through the dispatcher with a second deadline. Latency is recorded once, with a
    /// flag for success, failure or timeout.
    /// </summary>
    private async Task RefreshDevicesCoreAsync()
    {
        PnpTrace.Event("DeviceWatcher", "RefreshDevices.enter",
            $"priorVideo={VideoDevices.Count} priorAudio={AudioDevices.Count}");

        // Enumerate into fresh lists on a worker thread. Native enumeration can
        // hang unpredictably; a per-refresh deadline requests process recovery
        // if the worker cannot produce a snapshot.
        var enumerationStartedAt = Stopwatch.GetTimestamp();
        // The fence records the generation and epoch this refresh began under, each clamped to
        // zero or above.
        var enumerationFence = new LifecycleLatencyFence(
            Math.Max(0, RefreshGeneration),
            Math.Max(0, RefreshEpoch),
            LifecycleLatencyOwnerKind.DeviceWatcher);
        var enumerationRecorded = 0;
        // Interlocked.Exchange lets only the first call record, so an outcome already recorded on
        // a timeout or failure path is never followed by a second record.
        void RecordEnumerationLatency(LifecycleLatencyFlags flags)
        {
            if (Interlocked.Exchange(ref enumerationRecorded, 1) != 0)
            {
                return;
            }

            LifecycleLatencyDiagnostics.Record(
                LifecycleLatencyOperation.DeviceEnumeration,
                enumerationFence,
                enumerationStartedAt,
                flags);
        }
        // Holds references to the shared collections, so SyncDevices mutates the instances the UI
        // is bound to.
        var origVideo = VideoDevices;
        var origAudio = AudioDevices;

        // Set before Task.Run. The worker clears it in its finally, and the catch clears it only
        // when Task.Run itself throws, since the worker then never runs.
        Interlocked.Increment(ref _refreshEnumerationInProgress);
        Task<(List<CaptureDevice>, List<CaptureDevice>)> enumerationTask;
        try
        {
            enumerationTask = Task.Run(() =>
            {
                try
                {
                    // Private collections let the Into helpers work off the UI thread. They are
                    // copied to plain lists before being handed back.
                    var videoList = new ObservableCollection<CaptureDevice>();
                    var audioList = new ObservableCollection<CaptureDevice>();
                    // A DirectShow video failure is rethrown through the task and fails the
                    // refresh. An audio failure only shortens the audio list.
                    EnumerateDirectShowDevicesInto(videoList, audioList);
                    EnumerateMFDevicesInto(videoList, audioList);
                    return (videoList.ToList(), audioList.ToList());
                }
                finally
                {
                    Interlocked.Decrement(ref _refreshEnumerationInProgress);
                }
            });
        }
        catch
        {
            Interlocked.Decrement(ref _refreshEnumerationInProgress);
            RecordEnumerationLatency(LifecycleLatencyFlags.Failed);
            throw;
        }

        var firstCompleted = await Task.WhenAny(
            enumerationTask,
            Task.Delay(RefreshEnumerationTimeout)).ConfigureAwait(false);
        // Both conditions must hold, so a task that finishes just as the timer fires is still
        // used.
        if (!ReferenceEquals(firstCompleted, enumerationTask) && !enumerationTask.IsCompleted)
        {
            // Reading task.Exception in a continuation marks a later fault as observed, so the
            // abandoned worker raises no unobserved-task exception.
            _ = enumerationTask.ContinueWith(
                task => task.Exception,
                TaskScheduler.Default);
            PnpTrace.Event("DeviceWatcher", "RefreshDevices.enumeration-timeout",
                $"timeoutMs={RefreshEnumerationTimeout.TotalMilliseconds:0}");
            Logger.Log(
                "DeviceWatcher",
                $"Refresh enumeration exceeded {RefreshEnumerationTimeout.TotalSeconds:0}s; " +
                "requesting a process restart to avoid a wedged COM graph");
            RecordEnumerationLatency(
                LifecycleLatencyFlags.TimedOut
                | LifecycleLatencyFlags.Poisoned);
            // Thrown before any sync. The shared collections keep their previous contents, and the
            // enumeration flag stays set until the hung worker returns.
            throw new NativeRestartRequiredException(
                "device enumeration did not return before the refresh deadline");
        }

        (List<CaptureDevice>, List<CaptureDevice>) snapshot;
        try
        {
            // Rethrows a worker exception, such as a failed DirectShow video enumeration, after it
            // has been recorded as Failed.
            snapshot = await enumerationTask.ConfigureAwait(false);
        }
        catch
        {
            RecordEnumerationLatency(LifecycleLatencyFlags.Failed);
            throw;
        }
        var (freshVideo, freshAudio) = snapshot;
        PnpTrace.Event("DeviceWatcher", "RefreshDevices.enumerated",
            $"freshVideo={freshVideo.Count} freshAudio={freshAudio.Count}");

        // Sync results to original ObservableCollections on UI thread
        // CRITICAL: Use TaskCompletionSource to wait for dispatcher queue execution
        // NOT WaitAsync() which returns immediately after TryEnqueue succeeds
        var syncCompletion = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // 0 means pending, 1 means the sync ran, 2 means the deadline passed first.
        // CompareExchange decides which side wins, so a late dispatcher callback cannot apply an
        // abandoned snapshot.
        var syncState = 0;

        void CompleteSync()
        {
            // A callback that arrives after the timeout has set state 2 only traces and leaves the
            // collections alone.
            if (Interlocked.CompareExchange(ref syncState, 1, 0) != 0)
            {
                PnpTrace.Event(
                    "DeviceWatcher",
                    "RefreshDevices.sync-skipped",
                    "dispatcher callback arrived after synchronization deadline");
                return;
            }

            try
            {
                // Removals and adds for both lists finish before the generation rises.
                // DevicesChanged is raised after the rise, so handlers already observe the new
                // generation.
                SyncDevices(origVideo, freshVideo);
                SyncDevices(origAudio, freshAudio);
                Interlocked.Increment(ref _refreshGeneration);
                DevicesChanged?.Invoke(this, EventArgs.Empty);
                PnpTrace.Event(
                    "DeviceWatcher",
                    "RefreshDevices.synced",
                    $"video={origVideo.Count} audio={origAudio.Count} generation={RefreshGeneration}");
                // Completes the wait below. RunContinuationsAsynchronously keeps the refresh
                // continuation off the UI thread's stack.
                syncCompletion.TrySetResult(true);
            }
            catch (Exception ex)
            {
                Logger.Error("DeviceWatcher", ex, "RefreshDevices sync failed");
                // The exception resurfaces from the await after the deadline check and is recorded
                // as Failed.
                syncCompletion.TrySetException(ex);
            }
        }
        // Marshal to UI thread - SyncDevices modifies ObservableCollections which
        // are bound to ComboBox ItemsSource and must be modified on UI thread
        var dispatcherQueue = App.MainWindow?.DispatcherQueue;
        // If the dispatcher queue is unavailable or refuses the work item,
        // synchronize directly on the current thread.
        if (dispatcherQueue is null ||
            !dispatcherQueue.TryEnqueue(CompleteSync))
        {
            // With no dispatcher, or with the work item refused, the sync runs right here on a
            // pool thread. The wait below then finds the task already complete.
            CompleteSync();
        }
        // The synchronization deadline starts only after the work item has been queued.
        var dispatchTimeout = Task.Delay(RefreshSynchronizationTimeout);
        var completedTask = await Task.WhenAny(
            syncCompletion.Task,
            dispatchTimeout).ConfigureAwait(false);
        if (!ReferenceEquals(completedTask, syncCompletion.Task))
        {
            // Marks the sync abandoned only if the callback has not started. A callback already in
            // progress still finishes its mutations, but this path throws regardless.
            Interlocked.CompareExchange(ref syncState, 2, 0);
            _ = syncCompletion.TrySetCanceled();
            PnpTrace.Event("DeviceWatcher", "RefreshDevices.sync-timeout",
                $"timeoutMs={RefreshSynchronizationTimeout.TotalMilliseconds:0}");
            Logger.Log(
                "DeviceWatcher",
                $"Refresh UI synchronization exceeded {RefreshSynchronizationTimeout.TotalSeconds:0}s; " +
                "requesting a process restart");
            RecordEnumerationLatency(
                LifecycleLatencyFlags.TimedOut
                | LifecycleLatencyFlags.Poisoned);
            throw new NativeRestartRequiredException(
                "device refresh UI synchronization did not complete before the refresh deadline");
        }
        try
        {
            // Awaits the completed task to surface a sync exception, or the cancellation set by a
            // timeout.
            await syncCompletion.Task.ConfigureAwait(false);
            RecordEnumerationLatency(LifecycleLatencyFlags.None);
        }
        catch
        {
            RecordEnumerationLatency(LifecycleLatencyFlags.Failed);
            throw;
        }
    }

    /// <summary>
    /// Fire-and-forget <see cref="RefreshDevicesAsync"/> that observes any
    /// exception so a faulted refresh does not go unobserved.
    /// </summary>
    public void RefreshDevices()
    {
        // Reading task.Exception marks a fault as observed. A caller that must react to
        // NativeRestartRequiredException has to await RefreshDevicesAsync instead.
        _ = RefreshDevicesAsync().ContinueWith(
            task =>
            {
                if (task.IsFaulted)
                {
                    _ = task.Exception;
                }
            },
            TaskScheduler.Default);
    }

    /// <summary>
    /// Two passes: drop existing entries with no policy match in fresh, then add new ones and
    /// update paths on matches. For example, existing [A,B,C] and fresh [C,D] gives [C] after the
    /// first pass and [C,D] after the second. C stays the same object, so selections bound to it
    /// survive.
    /// </summary>
    private static void SyncDevices(
        ObservableCollection<CaptureDevice> existing,
        List<CaptureDevice> fresh)
    {
        // Walking backwards means RemoveAt never shifts an index still to be visited.
        for (int i = existing.Count - 1; i >= 0; i--)
        {
            if (!fresh.Any(device => IsSameCaptureDevice(existing[i], device)))
            {
                existing.RemoveAt(i);
            }
        }

        foreach (var device in fresh)
        {
            // A matched entry is updated in place rather than replaced, which keeps UI selections
            // that refer to it.
            var current = existing.FirstOrDefault(
                candidate => IsSameCaptureDevice(candidate, device));
            if (current is null)
            {
                existing.Add(device);
                continue;
            }

            // Reconcile a changed DevicePath or WinRT ID onto the existing entry.
            // Fresh entries that carry no DevicePath or WinRT ID leave the
            // existing values in place.
            if (!string.IsNullOrEmpty(device.DevicePath)
                && current.DevicePath != device.DevicePath)
            {
                // Logs the old path, or (none), next to the new one before overwriting.
                Logger.Log("DeviceWatcher", $"Refresh DevicePath for '{current.Name}': " +
                    $"'{current.DevicePath ?? "(none)"}' → '{device.DevicePath}'");
                current.DevicePath = device.DevicePath;
            }

            if (!string.IsNullOrEmpty(device.WinRTDeviceId)
                && current.WinRTDeviceId != device.WinRTDeviceId)
            {
                // Entries built by the refresh enumerators never set WinRTDeviceId, so in a
                // refresh a WinRT ID merged earlier is kept.
                current.WinRTDeviceId = device.WinRTDeviceId;
            }
        }
    }

    /// <summary>
    /// Collection-target overload for RefreshDevices — mirrors the startup
    /// enumeration but targets fresh local collections rather than mutating
    /// shared state from a worker thread.
    /// </summary>
    private void EnumerateDirectShowDevicesInto(
        ObservableCollection<CaptureDevice> videoList,
        ObservableCollection<CaptureDevice> audioList)
    {
        // Video runs first. Its exceptions propagate, so a video failure also skips audio and
        // aborts the refresh.
        EnumerateDirectShowVideoInto(videoList);
        EnumerateDirectShowAudioInto(audioList);
    }

    private void EnumerateDirectShowVideoInto(ObservableCollection<CaptureDevice> videoList)
    {
        try
        {
            // includeStudio: true is passed, unlike at startup, where the default argument is
            // used.
            var videoDevices = DirectShowInterop.EnumVideoDevices(includeStudio: true);
            var idx = 0;
            foreach (var ds in videoDevices)
            {
                // Deduplicates case-insensitively by DevicePath, or by friendly name when the path
                // is empty. At startup the same check uses ordinal, case-sensitive ==.
                if (videoList.Any(device => !string.IsNullOrEmpty(ds.DevicePath)
                    ? string.Equals(device.DevicePath, ds.DevicePath, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(device.Name, ds.FriendlyName, StringComparison.OrdinalIgnoreCase)))
                { idx++; continue; }

                videoList.Add(new CaptureDevice
                {
                    Id = ds.DevicePath ?? $"DShow_Video_{idx}_{ds.FriendlyName}",
                    Name = ds.FriendlyName,
                    DeviceType = CaptureDeviceType.Video,
                    IsExternal = true,
                    DevicePath = ds.DevicePath,
                    EnumerationSource = DeviceEnumerationSource.DirectShow,
                });
                idx++;
            }
        }
        catch (Exception ex)
        {
            Logger.Log("DShow", $"Video enumeration exception: {ex.Message}");
            // Fatal for the refresh: an empty video collection must not be
            // published in place of the current one.
            throw;
        }
    }

    private void EnumerateDirectShowAudioInto(ObservableCollection<CaptureDevice> audioList)
    {
        try
        {
            // Mirrors the video enumerator, but its catch keeps going instead of rethrowing.
            var audioDevices = DirectShowInterop.EnumAudioDevices(includeStudio: true);
            var idx = 0;
            foreach (var ds in audioDevices)
            {
                if (audioList.Any(device => !string.IsNullOrEmpty(ds.DevicePath)
                    ? string.Equals(device.DevicePath, ds.DevicePath, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(device.Name, ds.FriendlyName, StringComparison.OrdinalIgnoreCase)))
                { idx++; continue; }

                audioList.Add(new CaptureDevice
                {
                    Id = ds.DevicePath ?? $"DShow_Audio_{idx}_{ds.FriendlyName}",
                    Name = ds.FriendlyName,
                    DeviceType = CaptureDeviceType.Audio,
                    IsExternal = true,
                    DevicePath = ds.DevicePath,
                    EnumerationSource = DeviceEnumerationSource.DirectShow,
                });
                idx++;
            }
        }
        catch (Exception ex)
        {
            // Audio is a secondary track. A transient audio listing failure must
            // not discard the already-enumerated video snapshot; keep whatever
            // audio entries were collected.
            Logger.Log(
                "DShow",
                $"Audio identity degraded (audio list only; video snapshot kept): {ex.Message}");
            // Traces only the first 80 characters of the exception message.
            PnpTrace.Event(
                "DeviceWatcher",
                "DirectShowAudio.degraded",
                $"reason={Truncate(ex.Message, 80)}");
        }
    }

    /// <summary>
    /// Synchronously resolve exactly one video device to its DirectShow
    /// device path. Returns the device's own DevicePath when known, otherwise
    /// the path of the freshly enumerated device with the same identity.
    /// Returns null on any enumeration failure or when no device matches.
    /// </summary>
    public string? FindDirectShowVideoPath(CaptureDevice target)
    {
        // Never silently fall back to an arbitrary same-VID card.
        if (!string.IsNullOrEmpty(target.DevicePath))
        {
            // Returns without any enumeration when the device already knows its path.
            return target.DevicePath;
        }

        // Runs ResolveDirectShowVideoPath synchronously on the caller's thread with no timeout,
        // unlike the async variant.
        var targetIdentity = ToCaptureDeviceIdentity(target);
        var identityKey = DirectShowHydrationIdentityKey.Create(targetIdentity);
        return ResolveDirectShowVideoPath(targetIdentity, identityKey, target.Name);
    }

    /// <summary>
    /// Asynchronous, time-bounded variant of <see cref="FindDirectShowVideoPath"/>.
    /// Native DirectShow enumeration can stall on contested USB devices, so
    /// resolution runs through a single-flight with a timeout. A result whose
    /// target identity changed meanwhile is discarded.
    /// </summary>
    public async Task<string?> FindDirectShowVideoPathAsync(
        CaptureDevice target,
        TimeSpan timeout,
        CancellationToken cancellationToken = default)
    {
        // Throws for a null target before any lookup is made.
        ArgumentNullException.ThrowIfNull(target);

        // The fast DevicePath path remains a zero-I/O synchronous return so ready
        // cards do not contend with the single-flight below.
        if (!string.IsNullOrEmpty(target.DevicePath))
        {
            return target.DevicePath;
        }

        var targetIdentity = ToCaptureDeviceIdentity(target);
        var identityKey = DirectShowHydrationIdentityKey.Create(targetIdentity);
        // Hands the shared single-flight the identity key, the resolver delegate, the timeout and
        // the cancellation token.
        var resolvedPath = await VideoHydration.RunAsync(
            identityKey,
            () => ResolveDirectShowVideoPath(targetIdentity, identityKey, target.Name),
            timeout,
            cancellationToken).ConfigureAwait(false);

        // The device object may have been updated in place while resolution ran.
        // Bind the result to the caller's current identity, not merely the old key.
        var currentIdentityKey = DirectShowHydrationIdentityKey.Create(ToCaptureDeviceIdentity(target));
        // The key is rebuilt from the target's current fields. If SyncDevices or a watcher merge
        // changed the fields it derives from, the result is discarded and null returned.
        if (!string.Equals(identityKey, currentIdentityKey, StringComparison.OrdinalIgnoreCase))
        {
            Logger.Log(
                "DeviceWatcher",
                $"Discarded stale DirectShow hydration for '{target.Name}'");
            return null;
        }

        return resolvedPath;
    }

    /// <summary>
    /// Enumerates DirectShow video devices and returns the path of the first one that matches the
    /// target. It never throws, because failures are logged and return null.
    /// </summary>
    private static string? ResolveDirectShowVideoPath(
        CaptureDeviceIdentity targetIdentity,
        string targetIdentityKey,
        string targetName)
    {
        try
        {
            var match = DirectShowInterop.EnumVideoDevices()
                .FirstOrDefault(device =>
                {
                    // An entry without a DevicePath cannot supply the result, so it is never
                    // considered a match.
                    if (string.IsNullOrEmpty(device.DevicePath))
                    {
                        return false;
                    }

                    // Copies the target's IsCaptureCard flag and uses the path as Id, with no
                    // WinRT ID. That flag alone therefore cannot make the policy reject the pair.
                    var freshIdentity = new CaptureDeviceIdentity(
                        device.FriendlyName,
                        targetIdentity.IsCaptureCard,
                        device.DevicePath,
                        WinRTDeviceId: null,
                        Id: device.DevicePath);
                    // For a key starting with USB:, only exact key equality counts. Other keys
                    // fall back to the identity policy comparison.
                    if (targetIdentityKey.StartsWith("USB:", StringComparison.OrdinalIgnoreCase))
                    {
                        return string.Equals(
                            targetIdentityKey,
                            DirectShowHydrationIdentityKey.Create(freshIdentity),
                            StringComparison.OrdinalIgnoreCase);
                    }

                    return CaptureDeviceIdentityPolicy.IsSameCaptureDevice(targetIdentity, freshIdentity);
                });
            // A null match, or a match with an empty path, gives null.
            if (match is not { DevicePath.Length: > 0 })
            {
                return null;
            }

            Logger.Log("DeviceWatcher", $"Resolved DirectShow path for '{targetName}' " +
                $"vidPid={CaptureDeviceIdentityPolicy.ExtractVidPid(targetIdentity) ?? "unknown"}");
            return match.DevicePath;
        }
        catch (Exception ex)
        {
            // An enumeration exception is logged and turned into a null result, the same as no
            // match.
            Logger.Log("DeviceWatcher", $"DirectShow identity hydration failed for '{targetName}': {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Never throws: each failure is logged, and the lists keep whatever was collected. Media
    /// Foundation entries are deduplicated against DirectShow by exact name only.
    /// </summary>
    private void EnumerateMFDevicesInto(
        ObservableCollection<CaptureDevice> videoList,
        ObservableCollection<CaptureDevice> audioList)
    {
        // Skipped entirely unless MFStartup succeeded during Start.
        if (!_mfInitialized) return;

        try
        {
            using var collection = MediaFactory.MFEnumVideoDeviceSources();
            // Advanced on every path, so MFActivateIndex matches the activation's position, as in
            // EnumerateMFDevices.
            var i = 0;
            foreach (var activate in collection)
            {
                try
                {
                    var name = activate.FriendlyName ?? "Unknown Device";
                    if (StudioVirtualCamera.IsOwnDevice(name)) { i++; continue; }
                    if (videoList.Any(d => d.Name == name)) { i++; continue; }

                    videoList.Add(new CaptureDevice
                    {
                        Id = $"MF_Video_{i}_{name}",
                        Name = name,
                        DeviceType = CaptureDeviceType.Video,
                        IsExternal = true,
                        MFActivateIndex = i,
                        EnumerationSource = DeviceEnumerationSource.MediaFoundation,
                    });
                }
                catch (Exception ex)
                {
                    Logger.Log("MF", $"Failed: {ex.Message}");
                }
                i++;
            }
        }
        catch (Exception ex)
        {
            Logger.Log("MF", $"Video enumeration failed: {ex.Message}");
        }

        try
        {
            using var collection = MediaFactory.MFEnumAudioDeviceSources();
            foreach (var activate in collection)
            {
                try
                {
                    var name = activate.FriendlyName ?? "Unknown Audio";
                    // Exact ordinal name match against entries already in the refresh's audio
                    // list.
                    if (audioList.Any(d => d.Name == name)) continue;

                    audioList.Add(new CaptureDevice
                    {
                        Id = $"MF_Audio_{name}",
                        Name = name,
                        DeviceType = CaptureDeviceType.Audio,
                        IsExternal = true,
                        EnumerationSource = DeviceEnumerationSource.MediaFoundation,
                    });
                }
                catch (Exception ex)
                {
                    Logger.Log("MF", $"Failed: {ex.Message}");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("MF", $"Audio enumeration failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Stops the watchers first, then unsubscribes, so no new callbacks arrive. Work items already
    /// queued to the dispatcher can still run afterwards.
    /// </summary>
    public void Dispose()
    {
        Stop();
        if (_videoWatcher != null)
        {
            _videoWatcher.Added -= OnVideoDeviceAdded;
            _videoWatcher.Removed -= OnVideoDeviceRemoved;
            _videoWatcher.Updated -= OnVideoDeviceUpdated;
        }
        if (_audioWatcher != null)
        {
            _audioWatcher.Added -= OnAudioDeviceAdded;
            _audioWatcher.Removed -= OnAudioDeviceRemoved;
            _audioWatcher.Updated -= OnAudioDeviceUpdated;
        }

        if (_mfInitialized)
        {
            // Balances the MFStartup from Start. Failures are swallowed.
            try { MediaFactory.MFShutdown(); } catch { }
        }
    }

    public void Stop()
    {
        // Each watcher is stopped in its own try, so a failure stopping one does not skip the
        // other. Handlers stay subscribed until Dispose removes them.
        try { _videoWatcher?.Stop(); } catch { }
        try { _audioWatcher?.Stop(); } catch { }
    }
}
