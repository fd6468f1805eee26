/*
 * Saves a still image of the current capture to a file and raises ScreenshotTaken with the path on
 * success. When the native core is active, a route decides whether to try an enhanced or raw
 * native capture first. The route comes from the stored recording-source setting, the
 * preview-enhancement state and whether the enhanced export exists. A failed attempt falls through
 * to the plain native capture, whose failure yields null. Otherwise the capture service's latest
 * bitmap is converted to BGRA8 if needed and encoded as PNG or JPEG.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using WinStreams = Windows.Storage.Streams;

namespace SelvoNor.Services;

public sealed class ScreenshotTakenEventArgs : EventArgs {
    public ScreenshotTakenEventArgs(string filePath) {
        FilePath = filePath;
    }
    public string FilePath { get; }
}

internal static class EnhancedScreenshotNative {
    /// <summary>
    /// Tri-state cache: -1 not yet probed, 1 export found, 0 export missing or library load failed.
    /// </summary>
    private static int _entryPoint = -1;

    internal static bool Available {
        get {
            // After the first read the cached answer is returned without loading the library
            // again.
            if (_entryPoint >= 0) return _entryPoint == 1;
            try {
                var library = NativeLibrary.Load("capture_core.dll");
                // A throwing load lands in the catch and is recorded as 0, so a missing library
                // reads as unavailable rather than throwing.
                _entryPoint = NativeLibrary.TryGetExport(library, "cc_capture_enhanced_screenshot", out _) ? 1 : 0;
            } catch {
                _entryPoint = 0;
            }
            return _entryPoint == 1;
        }
    }
}

public sealed class ScreenshotService {
    private readonly CaptureService _captureService;

    public event EventHandler<ScreenshotTakenEventArgs>? ScreenshotTaken;

    public ScreenshotService(CaptureService captureService) {
        _captureService = captureService;
    }

    private static CoreLogic.ScreenshotRoute ResolveScreenshotRoute() {
        try
        {
            // An absent setting defaults to 2 before parsing.
            var source = CoreLogic.RecordingSourcePolicy.Parse(
                AppSettings.Instance.Get<int>("recording.source.v1", 2));
            // Healthy only when the source is not Original, enhancement is enabled, diagnostics
            // can be read and report ActiveMode 1; any false condition short-circuits the rest.
            bool healthyEnhancedPipeline = source != CoreLogic.RecordingSourceChoice.Original &&
                                           PreviewVideoEnhancement.CurrentConfig.Enabled != 0 &&
                                           PreviewVideoEnhancement.TryGetDiagnostics(out var diagnostics) &&
                                           diagnostics.ActiveMode == 1;
            return CoreLogic.RecordingSourcePolicy.DecideScreenshotRoute(
                source, healthyEnhancedPipeline, EnhancedScreenshotNative.Available);
        }
        catch
        {
            // Any exception while reading settings or diagnostics selects Processed, which skips
            // both the enhanced and raw attempts.
            return CoreLogic.ScreenshotRoute.Processed;
        }
    }

    private static int TryCaptureEnhanced(string outPath)
    {
        // A missing export or DLL becomes a fixed nonzero code, so the caller logs it and falls
        // back instead of throwing.
        try { return CaptureCore.cc_capture_enhanced_screenshot(outPath, out _, out _); }
        catch (EntryPointNotFoundException) { return unchecked((int)0x80041E01); }
        catch (DllNotFoundException) { return unchecked((int)0x80041E01); }
    }

    public async Task<string?> TakeScreenshotAsync(
        string outputDirectory,
        string deviceName,
        ScreenshotFileFormat format = ScreenshotFileFormat.PNG,
        string prefix = "") {

        // Native path: the core writes the file itself, so only the name and directory are
        // prepared here.
        if (_captureService.IsNativeCoreActive) {
            var ncFileName = FileNamingHelper.GenerateScreenshotFileName(deviceName, prefix, format);
            var outPath = Path.Combine(outputDirectory, ncFileName);
            Directory.CreateDirectory(outputDirectory);

            var route = ResolveScreenshotRoute();
            // A failed enhanced capture falls through to the processed capture below, because the
            // route is not Raw.
            if (route == CoreLogic.ScreenshotRoute.Enhanced) {
                // The native call runs on the thread pool so the awaiting caller is not blocked
                // while it works.
                var enhancedHr = await Task.Run(() => TryCaptureEnhanced(outPath));
                if (enhancedHr == 0) {
                    Logger.Log("Screenshot", $"✓ NativeCore enhanced screenshot saved: {outPath}");
                    ScreenshotTaken?.Invoke(this, new ScreenshotTakenEventArgs(outPath));
                    return outPath;
                }
                Logger.Log("Screenshot", $"enhanced screenshot unavailable (0x{enhancedHr:X8}); falling back to source size");
            }

            if (route == CoreLogic.ScreenshotRoute.Raw) {
                try
                {
                    var rawHr = await Task.Run(() => CaptureCore.cc_capture_raw_screenshot(outPath, out _, out _));
                    if (rawHr == 0)
                    {
                        Logger.Log("Screenshot", $"✓ NativeCore raw screenshot saved: {outPath}");
                        ScreenshotTaken?.Invoke(this, new ScreenshotTakenEventArgs(outPath));
                        return outPath;
                    }
                    Logger.Log("Screenshot", $"raw screenshot unavailable (0x{rawHr:X8}); falling back to processed frame");
                }
                catch (EntryPointNotFoundException) {}
            }

            var hr = await Task.Run(() => CaptureCore.cc_capture_screenshot(outPath));
            if (hr == 0) {
                Logger.Log("Screenshot", $"✓ NativeCore screenshot saved: {outPath}");
                ScreenshotTaken?.Invoke(this, new ScreenshotTakenEventArgs(outPath));
                return outPath;
            }
            // A native failure returns null without raising the event and without trying the
            // bitmap path.
            Logger.Log("Screenshot", $"cc_capture_screenshot failed: 0x{hr:X8}");
            return null;
        }

        // Managed path, used only when the native core is inactive.
        var bmpOpt = await _captureService.GetLatestBitmapAsync();
        if (bmpOpt is null) return null;
        SoftwareBitmap bmp = bmpOpt;
        SoftwareBitmap? converted = null;
        try {
            var fileName = FileNamingHelper.GenerateScreenshotFileName(deviceName, prefix, format);
            var filePath = Path.Combine(outputDirectory, fileName);
            Directory.CreateDirectory(outputDirectory);

            SoftwareBitmap outBitmap;
            // The encoder is given BGRA8; other formats are converted with premultiplied alpha
            // into a separate bitmap tracked for disposal.
            if (bmp.BitmapPixelFormat != BitmapPixelFormat.Bgra8) {
                converted = SoftwareBitmap.Convert(bmp, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                outBitmap = converted;
            } else {
                outBitmap = bmp;
            }

            // FileMode.Create overwrites any existing file with the generated name.
            using var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            using var ras = fs.AsRandomAccessStream();

            // Every format other than JPEG is encoded as PNG.
            var encoderId = format == ScreenshotFileFormat.JPEG
                ? BitmapEncoder.JpegEncoderId
                : BitmapEncoder.PngEncoderId;

            var encoder = await BitmapEncoder.CreateAsync(encoderId, ras);
            encoder.SetSoftwareBitmap(outBitmap);
            await encoder.FlushAsync();

            ScreenshotTaken?.Invoke(this, new ScreenshotTakenEventArgs(filePath));
            return filePath;
        } catch (Exception) {
            return null;
        } finally {
            // Runs on every exit from the try, releasing the converted copy, if one was made, and
            // the fetched bitmap.
            converted?.Dispose();
            bmp.Dispose();
        }
    }
}
