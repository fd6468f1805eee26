using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace SelvoNor.Services;

/// <summary>
/// Screenshot capture service that saves the current frame as PNG.
///
/// Prefers the native screenshot path (<see cref="CaptureCore.cc_capture_screenshot"/>)
/// when the CaptureService reports native capture is active.
/// Falls back to CaptureService.GetLatestBitmapAsync otherwise.
/// </summary>
public sealed class ScreenshotService
{
    private readonly CaptureService _captureService;

    public event EventHandler<ScreenshotTakenEventArgs>? ScreenshotTaken;

    public ScreenshotService(CaptureService captureService)
    {
        _captureService = captureService;
    }

    /// <summary>
    /// Captures the current frame and saves it as PNG.
    /// Returns the output file path on success, null on failure.
    /// </summary>
    public async Task<string?> TakeScreenshotAsync(string outputDirectory, string deviceName)
    {
        // Fast native path: route through NativeCore's cc_capture_screenshot.
        if (_captureService.IsNativeCoreActive)
        {
            var outPath = Path.Combine(outputDirectory,
                FileNamingHelper.GenerateScreenshotFileName(deviceName, ""));
            Directory.CreateDirectory(outputDirectory);

            // The native call blocks, so it runs on the thread pool to keep the caller's thread
            // free; 0 means success, and any other value is logged as an HRESULT-style hex code.
            var hr = await Task.Run(() => CaptureCore.cc_capture_screenshot(outPath));
            if (hr == 0)
            {
                Logger.Log("Screenshot", $"✓ NativeCore screenshot saved: {outPath}");
                ScreenshotTaken?.Invoke(this, new ScreenshotTakenEventArgs(outPath));
                return outPath;
            }
            Logger.Log("Screenshot", $"cc_capture_screenshot failed: 0x{hr:X8}");
            return null;
        }

        // Grab the latest SoftwareBitmap from the capture pipeline.
        var latestBitmap = await _captureService.GetLatestBitmapAsync();
        if (latestBitmap is null)
            return null;

        // Taking ownership here disposes the bitmap on every path, including when encoding throws.
        using var bitmap = latestBitmap;

        try
        {
            // Generate output file path
            var fileName = FileNamingHelper.GenerateScreenshotFileName(deviceName, "");
            var filePath = Path.Combine(outputDirectory, fileName);
            Directory.CreateDirectory(outputDirectory);

            // Convert bitmap to PNG encoding using BitmapEncoder
            var pixelFormat = bitmap.BitmapPixelFormat;

            // Convert to Bgra8 if needed
            using var converted = pixelFormat != BitmapPixelFormat.Bgra8
                ? SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied)
                : null;
            var source = converted ?? bitmap;

            // FileMode.Create overwrites any file that already has the generated name.
            using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            using var randomAccessStream = fileStream.AsRandomAccessStream();

            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, randomAccessStream);
            encoder.SetSoftwareBitmap(source);
            await encoder.FlushAsync();

            ScreenshotTaken?.Invoke(this, new ScreenshotTakenEventArgs(filePath));
            return filePath;
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public sealed class ScreenshotTakenEventArgs : EventArgs
{
    public ScreenshotTakenEventArgs(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}
