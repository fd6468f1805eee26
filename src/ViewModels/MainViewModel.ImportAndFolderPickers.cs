/*
 * Imports a custom .cube LUT, opens the membership website, and lets the user pick the output,
 * root and screenshot folders, then declares observable recording, audio and toast state. The LUT
 * import runs as a numbered operation: every step after an await rechecks that the operation may
 * continue, and only after the native apply is published does the draft LUT state change. The
 * website launch arms a store-return token tied to the current login epoch and region, and cancels
 * it if the launch fails or that context changes meanwhile. The folder pickers write the chosen
 * path into Settings and save it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Data;
using Microsoft.Win32;
using Microsoft.Windows.ApplicationModel.Resources;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Services;
namespace SelvoNor.ViewModels {
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable {
    private async Task ImportCustomLutAsync()
    {
        // Waits for any in-flight strength update first, so the `_lutStrength` snapshot taken
        // later reflects it.
        await _lutStrengthUpdateTask;
        if (!RequireMembershipFeature(WindowsMembershipFeature.CustomLut, "lut/custom_required"))
        {
            return;
        }

        // A false result means the operation never started, so the finally block that ends it is
        // only reached for an operation this call began.
        if (!TryBeginLutOperation(out long operationId, true, true, WindowsMembershipFeature.CustomLut))
        {
            return;
        }

        try
        {
            try
            {
                FileOpenPicker fileOpenPicker = new FileOpenPicker
                {
                    SuggestedStartLocation = PickerLocationId.PicturesLibrary,
                    ViewMode = PickerViewMode.List
                };
                fileOpenPicker.FileTypeFilter.Add(".cube");
                InitializeWithWindow.Initialize(fileOpenPicker, WindowNative.GetWindowHandle(App.MainWindow));
                StorageFile file = await fileOpenPicker.PickSingleFileAsync();
                // A cancelled picker yields null; both cases leave the LUT state untouched.
                if (file == null || !ContinueLutOperation(operationId))
                {
                    return;
                }

                using (Stream stream = await file.OpenStreamForReadAsync())
                {
                    if (!ContinueLutOperation(operationId))
                    {
                        return;
                    }

                    var source = await ReadBoundedLutSourceAsync(stream);
                    if (!ContinueLutOperation(operationId))
                    {
                        return;
                    }

                    CanonicalLutPayload payload = await ParseLutCubeAsync(source);
                    if (!ContinueLutOperation(operationId))
                    {
                        return;
                    }

                    // The gate serialises output transitions; the recheck inside it matters
                    // because waiting for the gate can let the operation go stale.
                    using (await _lutOutputTransitionGate.EnterAsync())
                    {
                        if (!ContinueLutOperation(operationId))
                        {
                            return;
                        }

                        float lutStrength = _lutStrength;
                        // Strength is read once under the gate so the native apply and any later
                        // dirty check use the same value.
                        LutNativeApplyResult result = await ApplyColorRecipeAsync(payload.Bytes, lutStrength, payload.SkinSmoothingAmount);
                        if (!CompleteLutNativeOperation(operationId))
                        {
                            return;
                        }

                        // If publishing fails, the method returns before touching the draft, so
                        // the previous draft and selection stay in effect.
                        if (!PublishLutResult(result, showFailureToast: true))
                        {
                            return;
                        }

                        _lutDraft = payload;
                        _lutSelectedBuiltinId = null;
                        _isLutEnabled = true;
                        // Strength counts as changed only when it differs from the committed value
                        // by at least 0.0001; for example, committed 0.5 and current 0.50005
                        // differ by 0.00005, so strength alone leaves the draft clean.
                        _lutDraftDirty = _lutDraft != _lutCommitted || Math.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
                        Logger.Log("LUT", $"custom import ready dimension={payload.Dimension} bytes={payload.SourceByteSize} " + $"epoch={result.RendererEpoch} generation={result.Generation}");
                        NotifyLutStateChanged();
                    }
                }
            }
            catch (LutCubeValidationException ex)
            {
                // Only the validation category is logged, not the file contents or path.
                Logger.Log("LUT", "custom import rejected category=" + ex.Category);
                _lutStatus = L10n.L("lut/status_invalid");
                ShowToast(L10n.L("lut/import_invalid"));
                NotifyLutStateChanged();
            }
            catch (Exception ex2)
            {
                // The HResult is printed as eight hex digits, e.g. -2147024894 becomes 0x80070002.
                Logger.Log("LUT", $"custom import failed type={ex2.GetType().Name} " + $"hr=0x{ex2.HResult:X8}");
                _lutStatus = L10n.L("lut/status_failed");
                ShowToast(L10n.L("lut/import_failed"));
                NotifyLutStateChanged();
            }
        }
        finally
        {
            EndLutOperation(operationId);
        }
    }

    /// <summary>
    /// Returns false without launching once disposal has begun or when no URL exists for the region
    /// and destination; it returns true only if the launch succeeded and the same region and login
    /// are still current afterwards.
    /// </summary>
    public async Task<bool> OpenMembershipWebsiteAsync(MembershipWebsiteDestination destination, string? planId = null)
    {
        if (Volatile.Read(ref _disposeStarted) != 0)
        {
            return false;
        }

        AccountRegion region = AccountEndpoint.Region;
        Uri uri = MembershipPortalLinks.WebsiteDestination(region, destination, planId, UsesStagingWebsite, true, null, L10n.GetCurrentLanguage());
        if (uri == null)
        {
            return false;
        }

        // `capturedEpoch` is only used when capture succeeded; without a login epoch no return
        // token is armed and later checks skip the epoch comparison.
        AccountLoginEpoch loginEpoch = _accessTokenProvider.TryCaptureLoginEpoch(out AccountLoginEpoch capturedEpoch) ? capturedEpoch : null;
        long? storeReturnToken = loginEpoch == null ? null : _webStoreReturn.Arm(new WebStoreOwner(capturedEpoch, region, HasProMembership, ProMembershipValidUntil));

        try
        {
            bool launched = await Launcher.LaunchUriAsync(uri);
            // For example, if the account region switches while the browser is launching, this is
            // false, so the armed token is cancelled and false is returned even though the page
            // may have opened.
            bool stillCurrent = Volatile.Read(ref _disposeStarted) == 0 && AccountEndpoint.Region == region && (loginEpoch == null || _accessTokenProvider.IsCurrentLoginEpoch(capturedEpoch));
            if (!launched || !stillCurrent)
            {
                if (storeReturnToken.HasValue)
                {
                    _webStoreReturn.Cancel(storeReturnToken.Value);
                }

                return false;
            }

            return true;
        }
        catch
        {
            // The token is cancelled before rethrowing so a failed launch never leaves an armed
            // return behind.
            if (storeReturnToken.HasValue)
            {
                _webStoreReturn.Cancel(storeReturnToken.Value);
            }

            throw;
        }
    }

    /// <summary>
    /// Cancelling the picker leaves the output directory unchanged and saves nothing.
    /// </summary>
    [RelayCommand]
    private async Task PickOutputDirectoryAsync()
    {
        FolderPicker folderPicker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary
        };
        folderPicker.FileTypeFilter.Add("*");
        nint windowHandle = WindowNative.GetWindowHandle(App.MainWindow);
        // The picker must be tied to the main window handle before it can be shown from a desktop
        // app.
        InitializeWithWindow.Initialize(folderPicker, windowHandle);
        StorageFolder folder = await folderPicker.PickSingleFolderAsync();
        if (folder != null)
        {
            Settings.OutputDirectory = folder.Path;
            ShowToast(L10n.L("toast/recording_dir_set", folder.Path));
            SaveSettings();
        }
    }

    /// <summary>
    /// Directories are created before the logger is redirected, so logging moves into a log folder
    /// that already exists; settings are saved only if every step succeeds.
    /// </summary>
    [RelayCommand]
    private async Task PickRootDirectoryAsync()
    {
        FolderPicker folderPicker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.VideosLibrary
        };
        folderPicker.FileTypeFilter.Add("*");
        nint windowHandle = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(folderPicker, windowHandle);
        StorageFolder folder = await folderPicker.PickSingleFolderAsync();
        if (folder == null)
        {
            return;
        }

        try
        {
            Settings.SetRootDirectory(folder.Path);
            Settings.EnsureDirectories();
            Logger.RedirectTo(Settings.LogDirectory);
            Logger.Log("VM", "Root directory changed → " + folder.Path + " (all 5 subdirs updated atomically)");
            ShowToast(L10n.L("toast/recording_dir_set", folder.Path));
            SaveSettings();
            // Raises a change for the whole Settings object, so bindings to any of its directory
            // paths refresh.
            OnPropertyChanged("Settings");
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "PickRootDirectory failed");
            try
            {
                // Reporting is wrapped so a failure in the error reporter cannot replace the
                // original error or skip the toast.
                global::Sentry.SentrySdk.CaptureException(ex);
            }
            catch
            {
            }

            ShowToast("Failed to change root: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task PickScreenshotDirectoryAsync()
    {
        // Screenshots start in the Pictures library, while the other folder pickers start in
        // Videos.
        FolderPicker folderPicker = new FolderPicker
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary
        };
        folderPicker.FileTypeFilter.Add("*");
        nint windowHandle = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(folderPicker, windowHandle);
        StorageFolder folder = await folderPicker.PickSingleFolderAsync();
        if (folder != null)
        {
            Settings.ScreenshotDirectory = folder.Path;
            ShowToast(L10n.L("toast/screenshot_dir_set", folder.Path));
            SaveSettings();
        }
    }

    /// <summary>
    /// The toolkit's source generator turns each field into a public property that raises change
    /// notifications; the initial values are what bindings show before any recording or toast sets
    /// them.
    /// </summary>
    [ObservableProperty]
    private bool _isRecording;


    [ObservableProperty]
    private bool _isFinalizingRecording;


    [ObservableProperty]
    private bool _isRecordingPaused;


    /// <summary>
    /// Kept as preformatted text; "00:00:00" is the value before a recording has timed anything.
    /// </summary>
    [ObservableProperty]
    private string _recordingDuration = "00:00:00";


    [ObservableProperty]
    private string _recordingFileSize = "0 MB";


    [ObservableProperty]
    private bool _isAudioEnabled = true;


    [ObservableProperty]
    private bool _isAudioMuted;


    [ObservableProperty]
    private bool _isAudioPassthroughEnabled;


    [ObservableProperty]
    private float _audioLevel;


    /// <summary>
    /// Defaults to 100, so passthrough starts at full volume.
    /// </summary>
    [ObservableProperty]
    private int _passthroughVolumePercent = 100;


    [ObservableProperty]
    private string _toastMessage = "";


    [ObservableProperty]
    private bool _isToastVisible;


    [ObservableProperty]
    private string _toastFilePath = "";


    [ObservableProperty]
    private string _toastActionText = "";


    /// <summary>
    /// Defaults to 3 until something assigns another value.
    /// </summary>
    [ObservableProperty]
    private int _hlHourlyLimitCount = 3;


    [ObservableProperty]
    private bool _hlVisualEnabled = true;

}
}
